/*
 * Shows "Ready: x/y" for the pre-lobby. It rewrites the text only when the player or ready count
 * changes, and turns it green once PlayerManager reports the lobby ready.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReadyPlayersDisplay : MonoBehaviour
{
    Text text;

    private void Start()
    {
        text = GetComponent<Text>();
    }

    /// <summary>
    /// Last counts drawn, used to skip redundant text updates.
    /// </summary>
    int players, readyPlayers;

    private void Update()
    {
        if (!PlayerManager.Instance.InPreLobby) return;
            int newPlayers = PlayerManager.Instance.Players.Count;
        int newReadyPlayers = PlayerManager.Instance.ReadyPlayerCount;
        if (newPlayers == players && newReadyPlayers == readyPlayers) return;


            text.text = "Ready: " + newReadyPlayers + "/" + newPlayers;
        text.color = PlayerManager.Instance.PreLobbyIsReady ? Color.green : Color.white;

        players = newPlayers;
        readyPlayers = newReadyPlayers;
    }
}
