/*
 * Adapts Rewired input for player 0 to the hand-input interface of HandHandlerBase, so gamepad,
 * keyboard and mouse can drive code written against that interface. Nearly every property reads
 * one named Rewired action, and most return false or zero while the player reference is null.
 * Features that need tracked motion controllers (digital trigger, secondary, hold item,
 * velocities) always report false or zero. Awake fetches the player and subscribes to the
 * rebinding-reset event so the reference is refetched later. Update runs each frame to decide
 * whether mouse controls are active and to detect whip flicks on two stick axes. The WhipPull
 * properties read those flick results, so they are meaningful only in the frame Update set them.
 */
using UnityEngine;
using Rewired;

public class RewiredHandHandler : HandHandlerBase
{
    /// <summary>
    /// Rewired player 0, fetched in Awake and fetched again whenever RewiredBindingUI raises its
    /// reset event; most getters below check it for null first.
    /// </summary>
    private Rewired.Player player;

    [SerializeField]
    protected bool isLeft;

    // for whip-pull-flick detection
    private float leftAxisLastNeutralTime = 0;
    /// <summary>
    /// Unscaled time at which each whip stick was last inside its neutral zone. After a flick it is
    /// set to 0, so holding the stick at full deflection cannot fire again until the stick returns
    /// to neutral.
    /// </summary>
    private float rightAxisLastNeutralTime = 0;
    /// <summary>
    /// Flick results hold -1, 0 or +1 and are cleared at the start of every Update, so a detected
    /// flick is visible for exactly one frame.
    /// </summary>
    private float leftAxisHorzFlick = 0;
    private float leftAxisVertFlick = 0;
    private float rightAxisHorzFlick = 0;
    private float rightAxisVertFlick = 0;

    /// <summary>
    /// Written only by Update, from which device last produced input.
    /// </summary>
    private bool isMouseControls = false;

    /// <summary>
    /// Lets Update skip the device check on the very first frame, so isMouseControls stays false
    /// for that frame.
    /// </summary>
    private bool isFirstUpdate = true;

    protected void Awake()
    {
        player = Rewired.ReInput.players.GetPlayer(0);
        RewiredBindingUI.OnRewiredReset += OnRewiredResetHandler;
    }

    public void OnRewiredResetHandler()
    {
        player = Rewired.ReInput.players.GetPlayer(0);
    }

