/*
 * Runs the pre-game lobby. Each press of the register action shows the next player box, up to the
 * number of joined players. Once PlayerManager reports everyone ready, a one-second real-time
 * countdown starts; when it ends, if everyone is still ready, player management ends and a random
 * minigame begins.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class PregameLobbyScript : MonoBehaviour
{
    public InputAction register;
    PlayerManager playerManager;
    GameObject[] playerBoxes;

    bool isStarting = false;
    float startCooldown = 0f;

    private void Awake()
    {
        AudioManager.Instance.ChangeToPlayMusic();

        register.performed += context =>
        {
            ActivateBox();
        };
    }

    private void Start()
    {
        playerManager = PlayerManager.Instance;
        playerManager.InitializePlayerManagement();

        // Boxes are the objects carrying an Outline under the tagged container, inactive ones
        // included, in hierarchy order.
        Outline[] innerChildren = GameObject.FindGameObjectWithTag("PlayerSpaceContainer").GetComponentsInChildren<Outline>(true);
        playerBoxes = new GameObject[innerChildren.Length];
        for (int i = 0; i < innerChildren.Length; i++)
        {
            playerBoxes[i] = innerChildren[i].gameObject;
        }
    }

    private void OnDisable()
    {
        register.Disable();
    }

    private void OnEnable()
    {
        register.Enable();
    }

    void ActivateBox()
    {
        if (!playerManager.InPreLobby) return;
        for (int i = 0; i < playerBoxes.Length; i++)
        {
            if (!playerBoxes[i].activeSelf)
            {
                // No box is shown beyond the joined player count; with two players only boxes 0
                // and 1 can appear.
                if (i > playerManager.Players.Count - 1) return;

                playerBoxes[i].SetActive(true);
                return;
            }
        }
    }

    void Update()
    {
        if (startCooldown > 0)
        {
            // Unscaled time keeps the countdown unaffected by Time.timeScale.
            startCooldown -= Time.unscaledDeltaTime;
            if (startCooldown <= 0f && PlayerManager.Instance.PreLobbyIsReady) // Start it in case are still ready
            {
                playerManager.EndPlayerManagement();
                StateManager.Instance.InitRandomMinigame();
            }
        }
        else if (PlayerManager.Instance.PreLobbyIsReady) // Start countdown (one second (in real time))
        {
            startCooldown = 1f;
        }
    }
}
