/*
 * Drives the leg joints of an active ragdoll so they copy the bone rotations of a separate
 * animated "Target" character found under the same Player root. Awake pairs each ConfigurableJoint
 * with the target bone of the same name, UpdatePose copies rotations while the drive is enabled,
 * and EnableDrive stiffens or slackens the joints' slerp springs. The class also reports ground
 * contact with a downward ray from the foot and plays foot dust particles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LegController : MonoBehaviour
{
    // We chose to use raycasts instead of a grounded detection button.
    public bool IsGrounded =>
        Physics.Raycast(new Ray(Foot.position, Vector3.down), ragdoll.groundedCastRange, ragdoll.groundedCastLayer);

    public Transform Foot // Foot position for ground detection.
    {
        get;
        private set;
    }

    private ActiveRagdoll ragdoll;
    
    /// <summary>
    /// Keyed by target bone; each value holds the matching physics joint and the inverse of the
    /// bone's starting local rotation, so later rotations are measured relative to the start pose.
    /// </summary>
    private Dictionary<Transform, (ConfigurableJoint, Quaternion)> animationData = new Dictionary<Transform, (ConfigurableJoint, Quaternion)>();
    private ParticleSystem footParticles;
    private ParticleSystemRenderer footParticlesRenderer;
    private bool driveEnabled;
    private Transform targetCharacter;
    
    void Awake()
    {
        Transform root = Utility.FindParentByTag(transform, "Player");
        ragdoll = root.GetComponent<ActiveRagdoll>();
        // Target bones are looked up by name under this child, so bone names must match between
        // the two rigs.
        targetCharacter = Utility.FindChild(root, "Target");
        RegisterJoints(transform);
        Transform particles = Utility.FindChild(transform, "FootParticles");
        footParticles = particles.GetComponent<ParticleSystem>();
        footParticlesRenderer = particles.GetComponent<ParticleSystemRenderer>();
        // The object name picks the foot bone: names containing "Right" use the right foot, and
        // all others use the left.
        Foot = Utility.FindChild(transform, transform.name.Contains("Right") ? "GDR:RightFoot" : "GDR:LeftFoot");
    }

    // Generates a dictionary that has the joints and animations linked.
    private void RegisterJoints(Transform current)
    {
        var configurableJoint = current.GetComponent<ConfigurableJoint>();
        if (configurableJoint != null)
        {
            Transform correspondingTarget = Utility.FindChild(targetCharacter, current.name);
            // Dictionary.Add throws if two joints map to the same target bone.
            animationData.Add(correspondingTarget, (configurableJoint, Quaternion.Inverse(correspondingTarget.localRotation)));
        }
        foreach (Transform child in current)
        {
            RegisterJoints(child);
        }
    }

    public void UpdatePose()
    {
        // While the drive is off, no target rotations are written.
        if (driveEnabled)
        {
            foreach (var kvPair in animationData)
            {
                var matchingTarget = kvPair.Key;
                var jointData = kvPair.Value;
                ConfigurableJoint joint = jointData.Item1;
                Quaternion targetInitialRotation = jointData.Item2;

                // The sign depends on the bone name: "LeftUpLeg" contains both words and
                // "RightLeg" contains neither, so both get the inverse rotation, while
                // "RightUpLeg" and "LeftLeg" take it as is.
                if (matchingTarget.name.Contains("Left") == matchingTarget.name.Contains("Up"))
                {
                    joint.targetRotation = Quaternion.Inverse(matchingTarget.localRotation * targetInitialRotation);
                }
                else
                {
                    joint.targetRotation = matchingTarget.localRotation * targetInitialRotation;
                }
            }
        }
    }
    
    public void EnableDrive(bool enabled)
    {
        driveEnabled = enabled;
        foreach (var kvPair in animationData)
        {
            ConfigurableJoint configurableJoint = kvPair.Value.Item1;
            JointDrive jointDrive = configurableJoint.slerpDrive;
            // JointDrive is a struct, so it is copied, changed and written back; a spring of 0
            // leaves the leg limp.
            jointDrive.positionSpring = enabled ? ragdoll.legStrength : 0;
            configurableJoint.slerpDrive = jointDrive;
        }
    }

    public void PlayFootParticles(bool inverted = false, int amount = 7)
    {
        var eulerAngles = footParticles.transform.rotation.eulerAngles;
        // Only the yaw is set, to +90 or -90 degrees, and the other angles are kept.
        eulerAngles.y = inverted ? -90 : 90;
        footParticles.transform.rotation = Quaternion.Euler(eulerAngles);
        var main = footParticles.main;
        // amount caps the number of live particles, and the time is rewound so each call replays
        // the effect from the start.
        main.maxParticles = amount;
        footParticles.time = 0;
        footParticles.Play();
    }
}
