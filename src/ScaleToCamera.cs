/*
 * Scales a target with its distance from the main camera. The scale follows distance times
 * farScale when far away and blends smoothly to a minimum of 1 up close, multiplied by the
 * target's starting scale.
 */
using UnityEngine;

public class ScaleToCamera : MonoBehaviour
{
    [SerializeField]
    private Transform target;

    /// <summary>
    /// The scale captured in Awake. It is the base for every later scale.
    /// </summary>
    private Vector3 _initalScale;
    [SerializeField]
    private float farScale = 1f;
    [SerializeField]
    private float farScaleBlendFactor = 2f;
    
    private void Awake()
    {
        target = target == null ? transform : target;
        _initalScale = target.localScale;
    }

    /// Polynomial smooth min

    private float smin(float a, float b, float k)
    {
        // h weights the blend between a and b, and the k term rounds the corner where the two
        // meet.
        float h = Mathf.Clamp01(0.5f + 0.5f * (b - a) / k);
        return Mathf.Lerp(b, a, h) - k * h * (1.0f - h);
    }

    private void LateUpdate()
    {
        Camera cam = Camera.main;
        if (cam != null)
        {
            DoScale(cam);
        }
    }

    private void DoScale(Camera cam)
    {
        Vector3 targetPosition = target.position;
        Vector3 cameraPosition = cam.transform.position;
        float dist = Vector3.Distance(targetPosition, cameraPosition);

        // Negating both the inputs and the result turns this into a smooth max of 1 and distance
        // times farScale. Example: with k = 2 and farScale = 1, distance 10 gives 10, distance 1
        // gives 1.5, and distance 0 gives 1.125.
        float scale = -smin(-1, -dist * farScale, farScaleBlendFactor);
        target.localScale = _initalScale * scale;
    }

    private void ResetScale(Camera cam)
    {
        target.localScale = _initalScale;
    }

    private void Reset()
    {
        if(target == null)
        {
            target = transform;
        }
    }
}
