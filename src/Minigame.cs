/*
 * An asset naming a minigame's scene and whether knockouts kill.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Minigame", menuName = "ScriptableObjects/Minigame", order = 6)]
public class Minigame : ScriptableObject
{
    public string sceneName;
    public bool knockoutKills = false;
}
