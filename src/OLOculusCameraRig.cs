/*
 * Copies the headset tracker pose and both Touch controller poses onto the three assigned
 * transforms as local rotation and position. It does this every frame in Update, and again
 * whenever GameSave raises AsyncSaveUpdates.
 */
using UnityEngine;

public class OLOculusCameraRig : MonoBehaviour
{
    [SerializeField]
    protected Transform trackingRoot;

    [SerializeField]
    protected Transform leftController;

    [SerializeField]
    protected Transform rightController;

    [SerializeField]
    protected Transform tracker;

    protected void Awake()
    {
        // Subscribed here and removed in OnDestroy, so the event holds no reference to this
        // component after it is destroyed.
        GameSave.AsyncSaveUpdates += OnAsyncSaveUpdate;
    }

    protected void OnDestroy()
    {
        GameSave.AsyncSaveUpdates -= OnAsyncSaveUpdate;
    }

    // Update is called once per frame
    protected void Update()
    {
        UpdateAnchors();
    }

    protected void OnAsyncSaveUpdate()
    {
        // Save events can arrive while the component is disabled or inactive, when Update is not
        // running, so the pose is only written while it is live.
        if (isActiveAndEnabled)
        {
            UpdateAnchors();
        }
    }

    protected void UpdateAnchors()
    {
        // Index 0 asks for the first tracker; its pose and the controller poses are all applied as
        // local values, so they are relative to each transform's parent.
        var ovr_tracker = OVRManager.tracker.GetPose(0);

        tracker.transform.localRotation         = ovr_tracker.orientation;
        leftController.transform.localRotation  = OVRInput.GetLocalControllerRotation(OVRInput.Controller.LTouch);
        rightController.transform.localRotation = OVRInput.GetLocalControllerRotation(OVRInput.Controller.RTouch);

        tracker.transform.localPosition         = ovr_tracker.position;
        leftController.transform.localPosition  = OVRInput.GetLocalControllerPosition(OVRInput.Controller.LTouch);
        rightController.transform.localPosition = OVRInput.GetLocalControllerPosition(OVRInput.Controller.RTouch);
    }
}
