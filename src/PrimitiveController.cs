/*
 * Pushes the public inputDir into the attached ActiveRagdoll every frame.
 */
using UnityEngine;

public class PrimitiveController : MonoBehaviour
{
    public Vector3 inputDir;
    ActiveRagdoll ragdoll;

    void Start()
    {
        ragdoll = GetComponent<ActiveRagdoll>();
    }

    private void Update()
    {
        ragdoll.SetInputDirection(inputDir);
    }
}
