/*
 * Shrinks a platform linearly toward zero scale while a player stands on it and pauses when it is
 * left. Once shrinkTime seconds of standing have passed in total, it deactivates its object.
 */
using UnityEngine;

public class ShrinkingPlatform : TriggerPlatform
{
    public float shrinkTime = 30;

    float shrinkTimeLeft;

    protected override void Start()
    {
        base.Start();
        shrinkTimeLeft = shrinkTime;
    }

    void Update()
    {
        if (IsTriggered)
        {
            shrinkTimeLeft -= Time.deltaTime;
            if (shrinkTimeLeft <= 0)
            {
                gameObject.SetActive(false);
            }
            else
            {
                transform.localScale = Vector3.Lerp(Vector3.zero, startScale, shrinkTimeLeft / shrinkTime);
            }
        }
    }
}
