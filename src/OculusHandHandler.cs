/*
 * Maps one OVRInput controller onto the hand-input properties, reading buttons, trigger and
 * thumbstick for the configured controller. Update runs each frame to stop timed vibration, to
 * turn the thumbstick into one-frame snap and tab presses, and to time how long the command-bird
 * press is held; LaunchBirdDown uses that time to tell a tap from a hold. Controller velocity,
 * angular velocity and acceleration are read in the controller's local tracking space and
 * converted to world space through origin.
 */
using ExtensionMethods;
using UnityEngine;

public class OculusHandHandler : HandHandlerBase
{
    [SerializeField]
    protected OVRInput.Controller controller;
    [SerializeField]
    protected Transform origin;
    /// <summary>
    /// The thumbstick must pass a length of 0.6 before digitalAxisDir reports a direction. It is
    /// compared squared (0.36), which avoids a square root.
    /// </summary>
    private float axisCutoff = 0.6f; //thumbstick usable dead zone

    private readonly OVRInput.Button secondaryButton = OVRInput.Button.One;
    private readonly OVRInput.Button triggerButton = OVRInput.Button.PrimaryIndexTrigger;
    private readonly OVRInput.Axis1D triggerAxis = OVRInput.Axis1D.PrimaryIndexTrigger;
    /// <summary>
    /// Button.Two both toggles the menu and takes out the map, on the same press.
    /// </summary>
    private readonly OVRInput.Button toggleMenuButton = OVRInput.Button.Two;
    private readonly OVRInput.Button toggleMenuAltButton = OVRInput.Button.Start;
    private readonly OVRInput.Button toggleBatonButton = OVRInput.Button.PrimaryHandTrigger;
    private readonly OVRInput.Button takeOutMapButton = OVRInput.Button.Two;
    private readonly OVRInput.Button callBirdForcedButton = OVRInput.Button.PrimaryThumbstick;

    protected void Awake()
    {
        // Starts at float.MaxValue so Update's stop check cannot fire before any pulse has begun.
        endVibrationTime = float.MaxValue;
    }

    public override bool Secondary { get { return OVRInput.Get(secondaryButton, controller); } }
    public override bool SecondaryDown { get { return OVRInput.GetDown(secondaryButton, controller); } }
    public override bool SecondaryUp { get { return OVRInput.GetUp(secondaryButton, controller); } }
    public override bool Trigger { get { return OVRInput.Get(triggerButton, controller); } }
    public override bool TriggerDown { get { return OVRInput.GetDown(triggerButton, controller); } }
    public override bool TriggerUp { get { return OVRInput.GetUp(triggerButton, controller); } }
    public override float TriggerValue
    {
        get
        {
            return OVRInput.Get(triggerAxis, controller);
        }
    }
    public override bool MenuToggleDown {
        get { return OVRInput.GetDown(toggleMenuButton, controller) || OVRInput.GetDown(toggleMenuAltButton, controller) ; }
    }
    public override bool TakeOutMap {
        get { return OVRInput.GetDown(takeOutMapButton, controller); }
    }

    private bool _menuTabNextDown;
    private bool _menuTabPrevDown;

    public override bool MenuTabNextDown { get { return _menuTabNextDown; } }
    public override bool MenuTabPrevDown { get { return _menuTabPrevDown; } }
    public override bool SnapRightDown { get { return _menuTabNextDown; } }
    public override bool SnapLeftDown { get { return _menuTabPrevDown; } }

    /// <summary>
    /// Thumbstick reading stored at the end of each Update. SnapRight and SnapLeft derive the held
    /// direction from it, and Update reads them before overwriting it to find the press edge.
    /// </summary>
    Vector2 prevAxisValue;

    public override bool SnapRight { get { return digitalAxisDir(prevAxisValue).x > 0; } }
    public override bool SnapLeft { get { return digitalAxisDir(prevAxisValue).x < 0; } }
    public override bool CallBirdForced { get { return OVRInput.Get(callBirdForcedButton, controller); } }
    public override bool CallBirdForcedDown { get { return OVRInput.GetDown(callBirdForcedButton, controller); } }

    public override bool AnyButton { get { return OVRInput.Get(OVRInput.Button.Any, OVRInput.Controller.Active); } }
    public override bool MenuPageLeftDown { get { return false; } }
    public override bool MenuPageRightDown { get { return false; } }
    public override bool BatonToggleDown { get { return OVRInput.GetDown(toggleBatonButton, controller); } }

    public override bool LaunchBirdDown
    {
        get
        {
            // A tap means the press is released while commandBirdDownFor, counted in Update, is
            // still below 0.06 seconds.
            return CommandBirdUp && commandBirdDownFor < 0.06f;
        }
    }

