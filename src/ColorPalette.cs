/*
 * An asset holding a list of colors for spawners and decorations.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "ColorPalette", menuName = "ScriptableObjects/ColorPalette", order = 8)]
public class ColorPalette : ScriptableObject
{
    public List<Color> colors;
}
