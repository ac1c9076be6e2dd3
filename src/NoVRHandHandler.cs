/*
 * Supplies hand input from a gamepad, keyboard and mouse through Unity's Input manager, for play
 * without motion controllers. Discrete buttons are read straight from named input buttons. Analog
 * sticks, the D-pad and the trigger are sampled in LateUpdate into AxisData pairs of previous and
 * current values, and press and release edges are derived from these at a 0.5 threshold.
 * LateUpdate also detects quick stick flicks for the whip properties and, in VR, turns horizontal
 * turn-stick pushes into menu tab changes. A left-hand instance samples only the trigger axis; the
 * stick and D-pad axes are updated only when left is false.
 */
using UnityEngine;

public class NoVRHandHandler : HandHandlerBase
{

    [SerializeField]
    private bool left;

    /// <summary>
    /// Set by LateUpdate for one frame when the turn stick crosses the horizontal threshold in VR,
    /// so a stick push acts as a tab or snap press.
    /// </summary>
    private bool menuTabNextOverride;
    private bool menuTabPrevOverride;

    private struct TouchInfo
    {
        public int ID;
        public int x, y;
        public Vector2 delta;

        /// <summary>
        /// Stores the movement since the previous position before overwriting it; a move from
        /// (10,20) to (13,18) gives a delta of (3,-2).
        /// </summary>
        public void Update(int x, int y)
        {
            delta = new Vector2(x - this.x, y - this.y);
            this.x = x;
            this.y = y;
        }
    }

    TouchInfo[] touches = new TouchInfo[2];

    /// <summary>
    /// Input manager names for each side. primary is also the axis name sampled into triggerAxis.
    /// </summary>
    string primary { get { return (left ? "XBOXLeftPrimary" : "XBOXRightPrimary"); } }
    string primaryButton { get { return (left ? "LeftPrimary" : "RightPrimary"); } }
    string secondary { get { return (left ? "LeftSecondary" : "RightSecondary"); } }

    public override bool IsMotionControls { get { return false; } }

    public override bool Secondary { get { return Input.GetButton(secondary); } }
    public override bool SecondaryDown { get { return Input.GetButtonDown(secondary); } }
    public override bool SecondaryUp { get { return Input.GetButtonUp(secondary); } }

    /// <summary>
    /// The trigger counts as pressed when either button name is active or the analog trigger axis
    /// is at 0.5 or above, so digital and analog triggers both work.
    /// </summary>
    public override bool Trigger { get { return Input.GetButton(primaryButton) || Input.GetButton(primary) || triggerAxis.Positive; } }
    public override bool TriggerDown { get { return Input.GetButtonDown(primaryButton) || Input.GetButtonDown(primary) || triggerAxis.PositiveDown; } }
    public override bool TriggerUp { get { return Input.GetButtonUp(primaryButton) || Input.GetButtonUp(primary) || triggerAxis.PositiveUp; } }
    public override float TriggerValue
    {
        get
        {
            // Returns 1 while the primary button is held, otherwise the analog axis reading.
            return Mathf.Max(Input.GetButton(primary) ? 1 : 0, triggerAxis.currentValue);
        }
    }

    public override bool LeftStickClick { get { return Input.GetButton("LeftStickClick"); } }
    public override bool RightStickClick { get { return Input.GetButton("RightStickClick"); } }
    public override bool LeftStickClickDown { get { return Input.GetButtonDown("LeftStickClick"); } }
    public override bool RightStickClickDown { get { return Input.GetButtonDown("RightStickClick"); } }

    public override bool MenuToggleDown { get { return Input.GetButtonDown("ToggleInventory"); } }
    public override bool BatonToggleDown { get { return Input.GetButtonDown("ToggleWhip"); } }
    public override bool MenuTabNextDown { get { return menuTabNextOverride || Input.GetButtonDown("MenuTabNext"); } }
    public override bool MenuTabPrevDown { get { return menuTabPrevOverride || Input.GetButtonDown("MenuTabPrev"); } }
    public override bool SnapRightDown { get { return menuTabNextOverride || Input.GetButtonDown("SnapRight"); } }
    public override bool SnapLeftDown { get { return menuTabPrevOverride || Input.GetButtonDown("SnapLeft"); } }
    public override bool SnapRight { get { return Input.GetButton("SnapRight"); } }
    public override bool SnapLeft { get { return Input.GetButton("SnapLeft"); } }
    public override bool AnyButton { get { return Input.anyKey; } }
    public override bool MenuPageLeftDown { get { return turnHorizontalAxis.NegativeDown;  } }
    public override bool MenuPageRightDown { get { return turnHorizontalAxis.PositiveDown;  } }