    /// <summary>
    /// Mouse buttons are read from the Rewired mouse controller by index: 0 is the left button and
    /// 1 is the right.
    /// </summary>
    public override bool MouseLeft { get { return ((Rewired.Controller)player.controllers.Mouse).GetButton(0); } }
    public override bool MouseLeftDown { get { return ((Rewired.Controller)player.controllers.Mouse).GetButtonDown(0); } }
    public override bool MouseRightDown { get { return ((Rewired.Controller)player.controllers.Mouse).GetButtonDown(1); } }
    public override bool MouseLeftUp { get { return ((Rewired.Controller)player.controllers.Mouse).GetButtonUp(0); } }
    public override bool MouseRightUp { get { return ((Rewired.Controller)player.controllers.Mouse).GetButtonUp(1); } }
    /// <summary>
    /// Digital trigger and secondary states are always false; only the analog TriggerValue is wired
    /// to an action.
    /// </summary>
    public override bool TriggerDown { get { return false; } }
    public override bool TriggerUp { get { return false; } }
    public override bool Trigger { get { return false; } }
    public override float TriggerValue { get { return player == null ? 0.0f : player.GetAxis(isLeft ? "TriggerValueLeft" : "TriggerValueRight"); } }
    public override bool SecondaryDown { get { return false; } }
    public override bool SecondaryUp { get { return false; } }
    public override bool Secondary { get { return false; } }
    public override bool RunToggleDown { get { return player == null ? false : player.GetButtonDown("RunToggle"); } }
    public override bool RunToggle { get { return player == null ? false : player.GetButton("RunToggle"); } }
    public override bool BatonToggleDown { get { return player == null ? false : player.GetButtonDown("BatonToggle"); } }
    /// <summary>
    /// Each whip-pull direction fires on its own button press or on a flick from either whip stick.
    /// Left and right use the sign of a horizontal flick, Down uses a positive vertical flick and
    /// Back a negative one.
    /// </summary>
    public override bool WhipPullLeft { get { return player == null ? false : (player.GetButtonDown("WhipPullLeft") || leftAxisHorzFlick < 0 || rightAxisHorzFlick < 0); } }
    public override bool WhipPullRight { get { return player == null ? false : (player.GetButtonDown("WhipPullRight") || leftAxisHorzFlick > 0 || rightAxisHorzFlick > 0); } }
    public override bool WhipPullDown { get { return player == null ? false : (player.GetButtonDown("WhipPullDown") || leftAxisVertFlick > 0 || rightAxisVertFlick > 0); } }
    public override bool WhipPullBack { get { return player == null ? false : (player.GetButtonDown("WhipPullBack") || leftAxisVertFlick < 0 || rightAxisVertFlick < 0); } }
    public override bool MenuBack { get { return player == null ? false : player.GetButtonDown("MenuBack"); } }
    public override float WhipValue { get { return player == null ? 0 : player.GetAxis("WhipTrigger"); } }
    public override bool UseBatonDown { get { return player == null ? false : player.GetButtonDown("SwingBaton"); } }
    public override bool UseBatonUp { get { return player == null ? false : player.GetButtonUp("SwingBaton"); } }
    public override bool UseBaton { get { return player == null ? false : player.GetButton("SwingBaton"); } }
    public override bool UseWhipDown { get { return player == null ? false : player.GetButtonDown("UseWhip"); } }
    public override bool UseWhip { get { return player == null ? false : player.GetButton("UseWhip"); } }
    public override bool UseWhipUp { get { return player == null ? false : player.GetButtonUp("UseWhip"); } }
    /// <summary>
    /// Fires on a press of any one of the world-interact, bird-interact or stow actions.
    /// </summary>
    public override bool PutAwayBatonDown { get { return WorldInteractDown || BirdInteractDown || StowItemDown; } }
    public override bool HoldItem { get { return false; } }
    public override bool HoldItemDown { get { return false; } }
    public override bool HoldItemUp { get { return false; } }
    /// <summary>
    /// Grab item is an alias for the world-interact action in all three states.
    /// </summary>
    public override bool GrabItem {  get { return WorldInteract; } }
    public override bool GrabItemDown { get { return WorldInteractDown; } }
    public override bool GrabItemUp { get { return WorldInteractUp; } }
    /// <summary>
    /// A conversation choice is also confirmed by a world-interact or baton-swing press.
    /// </summary>
    public override bool ConversationSelectDown { get { return player == null ? false : player.GetButtonDown("ConversationSelect") || WorldInteractDown || UseBatonDown; } }
    public override bool MenuSelectDown { get { return player == null ? false : player.GetButtonDown("MenuSelect"); } }
    public override bool BirdInteractDown { get { return player == null ? false : player.GetButtonDown("BirdInteract"); } }
    public override bool BirdInteract { get { return player == null ? false : player.GetButton("BirdInteract"); } }
    /// <summary>
    /// GetButtonRepeating keeps returning true at intervals while the button is held, so holding a
    /// direction scrolls through a menu.
    /// </summary>
    public override bool MenuUpDown { get { return player == null ? false : player.GetButtonRepeating("MenuUp"); } }
    public override bool MenuDownDown { get { return player == null ? false : player.GetButtonRepeating("MenuDown"); } }
    public override bool MenuLeftDown { get { return player == null ? false : player.GetButtonRepeating("MenuLeft"); } }
    public override bool MenuRightDown { get { return player == null ? false : player.GetButtonRepeating("MenuRight"); } }
    public override bool MenuLeft { get { return player == null ? false : player.GetButton("MenuLeft"); } }
    public override bool MenuRight { get { return player == null ? false : player.GetButton("MenuRight"); } }
    /// <summary>
    /// Either the fixed or the rebindable toggle action opens the menu.
    /// </summary>
    public override bool MenuToggleDown { get { return player == null ? false : player.GetButtonDown("MenuToggle") || player.GetButtonDown("MenuToggleRebindable"); } }
    public override bool MenuTabNextDown { get { return player == null ? false : player.GetButtonDown("MenuTabNext"); } }
    public override bool MenuTabPrevDown { get { return player == null ? false : player.GetButtonDown("MenuTabPrev"); } }
    /// <summary>
    /// Suppressed while the inventory root menu is open. The null test comes first, so the
    /// inventory is not touched when there is no player.
    /// </summary>
    public override bool TakeOutMap { get { return player == null || PlayerInventoryUI.instance.IsRootOpen ? false : player.GetButtonDown("Map"); } }
    public override bool DrawMapLandmarkDown { get { return false; } }
    public override bool DrawMapLandmark { get { return false; } }
    public override bool SellItemDown { get { return player == null ? false : player.GetButtonDown("MenuSecondary"); } }
    /// <summary>
    /// Launching the bird uses the same press as calling it.
    /// </summary>
    public override bool LaunchBirdDown { get { return CallBirdDown; } }
    public override bool GamepadHeadLockDown { get { return player == null ? false : player.GetButtonDown("Headlock"); } }
    public override bool GamepadHeadLockUp { get { return player == null ? false : player.GetButtonUp("Headlock"); } }
    public override bool StowItemDown { get { return player == null ? false : player.GetButtonDown("StowItem"); } }
    public override bool QuitToMainMenuFromMenuDown { get { return player == null ? false : player.GetButtonDown("MenuQuitToMain"); } }
    public override float GamepadHeadlockHorizontal { get { return player == null ? 0 : player.GetAxis("HeadlockHorizontal"); } }
    public override float GamepadHeadlockVertical { get { return player == null ? 0 : player.GetAxis("HeadlockVertical"); } }
    /// <summary>
    /// Look axes read zero while the inventory root menu is open, so menu input does not also turn
    /// the view.
    /// </summary>
    public override float MouseLookX { get { return player == null || PlayerInventoryUI.instance.IsRootOpen ? 0 : player.GetAxis("MouseLookX"); } }
    public override float MouseLookY { get { return player == null || PlayerInventoryUI.instance.IsRootOpen ? 0 : player.GetAxis("MouseLookY"); } }
    /// <summary>
    /// A squared magnitude of 0.25 means a stick deflection of 0.5; for example (0.3, 0.4) gives
    /// exactly 0.25 and counts. Always false in FPS mode.
    /// </summary>
    public override bool Teleport
    {
        get
        {
            if (VRModeManager.instance.FPSMode)
                return false;
            return StrafeAxes.sqrMagnitude >= 0.25f;
        }
    }

