/*
 * Draws one immediate-mode GUI button per prefab, stacked 60 pixels apart from the top-left
 * corner; each click instantiates that prefab at this object's position as its child.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemSpawner : MonoBehaviour
{
    public List<Transform> prefabs;  

    private void OnGUI()
    {
        int height = 50;
        int padding = 10;
        for (int i = 0; i < prefabs.Count; i++)
        {
            Transform pref = prefabs[i];
            if (GUI.Button(new Rect(10, 10 + (i * (height + padding)), 200, height), "Spawn " + pref.name))
            {
                Instantiate(pref, transform.position, Quaternion.identity, transform);
            }
        }
    }
}
