using UnityEngine;

public class RandomColors : MonoBehaviour
{
    /* Setup: Add the below script to an empty gameobject and a parent which every part to randomize colour below,
     * don't forget to add a color palette scriptable object */

    public ColorPalette availableColors;
    public float coloredPercentage = 0.3f;
    Color defaultColor;

    void Start()
    {
        GenerateColors();
    }

    void GenerateColors()
    {
        // Index 1 is the default colour and random picks start at index 2, so colouring needs at
        // least three palette entries.
        defaultColor = availableColors.colors[1];
        // A percentage of zero or less leaves every material untouched.
        if (coloredPercentage > 0)
        {
            SetRandomColorsRecursive(transform);
        }
    }

    Color GetRandomColor()
    {
        return availableColors.colors[Random.Range(2, availableColors.colors.Count)];
    }

    /// <summary>
    /// The root is never coloured. Every other node passes its colour, random or default, to its
    /// whole subtree, so only direct children of the root roll against coloredPercentage.
    /// </summary>
    void SetRandomColorsRecursive(Transform current, Color? parentColor = null, bool first = true)
    {
        if (!first)
        {
            Color color;
            if (parentColor.HasValue)
            {//Child of colored parent
                color = parentColor.Value;
            }
            else
            {
                if (Random.Range(0f, 1f) < coloredPercentage)
                {// Randomly colored
                    color = GetRandomColor();
                }
                else
                {// Default color
                    color = defaultColor;
                }
            }

            Renderer rend = current.GetComponent<Renderer>();

            if (rend != null)
            {
                rend.material.SetColor("_GridColor", color);
                rend.material.SetColor("_SmallGridColor", color);
            }

            parentColor = color;
        }
        foreach (Transform child in current)
        {
            SetRandomColorsRecursive(child, parentColor, first: false);
        }
    }
}
