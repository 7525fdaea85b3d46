/*
 * Turns menu and game requests into scene loads by name, so each name must match a registered
 * scene. LoadMainMenu switches music first, LoadNewGame empties the players first, and
 * InitRandomMinigame records its pick in NextMinigame before loading it. Instance finds the
 * scene's StateManager lazily and caches it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Switches between the menu screens, the pre-game lobby and the minigames.
/// </summary>
public class StateManager : MonoBehaviour
{
    private static StateManager instance;
    public static StateManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<StateManager>();
            }
            return instance;
        }
    }

    public ScoreBoard scoreBoard = new ScoreBoard();
    public List<Minigame> minigames;

    public Minigame NextMinigame { get; private set; }

    public void LoadNewGame()
    {
        // A new game starts with an empty lobby.
        PlayerManager.Instance.ResetPlayers();
        SceneManager.LoadScene("PregameLobby");
    }

    public void LoadMainMenu()
    {
        AudioManager.Instance.ChangeToMenuMusic();
        SceneManager.LoadScene("MainMenu");
    }

    public void LoadOptions()
    {
        SceneManager.LoadScene("Options");
    }

    public void LoadCredits()
    {
        SceneManager.LoadScene("Credits");
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void InitRandomMinigame()
    {
        // Random.Range on ints excludes the top, so two minigames give index 0 or 1; an empty list
        // would throw here.
        NextMinigame = minigames[Random.Range(0, minigames.Count)];
        SceneManager.LoadScene(NextMinigame.sceneName);
    }
}
