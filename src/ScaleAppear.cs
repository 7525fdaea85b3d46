/*
 * Keeps an object at zero scale for appearAfter seconds, then grows it linearly to its original
 * scale over appearDuration, and disables itself afterwards.
 */
using UnityEngine;

public class ScaleAppear : MonoBehaviour
{
    public float appearAfter = 5;
    public float appearDuration = 1;

    private Vector3 endScale;
    private float lifeTime;

    // Start is called before the first frame update
    void Start()
    {
        endScale = transform.localScale;
        transform.localScale = Vector3.zero;
    }

    // Update is called once per frame
    void Update()
    {
        lifeTime += Time.deltaTime;
        // Past the end it sets the exact scale, because the last lerp frame may stop short, for
        // example at t = 0.98.
        if (lifeTime > appearAfter + appearDuration)
        {
            transform.localScale = endScale;
            enabled = false;
            return;
        }
        if (lifeTime > appearAfter)
        {
            float d = lifeTime - appearAfter;
            float t = d / appearDuration;
            transform.localScale = Vector3.Lerp(Vector3.zero, endScale, t);
        }
    }
}
