/*
 * Keeps the list of joined players across scene loads and spawns a character for each. While the
 * pre-lobby is open, a register action from a new device adds a Player, records it by device and
 * on the scoreboard, and then respawns everyone. Players are spawned again whenever the new active
 * scene has an object named Wincondition. Spawning pairs the prefab with the player's device,
 * places it, and links the character, the controller and the Player data both ways.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

public class PlayerManager : MonoBehaviour
{
    private static PlayerManager instance;
    public static PlayerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<PlayerManager>();
            }
            return instance;
        }
    }

    public InputAction register;
    public GameObject playerPrefab;
    public bool InPreLobby { get; private set; }

    public Dictionary<InputDevice, Player> PlayerDictionary { get; private set; }

    public List<Player> Players { get; private set; }

    public int ReadyPlayerCount
    {
        get
        {
            return Players.Count(p => p.IsReady);
        }
    }

    public bool PreLobbyIsReady
    {
        get
        {
            // Returns false when there are no players, so an empty lobby never counts as ready.
            return Players.Count > 0 && Players.Count == ReadyPlayerCount;
        }
    }

    void Start()
    {
        InPreLobby = false;
    }
    void Awake()
    {
        Players = new List<Player>();

        PlayerDictionary = new Dictionary<InputDevice, Player>();

        // Keeps this object and its player list alive across scene loads.
        DontDestroyOnLoad(gameObject);

        SceneManager.activeSceneChanged += (fromScene, toScene) =>
        {
            if (GameObject.Find("Wincondition") != null)
            {
                SpawnPlayers();
            }
        };

        register.performed += context =>
        {
            RegisterController(context);
        };
    }

    private void RegisterController(InputAction.CallbackContext ctx)
    {
        if (InPreLobby)
        {
            foreach (Player p in Players)
            {
                // A device that is already registered is ignored, so pressing register twice adds
                // only one player.
                if (p.Controller == ctx.control.device)
                {
                    return;
                }
            }

            // The new id equals the player's index in Players, which SpawnSinglePlayer and arrays
            // indexed by ID rely on.
            Players.Add(new Player(Players.Count, ctx.control.device, false));

            PlayerDictionary.Add(ctx.control.device, Players[Players.Count - 1]);

            StateManager.Instance.scoreBoard.RegisterPlayer(Players[Players.Count - 1]);

            // Destroys the existing characters first, because SpawnPlayers creates a character for
            // every player, not just the new one.
            foreach (GameObject g in GameObject.FindGameObjectsWithTag("Player"))
            {
                Destroy(g);
            }

            SpawnPlayers();
        }
    }

    public void ResetPlayers()
    {
        PlayerDictionary.Clear();
        Players.Clear();
    }

    public void InitializePlayerManagement()
    {
        InPreLobby = true;
    }

    public void EndPlayerManagement()
    {
        InPreLobby = false;
    }

    private void OnDisable()
    {
        register.Disable();
    }

    private void OnEnable()
    {
        register.Enable();
    }

    public void SpawnSinglePlayer(int id)
    {
        GameObject spawnPoints = GameObject.Find("Spawnpoints");
        // Without spawn points it falls back to a random drop 20 units up, as SpawnPlayers does.
        Transform spawns = spawnPoints?.transform;

        Player player = Players[id];
        // The spawn child is picked at random, so two players can get the same point.
        Vector3 pos = spawns != null && spawns.childCount > 0 ? spawns.GetChild(Random.Range(0, spawns.childCount)).position : RandomDropPosition();

        // Pairs the new PlayerInput with this player's device only, so each character reads its
        // own controller.
        PlayerInput playerInput = PlayerInput.Instantiate(playerPrefab, controlScheme: null, pairWithDevice: player.Controller);
        Transform playerCharacter = playerInput.transform;
        playerCharacter.position = pos;

        PlayerController playerController = playerCharacter.GetComponent<PlayerController>();
        playerController.PlayerData = player;
        player.Character = playerCharacter;
        player.PlayerController = playerController;
        player.IsDead = false;

        playerController.RegisterInput(playerInput);
    }

    public void SpawnPlayers()
    {
        GameObject spawnPoints = GameObject.Find("Spawnpoints");
        Transform spawns = spawnPoints?.transform;

        for (int i = 0; i < Players.Count; i++)
        {
            Player player = Players[i];

            Vector3 pos;
            // Player i uses spawn child i, and players beyond the child count drop in at random;
            // for example, with five players and four points, the fifth drops in at random.
            if (spawns != null && spawns.childCount > i)
            {
                pos = spawns.GetChild(i).position;
            }
            else
            {
                pos = RandomDropPosition();
            }

            PlayerInput playerInput = PlayerInput.Instantiate(playerPrefab, controlScheme: null, pairWithDevice: player.Controller);
            Transform playerCharacter = playerInput.transform;
            playerCharacter.position = pos;

            PlayerController playerController = playerCharacter.GetComponent<PlayerController>();
            playerController.PlayerData = player;
            player.Character = playerCharacter;
            player.PlayerController = playerController;
            player.IsDead = false;

            playerController.RegisterInput(playerInput);
        }

    }

    private static Vector3 RandomDropPosition()
    {
        // Random.Range with ints excludes 10, so x and z are whole numbers from -10 to 9, at
        // height 20.
        return new Vector3(Random.Range(-10, 10), 20, Random.Range(-10, 10));
    }

    public Player GetPlayerFromDevice(InputDevice key)
    {
        // Returns null for a device that has not registered.
        if (PlayerDictionary.ContainsKey(key))
        {
            return PlayerDictionary[key];
        }
        return null;
    }
}
