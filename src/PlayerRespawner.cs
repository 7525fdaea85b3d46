/*
 * Tracks each player's furthest hip x-position and teleports any player whose hips drop below
 * respawnY. Start builds the checkpoint table from PlayerManager and decides whether progress mode
 * is usable. Update and ManualRespawn both take a player's stored progress, ask GetRespawnPosition
 * for a spot, then raise the stored progress. With progress on, the spot is the start of the level
 * tile the player has reached; otherwise it is a random spawn point or a random point in a box.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerRespawner : MonoBehaviour
{
    public float respawnY = -7f;
    public bool useProgress = true;
    public Vector3 defaultRespawn = new Vector3(5, 20, 5);

    /// <summary>
    /// Furthest hip x reached per player. It starts at 0 and only ever increases, and only players
    /// present when Start runs get an entry.
    /// </summary>
    Dictionary<Player, float> checkpoints = new Dictionary<Player, float>();

    LevelGenerator levelGenerator;
    Transform spawnPointContainer;

    private void Start()
    {
        if (useProgress)
        {
            levelGenerator = transform.GetComponent<LevelGenerator>();
        }

        if (levelGenerator == null)
        {
            // Progress mode needs a LevelGenerator on this same object; without one, respawns fall
            // back to random spots.
            useProgress = false;
        }

        foreach (Player p in PlayerManager.Instance.Players)
        {
            checkpoints.Add(p, 0);
        }

        spawnPointContainer = GameObject.Find("Spawnpoints")?.transform;
    }

    public void ManualRespawn(PlayerController thisPlayer)
    {
        // Loops over a snapshot so the checkpoint can be written inside the loop.
        foreach (var kvp in checkpoints.ToList())
        {
            PlayerController controller = kvp.Key.PlayerController;
            if (controller != thisPlayer) continue;
            Transform playerHip = controller.Ragdoll.Hips;

            Vector3 respawnPosition = GetRespawnPosition(kvp.Value);
            controller.Ragdoll.Teleport(respawnPosition, false);

            // Update checkpoint progress (optional)
            if (useProgress && kvp.Value < playerHip.position.x)
            {
                checkpoints[kvp.Key] = playerHip.position.x;
            }
        }
    }

    void Update()
    {
        foreach (var kvp in checkpoints.ToList())
        {
            PlayerController controller = kvp.Key.PlayerController;
            Transform playerHip = controller.Ragdoll.Hips;

            // Respawn logic
            if (playerHip.position.y < respawnY)
            {
                Vector3 respawnPosition = GetRespawnPosition(kvp.Value);
                controller.Ragdoll.Teleport(respawnPosition, false);
            }

            // Update checkpoint progress (optional)
            if (useProgress && kvp.Value < playerHip.position.x)
            {
                checkpoints[kvp.Key] = playerHip.position.x;
            }
        }
    }

    Vector3 GetRespawnPosition(float xTraveled)
    {
        if (useProgress)
        {
            // Respawn at nearest checkpoint
            List<float> tileLengths = levelGenerator.tileLengths;
            float x = levelGenerator.startX;
            foreach (float tileLength in tileLengths)
            {
                // Walks the tiles from startX until one ends past xTraveled. Example: startX 0,
                // tiles 20 and 30, xTraveled 25 gives (20, 10, 0).
                if (x + tileLength > xTraveled)
                {
                    return new Vector3(Mathf.Max(0, x), 10, 0);
                }

                x += tileLength;
            }
        }
        else
        {
            // Respawn at random postion or random pre-defined spawn point
            if (spawnPointContainer != null)
            {
                int randomIndex = Random.Range(0, spawnPointContainer.childCount);
                return spawnPointContainer.GetChild(randomIndex).position;
            }
            else return new Vector3(
                    Random.Range(-defaultRespawn.x, defaultRespawn.x),
                    defaultRespawn.y,
                    Random.Range(-defaultRespawn.z, defaultRespawn.z));
        }

        // Reached when progress lies past the end of the last tile.
        return new Vector3(0, 10, 0);
    }
}