    /// <summary>
    /// Teleport aiming uses the move stick. It is active while the stick vector's squared length is
    /// at least 0.25, which means pushed half way or more; for example, (0.3,0.4) has a squared
    /// length of exactly 0.25 and counts. It is disabled in FPS mode.
    /// </summary>
    public override bool Teleport
    { get
        {
            if (VRModeManager.instance.FPSMode)
                return false;

            Vector2 moveAxis = new Vector2(horizontalAxis.currentValue, verticalAxis.currentValue);
            return moveAxis.sqrMagnitude >= 0.25f;
        }
    }

    public override bool TeleportDown
    {
        get
        {
            if (VRModeManager.instance.FPSMode)
                return false;

            Vector2 moveAxis = new Vector2(horizontalAxis.lastValue, verticalAxis.lastValue);
            Vector2 newMoveAxis = new Vector2(horizontalAxis.currentValue, verticalAxis.currentValue);
            // The press edge compares last frame's stick vector with this frame's against the same
            // 0.25 squared-length threshold.
            return moveAxis.sqrMagnitude < 0.25f && newMoveAxis.sqrMagnitude >= 0.25f;
        }
    }

    public override bool TeleportUp
    {
        get
        {
            if (VRModeManager.instance.FPSMode)
                return false;

            Vector2 moveAxis = new Vector2(horizontalAxis.lastValue, verticalAxis.lastValue);
            Vector2 newMoveAxis = new Vector2(horizontalAxis.currentValue, verticalAxis.currentValue);
            return moveAxis.sqrMagnitude >= 0.25f && newMoveAxis.sqrMagnitude < 0.25f;
        }
    }

    public override float TeleportAngle
    {
        get
        {
            if (VRModeManager.instance.FPSMode)
                return 0;

            // Angle in degrees from straight ahead on the stick (positive vertical), turning
            // towards positive horizontal; a stick at (1,0) gives Atan2(1,0) = 90. It reads
            // lastValue, so on the frame TeleportUp fires the angle is still the one the stick
            // held before it dropped below the threshold.
            return (Mathf.Atan2(horizontalAxis.lastValue, verticalAxis.lastValue) * Mathf.Rad2Deg);
        }
    }


    public override bool CallBirdDown { get { return SecondaryDown ; } }
    public override bool CommandBirdDown { get { return TriggerDown; } }
    public override bool CommandBird { get { return Trigger; } }
    public override bool CommandBirdUp { get { return TriggerUp; } }

    /// <summary>
    /// The flick values are -1, 0 or +1 and are set by LateUpdate for a single frame. Either stick
    /// can trigger each whip direction.
    /// </summary>
    public override bool WhipPullLeft { get { return (leftAxisHorzFlick < 0 || rightAxisHorzFlick < 0); } }
    public override bool WhipPullRight { get { return (leftAxisHorzFlick > 0 || rightAxisHorzFlick > 0); } }
    public override bool WhipPullDown { get { return (leftAxisVertFlick > 0 || rightAxisVertFlick > 0); } }
    public override bool WhipPullBack { get { return (leftAxisVertFlick < 0 || rightAxisVertFlick < 0) ; } }

    public override bool MenuBack { get { return StowItemDown; } } //StowItem is what puts everything away usually...
    public override float WhipValue
    {
        get
        {
            return 0; //whip is on discrete buttons
        }
    }

    /// <summary>
    /// Only the right-hand instance drives the baton and the whip, from its trigger and secondary
    /// buttons respectively.
    /// </summary>
    public override bool UseBatonDown { get { return (!left && TriggerDown); } }
    public override bool UseBatonUp { get { return (!left && TriggerUp); } }
    public override bool UseBaton { get { return (!left && Trigger); } }

    public override bool UseWhipDown { get { return (!left && SecondaryDown); } }
    public override bool UseWhip { get { return (!left && Secondary); } }
    public override bool UseWhipUp { get { return (!left && SecondaryUp); } }

    /// <summary>
    /// Any interaction or stow press also puts the baton away.
    /// </summary>
    public override bool PutAwayBatonDown { get { return WorldInteractDown || BirdInteractDown || StowItemDown; } }

    public override bool WorldInteractDown { get { return Input.GetButtonDown("WorldInteract"); } }
    public override bool WorldInteract { get { return Input.GetButton("WorldInteract"); } }
    public override bool WorldInteractUp { get { return Input.GetButtonUp("WorldInteract"); } }
    public override bool ConversationSelectDown { get { return Input.GetButtonDown("ConversationSelect") || TriggerDown; } }
    public override bool MenuSelectDown { get { return Input.GetButtonDown("MenuSelect"); } }
    public override bool BirdInteractDown { get { return Input.GetButtonDown("BirdInteract"); } }
    public override bool BirdInteract { get { return Input.GetButton("BirdInteract"); } }

