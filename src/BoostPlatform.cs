/*
 * Moves a platform through three phases on top of the trigger base class. While a player has stood
 * on it for less than boostDelay seconds, it wiggles around its start position. It then moves
 * along boostDirection at boostSpeed for boostTime seconds, and finally glides back to startPos
 * and snaps there.
 */
using UnityEngine;

public class BoostPlatform : TriggerPlatform
{
    public float boostSpeed = 20;
    public float boostTime = 1;
    public float boostDelay = 0.3f;
    public Vector3 boostDirection = new(0, 1, 0);
    public float returnSpeed = 10;
    public float returnTreshold = 0.1f;
    private float currentBoostTime;
    private bool isBoosting;
    private bool isReturning;

    // Update is called once per frame
    void Update()
    {
        if (isBoosting)
        {
            currentBoostTime += Time.deltaTime;
            if (currentBoostTime > boostTime)
            {
                isBoosting = false;
                isReturning = true;
            }
            else
            {
                // Translate uses the platform's own axes here, so boostDirection follows the
                // platform's rotation.
                transform.Translate(boostDirection * boostSpeed * Time.deltaTime);
            }
        }
        else if (isReturning)
        {
            Vector3 d = startPos - transform.position;
            // The step never passes home, so it arrives and snaps home once within the threshold.
            if (d.magnitude < returnTreshold)
            {
                isReturning = false;
                transform.position = startPos;
            }
            else
            {
                transform.Translate(d.normalized * Mathf.Min(returnSpeed * Time.deltaTime, d.magnitude), Space.World);
            }
        }
        else if (IsTriggered)
        {
            // triggeredTime keeps growing during the boost, so a player still standing on the
            // platform after it returns starts the next boost at once.
            if (triggeredTime >= boostDelay)
            {
                isBoosting = true;
                currentBoostTime = 0;
            }
            else
            {
                transform.position = startPos + new Vector3(Mathf.Sin(triggeredTime * wiggleSpeed) * wiggleAmount, Mathf.Sin(triggeredTime * wiggleSpeed / 2) * wiggleAmountY, -Mathf.Cos(triggeredTime * wiggleSpeed) * wiggleAmount);
            }
        }
    }
}
