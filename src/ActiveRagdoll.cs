/*
 * Drives a physics ragdoll character. Awake reads the rig, and each FixedUpdate works out grounded
 * and standing state from foot contacts and downward raycasts, switches the body between a driven
 * mode and a limp mode, and pushes the hips and head along the input direction. Update counts down
 * the knockout and heal timers. While the body is standing, Update also gives each idle hand an
 * animation chosen by a priority chain. Public methods set input, sneaking and blocking, and
 * trigger attacks, grabs, jumps and hits; attack and grab requests on a busy hand wait in per-hand
 * buffers until Update uses them. HandAnimation and HandAnimationPart are data assets made of
 * sequences of hand poses.
 */
using System.Collections.Generic;
using UnityEngine;


public class ActiveRagdoll : MonoBehaviour
{
    public bool IsGrounded { get; private set; } = true;
    public bool IsStanding { get; private set; } = true;
    /// <summary>
    /// Layer mask used by both the hips ray (grounded) and the head ray (standing).
    /// </summary>
    public LayerMask groundedCastLayer;
    public bool IsActive { get; private set; } = true;

    [Header("Movement")]
    public float sneakSpeed = 80f;
    public float runSpeed = 160f;
    public float rotateSpeed = 350f;
    /// <summary>
    /// Jump applies this once, as a plain force for a single physics step, so the jump is 110000 ×
    /// fixedDeltaTime divided by the hips' mass in velocity.
    /// </summary>
    public float jumpSpeed = 110000f;
    /// <summary>
    /// The hips ray is three times this length (0.9 by default); the foot lines drawn with it are
    /// for debugging only.
    /// </summary>
    public float groundedCastRange = 0.3f;
    /// <summary>
    /// If the head ray hits the ground within this range, the body counts as lying down even when a
    /// foot touches the ground.
    /// </summary>
    public float standingCastRange = 0.4f;
    /// <summary>
    /// Compared with horizontal hip speed: above 3 the animator Speed is 1, above 0.9 it is 0.5,
    /// and otherwise 0.
    /// </summary>
    public float walkAnimationSpeedTreshold = 0.9f;
    public float runAnimationSpeedTreshold = 3f;
    public float legStrength = 5500f;
    /// <summary>
    /// Overrides both sneakSpeed and runSpeed while blocking.
    /// </summary>
    public float blockingWalkSpeed = 40f;
    [Header("Move Animations")]
    public HandAnimation runHandAnimation;
    public HandAnimation jumpHandAnimation;
    public HandAnimation idleAnimation;
    public HandAnimation raiseArmsAnimation;
    [Header("Health")]
    public int maxHealth = 100;
    /// <summary>
    /// Example with the defaults: a hit leaves 30 health; 10 s later it is 70 and 10 s after that
    /// min(110, 100) = 100, and the timer then stops.
    /// </summary>
    public float healIntervalTimeout = 10f;
    public int healIntervalAmount = 40;
    /// <summary>
    /// A knockout lasts a random number of seconds between x and y.
    /// </summary>
    public Vector2 knockoutTimeRange = new Vector2(1f, 5f);

    [Header("Combat")]
    public HandAnimation punchAnimation;
    public HandAnimation blockAnimation;
    public HandAnimation grabAnimation;
    public Transform hitParticlePrefab;
    public Material punchEffectMaterial;
    public Material knockoutEffectMaterial;

    [Header("Other")]
    public Material materialOverride;
    [Header("Sounds")]
    public AudioSource readySound;
    public AudioSource throwSound;
    public AudioSource hitSound;
    public AudioSource jumpSound;
    public AudioSource knockoutSound;
    public AudioSource grabSound;

    #region references
    // References
    private Dictionary<Rigidbody, (float, float)> rigidbodies = new Dictionary<Rigidbody, (float, float)>();
    public Transform Hips => hipsRb.transform;
    private Rigidbody hipsRb;
    public Transform Head => headRb.transform;
    public Vector3 HeadCenter => headRb.transform.TransformPoint(headCollider.center);
    private Rigidbody headRb;
    private SphereCollider headCollider;
    private HandController rightHand, leftHand;
    private LegController rightLeg, leftLeg;
    private ConstantForce[] constantForces;
    private Animator animator;
    private Renderer rend;
    #endregion

