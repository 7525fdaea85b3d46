/*
 * Runs a timed state machine for a platform that grows in, wiggles while players stand on it,
 * falls under physics, shrinks away, and can respawn. Start adds a kinematic Rigidbody and sets
 * the scale to zero. Each Update advances currentTimer, and once the timer passes currentTimeout
 * it performs that state's transition and sets the next timeout. Otherwise Update animates the
 * current state. The base class supplies the start pose and the set of touching players.
 */
using UnityEngine;

public class FallingPlatform : TriggerPlatform
{
    public float spawnTime = 1;
    public float fallStartTime = 3;
    public float disappearTime = 5;
    public bool respawnEnabled = true;
    public float respawnTime = 10;
    public bool singleTouch = false;

    /// <summary>
    /// Seconds spent in the current state; it resets on every transition and does not advance in
    /// Nothing.
    /// </summary>
    private float currentTimer;
    private float currentTimeout;
    private Rigidbody rb;
    private PlatformState state;


    protected override void Start()
    {
        base.Start();
        rb = gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.mass = 1000;
        transform.localScale = Vector3.zero;
        state = PlatformState.Spawning;
        currentTimeout = spawnTime;
    }


    void Update()
    {
        if (state != PlatformState.Nothing)
            currentTimer += Time.deltaTime;


        // With spawnTime 1, the grow-in lasts just over one second; then the platform jumps to
        // full scale and waits idle.
        if (currentTimer > currentTimeout)
        {
            currentTimer = 0;
            switch (state)
            {
                case PlatformState.Nothing:
                    break;
                case PlatformState.Spawning:
                    state = PlatformState.Nothing;
                    transform.localScale = startScale;
                    break;
                case PlatformState.BeingTouched:
                case PlatformState.SingleTouched:
                    rb.isKinematic = false;
                    state = PlatformState.Falling;
                    currentTimeout = disappearTime;
                    break;
                case PlatformState.Falling:
                    // Making the body kinematic again stops the fall where it is, so the platform
                    // shrinks at that spot and moves back to startPos only on respawn.
                    rb.isKinematic = true;
                    transform.rotation = startRotation;
                    state = PlatformState.Despawning;
                    currentTimeout = spawnTime;
                    break;
                case PlatformState.Despawning:
                    // Sets the exact zero scale, because the lerp may stop just short of it.
                    transform.localScale = Vector3.zero;
                    if (respawnEnabled)
                    {
                        state = PlatformState.Respawning;
                        currentTimeout = respawnTime;
                    }
                    else
                    {
                        // Without respawn, the component disables itself and the platform stays at
                        // zero scale.
                        enabled = false;
                    }
                    break;
                case PlatformState.Respawning:
                    transform.position = startPos;
                    // Clears the recorded touches so the respawned platform starts untriggered.
                    triggerObjects.Clear();
                    state = PlatformState.Spawning;
                    currentTimeout = spawnTime;
                    break;
            }
            return;
        }

        switch (state)
        {
            case PlatformState.Nothing:
                if (IsTriggered)
                {
                    state = PlatformState.BeingTouched;
                    currentTimer = 0;
                    currentTimeout = fallStartTime;
                }
                break;
            case PlatformState.Spawning:
                transform.localScale = Vector3.Lerp(Vector3.zero, startScale, currentTimer / spawnTime);
                break;
            case PlatformState.BeingTouched:
            case PlatformState.SingleTouched:
                // The x and z offsets trace a circle of radius wiggleAmount, while y bobs at half
                // the speed.
                transform.position = startPos + new Vector3(Mathf.Sin(currentTimer * wiggleSpeed) * wiggleAmount, Mathf.Sin(currentTimer * wiggleSpeed / 2) * wiggleAmountY, -Mathf.Cos(currentTimer * wiggleSpeed) * wiggleAmount);
                if (state == PlatformState.BeingTouched)
                {
                    // Leaving before fallStartTime resets the platform to idle. With singleTouch,
                    // the next check switches the state to SingleTouched, which ignores leaving,
                    // so a single touch is enough to make it fall.
                    if (!IsTriggered)
                    {
                        state = PlatformState.Nothing;
                        transform.position = startPos;
                    }
                    if (singleTouch)
                    {
                        state = PlatformState.SingleTouched;
                    }
                }
                break;
            case PlatformState.Falling:
                break;
            case PlatformState.Despawning:
                transform.localScale = Vector3.Lerp(startScale, Vector3.zero, currentTimer / spawnTime);
                break;
            case PlatformState.Respawning:
                break;
        }
    }
    private enum PlatformState
    {
        Spawning,
        Nothing,
        BeingTouched,
        SingleTouched,
        Falling,
        Despawning,
        Respawning
    }
}
