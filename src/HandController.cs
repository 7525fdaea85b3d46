/*
 * Moves one physics hand of an active ragdoll through a HandAnimation, which is a list of timed
 * parts. Update counts down each part's duration and advances to the next part, while FixedUpdate
 * pushes the hand, and any held PickupObject, toward targets given in hip space or toward an
 * auto-target found nearby. Collisions during a part either grab another ragdoll with a joint or
 * pass damage and knockback to HitRagdoll, which PickupObject also calls for weapon and projectile
 * hits. PickupObject pulls objects in and calls GrabObject when the pull ends; ReleaseGrab, throws
 * and EndAnimation undo that state. Finger poses swap between an open set and a fist set of local
 * rotations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HandController : MonoBehaviour
{
    public bool InAnimation // Is hand controlled by animation?
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Read only in Awake: the local rotations of this prefab's descendants, keyed by name, become
    /// the fist pose, so its child names must match the hand's own.
    /// </summary>
    public Transform fistPosePrefab;
    public float interactionRange;
    public bool isLeft;
    /// <summary>
    /// Point in the hand's local space used as the anchor of the object grab joint and as the spot
    /// a pulled object's grip is moved to; the gizmo draws it.
    /// </summary>
    public Vector3 grabObjectPosition;
    /// <summary>
    /// Seconds an object takes to travel into the hand; PickupObject reads it both to start the
    /// pull and to turn the time left into progress.
    /// </summary>
    public float grabObjectPullTime;
    
    public HandAnimation CurrentAnimation
    {
        get;
        private set;
    }
    
    /// <summary>
    /// Seconds left in the current part; Update counts it down, and UpdateTarget may add
    /// ATDurationBonus once per part.
    /// </summary>
    private float currentTimeout;
    /// <summary>
    /// Index of the part to start next, so while a part runs this sits one past it; the gizmo
    /// treats nextPartIdx - 1 as the running part.
    /// </summary>
    private int nextPartIdx;
    private HandAnimationPart currentPart;
    /// <summary>
    /// Hips-local target of the current part, already mirrored for a left hand;
    /// Ragdoll.Hips.TransformPoint turns it into a world point on each physics step.
    /// </summary>
    private Vector3 currentTarget;
    /// <summary>
    /// World-space point chosen by auto-targeting, or Vector3.zero when none was found; zero is the
    /// only "no target" marker the code checks.
    /// </summary>
    private Vector3 autoTargetPos;
    /// <summary>
    /// Same pair as currentTarget and autoTargetPos, but for the held object's force point instead
    /// of the hand.
    /// </summary>
    private Vector3 currentWeaponTarget;
    private Vector3 weaponAutoTargetPos;
    private bool extendedCurrentPart; // Did the current animation part extend duration due to autotarget?
    private bool isFist;
    private Rigidbody rb;
    private CapsuleCollider capsuleCollider;
    private float defaultColliderHeight;
    private const float fistColliderHeight = 0.15f;
    
    /// <summary>
    /// Both pose maps store local rotations by transform name, so a pose only reaches bones whose
    /// names appear in it.
    /// </summary>
    private Dictionary<string, Quaternion> defaultPose = new Dictionary<string, Quaternion>();
    private Dictionary<string, Quaternion> fistPose = new Dictionary<string, Quaternion>();
    
    private CharacterJoint grabJoint;
    private TrailRenderer trailRenderer;
    public bool IsHoldingObject
    {
        get;
        private set;
    }

    public bool IsPullingObject => pullingObject != null;

    private Rigidbody heldObjectRb;
    public PickupObject HeldObject
    {
        get;
        private set;
    }

    private PickupObject pullingObject; // Object that is being pulled towards the hand
    private ParticleSystem chargeParticles;

    /// <summary>
    /// Set by HitRagdoll and cleared by StartAnimation; once true, this animation deals no more
    /// damage or knockback and stops auto-targeting.
    /// </summary>
    private bool hasHitInCurrentAnimation;

    /// <summary>
    /// Set by StartGrab and cleared by ReleaseGrab; it lets OnCollisionEnter run while the part can
    /// neither damage nor knock back, so the hand can still grab a ragdoll.
    /// </summary>
    private bool isGrabbing;

    /// <summary>
    /// A part counts as damaging only if it allows damage, has damage above zero and nothing has
    /// been hit yet in this animation; CanDoKnockback works the same way, with either knockback
    /// value above zero.
    /// </summary>
    public bool CanDoDamage => !hasHitInCurrentAnimation && currentPart != null && currentPart.doDamage && currentPart.damage > 0;

    public bool CanDoKnockback => !hasHitInCurrentAnimation && currentPart != null && currentPart.doKnockback && (currentPart.knockback > 0 || currentPart.upKnockback > 0);

    public ActiveRagdoll Ragdoll
    {
        get;
        private set;
    }

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        
        AddPoseRecursive(transform, defaultPose); // Adds the current submitted pose as default
        AddPoseRecursive(fistPosePrefab, fistPose);

        // Needs an ancestor tagged "Player" that carries ActiveRagdoll; the hip transform, sounds
        // and effect materials all come from it.
        Ragdoll = Utility.FindParentByTag(transform, "Player").GetComponent<ActiveRagdoll>();
        capsuleCollider = GetComponent<CapsuleCollider>();
        // Remembered so SetFist can restore the open-hand collider height after using the fist
        // height.
        defaultColliderHeight = capsuleCollider.height;
        trailRenderer = GetComponent<TrailRenderer>();
        // The charge particle child is optional, so this field may stay null.
        chargeParticles = transform.Find("ChargeParticles")?.GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        // Parts whose timeout is not above zero are never advanced here; parts with zero duration
        // are already skipped inside NextAnimationPart.
        if (InAnimation && currentTimeout > 0)
        {
            currentTimeout -= Time.deltaTime;
            if (currentTimeout < 0)
            {
                // At the end of a part that releases its grab, the held object becomes a
                // projectile with the part's values before it is let go, so its next collision
                // still credits this hand.
                if (currentPart.releaseGrabAtEnd && HeldObject != null)
                {
                    HeldObject.EnableProjectile(currentPart.projectileDamage, currentPart.projectileKnockback, this);
                    var throwTowards = currentPart.throwTowards;
                    if (throwTowards != Vector3.zero)
                    {
                        if (isLeft)
                        {
                            // Throw targets are written for the right side; a left hand mirrors
                            // them across the hips' X axis but, unlike move targets, never flips
                            // Z.
                            throwTowards.x *= -1;
                        }
                        // Direction from the object's force point to the hip-space throw point,
                        // scaled to throwSpeed; with throwSpeed 12 the object gains 12 units per
                        // second in that direction at once, since VelocityChange ignores mass.
                        Vector3 force = (Ragdoll.Hips.TransformPoint(throwTowards) - HeldObject.WorldForcePosition).normalized * currentPart.throwSpeed;
                        heldObjectRb.AddForceAtPosition(force, HeldObject.WorldForcePosition, ForceMode.VelocityChange);
                    }
                    
                    Ragdoll.PlaySound(Ragdoll.throwSound);
                    ReleaseGrab();
                }

                // Runs whether or not anything was thrown, so a part always hands over to the next
                // one here.
                NextAnimationPart();
            }
        }
    }

    private void FixedUpdate()
    {
        if (InAnimation)
        {
            if (currentPart.target != Vector3.zero)
            {
                // While an object is held, the hand passes useAutoTarget false and only follows
                // its scripted target; auto-targeting then steers the object instead.
                AddForceTowardsTarget(rb, rb.position, ref currentTarget, ref autoTargetPos, currentPart.target, currentPart.speed, false, !IsHoldingObject);
            }

            if (IsHoldingObject && currentPart.weaponTarget != Vector3.zero)
            {
                // The held object is pushed at its force position rather than at its centre, so
                // the push also turns it.
                AddForceTowardsTarget(heldObjectRb, HeldObject.WorldForcePosition, ref currentWeaponTarget, ref weaponAutoTargetPos, currentPart.weaponTarget, currentPart.weaponSpeed, true);
            }
        }
    }

    private void AddForceTowardsTarget(Rigidbody rigidbody, Vector3 position, ref Vector3 targetRef, ref Vector3 autoTargetRef, Vector3 defaultTarget, float speed, bool atPosition = false, bool useAutoTarget = true)
    {
        UpdateTarget(position, ref targetRef, ref autoTargetRef, defaultTarget, useAutoTarget); // Update current target for this frame
        Vector3 force;
        // If there is an autotarget, use it to direct the hand move force.
        if (currentPart.autoTarget && autoTargetRef != Vector3.zero)
        {
            Vector3 dir = autoTargetRef - position;
            // Auto-target points are world positions, so no hip transform is applied; speed 40
            // with ATSpeedBonus 10 gives a force of length 50 toward the target.
            force = dir.normalized * (speed + currentPart.ATSpeedBonus);
        }
        else // Otherwise, use the default target
        {
            // Calculate the direction towards the submitted target.
            // This direction will modify the wiggle force in that direction.
            force = (Ragdoll.Hips.TransformPoint(targetRef) - position).normalized * speed;
        }
        // Add the force to the hand
        if (atPosition)
        {
            // The force is scaled by the step length and applied as VelocityChange: with force
            // length 50 and fixedDeltaTime 0.02, the body gains 1 unit per second toward the
            // target on each physics step, whatever its mass.
            rigidbody.AddForceAtPosition(force * Time.fixedDeltaTime, position, ForceMode.VelocityChange);
        }
        else
        {
            rigidbody.AddForce(force * Time.fixedDeltaTime, ForceMode.VelocityChange);
        }
    }

    public void StartAnimation(HandAnimation animation)
    {
        CurrentAnimation = animation;
        hasHitInCurrentAnimation = false;
        nextPartIdx = 0;
        // Only the hand's auto-target is cleared here; weaponAutoTargetPos is left for
        // UpdateTarget to overwrite.
        autoTargetPos = Vector3.zero;
        InAnimation = true; // While this loop is true, the FixedUpdate will move the hand towards its target.
        currentPart = null;
        pullingObject = null;
        // With a null animation, or one with no parts, this call ends the animation at once, so
        // InAnimation is false again on return.
        NextAnimationPart(); // Start the first animation.
    }

    /// <summary>
    /// Can be called to manually break from the animation
    /// </summary>
    public void EndAnimation(bool stayFist = false)
    {
        if (InAnimation)
        {
            // Zeroing the timeout keeps Update from advancing the parts of an animation that was
            // broken off.
            currentTimeout = 0;
            InAnimation = false;
            trailRenderer.enabled = false;

            // stayFist keeps the fist after a grab; without it the hand opens, unless an object is
            // held, in which case SetFist refuses to open it.
            if (!stayFist)
            {
                SetFist(false);
            }

            if (chargeParticles != null)
            {
                chargeParticles.Stop();
            }
        }
    }
    
    // Goes to the next animation and sets the timeout to it. If all animations have been played, it returns to the idle animation.
    private void NextAnimationPart()
    {
        if (CurrentAnimation != null && nextPartIdx < CurrentAnimation.animationParts.Count) // Don't do animation if there is no animation selected.
        {
            HandAnimationPart part = CurrentAnimation.animationParts[nextPartIdx];
            currentPart = part;
            currentTimeout = part.duration;
            SetFist(part.fist);
            trailRenderer.enabled = part.trail;
            extendedCurrentPart = false;

            // Charging parts start the charge particles; any other part stops them.
            if (part.charging)
            {
                // ParticleSystem modules are handles that write straight into the particle system,
                // so setting fields on these locals changes the live effect.
                var main = chargeParticles.main;
                var emission = chargeParticles.emission;
                // A zero value means "leave as is", so settings from an earlier part stay in force
                // until a later part sets its own.
                if (part.chargingParticleSpeed != 0)
                {
                    main.startSpeed = part.chargingParticleSpeed;
                }
                if (part.chargingParticleLifetime != 0)
                {
                    main.startLifetime = part.chargingParticleLifetime;
                }
                if (part.chargingParticleEmission != 0)
                {
                    emission.rateOverTime = part.chargingParticleEmission;
                }

                chargeParticles?.Play();
            }
            else
            {
                chargeParticles?.Stop();
            }
            
            // The index advances before the recursive call below, so a chain of zero-length parts
            // moves one part per call; for example, durations 0, 0 and 0.4 start the third part
            // within this one call.
            nextPartIdx++;
            
            if (currentTimeout == 0f) // Go to next animation part right away if the duration is 0
            {
                NextAnimationPart();
            }
        }
        else
        {
            EndAnimation();
        }
    }

    private void OnDrawGizmos()
    {
        // Editor drawing only: a small sphere at the grab point and, while animating, the parts'
        // targets as seen from the current hips.
        Gizmos.DrawWireSphere(transform.TransformPoint(grabObjectPosition), 0.03f);
        if (InAnimation)
        {
            var cubeSize = Vector3.one * 0.1f;

            var hips = Ragdoll.Hips;
            Vector3 handTarget = Vector3.zero;
            int idx = 0;
            var weaponTarget = Vector3.zero;
            var prevPos = Vector3.zero;
            var weaponPrevPos = Vector3.zero;
            // Parts with a zero hand target are not drawn, and their weapon target is skipped with
            // them.
            foreach (HandAnimationPart part in CurrentAnimation.animationParts)
            {
                if (part.target != Vector3.zero)
                {
                    handTarget = part.target;
                    weaponTarget = part.weaponTarget;
                    if (isLeft)
                    {
                        handTarget.x *= -1;
                        weaponTarget.x *= -1;
                        if (part.invertLeftZ)
                        {
                            handTarget.z *= -1;
                            weaponTarget.z *= -1;
                        }
                    }
                    var worldHandTarget = hips.TransformPoint(handTarget);
                    
                    var worldWeaponTarget = hips.TransformPoint(weaponTarget);
                    // Parts not yet started get solid cubes; the running part and earlier ones get
                    // wire cubes, because nextPartIdx already points past the running part.
                    if (idx >= nextPartIdx)
                    {
                        Gizmos.DrawCube(worldHandTarget, cubeSize);
                    }
                    else
                    {
                        Gizmos.DrawWireCube(worldHandTarget, cubeSize);
                    }
                    
                    if (prevPos != Vector3.zero)
                    {
                        Gizmos.DrawLine(prevPos, worldHandTarget);
                        prevPos = worldHandTarget;
                    }

                    
                    
                    if (weaponTarget != Vector3.zero)
                    {
                        if (idx >= nextPartIdx)
                        {
                            Gizmos.DrawCube(worldWeaponTarget, cubeSize);
                        }
                        else
                        {
                            Gizmos.DrawWireCube(worldWeaponTarget, cubeSize);
                        }

                        if (weaponPrevPos != Vector3.zero)
                        {
                            Gizmos.DrawLine(weaponPrevPos, worldWeaponTarget);
                        }
                        weaponPrevPos = worldWeaponTarget;
                    }

                    // Only the running part shows its auto-target search sphere and its chosen
                    // point.
                    if (idx == nextPartIdx - 1 && part.autoTarget)
                    {
                        if (IsHoldingObject)
                        {
                            Gizmos.DrawWireSphere(HeldObject.WorldForcePosition, part.ATTargetRange);
                            if (weaponAutoTargetPos != Vector3.zero)
                            {
                                Gizmos.DrawWireCube(weaponAutoTargetPos, cubeSize * 4);
                                Debug.DrawLine(worldWeaponTarget, weaponAutoTargetPos, Color.red);
                                // Drawing stops here once an auto-target is shown, so later parts
                                // are left out of the gizmo.
                                return;
                            }
                        }
                        else
                        {
                            Gizmos.DrawWireSphere(transform.position, part.ATTargetRange);
                            if (autoTargetPos != Vector3.zero)
                            {
                                Gizmos.DrawWireCube(autoTargetPos, cubeSize * 4);
                                Debug.DrawLine(worldHandTarget, autoTargetPos, Color.red);
                                return;
                            }
                        }
                    }

                    var throwTowards = part.throwTowards;
                    if (throwTowards != Vector3.zero)
                    {
                        if (isLeft)
                        {
                            throwTowards.x *= -1;
                        }
                        Gizmos.DrawSphere(hips.TransformPoint(throwTowards), 0.2f);
                    }
                    
                    prevPos = worldHandTarget;
                }
                
                idx++;
            }
        }
    }

    /// <summary>
    /// Recursively adds the transforms to the current description of the pose of the hand.
    /// </summary>
    private void AddPoseRecursive(Transform current, Dictionary<string, Quaternion> dict, bool first = true)
    {
        // The root is skipped, so only descendants enter the pose; this lets the fist prefab and
        // the live hand differ at the root.
        if (!first)
        {
            // Dictionary.Add throws on a repeated key, so two descendants that share a name stop
            // the pose capture.
            dict.Add(current.name, current.localRotation);
        }

        foreach (Transform child in current)
        {
            AddPoseRecursive(child, dict, false);
        }
    }
    
    /// <summary>
    /// Recursively sets the local rotation of the hand to the submitted pose.
    /// </summary>
    /// <param name="current">The submitted hand transform.</param>
    /// <param name="dict">Pose dictionary.</param>
    /// <param name="first">First recursive object called.</param>
    void SetPoseRecursive(Transform current, Dictionary<string, Quaternion> dict, bool first = true)
    {
        if (!first)
        {
            // Bones missing from the pose keep their current rotation.
            if (dict.TryGetValue(current.name, out Quaternion poseValue))
            {
                // Update the transform to that of the submitted object.
                current.localRotation = poseValue;
            }
        }

        foreach (Transform child in current)
        {
            SetPoseRecursive(child, dict, false);
        }
    }
    
    /// <summary>
    /// Updates the hand mesh
    /// </summary>
    private void SetFist(bool fist)
    {
        // An open hand is refused while an object is held; ReleaseGrab clears IsHoldingObject
        // first so that its own SetFist(false) goes through.
        if (!fist && IsHoldingObject)
        {
            return;
        }
        
        // The pose is only reapplied when the state changes, so calling this for every part does
        // nothing when the pose already matches.
        if (fist != isFist)
        {
            isFist = fist;
            SetPoseRecursive(transform, fist ? fistPose : defaultPose);
            // The fist also shortens the capsule collider to 0.15.
            capsuleCollider.height = fist ? fistColliderHeight : defaultColliderHeight;
        }
    }

    /// <summary>
    /// Updates targeting animation.
    /// </summary>
    /// <param name="pos">Current position of the moving body.</param>
    private void UpdateTarget(Vector3 pos, ref Vector3 targetRef, ref Vector3 autoTargetRef, Vector3 defaultTarget, bool useAutoTarget = true)
    {
        // Auto-targeting runs only for calls that allow it, only before the first hit of the
        // animation and only for parts that ask for it; otherwise control falls through to the
        // scripted target.
        if (useAutoTarget && !hasHitInCurrentAnimation && currentPart.autoTarget)
        {
            var hit = false;
            // The search covers the part's ATTargetRange; a ragdoll found there gives its head
            // centre as the goal.
            var target = Utility.FindClosestByTag(pos, "Player", currentPart.ATTargetRange, Ragdoll.transform);
            if (target != null)
            {
                ActiveRagdoll ragdoll = target.GetComponent<ActiveRagdoll>();
                autoTargetRef = ragdoll.HeadCenter;
                hit = true;
            }

            // When the part may grab and nothing is held, a free pickup object in range replaces
            // the ragdoll as the goal.
            if (!IsHoldingObject && currentPart.doGrab)
            {
                target = Utility.FindClosestByTag(pos, "PickupObject", currentPart.ATTargetRange, Ragdoll.transform);
                if (target != null)
                {
                    PickupObject obj = target.GetComponent<PickupObject>();
                    if (!obj.IsPickedUp)
                    {
                        autoTargetRef = target.position;
                        hit = true;
                        // This check reads autoTargetPos directly; it equals autoTargetRef because
                        // the grab branch can only run in the hand's own call, where autoTargetPos
                        // is passed by reference. The object starts flying to the hand once the
                        // hand comes within objectGrabTreshold of it.
                        if (pullingObject == null && Vector3.Distance(pos, autoTargetPos) < currentPart.objectGrabTreshold)
                        {
                            // Pull object
                            obj.StartPullTowards(this);
                            pullingObject = obj;
                            // Collisions between the pulled object and this ragdoll are switched
                            // off; ReleaseGrab switches them back on 0.7 s after a drop.
                            Ragdoll.IgnoreCollisions(obj.GetComponent<Collider>(), true);
                        }
                    }
                }
            }

            if (hit)
            {
                // The part's duration grows by ATDurationBonus only on the first step a target is
                // found; for example, a 0.3 s part with a 0.2 bonus runs at most 0.5 s.
                if (!extendedCurrentPart)
                {
                    extendedCurrentPart = true;
                    currentTimeout += currentPart.ATDurationBonus;
                }
                
                // Returning early leaves targetRef at its last scripted value.
                return;
            }
        }
        
        // With no auto-target, the scripted target is mirrored for a left hand: X always, and Z as
        // well when the part sets invertLeftZ.
        autoTargetRef = Vector3.zero;
        targetRef = defaultTarget;
        if (isLeft)
        {
            targetRef.x *= -1;
            if (currentPart.invertLeftZ)
            {
                targetRef.z *= -1;
            }
        }
    }

    public void GrabObject(Transform obj)
    {
        PickupObject pickupObject = obj.GetComponent<PickupObject>();

        // We don't want to pick up another object when we're already picking up one,
        // because then the reference would be lost, causing a never ending ragdoll bug.
        // As you can see the second condition also prevents that, but that's on the object side.
        if (grabJoint == null && pickupObject != null && !pickupObject.IsPickedUp)
        {
            HeldObject = pickupObject;
            heldObjectRb = HeldObject.transform.GetComponent<Rigidbody>();
            pullingObject = null;

            pickupObject.IsPickedUp = true;
            grabJoint = gameObject.AddComponent<CharacterJoint>();
            grabJoint.enableCollision = false;
            grabJoint.enablePreprocessing = false;
            // The anchor is in the hand's local space, so the joint holds the object at
            // grabObjectPosition.
            grabJoint.anchor = grabObjectPosition;
            grabJoint.enableProjection = true;
            grabJoint.connectedBody = heldObjectRb;
            grabJoint.massScale = 0.5f;
            IsHoldingObject = true;
            SetFist(true);
            // The animation ends but the fist stays, and the held state set above keeps SetFist
            // from opening the hand later.
            EndAnimation(true);
            Ragdoll.PlaySound(Ragdoll.grabSound);
        }
    }

    public void StartGrab()
    {
        // Starting a grab first drops anything still held.
        if (IsHoldingObject)
        {
            ReleaseGrab();
        }
        isGrabbing = true;
    }
    
    public void ReleaseGrab()
    {
        if (grabJoint != null)
        {
            // Unity removes the component at the end of the frame.
            Destroy(grabJoint);
        }

        if (HeldObject != null)
        {
            HeldObject.Drop();
            // Collisions with this ragdoll come back 0.7 s after the drop, which lets a thrown
            // object clear the body first.
            StartCoroutine(EnableObjectCollisions(HeldObject.transform, 0.7f));
            HeldObject = null;
        }

        if (pullingObject != null)
        {
            pullingObject.StopPull();
            pullingObject = null;
        }
        isGrabbing = false;
        // This is cleared before SetFist(false); in the other order, SetFist would refuse to open
        // the hand.
        IsHoldingObject = false;
        SetFist(false);
    }

    private System.Collections.IEnumerator EnableObjectCollisions(Transform obj, float after)
    {
        yield return new WaitForSeconds(after);

        // In Unity a destroyed object compares equal to null, so nothing is restored for it.
        if (obj != null)
        {
            Ragdoll.IgnoreCollisions(obj.GetComponent<Collider>(), false);
        }
    }

    private void GrabRagdoll(Rigidbody ragdollRb, Vector3 point)
    {
        grabJoint = gameObject.AddComponent<CharacterJoint>();
        // The joint anchor is the world contact point turned into hand-local space, so the other
        // ragdoll is held where it was touched.
        grabJoint.anchor = transform.InverseTransformPoint(point);
        grabJoint.connectedBody = ragdollRb;
        grabJoint.enableCollision = false;
        grabJoint.enablePreprocessing = false;
        grabJoint.enableProjection = true;
        // The joint breaks once a force above the part's grabStrength acts on it; IsHoldingObject
        // and HeldObject stay unset for a ragdoll grab.
        grabJoint.breakForce = currentPart.grabStrength;
        if (pullingObject != null)
        {
            pullingObject.StopPull();
            Ragdoll.IgnoreCollisions(pullingObject.GetComponent<Collider>(), false);
            pullingObject = null;
        }
        SetFist(true);
        EndAnimation(true);
        Ragdoll.PlaySound(Ragdoll.grabSound);
    }

    /// <summary>
    /// Does the math needed to apply damage and knockback to a ragdoll the hand has hit, and spawns a hit effect.
    /// </summary>
    /// <param name="ragdollTransform">Transform of ragdoll player object</param>
    /// <param name="forceDir">Direction of the force that acts on the ragdoll when hit.</param>
    /// <param name="hitpoint">The position where the hit will appear.</param>
    /// <param name="hitNormal">For adding extra force.</param>
    public void HitRagdollMultiplied(Transform ragdollTransform, Vector3 forceDir, Vector3 hitpoint, Vector3 hitNormal, float damageMultiplier, float knockbackMultiplier)
    {
        // The product is truncated to int: damage 7 with multiplier 1.5 gives 10. A product of 0
        // counts as no override in HitRagdoll, so it falls back to the part's own damage if the
        // part allows damage.
        HitRagdoll(ragdollTransform, forceDir, hitpoint, hitNormal, (int)(currentPart.damage * damageMultiplier), currentPart.knockback * knockbackMultiplier);
    }

    public void HitRagdoll(Transform ragdollTransform, Vector3 forceDir, Vector3 hitpoint, Vector3 hitNormal, int damageOverride = 0, float knockbackOverride = 0)
    {
        ActiveRagdoll ragdoll = ragdollTransform.GetComponent<ActiveRagdoll>();
        // Zero means "no override"; any other value also turns damage or knockback on even when
        // the current part does not allow it.
        bool hasDamageOverride = damageOverride != 0;
        bool hasKnockbackOverride = knockbackOverride != 0;

        // Ragdolls on the NPC layer are flagged as hit and take on the attacker's material.
        if (ragdollTransform.gameObject.layer == LayerMask.NameToLayer("NPC"))
        {
            ragdoll.GotHit = true;
            ragdoll.SetMaterial(Ragdoll.GetMaterial());
        }
        
        bool knockout = false;
        // DAMAGE
        if (currentPart.doDamage | hasDamageOverride) // Check whether you're allowed to do damage.
        {
            // The result of TakeHit picks the knockout effect or the punch effect below.
            knockout = ragdoll.TakeHit(hasDamageOverride ? damageOverride : currentPart.damage);
        }
        
        // KNOCKBACK
        if (currentPart.doKnockback | hasKnockbackOverride)
        {
            // Upward knockback is added to the unit direction before scaling: direction (1,0,0),
            // upKnockback 0.5 and knockback 10 give a velocity change of (10, 5, 0).
            forceDir = forceDir.normalized + Vector3.up * currentPart.upKnockback;
            ragdoll.AddForce(forceDir * (hasKnockbackOverride ? knockbackOverride : currentPart.knockback), ForceMode.VelocityChange);
        }
        
        // Particle effect
        Material mat = knockout ? Ragdoll.knockoutEffectMaterial : Ragdoll.punchEffectMaterial;
        Utility.SpawnHitParticles(hitpoint, hitNormal, Ragdoll, mat);

        hasHitInCurrentAnimation = true; // Prevents you from hitting multiple times in the same animation.
    }
    
    // When the hand hits a rigidbody with a collider, do damage/knockback and spawn hit effect
    void OnCollisionEnter(Collision coll)
    {
        // Outside an animation the hand hits nothing; isGrabbing lets a grab-only part still react
        // to touches.
        if (InAnimation && (CanDoDamage || CanDoKnockback || isGrabbing))
        {
            Transform rootTransform = Utility.FindParentByTag(coll.transform, "Player");
            
            // Check whether it is a ragdoll hand or
            // does not hit yourself
            if (rootTransform != null && rootTransform.GetComponent<ActiveRagdoll>() != Ragdoll)
            {
                // Only the first contact point is used, both for the grab anchor and for the hit
                // effect.
                Vector3 point = coll.contacts[0].point;

                // A grab wins over a hit when the part allows grabbing and no joint exists yet.
                if (grabJoint == null && currentPart.doGrab && isGrabbing)
                {
                    GrabRagdoll(coll.rigidbody, point);
                    return;
                }
                
                if (!hasHitInCurrentAnimation)
                {
                    if (CanDoDamage || CanDoKnockback)
                    {
                        // The hand's own velocity gives the knockback direction.
                        HitRagdoll(rootTransform, rb.velocity, point, coll.contacts[0].normal);
                    }
                }
            }
        }
    }
}
