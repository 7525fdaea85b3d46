/*
 * Gives menu buttons one public method per target: play, main menu, options, credits and quit.
 * Each method forwards to the StateManager instance fetched in Start. Each method also replaces
 * the listener on one private UnityEvent and invokes it at once, so the event adds no delay and
 * keeps no extra handlers.
 */
using UnityEngine;
using UnityEngine.Events;

public class SceneSelects : MonoBehaviour
{
    private StateManager stateManager;
    private UnityEvent buttonEvent = new UnityEvent();

    private void Start()
    {
        stateManager = StateManager.Instance;
    }

    public void LoadPlay()
    {
        // The shared event is cleared first, so a click runs only its own handler.
        buttonEvent.RemoveAllListeners();
        buttonEvent.AddListener(() => stateManager.LoadNewGame());
        buttonEvent.Invoke();
    }
    public void LoadMainMenu() 
    {
        buttonEvent.RemoveAllListeners();
        buttonEvent.AddListener(() => stateManager.LoadMainMenu());
        buttonEvent.Invoke();
    }
    public void LoadOptions()
    {
        buttonEvent.RemoveAllListeners();
        buttonEvent.AddListener(() => stateManager.LoadOptions());
        buttonEvent.Invoke();
    }
    public void LoadCredits()
    {
        buttonEvent.RemoveAllListeners();
        buttonEvent.AddListener(() => stateManager.LoadCredits());
        buttonEvent.Invoke();
    }
    public void Quit()
    {
        buttonEvent.RemoveAllListeners();
        buttonEvent.AddListener(() => stateManager.Quit());
        buttonEvent.Invoke();
    }
}
