/*
 * Drives one player's active ragdoll from Input System messages. Each frame it turns the stored
 * stick value into a camera-relative world direction, and it forwards button presses as ragdoll
 * actions. Awake caches the main-tagged camera and the sibling ActiveRagdoll, and Start colours
 * the body from PlayerData. RegisterInput keeps the PlayerInput, which OnDisable later disables,
 * and adds a music callback that reacts only to this player's controller. The respawn button
 * toggles readiness in the pre-lobby and otherwise asks the scene's PlayerRespawner to respawn
 * this player.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{
    public List<Material> playerMaterials;

    public Player PlayerData { get; set; }

    public Material PlayerMaterial
    {
        // Index is ID modulo material count, so ID 5 with 4 materials picks index 1; null
        // PlayerData falls back to index 0.
        get { return playerMaterials[(PlayerData != null ? PlayerData.ID : 0) % playerMaterials.Count]; }
    }
    public ActiveRagdoll Ragdoll { get; private set; }

    public Vector3 Position
    {
        get { return Ragdoll.Hips.position; }
    }     
    public HandAnimation taunt1Animation;

    private Transform              cam;
    private Vector2                leftStickInput = Vector2.zero;
    private PlayerInput            input;

    private void Awake()
    {
        cam = GameObject.FindGameObjectWithTag("MainCamera").transform;
        Ragdoll = GetComponent<ActiveRagdoll>();
    }

    private void Start()
    {
        Ragdoll.SetMaterial(PlayerMaterial);            
    }

   public void RegisterInput(PlayerInput playerInput)
    {
        input = playerInput;

        playerInput.actions["MusicSelection"].performed += (ctx) =>
        {
            if (CanUseInput(ctx, true))
                AudioManager.Instance.ManageSongs(ctx);
        };
    }

    private void OnDisable()
    {
        input.enabled = false;
    }

    private void Update()
    {
        Vector2 flatForward = new Vector2(cam.forward.x, cam.forward.z);

        // Stick y moves along the camera's forward flattened onto the ground, and stick x moves
        // along the negated, rotated forward, so pushing up moves away from the camera.
        Vector2 newLeftStickInput = -flatForward.Rotate(90) * leftStickInput.x + flatForward * leftStickInput.y;
        // Caps the length at 1 so diagonal input is not faster than straight input.
        if (newLeftStickInput.magnitude > 1)
            newLeftStickInput.Normalize();

        Vector3 finalInput = new Vector3(newLeftStickInput.x, 0, newLeftStickInput.y);
        // A pitched camera gives flatForward a length below 1, so even full tilt can come out
        // short; full deflection is snapped back to unit length.
        if (leftStickInput.magnitude >= 0.99f)
            finalInput.Normalize();

        Ragdoll.SetInputDirection(finalInput);
    }

#region Input functions
    public void OnDeath()
    {
        PlayerData.IsDead = true;
    }

    private bool CanUseInput(InputAction.CallbackContext ctx, bool allowDuringKnockout = false)
    {
        // Ignores events from other players' devices and, unless allowed, events while the ragdoll
        // is inactive.
        return ctx.control.device == PlayerData?.Controller && (allowDuringKnockout || Ragdoll.IsActive);
    }
    #endregion

    private void Respawn()
    {
        PlayerRespawner respawn = null;
        Scene scene             = SceneManager.GetActiveScene();
        GameObject[] rootObjs   = scene.GetRootGameObjects();

        // Only root objects are checked, and the first one holding a PlayerRespawner is used.
        foreach (GameObject obj in rootObjs)
        {
            respawn = obj.GetComponent<PlayerRespawner>();

            if (respawn != null)
                break;
        }

        if (respawn == null)
        {
            Debug.LogWarning("PlayerRespawner couldn't be found.");
            return;
        }

        respawn.ManualRespawn(this);
    }

    #region Input Handling Functions
    private void OnMove(InputValue value)
    {
        leftStickInput = value.Get<Vector2>();
    }

    private void OnSneak(InputValue value)
    {
        // Only a value of exactly 1 counts as held, so a release passes false.
        bool sneaking = value.Get<float>() == 1;
        Ragdoll.SetSneaking(sneaking);
    }

    private void OnBlock(InputValue value)
    {
        bool blocking = value.Get<float>() == 1;
        Ragdoll.SetBlocking(blocking);
    }

    private void OnLeftFire(InputValue value)
    {
        if (Ragdoll.IsActive) Ragdoll.Attack(true);
    }
    private void OnRightFire(InputValue value)
    {
        if (Ragdoll.IsActive) Ragdoll.Attack(false);
    }

    private void OnLeftGrab(InputValue value)
    {
        if (!Ragdoll.IsActive) return;
        // Press starts the left-hand grab and release stops it.
        if (value.Get<float>() == 1) Ragdoll.StartGrab(true);
        else                         Ragdoll.StopGrab (true);
    }
    private void OnRightGrab(InputValue value)
    {
        if (!Ragdoll.IsActive) return;
        if (value.Get<float>() == 1) Ragdoll.StartGrab(false);
        else                         Ragdoll.StopGrab (false);
    }        

    private void OnJump(InputValue value)
    {
        bool jumping = value.Get<float>() == 1;
        Ragdoll.Jump(jumping);
    }

    private void OnRespawn(InputValue value)
    {
        if(value.Get<float>() == 1 )
        {
            if (PlayerManager.Instance.InPreLobby)
            {
                // Each press flips readiness, and the ready sound plays only when becoming ready.
                PlayerData.IsReady = !PlayerData.IsReady;
                if (PlayerData.IsReady)
                    Ragdoll.PlaySound(Ragdoll.readySound);
            }
            else
                Respawn();
        }

    }

    private void OnTaunt1(InputValue value)
    {
        if(value.Get<float>() == 1)
            Ragdoll.Jump(true, taunt1Animation);
    }
    #endregion
}