    /// <summary>
    /// Menu navigation accepts the move stick, the D-pad or dedicated buttons. The stick and D-pad
    /// use the 0.5 edge, so holding a direction gives one step.
    /// </summary>
    public override bool MenuUpDown { get { return verticalAxis.PositiveDown || dpadVerticalAxis.PositiveDown || Input.GetButtonDown("MenuUp"); } }
    public override bool MenuDownDown { get { return verticalAxis.NegativeDown || dpadVerticalAxis.NegativeDown || Input.GetButtonDown("MenuDown"); } }
    public override bool MenuLeftDown { get {  return horizontalAxis.NegativeDown || dpadHorizontalAxis.NegativeDown || Input.GetButtonDown("MenuLeft"); } }
    public override bool MenuRightDown { get { return horizontalAxis.PositiveDown || dpadHorizontalAxis.PositiveDown || Input.GetButtonDown("MenuRight"); } }

    public override bool MenuLeft { get { return dpadHorizontalAxis.Negative || Input.GetButton("MenuLeft"); } }
    public override bool MenuRight { get { return dpadHorizontalAxis.Positive || Input.GetButton("MenuRight"); } }

    public override bool HoldItem { get { return false;} }
    public override bool HoldItemDown { get { return false; } }
    public override bool HoldItemUp { get { return false; } }

    public override bool GrabItem { get { return WorldInteract; } }
    public override bool GrabItemDown { get { return WorldInteractDown; } }
    public override bool GrabItemUp { get { return WorldInteractUp; } }

    public override Vector2 TouchScrollDelta { get { return touchScrollDelta; } }

    /// <summary>
    /// D-pad left doubles as the hold for the gamepad head lock.
    /// </summary>
    public override bool GamepadHeadLockDown { get { return dpadHorizontalAxis.NegativeDown; } }
    public override bool GamepadHeadLockUp { get { return dpadHorizontalAxis.NegativeUp; } }

    public override bool StowItemDown { get { return Input.GetButtonDown("StowItem"); } }
    public override bool QuitToMainMenuFromMenuDown { get { return Input.GetButtonDown("ToggleMap"); } }

    /// <summary>
    /// Sums both sticks so either one can steer the head lock; the sum can exceed 1 when both push
    /// the same way.
    /// </summary>
    public override float GamepadHeadlockHorizontal { get { return turnHorizontalAxis.currentValue + horizontalAxis.currentValue; } }
    public override float GamepadHeadlockVertical { get { return turnVerticalAxis.currentValue + verticalAxis.currentValue; } }

    public override bool LaunchBirdDown { get { return CallBirdDown; } }
    /// <summary>
    /// ToggleMap opens the map only while the inventory root is closed. The same button also feeds
    /// QuitToMainMenuFromMenuDown.
    /// </summary>
    public override bool TakeOutMap { get { return Input.GetButtonDown("ToggleMap") && !PlayerInventoryUI.instance.IsRootOpen; } }
    public override bool SellItemDown {  get { return BirdInteractDown; } }

    public override Vector3 velocity { get { return Vector3.zero; } }
    public override Vector3 angularVelocity { get { return Vector3.zero; } }
    public override Vector3 acceleration { get { return Vector3.zero; } }

    public override void TriggerHapticPulse(ushort duration)
    {
        //NOT SUPPORTED
    }


    /// <summary>
    /// Level time at which each stick was last seen near centre. It is zeroed after a flick so
    /// that, once level time exceeds the flick window, a held push is not reported again until the
    /// stick passes back through centre.
    /// </summary>
    private float leftAxisLastNeutralTime = 0;
    private float rightAxisLastNeutralTime = 0;
    private float leftAxisHorzFlick = 0;
    private float leftAxisVertFlick = 0;
    private float rightAxisHorzFlick = 0;
    private float rightAxisVertFlick = 0;

    /// <summary>
    /// Holds the previous and current sample of one input axis, and the edge properties compare the
    /// two against ±0.5. For example, last 0.4 and current 0.7 gives PositiveDown; on the next
    /// frame, 0.7 again gives only Positive.
    /// </summary>
    private struct AxisData
    {
        public float lastValue;
        public float currentValue;