    /// <summary>
    /// Edge detection: true only in the frame the strafe stick crosses the 0.5 deflection from
    /// below, by comparing Rewired's previous-frame value with the current one.
    /// </summary>
    public override bool TeleportDown
    {
        get
        {
            if (VRModeManager.instance.FPSMode)
                return false;
            Vector2 prev = player.GetAxis2DPrev("Strafe", "Walk");
            Vector2 curr = StrafeAxes;
            return prev.sqrMagnitude < 0.25f && curr.sqrMagnitude >= 0.25f;
        }
    }

    /// <summary>
    /// Opposite edge: true only in the frame the stick drops back under the 0.5 deflection.
    /// </summary>
    public override bool TeleportUp
    {
        get
        {
            if (VRModeManager.instance.FPSMode)
                return false;
            Vector2 prev = player.GetAxis2DPrev("Strafe", "Walk");
            Vector2 curr = StrafeAxes;
            return prev.sqrMagnitude >= 0.25f && curr.sqrMagnitude < 0.25f;
        }
    }

    /// <summary>
    /// True only in the frame Turn crosses 0.5 upward; for example previous 0.4 and current 0.6
    /// fires once, and holding at 0.6 gives previous 0.6 next frame, so it does not fire again.
    /// </summary>
    public override bool SnapRightDown
    {
        get
        {
            float prev = player.GetAxisPrev("Turn");
            float curr = player.GetAxis("Turn");
            return prev < 0.5f && curr >= 0.5f;
        }
    }

    /// <summary>
    /// Mirror of SnapRightDown, firing when Turn crosses -0.5 downward.
    /// </summary>
    public override bool SnapLeftDown
    {
        get
        {
            float prev = player.GetAxisPrev("Turn");
            float curr = player.GetAxis("Turn");
            return prev > -0.5f && curr <= -0.5f;
        }
    }

    /// <summary>
    /// Level check, true every frame Turn is held at 0.5 or more.
    /// </summary>
    public override bool SnapRight
    {
        get
        {
            float curr = player.GetAxis("Turn");
            return curr >= 0.5f;
        }
    }

