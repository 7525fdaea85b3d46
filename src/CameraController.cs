/*
 * Holds a target object and a rotation speed; its FixedUpdate does nothing.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public GameObject target;
    public float rotationSpeed;

    void FixedUpdate()
    {

    }
}
