/*
 * Base for tools that cast a line from the hand, or from the main camera when motion controls are
 * off, and remember what it points at. Update works only while the line renderer is enabled, which
 * TurnOnLine and TurnOffLine switch. Each frame it raycasts against the valid and blocking layers,
 * ends the line at the hit, shows the blocked or valid end marker, swaps the material, and stores
 * the last valid hit. Subclasses read this through GetCurrentHit; other code can overwrite it
 * through the two setter properties.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class PlayerPointingTool : PlayerHandTool
{
    [SerializeField]
    private float maxRange;

    [SerializeField]
    protected LayerMask validLayers;

    [SerializeField]
    protected LayerMask blockingLayers;

    [SerializeField]
    private LineRenderer _lineRenderer;
    protected LineRenderer lineRenderer
    {
        get { return _lineRenderer; }
    }

    [SerializeField]
    private GameObject blockedLineEnd;

    [SerializeField]
    private GameObject validLineEnd;

    protected GameObject LineEnd
    {
        get { return validLineEnd; }
    }

    protected GameObject BlockedLineEnd
    {
        get { return blockedLineEnd; }
    }

    [SerializeField]
    private Material validLineMaterial;

    [SerializeField]
    private Material invalidLineMaterial;

    protected Material ValidLineMaterial
    {
        get { return validLineMaterial; }
    }

    protected Material InvalidLineMaterial
    {
        get { return invalidLineMaterial; }
    }

    [SerializeField]
    private bool useCameraWhenNoMotionControls;

    [SerializeField]
    [MasterAudioProperty]
    private string turnOnSound;

    protected RaycastHit currentHit;
    protected bool raycastHitValid;



    /// <summary>
    /// Also sets currentHitTransform, so GetCurrentHit's existence check refers to the hit that was
    /// assigned.
    /// </summary>
    public RaycastHit SetCurrentHit { set { currentHit = value; currentHitTransform = value.transform; } }
    public bool SetRaycastHitValid { set { raycastHitValid = value; } }

    protected float MaxRange
    {
        get { return maxRange; }
    }

    /// <summary>
    /// Uses the hand with motion controls, or when there is no main camera; otherwise it uses the
    /// camera.
    /// </summary>
    protected virtual Transform sourceTransform
    {
        get
        {
            if (myHand.handHandler.IsMotionControls || Camera.main==null)
                return transform;

            return Camera.main.transform;
        }
    }

    [SerializeField]
    private float minCameraRange;

    private PlaySoundResult turnOnSoundResult;

    /// <summary>
    /// Only acts when the line goes from off to on. It plays the sound if one is named, stretches
    /// the line to full range, and starts in the invalid state.
    /// </summary>
    protected void TurnOnLine()
    {
        if (!lineRenderer.enabled)
        {
            if (turnOnSound != string.Empty)
            {
                turnOnSoundResult = Singleton<AudioManager>.instance.PlaySound3DFollowTransform(turnOnSound, transform);
            }

            lineRenderer.enabled = true;

            // Line points are in this transform's local space, as the InverseTransformPoint calls
            // in Update show.
            lineRenderer.SetPosition(1, Vector3.forward * maxRange);


            SetLineEnd(false);
            blockedLineEnd.SetActive(false);

            lineRenderer.sharedMaterial = invalidLineMaterial;
        }
    }

    protected void TurnOffLine()
    {
        // Stops the sound that TurnOnLine started, and resets the markers and material so the next
        // TurnOnLine starts from the same state.
        if (lineRenderer.enabled)
        {
            if(turnOnSoundResult!=null)
                turnOnSoundResult.ActingVariation.Stop(false, false, true);

            lineRenderer.enabled = false;

            SetLineEnd(false);
            blockedLineEnd.SetActive(false);

            lineRenderer.sharedMaterial = invalidLineMaterial;
        }
    }



    private Transform currentHitTransform;

    /// <summary>
    /// Virtual, so subclasses can change what the valid end shows.
    /// </summary>
    protected virtual void SetLineEnd(bool active)
    {
        validLineEnd.SetActive(active);
    }

    protected void Update()
    {
        if (lineRenderer.enabled)
        {
            RaycastHit hit;

            Transform st = sourceTransform;

            Vector3 startPos = st.position;
            // Outside motion mode the ray skips the first minCameraRange units in front of the
            // source.
            if(!VRModeManager.instance.MotionMode)
            {
                startPos += st.forward * minCameraRange;
            }

            // Both masks are combined so that blocking surfaces stop the ray before valid targets
            // behind them.
            if (Physics.Raycast(startPos, st.forward, out hit, maxRange, validLayers.value | blockingLayers.value))
            {
                if (st == transform)
                {
                    lineRenderer.SetPosition(1, Vector3.forward * hit.distance);
                } else
                    lineRenderer.SetPosition(1, transform.InverseTransformPoint(st.position + st.forward * hit.distance));

                // Layer 8 gives bit 256. A layer present in both masks counts as blocked.
                if (((1 << hit.collider.gameObject.layer) & blockingLayers.value) != 0)
                {
                    blockedLineEnd.SetActive(true);
                    SetLineEnd(false);

                    raycastHitValid = false;
                    lineRenderer.sharedMaterial = invalidLineMaterial;
                }
                else
                {
                    blockedLineEnd.SetActive(false);
                    SetLineEnd(true);

                    raycastHitValid = true;
                    // Only valid hits replace currentHit; a blocked hit or a miss clears
                    // raycastHitValid but leaves the old hit stored.
                    currentHit = hit;
                    currentHitTransform = hit.transform;
                    lineRenderer.sharedMaterial = validLineMaterial;
                }

                blockedLineEnd.transform.position = hit.point;
                validLineEnd.transform.position = hit.point;
            }
            else
            {
                blockedLineEnd.SetActive(false);
                SetLineEnd(false);
                Vector3 lineEnd;
                if (st == transform)
                    lineEnd = Vector3.forward * maxRange;
                else
                   lineEnd = transform.InverseTransformPoint(st.position + st.forward * maxRange);

                lineRenderer.SetPosition(1, lineEnd);

                raycastHitValid = false;

                // Converted back to world space to place both end markers at the far end of the
                // line.
                lineEnd = transform.TransformPoint(lineEnd);

                blockedLineEnd.transform.position = lineEnd;
                validLineEnd.transform.position = lineEnd;

                lineRenderer.sharedMaterial = invalidLineMaterial;
            }
        }
    }

    bool blockedLineEndActive;
    /// <summary>
    /// The flag reflects only what this setter last set, because Update switches the marker
    /// directly.
    /// </summary>
    public bool BlockedLineEndActive
    {
        get
        {
            return blockedLineEndActive;
        }
        set
        {
            blockedLineEndActive = value;
            BlockedLineEnd.SetActive(blockedLineEndActive);
        }
    }

    protected bool GetCurrentHit(out RaycastHit rh)
    {
        rh = currentHit;
        // The hit counts only while it is flagged valid and its transform still exists; Unity's
        // null comparison also catches destroyed objects.
        bool valid = raycastHitValid && currentHitTransform != null && currentHitTransform.gameObject!=null;
        return valid;
    }
}
