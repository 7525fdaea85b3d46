/*
 * Moves an object back and forth between its start local position and that position plus
 * moveOffset. It either steps toward a target at moveSpeed or, with sinusMovement, follows a sine
 * wave. Awake fixes the start position and the optional random speed. For stepped motion, Awake
 * also sets an optional random start point and direction.
 */
using UnityEngine;

public class ObstacleController : MonoBehaviour
{
    public Vector3 moveOffset;
    public bool randomStart = false;
    public float moveSpeed;
    public bool randomSpeed = false;
    public Vector2 speedRange;
    public bool singleTrip = false;
    public bool sinusMovement = false;

    private Vector3 startPos;
    private Vector3 targetPos;
    private bool towardsEnd = true;
    private const float TRESHOLD = 0.05f;

    void Awake()
    {
        if (randomSpeed)
        {
            moveSpeed = Random.Range(speedRange.x, speedRange.y);
        }

        startPos = transform.localPosition;
        if (!sinusMovement)
        {
            targetPos = startPos + moveOffset;
            if (randomStart)
            {
                transform.localPosition = Vector3.Lerp(startPos, targetPos, Random.Range(0.1f, 0.9f));
                towardsEnd = Random.Range(0.0f, 1.0f) > 0.5f;
                if (!towardsEnd)
                {
                    targetPos = startPos;
                }
            }
        }
    }

    void Update()
    {
        if (sinusMovement)
        {
            // The sine is mapped from -1..1 to 0..1, so the object sweeps the whole offset; at
            // moveSpeed 2, a full cycle takes about 3.14 seconds.
            transform.localPosition = startPos + (moveOffset * ((Mathf.Sin(Time.time * moveSpeed) / 2) + 0.5f));
            return;
        }

        Vector3 d = targetPos - transform.localPosition;
        if (d.magnitude < TRESHOLD)
        {
            // The step never passes the target, so it arrives and snaps to it once within 0.05.
            transform.localPosition = targetPos;
            // With singleTrip the component disables itself, but the target still flips below,
            // which matters only if it is enabled again.
            if (singleTrip)
            {
                enabled = false;
            }
            towardsEnd = !towardsEnd;
            if (towardsEnd)
            {
                targetPos = startPos + moveOffset;
            }
            else
            {
                targetPos = startPos;
            }
        }
        else
        {
            transform.localPosition += d.normalized * Mathf.Min(moveSpeed * Time.deltaTime, d.magnitude);
        }
    }
}