    #region input
    private Vector3 inputDir = Vector3.zero;
    #endregion

    #region health
    public bool GotHit { get; set; }
    /// <summary>
    /// Seconds left until the body may wake. Awake sets it to 3, so for the first three seconds
    /// TakeHit does no damage and landing does not reactivate the body.
    /// </summary>
    private float wakeupCooldown;
    public bool IsKnockedOut => wakeupCooldown > 0;
    private int currentHealth;
    /// <summary>
    /// Set by each damaging hit; while positive it counts down to the next heal.
    /// </summary>
    private float currentHealTimeout;
    #endregion

    private void Awake()
    {
        // The hips must be a direct child of "Ragdoll"; the other bones are looked up by name
        // under it.
        Transform ragdollParent = transform.Find("Ragdoll");
        hipsRb = ragdollParent.Find("GDR:Hips").GetComponent<Rigidbody>();

        Transform head = Utility.FindChild(ragdollParent, "GDR:Head");
        headRb = head.GetComponent<Rigidbody>();
        headCollider = head.GetComponent<SphereCollider>();

        rightHand = Utility.FindChild(ragdollParent, "GDR:RightHand").GetComponent<HandController>();
        leftHand = Utility.FindChild(ragdollParent, "GDR:LeftHand").GetComponent<HandController>();
        rightLeg = Utility.FindChild(ragdollParent, "GDR:RightUpLeg").GetComponent<LegController>();
        leftLeg = Utility.FindChild(ragdollParent, "GDR:LeftUpLeg").GetComponent<LegController>();
        constantForces = transform.GetComponentsInChildren<ConstantForce>();

        animator = Utility.FindChild(transform, "Target").GetComponent<Animator>();
        rend = transform.Find("Body").GetComponent<Renderer>();

        // GetComponentsInChildren includes this object, so every body in the hierarchy gets its
        // drag values recorded.
        foreach (Rigidbody rb in transform.GetComponentsInChildren<Rigidbody>())
        {
            rigidbodies.Add(rb, (rb.drag, rb.angularDrag));
        }

        currentHealth = maxHealth;
        wakeupCooldown = 3f;
        playerController = GetComponent<PlayerController>();
    }

