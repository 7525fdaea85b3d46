using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Describes a course of tiles laid along x, read by PlayerRespawner for checkpoints.
/// </summary>
public class LevelGenerator : MonoBehaviour
{
    public float startX = 0;
    // Length along x of each tile, in course order.
    public List<float> tileLengths = new List<float>();
}
