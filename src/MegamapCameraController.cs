/*
 * Provides the single map camera and draws the map by hand into its target texture. The camera is
 * disabled, and each LateUpdate between ShowMap and HideMap issues the draws itself: background,
 * terrain mesh, objective regions, edge-clamped objective markers, and priority-sorted icons, then
 * a framed blit and mipmap generation. Position and orthographic size come from either the
 * zoomed-out point or one of the zoomed-in points. ToggleZoomLevel switches between the two modes,
 * and UpdateFromPosition picks the zoomed-in point that best contains the player's head. Every
 * index change raises OnChangeCamera, which Megamap and MegamapIconManager use to reposition and
 * rescale.
 */
using UnityEngine;
using ExtensionMethods;
using System;

public class MegamapCameraController : MonoBehaviour {
    [Serializable]
    public struct MapCameraPoint {
        [PositionHelper]
        public Vector3 pos;
        public float size;
    }

    public static MegamapCameraController instance { get; private set; }

    [SerializeField] protected Camera myCamera;
    [SerializeField] protected MapCameraPoint zoomedOutPoint;
    [SerializeField] protected MapCameraPoint[] zoomedInPoints;
    [SerializeField] protected float transitionFudgePercent;
    [SerializeField] protected Texture background;
    [SerializeField] protected Material frameMaterial;

    [SerializeField]
    protected Mesh objectiveMesh;
    [SerializeField]
    protected Material objectiveMaterial;
    [SerializeField]
    protected MeshRenderer objectiveMarker;

    private bool disabledDueToExpensiveOp;
    private bool mapIsShown;

    /// <summary>
    /// Negative means zoomed out. Zooming out from point i stores -(i+1), so point 0 gives -1 and
    /// point 2 gives -3, both still negative. The starting value -1 is also zoomed out.
    /// </summary>
    private int currentCameraPointIndex = -1;

    private Vector3 objectiveIconInitialScale;

    private Material objectiveRegionMaterial;
    private Material objectiveMarkerMaterial;


    public System.Action OnChangeCamera;

    /// <summary>
    /// The first zoomed-in size is the reference scale for markers and icons, so zoomedInPoints
    /// must not be empty.
    /// </summary>
    public float DefaultSize { get { return zoomedInPoints[0].size; } }

    /// <summary>
    /// Handle initialization
    /// </summary>
    protected void Awake() {
        instance = this;
        // With the camera disabled Unity does not render it, and all drawing into its target
        // texture happens in LateUpdate.
        myCamera.enabled = false;
        myCamera.transform.position = zoomedOutPoint.pos;
        myCamera.orthographicSize = zoomedOutPoint.size;
        ExpensiveOperationManager.instance.AddNotify(this, OnExpensiveOperation);
        objectiveIconInitialScale = objectiveMarker.transform.localScale;

        // Copies are made so the per-indicator SetColor calls change these instances rather than
        // the shared assets.
        objectiveRegionMaterial = new Material(objectiveMaterial);
        objectiveMarkerMaterial = new Material(objectiveMarker.sharedMaterial);
    }

    /// <summary>
    /// The flag flips only when the expense crosses 0.5 in either direction, so CheckEnable runs
    /// once per crossing instead of on every notification.
    /// </summary>
    private void OnExpensiveOperation(float totalExpense) {
        if (totalExpense < 0.5f && disabledDueToExpensiveOp) {
            disabledDueToExpensiveOp = false;
            CheckEnable();
        } else if (totalExpense >= 0.5f && !disabledDueToExpensiveOp) {
            disabledDueToExpensiveOp = true;
            CheckEnable();
        }
    }

    private void CheckEnable() {
    }

    public void ShowMap() {
        if (!mapIsShown) {
            mapIsShown = true;
            CheckEnable();
        }
    }

