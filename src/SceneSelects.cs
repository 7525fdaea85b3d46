using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Menu button handlers that forward to StateManager through a shared UnityEvent.
/// </summary>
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
        // Listeners accumulate on the shared event, so each later click also reruns every handler
        // added by earlier clicks.
        buttonEvent.AddListener(() => stateManager.LoadNewGame());
        buttonEvent.Invoke();
    }
    public void LoadMainMenu() 
    {
        buttonEvent.AddListener(() => stateManager.LoadMainMenu());
        buttonEvent.Invoke();
    }
    public void LoadOptions()
    {
        buttonEvent.AddListener(() => stateManager.LoadOptions());
        buttonEvent.Invoke();
    }
    public void LoadCredits()
    {
        buttonEvent.AddListener(() => stateManager.LoadCredits());
        buttonEvent.Invoke();
    }
    public void Quit()
    {
        buttonEvent.AddListener(() => stateManager.Quit());
        buttonEvent.Invoke();
    }
}
