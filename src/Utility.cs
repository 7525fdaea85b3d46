using UnityEngine;

/// <summary>
/// Hierarchy and tag lookups shared by the ragdoll, hand, leg, pickup and platform scripts.
/// </summary>
public static class Utility
{
    /// <summary>
    /// The transform itself or its nearest ancestor with the tag, else null.
    /// </summary>
    public static Transform FindParentByTag(Transform current, string tag)
    {
        for (; current != null; current = current.parent)
        {
            if (current.CompareTag(tag)) return current;
        }
        return null;
    }

    /// <summary>
    /// The first descendant with the name, searched depth first, else null.
    /// </summary>
    public static Transform FindChild(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.name == name) return child;
            Transform found = FindChild(child, name);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// The active object with the tag nearest to pos within range, other than ignore, else null.
    /// </summary>
    public static Transform FindClosestByTag(Vector3 pos, string tag, float range, Transform ignore)
    {
        Transform closest = null;
        float closestDistance = range;
        foreach (GameObject obj in GameObject.FindGameObjectsWithTag(tag))
        {
            float distance = Vector3.Distance(pos, obj.transform.position);
            if (obj.transform != ignore && distance <= closestDistance)
            {
                closest = obj.transform;
                closestDistance = distance;
            }
        }
        return closest;
    }

    public static void SpawnHitParticles(Vector3 point, Vector3 normal, ActiveRagdoll ragdoll, Material material)
    {
        Transform particles = Object.Instantiate(ragdoll.hitParticlePrefab, point, Quaternion.LookRotation(normal));
        particles.GetComponent<ParticleSystemRenderer>().material = material;
    }

    /// <summary>
    /// Rotates counter-clockwise by the given degrees.
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float radians = degrees * Mathf.Deg2Rad;
        float sin = Mathf.Sin(radians);
        float cos = Mathf.Cos(radians);
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }
}