    private void LateUpdate() {
        if (mapIsShown) {
            MegamapIconManager.instance.SortIcons();
            // The map camera's projection and world-to-camera matrices are combined, with
            // Camera.current's camera-to-world multiplied in when there is one. The result is
            // loaded as the GL projection for the DrawMeshNow calls below.
            Matrix4x4 p = myCamera.projectionMatrix;
            p *= myCamera.worldToCameraMatrix;
            if (Camera.current != null)
                p *= Camera.current.cameraToWorldMatrix;
            if (background != null)
                Graphics.Blit(background, myCamera.targetTexture);
            Graphics.SetRenderTarget(myCamera.targetTexture);
            GL.PushMatrix();
            GL.LoadProjectionMatrix(p);

            if (UpdateMegamapOnStart.instance != null) {
                UpdateMegamapOnStart.instance.GetComponent<MeshRenderer>().sharedMaterial.SetPass(0);
                Matrix4x4 mapMatrix = UpdateMegamapOnStart.instance.GetComponent<MeshRenderer>().localToWorldMatrix;
                Graphics.DrawMeshNow(UpdateMegamapOnStart.instance.GetComponent<MeshFilter>().sharedMesh, mapMatrix);
            }

            Vector3 myPos = myCamera.transform.position;
            float mySize = myCamera.orthographicSize;
            // Markers stay within 90% of the half-size. For example, a size of 50 gives a range of
            // 45, a box of ±45 in x and z around the camera, with y unbounded.
            float range = mySize - (mySize * 0.1f);
            Vector3 minPos = new Vector3(myPos.x - range, float.NegativeInfinity, myPos.z - range);
            Vector3 maxPos = new Vector3(myPos.x + range, float.PositiveInfinity, myPos.z + range);

            if (ObjectiveManager.instance != null && ObjectiveManager.instance.Indicators > 0) {
                // Marker size tracks the zoom. For example, an initial scale of 1 with CameraSize
                // 100 and DefaultSize 50 gives a scale of 2.
                float factor = CameraSize / DefaultSize;
                float scale = objectiveIconInitialScale.x * factor;

                for (int i = 0; i < ObjectiveManager.instance.Indicators; i++) {
                    ObjectiveDefinition.ObjectiveIndicatorData ind = ObjectiveManager.instance.GetIndicator(i);
                    if (ind.radius <= 0) {
                        continue;
                    }
                    // Indicators with a radius of zero or less draw no region. Here the mesh is
                    // scaled by twice the radius, so it spans the full diameter.
                    float realRadius = ind.radius * 2;

                    objectiveRegionMaterial.SetColor("_Color", ind.col);
                    objectiveRegionMaterial.SetPass(0);                    

                    Matrix4x4 objectiveRadiusMatrix = new Matrix4x4();
                    // These columns map mesh x to world x, mesh y to world z and mesh z to world
                    // -y, laying the mesh flat in the XZ plane, scaled and placed at the indicator
                    // position.
                    objectiveRadiusMatrix.SetColumn(0, new Vector4(realRadius, 0f, 0f, 0f));
                    objectiveRadiusMatrix.SetColumn(1, new Vector4(0f, 0f, realRadius, 0f));
                    objectiveRadiusMatrix.SetColumn(2, new Vector4(0f, -realRadius, 0f, 0f));
                    objectiveRadiusMatrix.SetColumn(3, new Vector4(ind.pos.x, ind.pos.y, ind.pos.z, 1f));

                    Graphics.DrawMeshNow(objectiveMesh, objectiveRadiusMatrix);

                }

                Matrix4x4 objectiveMatrix = new Matrix4x4();
                objectiveMatrix.SetColumn(0, new Vector4(scale, 0f, 0f, 0f));
                objectiveMatrix.SetColumn(1, new Vector4(0f, 0f, scale, 0f));
                objectiveMatrix.SetColumn(2, new Vector4(0f, -scale, 0f, 0f));

                for (int i = 0; i < ObjectiveManager.instance.Indicators; i++) {
                    ObjectiveDefinition.ObjectiveIndicatorData ind = ObjectiveManager.instance.GetIndicator(i);
                    objectiveMarkerMaterial.SetColor("_Color", ind.col);
                    objectiveMarkerMaterial.SetPass(0);
                    
                    Vector3 pos = ind.pos;

                    // An off-view marker is pulled to the box edge along its direction from the
                    // camera. With the camera at x=0, z=0, a range of 45 and the target at (90,
                    // 30), maxOffset is 90. The offset becomes (1, 0.333), then (45, 15), which is
                    // the position drawn.
                    if (pos.x < minPos.x || pos.x > maxPos.x || pos.z < minPos.z || pos.z > maxPos.z) {
                        Vector3 offset = pos - myPos;
                        float maxOffset = Mathf.Max(Mathf.Abs(offset.x), Mathf.Abs(offset.z));
                        offset.x /= maxOffset;
                        offset.z /= maxOffset;

                        offset.x *= range;
                        offset.z *= range;

                        pos.x = offset.x + myPos.x;
                        pos.z = offset.z + myPos.z;
                    }

                    
                    objectiveMatrix.SetColumn(3, new Vector4(pos.x, pos.y, pos.z, 1f));
                    
                    Graphics.DrawMeshNow(objectiveMarker.GetComponent<MeshFilter>().sharedMesh, objectiveMatrix);
                }
            }


            if (MegamapIconManager.instance != null) {
                // SortIcons ran at the start of this pass, so icons are drawn in ascending
                // priority and higher priorities are drawn later.
                foreach (MegamapIcon icon in MegamapIconManager.instance.icons) {
                    icon.UpdateRotation(false);
                    icon.material.SetPass(0);
                    Graphics.DrawMeshNow(icon.mesh, icon.localToWorldMatrix);
                }
            }

            GL.PopMatrix();
            if (background != null)
                Graphics.Blit(background, myCamera.targetTexture, frameMaterial);
            Graphics.SetRenderTarget(null);
            // Mipmaps are regenerated because the texture was written directly rather than by a
            // camera render.
            myCamera.targetTexture.GenerateMips();
        }
    }