    public override Vector3 FPSMove
    {
        get
        {
            if (VRModeManager.instance.TeleportMode || !Secondary)
                return Vector3.zero;

            return transform.forward.Flatten().normalized;
        }
    }

    /// <summary>
    /// Angular velocity is only rotated by TransformDirection. Velocity and acceleration use
    /// TransformVector, which also applies origin's scale.
    /// </summary>
    public override Vector3 angularVelocity { get { return origin.TransformDirection(OVRInput.GetLocalControllerAngularVelocity(controller)); } }
    public override Vector3 velocity { get { return origin.TransformVector(OVRInput.GetLocalControllerVelocity(controller)); } }
    public override Vector3 acceleration { get { return origin.TransformVector(OVRInput.GetLocalControllerAcceleration(controller)); } }

    private bool hasVibrationFrame;
    private float endVibrationTime;

    private float commandBirdDownFor;

    public override void TriggerHapticPulse(ushort duration)
    {
        // The duration is in microseconds, so 3000 becomes 0.003 s. hasVibrationFrame is cleared
        // so Update waits a full frame before stopping the vibration, even when the duration is
        // shorter than a frame.
        float durationSeconds = duration / 1000000.0f;
        hasVibrationFrame = false;
        endVibrationTime = Time.timeSinceLevelLoad + durationSeconds;
        // Uses a fixed frequency of 0.1 and full amplitude; TriggerHapticPulseEx lets the caller
        // choose both.
        OVRInput.SetControllerVibration(0.1f, 1.0f, controller);
    }

    public void TriggerHapticPulseEx(ushort duration, float freq, float amp)
    {
        float durationSeconds = duration / 1000000.0f;
        hasVibrationFrame = false;
        endVibrationTime = Time.timeSinceLevelLoad + durationSeconds;
        OVRInput.SetControllerVibration(freq, amp, controller);
    }

    public override float MotionFPSTurn { get { return OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, controller).x; } }
    public override bool CancelMouseMode { get { return base.CancelMouseMode || SnapLeft || SnapRight; } }
    public override Vector2 StrafeAxes { get { return OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, controller); } }
    public override float TurnAxis { get { return OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, controller).x; } }
    public override float PitchAxis { get { return OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, controller).y; } }

    /// <summary>
    /// Snaps a stick vector to one of four unit directions or to zero. Below the cutoff it returns
    /// zero; above it, the larger component wins. For example, (0.7,-0.3) has a squared length of
    /// 0.58, above 0.36, and gives (1,0), while (0.3,0.4) at 0.25 gives (0,0). Equal components
    /// pick the vertical direction.
    /// </summary>
    protected Vector2 digitalAxisDir(Vector2 axisValue)
    {
        Vector2 dir = Vector2.zero;

        float axis = axisValue.sqrMagnitude;

        if (axis > axisCutoff * axisCutoff)
        {
            if (Mathf.Abs(axisValue.x) > Mathf.Abs(axisValue.y))
            {
                dir.x = axisValue.x > 0 ? 1 : -1;
            }
            else
            {
                dir.y = axisValue.y > 0 ? 1 : -1;
            }
        }

        return dir;
    }

    protected void Update()
    {
        // Stops the vibration only after the end time and only once an Update has passed since the
        // pulse began. The end time is then reset so this block runs once.
        if (Time.timeSinceLevelLoad >= endVibrationTime && hasVibrationFrame)
        {
            endVibrationTime = float.MaxValue;
            OVRInput.SetControllerVibration(0, 0, controller);
        }

        Vector2 axisValue = OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, controller);

        Vector2 dir = digitalAxisDir(axisValue);

        // Press edge: a direction counts only if the stick was not already held that way last
        // frame, since SnapRight and SnapLeft still read prevAxisValue here. A held stick
        // therefore fires once.
        _menuTabNextDown = dir.x > 0 && !SnapRight;
        _menuTabPrevDown = dir.x < 0 && !SnapLeft;

        prevAxisValue = axisValue;

        // Set after the stop check, so a pulse started between frames lasts at least until the
        // next Update.
        hasVibrationFrame = true;

        // The press frame resets the timer. Each later held frame adds unscaled time, so the
        // game's time scale does not change the tap window.
        if (CommandBirdDown)
        {
            commandBirdDownFor = 0;
        }
        else if (CommandBird)
        {
            commandBirdDownFor += Time.unscaledDeltaTime;
        }
    }

    protected void OnDisable()
    {
        // Stops any running vibration when the component is disabled, since Update will no longer
        // reach its stop check.
        OVRInput.SetControllerVibration(0, 0, controller);
    }
}