    public override bool SnapLeft
    {
        get
        {
            float curr = player.GetAxis("Turn");
            return curr <= -0.5f;
        }
    }

    /// <summary>
    /// Atan2(strafe, walk) makes 0 degrees straight forward and 90 degrees full right strafe.
    /// Previous-frame values are used, so in the frame TeleportUp fires, when the current stick is
    /// near center, the angle still reflects where the stick was aimed.
    /// </summary>
    public override float TeleportAngle
    {
        get
        {
            if (VRModeManager.instance.FPSMode)
                return 0;
            return Mathf.Atan2(player.GetAxisPrev("Strafe"), player.GetAxisPrev("Walk")) * Mathf.Rad2Deg;
        }
    }

    /// <summary>
    /// Reports only buttons pressed down in this frame, not buttons held.
    /// </summary>
    public override bool AnyButton
    {
        get
        {
            if (player == null)
                return false;
            return player.GetAnyButtonDown();
        }
    }

    public override bool MenuPageLeftDown { get { return player == null ? false : player.GetButtonDown("MenuPageLeft"); } }
    public override bool MenuPageRightDown { get { return player == null ? false : player.GetButtonDown("MenuPageRight"); } }
    public override bool WorldInteractDown { get { return player == null ? false : player.GetButtonDown("WorldInteract"); } }
    public override bool WorldInteract { get { return player == null ? false : player.GetButton("WorldInteract"); } }
    public override bool WorldInteractUp { get { return player == null ? false : player.GetButtonUp("WorldInteract"); } }

    /// <summary>
    /// Raw 2D readings for the primary and secondary whip sticks, read only by the flick detection
    /// in Update.
    /// </summary>
    private Vector2 WhipAxes { get { return player == null ? Vector2.zero : player.GetAxis2DRaw("WhipPullHoriz", "WhipPullVert"); } }
    private Vector2 WhipAxesSecondary { get { return player == null ? Vector2.zero : player.GetAxis2DRaw("WhipPullHoriz0", "WhipPullVert0"); } }
    public override Vector2 StrafeAxes { get { return player == null ? Vector2.zero : player.GetAxis2D("Strafe", "Walk"); } }
    public override Vector2 StrafeAxesRaw { get { return player == null ? Vector2.zero : player.GetAxis2DRaw("Strafe", "Walk"); } }
    public override float TurnAxis { get { return player == null ? 0 : player.GetAxis("Turn"); } }
    public override float PitchAxis { get { return player == null ? 0 : player.GetAxis("Pitch"); } }
    public override bool CallBird { get { return player == null ? false : player.GetButton("CallBird"); } }
    public override bool CallBirdDown { get { return player == null ? false : player.GetButtonDown("CallBird"); } }
    public override bool CallBirdForced { get { return false; } }
    public override bool CommandBirdDown { get { return player == null ? false : player.GetButtonDown("CommandBird"); } }
    public override bool CommandBird { get { return player == null ? false : player.GetButton("CommandBird"); } }
    public override bool CommandBirdUp { get { return player == null ? false : player.GetButtonUp("CommandBird"); } }

    /// <summary>
    /// True when the controller that most recently gave input is a joystick.
    /// </summary>
    public override bool CancelMouseMode
    {
        get
        {
            Controller lastActive = ReInput.controllers.GetLastActiveController();
            return lastActive != null && lastActive.type == ControllerType.Joystick;
        }
    }
    /// <summary>
    /// True in any frame where a mouse or keyboard button changes state.
    /// </summary>
    public override bool EnableMouseMode
    {
        get
        {
            return ReInput.controllers.GetAnyButtonChanged(ControllerType.Mouse) ||
                   ReInput.controllers.GetAnyButtonChanged(ControllerType.Keyboard);
        }
    }

    /// <summary>
    /// No tracked controller exists here, so motion values are always zero.
    /// </summary>
    public override Vector3 velocity { get { return Vector3.zero; } }
    public override Vector3 angularVelocity { get { return Vector3.zero; } }
    public override Vector3 acceleration { get { return Vector3.zero; } }