    public void HideMap() {
        if (mapIsShown) {
            mapIsShown = false;
            CheckEnable();
        }
    }

    public void RenderNow() {
    }

    public Vector3 GetMapPoint(Vector3 worldPos) {
        // Viewport coordinates span 0..1 across the map camera's view. The depth is dropped, and
        // Megamap uses the result as the marker's local position.
        Vector3 min = myCamera.WorldToViewportPoint(worldPos);
        return new Vector3(min.x, min.y, 0f);
    }

    public float CameraSize {
        get { return myCamera.orthographicSize; }
    }

    public Vector2 GetPlayerPoint() {
        // The teleport root is used here, whereas zoom selection uses the head position.
        var pos = myCamera.WorldToViewportPoint(VRModeManager.instance.ActiveConfig.teleportRoot.position);
        return new Vector2(pos.x, pos.y);
    }

    public void ToggleZoomLevel() {
        if (currentCameraPointIndex < 0) {
            UpdateFromPositionImpl(false);
        } else {
            // Zooming out keeps the current point in encoded form. A later toggle from a negative
            // index still chooses afresh from the head position.
            SetCamera(-(currentCameraPointIndex + 1));
        }
    }

    private void SetCamera(int newIndex) {
        if (newIndex < 0) {
            myCamera.transform.position = zoomedOutPoint.pos;
            myCamera.orthographicSize = zoomedOutPoint.size;
        } else {
            myCamera.transform.position = zoomedInPoints[newIndex].pos;
            myCamera.orthographicSize = zoomedInPoints[newIndex].size;
        }

        // The event fires only on an actual index change, so re-setting the same point is silent.
        if (currentCameraPointIndex != newIndex && OnChangeCamera != null) {
            OnChangeCamera();
        }
        currentCameraPointIndex = newIndex;
    }

    public void UpdateFromPosition() {
        if (currentCameraPointIndex >= 0) {
            UpdateFromPositionImpl(true);
        }
    }

    private void UpdateFromPositionImpl(bool boostCurrentIndex) {
        var playerPos = VRModeManager.instance.ActiveConfig.head.position;

        int boostIndex = -1;
        if (boostCurrentIndex) {
            boostIndex = currentCameraPointIndex;
            if (boostIndex < 0) {
                boostIndex = -(boostIndex + 1);
            }
        }

        float bestFit = float.MaxValue;
        int bestIndex = -1;
        for (int i = 0; i < zoomedInPoints.Length; ++i) {
            float dX = zoomedInPoints[i].pos.x - playerPos.x;
            float dZ = zoomedInPoints[i].pos.z - playerPos.z;

            float size = zoomedInPoints[i].size;
            // The fit is the head's larger axis offset divided by the point's size, so a value
            // below 1 means the head is inside that point's square. For example, offsets of 30 and
            // 10 with a size of 40 give 0.75.
            float fit = Mathf.Max(Mathf.Abs(dX) / size, Mathf.Abs(dZ) / size);

            if (i == boostIndex) {
                // The current point gets a head start. With transitionFudgePercent 0.1, a current
                // fit of 0.85 counts as 0.75, so a neighbour at 0.8 does not take over. This stops
                // flicker at boundaries.
                fit -= transitionFudgePercent;
            }

            if (fit < bestFit) {
                bestFit = fit;
                bestIndex = i;
            }
        }

        // If no point fits below 1, the camera is left unchanged, so toggling from zoomed out
        // stays zoomed out when the head is outside every zoomed-in square.
        if (bestIndex >= 0 && bestIndex != currentCameraPointIndex && bestFit < 1f) {
            SetCamera(bestIndex);
        }
    }
}