        public bool PositiveDown { get { return lastValue < 0.5f && currentValue >= 0.5f; } }
        public bool PositiveUp { get { return lastValue >= 0.5f && currentValue < 0.5f; } }
        public bool Positive { get { return currentValue >= 0.5f; } }
        public bool NegativeDown { get { return lastValue > -0.5f && currentValue <= -0.5f; } }
        public bool NegativeUp { get { return lastValue <= -0.5f && currentValue > -0.5f; } }
        public bool Negative { get { return currentValue <= -0.5f; } }

        public void Update(string axis)
        {
            // The old value must be shifted first; otherwise lastValue would equal currentValue
            // and no edge could ever be seen.
            lastValue = currentValue;
            currentValue = Input.GetAxis(axis);
        }
    }

    private AxisData horizontalAxis;
    private AxisData verticalAxis;
    private AxisData turnHorizontalAxis;
    private AxisData turnVerticalAxis;
    private AxisData dpadHorizontalAxis;
    private AxisData dpadVerticalAxis;
    private AxisData triggerAxis;

    private Vector2 touchScrollDelta;

    protected void LateUpdate()
    {
        // The trigger axis is sampled for both hands. Everything below runs only for the
        // right-hand instance.
        triggerAxis.Update(primary);

        if (left)
            return;

        verticalAxis.Update("Vertical");
        horizontalAxis.Update("Horizontal");

        turnVerticalAxis.Update("VerticalTurn");
        turnHorizontalAxis.Update("HorizontalTurn");

        dpadVerticalAxis.Update("DpadVertical");
        dpadHorizontalAxis.Update("DpadHorizontal");

        //NOTE: Clear out on every frame, just set on the resulting frame
        leftAxisHorzFlick = 0;
        leftAxisVertFlick = 0;
        rightAxisHorzFlick = 0;
        rightAxisVertFlick = 0;

        {
            // A flick needs the stick to go from a squared length below 0.25 (neutral) to one
            // above 0.95 within max(1.5 frames, FlickDuration) seconds. With FlickDuration at 0.1
            // and deltaTime at 0.016, the window is 0.1 s, so a neutral reading at 5.00 s and a
            // full push at 5.08 s count as a flick. Between 0.25 and 0.95 neither branch runs, so
            // the neutral time keeps its last value.
            Vector2 move = new Vector2(horizontalAxis.currentValue, verticalAxis.currentValue);

            float moveLength = move.sqrMagnitude;

            if (moveLength < 0.25f)
            {
                leftAxisLastNeutralTime = Time.timeSinceLevelLoad;
            }
            else if (moveLength > 0.95f)
            {
                if (Time.timeSinceLevelLoad - leftAxisLastNeutralTime <= Mathf.Max(Time.deltaTime * 1.5f, CustomBuildOptions.instance.FlickDuration))
                {
                    leftAxisLastNeutralTime = 0;

                    // The larger component picks the axis and its sign picks the direction. An
                    // exact diagonal, with equal components, goes to the vertical flick.
                    if (Mathf.Abs(move.x) > Mathf.Abs(move.y))
                    {
                        leftAxisHorzFlick = Mathf.Sign(move.x);
                    }
                    else
                    {
                        leftAxisVertFlick = Mathf.Sign(move.y);
                    }
                }
            }
        }
        {
            // The same detection runs for the turn stick and feeds the right-hand flick values.
            Vector2 turn = new Vector2(turnHorizontalAxis.currentValue, turnVerticalAxis.currentValue);

            float turnLength = turn.sqrMagnitude;

            if (turnLength < 0.25f)
            {
                rightAxisLastNeutralTime = Time.timeSinceLevelLoad;
            }
            else if (turnLength > 0.95f)
            {
                if (Time.timeSinceLevelLoad - rightAxisLastNeutralTime <= Mathf.Max(Time.deltaTime * 1.5f, CustomBuildOptions.instance.FlickDuration))
                {
                    rightAxisLastNeutralTime = 0;

                    if (Mathf.Abs(turn.x) > Mathf.Abs(turn.y))
                    {
                        rightAxisHorzFlick = Mathf.Sign(turn.x);
                    }
                    else
                    {
                        rightAxisVertFlick = Mathf.Sign(turn.y);
                    }
                }
            }
        }

        // Cleared every frame so the tab overrides last exactly one frame.
        menuTabNextOverride = false;
        menuTabPrevOverride = false;

        if (VRModeManager.instance.isVR)
        {
            // In VR the turn stick's horizontal edges double as menu tab next and previous and,
            // through the same flags, as snap right and left.
            if (turnHorizontalAxis.PositiveDown)
            {
                menuTabNextOverride = true;
            }
            if (turnHorizontalAxis.NegativeDown)
            {
                menuTabPrevOverride = true;
            }
        }
    }
}
