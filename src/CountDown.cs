using UnityEngine;

public class CountDown : MonoBehaviour
{
    // Seconds left; the scene sets the starting value.
    public float Time = 60;

    void Update()
    {
        // Stops at zero.
        Time = Mathf.Max(0, Time - UnityEngine.Time.deltaTime);
    }
}
