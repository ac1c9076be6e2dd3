/*
 * Turns a target, by default this object, toward the active VR head each LateUpdate, or away from
 * it when flipZ is set.
 */
using UnityEngine;

public class RotateToCamera : MonoBehaviour
{
    [SerializeField]
    private Transform target;
    [SerializeField]
    private bool flipZ;

    private Transform head { get { return VRModeManager.instance.ActiveConfig.head; } }
    
    private void Awake()
    {
        // Falls back to this object's own transform when no target is assigned.
        target = target == null ? transform : target;
    }

    public void UpdateRotation()
    {
        if (head == null)
        {
            return;
        }

        if (flipZ)
        {
            Vector3 fwd = target.position - head.position;
            // The look point mirrors the head through the target, so the target's forward axis
            // points away from the viewer.
            Vector3 plane = fwd + target.position;

            RectTransform rect = target as RectTransform;
            if (rect != null)
            {
                var rectCenter = rect.rect.center;
                // The rect centre's y offset is converted to a signed world length.
                float yLength = target.TransformVector(new Vector3(0, rectCenter.y, 0)).magnitude * Mathf.Sign(rectCenter.y);
                Vector3 fwdNorm = fwd.normalized;
                // The look point is shifted by that length along world up, with its component
                // along the view direction removed, so that an off-centre rect stays aimed along
                // the view.
                plane += (Vector3.up - fwdNorm * Vector3.Dot(fwdNorm, Vector3.up)).normalized * yLength;
            }

            target.LookAt(plane);
        }
        else
        {
            target.LookAt(head);
        }
    }

    private void LateUpdate()
    {
        UpdateRotation();
    }
}
