/*
 * Spawns prefabs at random points inside a box centred on this object, one per cooldown drawn from
 * cooldownRange, after an initial delay. Each spawn picks a prefab by weighted choice and is
 * parented to this object. It may also get a random rotation, palette colour and scale. Spawning
 * stops once limit objects exist, unless limit is zero or less.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class RandomSpawner : MonoBehaviour
{
    public Vector3 size;
    public Vector2 cooldownRange;
    public float startAfter = 5;
    private float currentCooldown;

    public List<Transform> prefabs;
    /// <summary>
    /// Weights matched to prefabs by index; an empty list means a uniform choice.
    /// </summary>
    public List<int> frequencies;

    public Vector2 scaleMultiplierRange = Vector2.one;

    public int limit;
    int objectsSpawned;

    public bool randomRotation;
    public ColorPalette randomColors;

    void Start()
    {
        // A non-positive startAfter makes the first spawn wait cooldownRange.x instead.
        currentCooldown = startAfter > 0 ? startAfter : cooldownRange.x;
    }

    void Update()
    {
        if (currentCooldown > 0f)
        {
            currentCooldown -= Time.deltaTime;

            if (currentCooldown <= 0f)
            {
                Transform randomPrefab = GetRandomPrefab();

                Vector3 halfSize = size / 2;
                Vector3 spawnPosition = transform.position + new Vector3
                (
                    Random.Range(-halfSize.x, halfSize.x),
                    Random.Range(-halfSize.y, halfSize.y),
                    Random.Range(-halfSize.z, halfSize.z)
                );

                Transform spawnedPrefab = Instantiate(randomPrefab, spawnPosition, randomRotation ? Random.rotation : Quaternion.identity, transform);

                Renderer rend = spawnedPrefab.GetComponent<Renderer>();
                if (randomColors != null && rend != null)
                {
                    Color color = randomColors.colors[Random.Range(0, randomColors.colors.Count)];
                    rend.material.SetColor("_GridColor", color);
                    rend.material.SetColor("_SmallGridColor", color);
                }

                if (scaleMultiplierRange.x != scaleMultiplierRange.y)
                {
                    spawnedPrefab.localScale *= Random.Range(scaleMultiplierRange.x, scaleMultiplierRange.y);
                }

                objectsSpawned += 1;
                // Leaving currentCooldown at or below zero stops spawning for good. With limit 3,
                // the third spawn gives 3 < 3, so no new cooldown is set.
                if (limit <= 0 || objectsSpawned < limit)
                {
                    currentCooldown = Random.Range(cooldownRange.x, cooldownRange.y);
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireCube(transform.position, size);
    }

    Transform GetRandomPrefab()
    {
        if (frequencies.Count == 0)
        {
            return prefabs[Random.Range(0, prefabs.Count)];
        }

        int totalFrequencies = 0;
        foreach (int freq in frequencies)
        {
            totalFrequencies += freq;
        }

        // Example: weights 1 and 3 give a total of 4. A draw of 0 picks prefab 0, and a draw of 1
        // to 3 picks prefab 1, so the odds are 1 in 4 against 3 in 4.
        int randomFrequency = Random.Range(0, totalFrequencies);

        int currentThreshold = 0;
        for (int i = 0; i < frequencies.Count; i++)
        {
            currentThreshold += frequencies[i];
            if (currentThreshold > randomFrequency)
            {
                return prefabs[i];
            }
        }

        return null;
    }
}
