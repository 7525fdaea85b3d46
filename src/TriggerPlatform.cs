/*
 * Serves as the base class for platforms that react to players standing on them. Start records the
 * start pose for subclasses and adds a trigger box sized like the first child and raised by
 * triggerHeight. The trigger callbacks track which player-layer colliders are inside the box, and
 * LateUpdate counts how long that set has been non-empty. With movePlayer, a player's root becomes
 * a child of the platform while any of its colliders is inside, so it rides along.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerPlatform : MonoBehaviour
{
    public float triggerHeight = 0.1f;
    public float wiggleAmount = 0.2f;
    public float wiggleAmountY = 0;
    public float wiggleSpeed = 25;
    public bool movePlayer = false;

    protected Vector3 startPos;
    protected Vector3 startScale;
    protected Quaternion startRotation;
    protected float triggeredTime = 0;
    protected HashSet<Transform> triggerObjects = new();
    /// <summary>
    /// Counts colliders inside the trigger per player, indexed by Player.ID; the array is sized
    /// from the players present when Start runs.
    /// </summary>
    private int[] playerColliderCount;

    public bool IsTriggered { get { return triggerObjects.Count > 0; } }
    // Start is called before the first frame update
    protected virtual void Start()
    {
        startPos = transform.position;
        startScale = transform.localScale;
        startRotation = transform.rotation;
        Transform panel = transform.GetChild(0);
        BoxCollider trigger = gameObject.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = panel.localScale;
        trigger.center = Vector3.up * triggerHeight;

        if (movePlayer)
        {
            playerColliderCount = new int[PlayerManager.Instance.Players.Count];
        }
    }

    private void LateUpdate()
    {
        if (IsTriggered)
            triggeredTime += Time.deltaTime;
    }

    void OnTriggerStay(Collider coll)
    {
        // add object, if not already included
        if (coll.gameObject.layer == LayerMask.NameToLayer("Player") && !triggerObjects.Contains(coll.transform))
        {
            triggerObjects.Add(coll.transform);
            if (movePlayer)
            {
                Transform player = Utility.FindParentByTag(coll.transform, "Player");
                if (player != null)
                {
                    int id = player.GetComponent<PlayerController>().PlayerData.ID;
                    // Parents the player only when its first collider enters; with two colliders
                    // the count reaches 2, and the player is unparented only after both have left.
                    if (playerColliderCount[id] == 0)
                        player.parent = transform;
                    playerColliderCount[id]++;
                }
            }
        }
    }
    void OnTriggerExit(Collider coll)
    {
        if (triggerObjects.Contains(coll.transform))
        {
            triggerObjects.Remove(coll.transform);

            if (movePlayer)
            {
                Transform player = Utility.FindParentByTag(coll.transform, "Player");
                if (player != null)
                {
                    int id = player.GetComponent<PlayerController>().PlayerData.ID;
                    playerColliderCount[id]--;
                    if (playerColliderCount[id] == 0)
                        player.parent = null;
                }
            }
        }
        // Resets after any exit that leaves the set empty, so the next touch starts the delay from
        // zero.
        if (!IsTriggered)
            triggeredTime = 0;
    }
}
