/*
 * Scales a transform each late update to the minimap camera's orthographic size. It uses its own
 * transform unless another is set, so the object keeps a constant on-map size as the view zooms.
 */
using UnityEngine;

public class MinimapScaler : MonoBehaviour
{
    [SerializeField]
    private Transform _target;
    private Transform target => ( _target == null ) ? transform : _target;

    private void LateUpdate()
    {
        MinimapCameraController camera = MinimapCameraController.instance;
        if( camera == null )
            return;

        Camera radarCamera = camera.Camera;
        if( radarCamera == null )
            return;

        target.localScale = Vector3.one * radarCamera.orthographicSize;
    }
}