    /// <summary>
    /// The ushort argument is divided by 1,000,000 and passed as the duration argument of
    /// SetVibration on motor 0 at level 0.8. For example, 3000 becomes 0.003; the ushort maximum
    /// 65535 gives about 0.066.
    /// </summary>
    public override void TriggerHapticPulse(ushort duration)
    {
        double stereoIntensity = duration / 1000000.0;
        player.SetVibration(0, 0.8f, (float)stereoIntensity);
    }

    public override bool IsMotionControls { get { return false; } }
    public override bool IsMouseControls { get { return isMouseControls; } }

    /// <summary>
    /// Runs once per frame. It must run before WhipPull properties are read in the same frame,
    /// because they read the flick fields it writes.
    /// </summary>
    protected void Update()
    {
        if (!isFirstUpdate)
        {
            // Mouse movement or a mouse button change switches to mouse controls. Otherwise a
            // joystick or keyboard button change switches away. If no device changed, the previous
            // value is kept.
            if (ReInput.controllers.GetAnyButtonChanged(ControllerType.Mouse) || ReInput.controllers.Mouse.screenPositionDelta.SqrMagnitude() > 0)
                isMouseControls = true;
            else if (ReInput.controllers.GetAnyButtonChanged(ControllerType.Joystick) ||
            ReInput.controllers.GetAnyButtonChanged(ControllerType.Keyboard))
                isMouseControls = false;
        }

        isFirstUpdate = false;

        // UPDATING WHIP-PULL-FLICK DETECTION
        leftAxisHorzFlick = 0;
        leftAxisVertFlick = 0;
        rightAxisHorzFlick = 0;
        rightAxisVertFlick = 0;

        // The flick fields were cleared just above, so a flick from an earlier frame never
        // lingers.
        var currLeftAxes = WhipAxes;
        var currRightAxes = WhipAxesSecondary;

        // left axes
        float currLeftAxesSqrMag = currLeftAxes.sqrMagnitude;
        // A squared magnitude of 0.05 or less (deflection about 0.22) counts as neutral and
        // refreshes the timestamp every frame the stick rests there.
        if (currLeftAxesSqrMag <= 0.05f)
            leftAxisLastNeutralTime = Time.unscaledTime;
        else if (currLeftAxesSqrMag >= 1.0f && Time.unscaledTime - leftAxisLastNeutralTime <= Mathf.Max(Time.unscaledDeltaTime * 1.5f, CustomBuildOptions.instance.FlickDuration))
        {
            // A flick is full deflection (squared magnitude 1 or more) reached within max(1.5
            // frames, FlickDuration) of leaving neutral. With FlickDuration 0.1 and a 0.016 s
            // frame, leaving neutral at 5.00 and reaching full at 5.08 counts, but reaching it at
            // 5.12 does not. The 1.5-frame floor lets a jump from neutral to full in one slow
            // frame still count.
            leftAxisLastNeutralTime = 0;
            // The dominant component picks the direction, and ties go to vertical. For example
            // (0.9, -0.5) gives horizontal +1 (WhipPullRight), and (-0.6, 0.8) gives vertical +1
            // (WhipPullDown).
            if (Mathf.Abs(currLeftAxes.x) > Mathf.Abs(currLeftAxes.y))
                leftAxisHorzFlick = Mathf.Sign(currLeftAxes.x);
            else
                leftAxisVertFlick = Mathf.Sign(currLeftAxes.y);
        }

        // secondary whip axes
        float currRightAxesSqrMag = currRightAxes.sqrMagnitude;
        // The secondary stick runs the same deadzone, timing and direction rules with its own
        // timestamp, so the two sticks never affect each other's flicks.
        if (currRightAxesSqrMag <= 0.05f)
            rightAxisLastNeutralTime = Time.unscaledTime;
        else if (currRightAxesSqrMag >= 1.0f && Time.unscaledTime - rightAxisLastNeutralTime <= Mathf.Max(Time.unscaledDeltaTime * 1.5f, CustomBuildOptions.instance.FlickDuration))
        {
            // Clearing the timestamp blocks repeat flicks from the secondary stick until it
            // returns to neutral.
            rightAxisLastNeutralTime = 0;
            if (Mathf.Abs(currRightAxes.x) > Mathf.Abs(currRightAxes.y))
                rightAxisHorzFlick = Mathf.Sign(currRightAxes.x);
            else
                rightAxisVertFlick = Mathf.Sign(currRightAxes.y);
        }
    }
}
