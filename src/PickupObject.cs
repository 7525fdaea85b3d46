/*
 * An object that a hand can pull in, hold, swing and throw. A HandController starts a pull with
 * StartPullTowards; Update then moves the body toward the hand's grab point over the hand's pull
 * time with gravity and its collider off, and FinishPull makes the hand grab it. While held, it
 * deals damage through the holding hand's current part; after EnableProjectile, it deals its
 * stored throw damage until it hits another ragdoll or a LevelObject-layer object.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PickupObject : MonoBehaviour
{
    [Header("HandInfo")]
    public Vector3 handRotation;
    /// <summary>
    /// Local point that ends up at the hand's grab position.
    /// </summary>
    public Vector3 gripPosition;
    public bool showGripGizmo;
    /// <summary>
    /// Local point where holding hands push the object and where its swing speed is measured for
    /// hits.
    /// </summary>
    public Vector3 forcePosition;
    public bool showForceGizmo;

    [Header("Animations")]
    public HandAnimation idleAnimation;
    public HandAnimation attackAnimation;
    public HandAnimation throwAnimation;

    [Header("Multipliers")]
    public float damageMultiplier = 1;
    public float knockbackMultiplier = 1;

    public bool IsPickedUp
    {
        get;
        set;
    }

    public Vector3 WorldGripPosition => transform.TransformPoint(gripPosition);
    public Vector3 WorldForcePosition => transform.TransformPoint(forcePosition);

    private Rigidbody rb;
    /// <summary>
    /// The hand pulling this object; currentHand is the hand holding it once the pull is done.
    /// </summary>
    private HandController pullTowards;
    private HandController currentHand;
    private float pullTimeLeft;
    private Vector3 pullStartPosition;
    private Quaternion pullStartRotation;
    private Vector3 targetPosition;
    private Quaternion targetRotation;
    protected Collider thisCollider;
    protected Renderer thisRenderer;
    /// <summary>
    /// Set when the object is thrown; hits then use the stored projectile values and credit
    /// projectileOwner.
    /// </summary>
    protected bool isProjectile;
    protected HandController projectileOwner;
    private int projectileDamage;
    private float projectileKnockback;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        thisCollider = GetComponent<Collider>();
        thisRenderer = GetComponent<Renderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (pullTimeLeft > 0 && pullTowards != null)
        {
            pullTimeLeft -= Time.deltaTime;
            // Pull progress t goes from 0 to 1; with pullTime 0.5 and 0.2 s left, t is 0.6. The
            // frame that ends the pull sets the targets too, and the lerps hold t at 1.
            float t = 1 - (pullTimeLeft / pullTowards.grabObjectPullTime);
            // Targets are recomputed every frame, so the object follows a hand that moves during
            // the pull.
            targetRotation = pullTowards.transform.rotation * Quaternion.Euler(handRotation);
            rb.MoveRotation(Quaternion.Slerp(pullStartRotation, targetRotation, t));
            
            // Places the object so its world grip point lands on the hand's grab point, by taking
            // the grip's offset from the object origin off the hand point.
            targetPosition = pullTowards.transform.TransformPoint(pullTowards.grabObjectPosition) - (WorldGripPosition - transform.position);
            rb.MovePosition(Vector3.Lerp(pullStartPosition, targetPosition, t));
            if (pullTimeLeft <= 0)
            {
                FinishPull();
            }
        }
    }

    public void StartPullTowards(HandController hand)
    {
        // An object already marked as picked up ignores the request.
        if (!IsPickedUp)
        {
            pullTowards = hand;
            pullTimeLeft = hand.grabObjectPullTime;
            pullStartPosition = transform.position;
            pullStartRotation = transform.rotation;
            rb.useGravity = false;
            // Gravity and the collider stay off for the whole pull and come back in StopPull or
            // FinishPull.
            thisCollider.enabled = false;
        }
    }

    public void StopPull()
    {
        pullTowards = null;
        rb.useGravity = true;
        thisCollider.enabled = true;
        IsPickedUp = false;
    }

    private void FinishPull()
    {
        rb.useGravity = true;
        // GrabObject runs before IsPickedUp is set, because it turns away objects already marked
        // as picked up.
        pullTowards.GrabObject(transform);
        currentHand = pullTowards;
        pullTowards = null;
        thisCollider.enabled = true;
        IsPickedUp = true;
        // Snaps the object to the final pose after the grab so no lerp remainder is left.
        rb.MoveRotation(targetRotation);
        rb.MovePosition(targetPosition);
    }

    public void Drop()
    {
        IsPickedUp = false;
        currentHand = null;
    }

    public void EnableProjectile(int damage, float knockback, HandController owner)
    {
        projectileDamage = damage;
        projectileKnockback = knockback;
        projectileOwner = owner;
        isProjectile = true;
    }
    
    private void OnDrawGizmos()
    {
        if (showGripGizmo)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.TransformPoint(gripPosition), 0.05f);
        }
        if (showForceGizmo)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.TransformPoint(forcePosition), 0.05f);
        }
    }

    // When the object hits a rigidbody with a collider, do damage/knockback and spawn hit effect
    protected virtual void OnCollisionEnter(Collision coll)
    {
        // Hitting a LevelObject-layer object ends projectile mode before damage is checked.
        if (isProjectile && coll.gameObject.layer == LayerMask.NameToLayer("LevelObject"))
        {
            isProjectile = false;
        }

        // A held object only hits while the holding hand's part can still damage or knock back.
        if (isProjectile || (currentHand != null && (currentHand.CanDoDamage || currentHand.CanDoKnockback)))
        {
            Transform rootTransform = Utility.FindParentByTag(coll.transform, "Player");
            if (rootTransform != null)
            {
                ActiveRagdoll ragdoll = rootTransform.GetComponent<ActiveRagdoll>();
                // The thrower's or holder's own ragdoll is never hit.
                HandController hittingHand = isProjectile ? projectileOwner : currentHand;
                if (ragdoll != hittingHand.Ragdoll)
                {
                    if (isProjectile)
                    {
                        // Stored throw damage is scaled and truncated, so 8 × 1.5 gives 12; a
                        // single hit ends projectile mode.
                        hittingHand.HitRagdoll(rootTransform, rb.velocity, coll.contacts[0].point, coll.contacts[0].normal, (int)(projectileDamage * damageMultiplier), projectileKnockback * knockbackMultiplier);
                        isProjectile = false;
                    }
                    else
                    {
                        // Swing hits use the velocity at the force point and the current part's
                        // values, scaled by this object's multipliers.
                        hittingHand.HitRagdollMultiplied(rootTransform, rb.GetPointVelocity(WorldForcePosition), coll.contacts[0].point, coll.contacts[0].normal, damageMultiplier, knockbackMultiplier);
                    }
                }
            }
        }
    }
}
