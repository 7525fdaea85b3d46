/*
 * An asset naming one credited work: its artist, title and link.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Credits", menuName = "ScriptableObjects/CreditsObject", order = 7)]
public class CreditsObject : ScriptableObject
{
    public string Artist;
    public string AssetName;
    public string URL;
}
