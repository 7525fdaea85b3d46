using UnityEngine;

/// <summary>
/// Shrinks the object to nothing after vanishAfter seconds, then destroys it.
/// </summary>
public class ScaleVanish : MonoBehaviour
{
    public float vanishAfter = 5;
    public float vanishDuration = 1;

    private Vector3 startScale;
    private float lifeTime;

    // Start is called before the first frame update
    void Start()
    {
        startScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        lifeTime += Time.deltaTime;
        if (lifeTime > vanishAfter + vanishDuration)
        {
            // Destroyed only once lifeTime passes the end of the shrink, so the shrink shows in
            // full.
            Destroy(gameObject);
            return;
        }
        if (lifeTime > vanishAfter)
        {
            float d = lifeTime - vanishAfter;
            float t = d / vanishDuration;
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, t);
        }
    }
}