    private void Start()
    {
        // The int overload of Random.Range excludes its maximum, so each axis gets 0–89 degrees.
        hipsRb.MoveRotation(Quaternion.Euler(Random.Range(0, 90), Random.Range(0, 90), Random.Range(0, 90)));
        if (materialOverride != null)
        {
            rend.material = materialOverride;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // Wakeup
        if (IsKnockedOut)
        {
            wakeupCooldown -= Time.deltaTime;
            if (wakeupCooldown <= 0)
            {
                // Waking up always restores full health; an airborne body wakes when it lands.
                currentHealth = maxHealth;
                if (IsGrounded)
                {
                    SetActive(true);
                }
            }
        }
        // Healing
        if (IsActive)
        {
            // Healing only ticks while active, and only after a hit has started the timer. Once
            // health reaches max, the timer stays at or below zero until the next hit.
            if (currentHealTimeout > 0)
            {
                currentHealTimeout -= Time.deltaTime;
                if (currentHealTimeout <= 0 && currentHealth < maxHealth)
                {
                    currentHealth = Mathf.Min(currentHealth + healIntervalAmount, maxHealth);
                    currentHealTimeout = healIntervalTimeout;
                }
            }
        
        // Hands get automatic animations only while upright, so a fallen or lying body keeps
        // whatever hand state it had.
        if (IsStanding)
            {
                CheckAutoAnimations(leftHand, ref leftHandBuffer);
                CheckAutoAnimations(rightHand, ref rightHandBuffer);
            }
        }
    }

    /// <summary>
    /// Acts only on a hand with no running animation, so nothing started here ever interrupts a
    /// current animation. The order is: buffered request, held object's idle, block, raised arms
    /// (pre-lobby and ready), run, and idle. The buffer is passed by ref so clearing it clears the
    /// field.
    /// </summary>
    private void CheckAutoAnimations(HandController hand, ref HandAnimation buffer)
    {
        if (!hand.InAnimation)
        {
            if (buffer != null)
            {
                hand.StartAnimation(buffer);
                buffer = null;
            }
            else if (hand.IsHoldingObject && hand.HeldObject.idleAnimation != null)
            {
                hand.StartAnimation(hand.HeldObject.idleAnimation);
            }
            else if (isBlocking)
            {
                hand.StartAnimation(blockAnimation);
            }
            else if ((PlayerManager.Instance?.InPreLobby ?? false) && playerController != null && (playerController.PlayerData?.IsReady ?? false))
            {
                hand.StartAnimation(raiseArmsAnimation);
            }
            else if (isRunning)
            {
                hand.StartAnimation(runHandAnimation);
            }
            else
            {
                hand.StartAnimation(idleAnimation);
            }
        }
    }

    private void FixedUpdate()
    {
        bool grounded = false;
        // Any foot contact counts as standing; the head ray below can still veto it.
        IsStanding = leftLeg.IsGrounded || rightLeg.IsGrounded;
        
        // DEBUG
        Debug.DrawLine(rightLeg.Foot.position, rightLeg.Foot.position + Vector3.down * groundedCastRange);
        Debug.DrawLine(leftLeg.Foot.position, leftLeg.Foot.position + Vector3.down * groundedCastRange);
        Debug.DrawLine(hipsRb.position, hipsRb.position + Vector3.down * groundedCastRange * 3f);
        Debug.DrawLine(HeadCenter, HeadCenter + Vector3.down * standingCastRange, Color.blue);

        // Check if grounded
        if (IsStanding || Physics.Raycast(new Ray(hipsRb.position, Vector3.down), groundedCastRange * 3f, groundedCastLayer))
        {
            grounded = true;
            if (IsStanding)
            {
                // Check if standing is possible
                IsStanding = !Physics.Raycast(new Ray(HeadCenter, Vector3.down), standingCastRange, groundedCastLayer);
            }
        }
        // Switch states
        if (grounded != IsGrounded || (grounded && !IsActive))
        {
            if (grounded)
            {
                // A grounded body becomes active only once the knockout timer has expired and
                // health is above zero; IsGrounded is updated either way.
                if (wakeupCooldown <= 0 && currentHealth > 0)
                {
                    SetActive(true);
                }
            }
            else
            {
                // Leaving the ground always makes the body limp; landing is what restores it.
                SetActive(false);
            }
            IsGrounded = grounded;
        }

        // Movement
        if (IsActive)
        {
            // Update running state
            isRunning = !isSneaking && inputDir.magnitude > 0.9f;
            // Apply speed according to state
            var speed = isBlocking ? blockingWalkSpeed : (isSneaking ? sneakSpeed : runSpeed);
            // At full input with runSpeed 160 and a 0.02 step, this adds 3.2 to the hip velocity
            // each step, and the head gets a quarter of that (0.8).
            hipsRb.AddForce(inputDir * speed * Time.fixedDeltaTime, ForceMode.VelocityChange);
            headRb.AddForce(inputDir * speed / 4f * Time.fixedDeltaTime, ForceMode.VelocityChange);

            // Rotate
            if (inputDir.magnitude > 0.1)
            {
                // Turns at most rotateSpeed × step degrees toward the input, for example 350 ×
                // 0.02 = 7 degrees. Small inputs skip turning, because a near-zero vector gives
                // LookRotation no usable direction.
                hipsRb.MoveRotation(Quaternion.RotateTowards(hipsRb.rotation, Quaternion.LookRotation(inputDir, Vector3.up), rotateSpeed * Time.fixedDeltaTime));
            }

            //DEBUG: draw input direction
            Debug.DrawLine(hipsRb.position, hipsRb.position + inputDir, Color.red);
            Debug.DrawLine(hipsRb.position, hipsRb.position + hipsRb.transform.forward, Color.green);
        }

        // Update running animation
        Vector3 speedXZ = hipsRb.velocity;
        speedXZ.y = 0.0f;
        if (speedXZ.magnitude > runAnimationSpeedTreshold)
        {
            animator.SetFloat("Speed", 1);
        }
        else if (speedXZ.magnitude > walkAnimationSpeedTreshold)
        {
            animator.SetFloat("Speed", 0.5f);
        }
        else
        {
            animator.SetFloat("Speed", 0.0f);
        }
    }

    private void LateUpdate()
    {
        // Leg poses are driven only in active mode, so a limp body's legs stay purely physical.
        if (IsActive)
        {
            leftLeg.UpdatePose();
            rightLeg.UpdatePose();
        }
    }

    #region public methods
    private void SetActive(bool enabled)
    {
        IsActive = enabled;
        // Null checks skip ConstantForce components destroyed since Awake.
        foreach (ConstantForce cf in constantForces)
        {
            if (cf != null)
            {
                cf.enabled = enabled;
            }
        }

        foreach (KeyValuePair<Rigidbody, (float, float)> rb in rigidbodies)
        {
            if (enabled)
            {
                rb.Key.drag = rb.Value.Item1;
                rb.Key.angularDrag = rb.Value.Item2;
            }
            else
            {
                rb.Key.drag = 0.1f;
                rb.Key.angularDrag = 0.1f;
            }
        }

        leftLeg.EnableDrive(enabled);
        rightLeg.EnableDrive(enabled);

        // Going limp drops an empty or mid-grab hand but keeps a held object in hand; TakeHit
        // releases both hands regardless.
        if (!enabled)
        {
            if (!rightHand.IsHoldingObject)
            {
                rightHand.ReleaseGrab();
            }
            if (!leftHand.IsHoldingObject)
            {
                leftHand.ReleaseGrab();
            }
        }
        // While active, the hips cannot rotate from physics and turn only through MoveRotation in
        // FixedUpdate.
        hipsRb.constraints = enabled ? RigidbodyConstraints.FreezeRotation : RigidbodyConstraints.None;
    }

    /// <summary>
    /// Plays the hit sound every time, and returns true only for the hit that knocks the body out.
    /// With 100 health and damage 40, health goes 60, 20, then −20, so the third hit returns true.
    /// </summary>
    public bool TakeHit(int damage = 1)
    {
        PlaySound(hitSound);
        if (!IsKnockedOut)
        {
            currentHealth -= damage;
            currentHealTimeout = healIntervalTimeout;
            if (currentHealth <= 0)
            {
                SetActive(false);
                // In a minigame where knockouts kill, the player is marked dead and the wake timer
                // is left unchanged. Health stays at or below zero, so FixedUpdate never
                // reactivates the body.
                if ((StateManager.Instance.NextMinigame?.knockoutKills ?? false) && playerController != null)
                {
                    playerController.PlayerData.IsDead = true;
                }
                else
                {
                    wakeupCooldown = Random.Range(knockoutTimeRange.x, knockoutTimeRange.y);
                }
                rightHand.ReleaseGrab();
                leftHand.ReleaseGrab();
                PlaySound(knockoutSound);
                return true;
            }
        }
        return false;
    }
    private void ToggleActive()
    {
        // SetActive receives the flipped value, so constraints, drag and drives follow the new
        // state.
        IsActive = !IsActive;
        SetActive(IsActive);
    }

    public void Jump(bool pressed = true, HandAnimation jumpAnimation = null)
    {
        // Jumping needs both feet state and head clearance. The body goes limp first, so it flies
        // as a ragdoll, and FixedUpdate reactivates it on landing.
        if (pressed && IsGrounded && IsStanding)
        {
            SetActive(false);
            hipsRb.AddForce(new Vector3(0, jumpSpeed, 0));
            rightLeg.PlayFootParticles(false, 4);
            leftLeg.PlayFootParticles(false, 4);
            // Running hand animations end first so that both hands start the jump pose together.
            if (rightHand.InAnimation)
            {
                rightHand.EndAnimation(false);
            }
            if (leftHand.InAnimation)
            {
                leftHand.EndAnimation(false);
            }
            var anim = jumpAnimation ?? jumpHandAnimation;
            rightHand.StartAnimation(anim);
            leftHand.StartAnimation(anim);
            PlaySound(jumpSound);
        }
        else if (!pressed)
        {
            // On release, only the default jumpHandAnimation is ended; a custom animation passed
            // on press is left to run.
            if (rightHand.CurrentAnimation == jumpHandAnimation)
            {
                rightHand.EndAnimation(false);
            }
            if (leftHand.CurrentAnimation == jumpHandAnimation)
            {
                leftHand.EndAnimation(false);
            }
        }
    }

    public void Kill()
    {
        SetActive(false);
        // Zero health stops FixedUpdate from reactivating the body, because its grounded
        // activation requires health above zero.
        currentHealth = 0;
        playerController?.OnDeath();
    }

    public void Attack(bool left = false)
    {
        HandController hand = left ? leftHand : rightHand;
        // A held object replaces the punch with its own attack animation; if that is null, the
        // request does nothing.
        var anim = hand.IsHoldingObject ? hand.HeldObject.attackAnimation : punchAnimation;
        if (anim != null)
        {
            if (hand.InAnimation)
            {
                // A busy hand queues the attack, and CheckAutoAnimations starts it once the hand
                // is free.
                BufferAninmation(anim, left);
            }
            else
            {
                hand.StartAnimation(anim);
            }
        }
    }
    public void StartGrab(bool left = false)
    {
        HandController hand = left ? leftHand : rightHand;
        var anim = hand.IsHoldingObject ? hand.HeldObject.throwAnimation : grabAnimation;
        // A held object without a throw animation is simply dropped.
        if (anim == null && hand.IsHoldingObject)
        {
            hand.ReleaseGrab();
            return;
        }
        
        if (hand.InAnimation)
        {
            BufferAninmation(anim, left);
        }
        else
        {
            hand.StartAnimation(anim);
        }
        // A grab is started only on an empty hand; with a held object the animation alone handles
        // the throw.
        if (!hand.IsHoldingObject)
        {
            hand.StartGrab();
        }
    }
    public void StopGrab(bool left = false)
    {
        HandController hand = left ? leftHand : rightHand;
        // Letting go cancels only a grab that has not caught or started pulling anything, so a
        // caught object stays held.
        if (!hand.IsHoldingObject && !hand.IsPullingObject)
        {
            if (hand.CurrentAnimation == grabAnimation)
            {
                hand.EndAnimation(false);
            }
            hand.ReleaseGrab();
        }
    }

    public void SetInputDirection(Vector3 dir)
    {
        inputDir = dir;  
        // Longer vectors are cut to unit length and shorter ones are kept, so a partial stick
        // input still scales speed and stays under the running threshold.
        if (inputDir.magnitude > 1f)
        {
            inputDir.Normalize();
        }
    }

    public void SetSneaking(bool sneaking)
    {
        isSneaking = sneaking;
    }

    public void SetMaterial(Material material)
    {
        rend.material = material;
    }

    public void Teleport(Vector3 position, bool keepVelocity = false)
    {
        // Only the hips transform is moved directly; grabs are always released so that nothing is
        // dragged along.
        Hips.position = position;
        if (!keepVelocity)
        {
            SetAllVelocities(Vector3.zero);
        }
        rightHand.ReleaseGrab();
        leftHand.ReleaseGrab();
    }

    public void SetAllVelocities(Vector3 velocity)
    {
        foreach (var rb in rigidbodies)
        {
            rb.Key.velocity = velocity;
        }
    }

    public void IgnoreCollisions(Collider otherCollider, bool ignore = true)
    {
        foreach (var rb in rigidbodies)
        {
            // Only colliders on the same GameObject as each recorded Rigidbody are affected.
            Collider collider = rb.Key.GetComponent<Collider>();
            if (collider != null)
            {
                Physics.IgnoreCollision(collider, otherCollider, ignore);
            }
        }
    }

    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
    {
        // The force goes to the hips alone, and the rest of the body is pulled along by its
        // connection to them.
        hipsRb.AddForce(force, mode);
    }

    public Material GetMaterial()
    {
        return rend.material;
    }

    public void SetBlocking(bool blocking)
    {
        isBlocking = blocking;
        // Turning blocking on starts nothing here; Update gives the block pose to each hand once
        // it is idle.
        if (!isBlocking)
        {
            if (rightHand.CurrentAnimation == blockAnimation)
            {
                rightHand.EndAnimation(false);
            }
            if (leftHand.CurrentAnimation == blockAnimation)
            {
                leftHand.EndAnimation(false);
            }
        }
    }
    #endregion

    #region private methods
    /// <summary>
    /// isRunning is recomputed on each FixedUpdate while active; isSneaking and isBlocking come
    /// only from their setters.
    /// </summary>
    private bool isSneaking = false, isRunning = false, isBlocking = false;

    /// <summary>
    /// Keeps only the latest request per hand, overwriting any earlier one. If the current
    /// animation allows it, that animation ends now so the next Update starts the buffered one.
    /// Callers invoke this only when the hand is in an animation, so CurrentAnimation is set.
    /// </summary>
    private void BufferAninmation(HandAnimation animation, bool left = false)
    {
        if (left)
        {
            leftHandBuffer = animation;
            if (leftHand.CurrentAnimation.canBeCanceledByBuffer)
            {
                leftHand.EndAnimation(false);
            }
        }
        else
        {
            rightHandBuffer = animation;
            if (rightHand.CurrentAnimation.canBeCanceledByBuffer)
            {
                rightHand.EndAnimation(false);
            }
        }        
    }

    public void PlaySound(AudioSource source, float delay = 0)
    {
        source.Stop();
        // The delay in seconds becomes a sample count at 44100 per second, so 0.5 s gives 22050;
        // stopping first restarts a sound that is already playing.
        source.Play((ulong)(44100 * delay));
    }
    #endregion

    #region auto animation
    /// <summary>
    /// Filled by BufferAninmation and cleared when CheckAutoAnimations starts the stored animation.
    /// </summary>
    private HandAnimation leftHandBuffer, rightHandBuffer;
    #endregion

    /// <summary>
    /// May be null on bodies without a PlayerController; every use here checks for that.
    /// </summary>
    private PlayerController playerController;
}

[CreateAssetMenu(fileName = "Animation", menuName = "ScriptableObjects/HandAnimation", order = 5)]
public class HandAnimation : ScriptableObject
{
    /// <summary>
    /// Lets a buffered attack or grab request cut this animation short instead of waiting for it to
    /// finish.
    /// </summary>
    public bool canBeCanceledByBuffer = false;
    public List<HandAnimationPart> animationParts;
}

/// <summary>
/// Serializable so that the parts can be edited inline in a HandAnimation asset's list.
/// </summary>
[System.Serializable]
public class HandAnimationPart
{
    [Header("Position")]
    public Vector3 target;
    public bool invertLeftZ = false;
    public float duration;
    public Vector3 weaponTarget;
    public float speed = 150, weaponSpeed = 200;
    [Header("Appearance")]
    public bool fist = false;
    public bool trail = false;
    public bool charging = false;
    public float chargingParticleSpeed;
    public float chargingParticleLifetime, chargingParticleEmission;
    [Header("AutoTarget")]
    public bool autoTarget = false;
    public float ATTargetRange;
    public float ATDurationBonus;
    public float ATSpeedBonus;
    [Header("Grab")]
    public bool doGrab = false;
    public float grabStrength = 15000;
    public float objectGrabTreshold = 0.5f;
    [Header("Throw")]
    public bool releaseGrabAtEnd = false;
    public int projectileDamage;
    public float projectileKnockback;
    public Vector3 throwTowards;
    public float throwSpeed;
    [Header("Damage")]
    public bool doDamage = false;
    [Header("Knockback")]
    public bool doKnockback = false;
    public int damage = 40;
    public float knockback = 100;
    public float upKnockback = 1;
}
