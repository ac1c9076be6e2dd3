/*
 * Turns SteamVR input for one hand into the game's hand-input interface by overriding
 * HandHandlerBase's buttons, axes and motion values. On each SteamVR pose update, the handler
 * moves the parent transform using either the skeleton action or, after the skeleton has been
 * inactive for a while, the plain pose action. It then sends finger curls to the PlayerToolHand
 * animator and stores fist and handshake flags that IsFist and IsHandshake return. Many button and
 * axis properties read an action from the SwappedMovementAndCommand set when the
 * VR_SWAP_POINTER_AND_LOCOMOTION_HANDS option is 1, and from MovementAndCommand otherwise. Awake
 * fills origin, OnEnable applies the skeleton settings and subscribes, and Start picks the
 * animator the pose handler writes to.
 */
using ExtensionMethods;
using UnityEngine;
using Valve.VR;

public class SteamVRHandHandler : HandHandlerBase
{
    [SerializeField]
    protected SteamVR_Input_Sources steamInputSource;
    [SerializeField]
    protected SteamVR_Action_Skeleton skeletonAction;
    [SerializeField]
    protected SteamVR_Action_Pose poseAction;
    [SerializeField]
    protected Animator handAnim;
    [SerializeField]
    protected GameObject steamVrHand;
    [SerializeField]
    protected EVRSkeletalTransformSpace transformSpace;
    [SerializeField]
    protected SkeletonMode skeletonMode;
    [SerializeField]
    protected EVRSkeletalMotionRange rangeOfMotion;
    private HandAnimator olHandAnimator;
    /// <summary>
    /// Seconds of unscaled time CommandBird has been held since its last press, read by
    /// LaunchBirdDown to tell a tap from a hold.
    /// </summary>
    private float commandBirdDownFor;
    /// <summary>
    /// Stored by the pose handler, since the skeleton branch and the fallback branch each derive it
    /// differently.
    /// </summary>
    private bool fist;
    private bool handshake;
    /// <summary>
    /// Set to 0.5 on every update with an active skeleton; the fallback pose only runs once this
    /// reports UnsetOrFinished, so brief skeleton dropouts do not switch the hand to the pose
    /// action.
    /// </summary>
    private SimpleTimerReal skeletonWasValidTimer = default(SimpleTimerReal);
    
    /// <summary>
    /// Set in Awake to the grandparent transform; the tracked velocity getters use it to turn
    /// skeleton velocities into world space.
    /// </summary>
    public Transform origin { get; private set; }

    protected void Awake()
    {
        // Requires the object to sit at least two levels deep in the hierarchy; a missing parent
        // or grandparent throws here.
        origin = this.transform.parent.parent;
    }

    protected virtual void OnEnable()
    {
        // Paired with the removal in OnDisable so the handler runs only while enabled and is never
        // subscribed twice.
        SteamVR_Input.OnPosesUpdated += this.SteamVR_Input_OnPosesUpdated;
        this.skeletonAction.SetSkeletalTransformSpace(this.steamInputSource, this.transformSpace);
        this.skeletonAction.SetRangeOfMotion(this.steamInputSource, this.rangeOfMotion);
    }

    protected void Start()
    {
        if (this.steamInputSource == SteamVR_Input_Sources.LeftHand)
        {
            this.olHandAnimator = PlayerToolHand.leftHand.Anim;
        }
        else
        {
            // For any source other than LeftHand or RightHand, olHandAnimator stays unassigned.
            if (this.steamInputSource != SteamVR_Input_Sources.RightHand)
                return;
            this.olHandAnimator = PlayerToolHand.rightHand.Anim;
        }
    }

    protected void Update()
    {
        // Resets on the press frame and then adds unscaled time each held frame, so pausing or
        // time scaling does not change how long a press counts as.
        if (this.CommandBirdDown)
            this.commandBirdDownFor = 0.0f;
        else if (this.CommandBird)
            this.commandBirdDownFor += Time.unscaledDeltaTime;
    }

    /// <summary>
    /// Runs on every SteamVR pose update and drives the parent transform, not this transform, so
    /// children of the parent follow the hand.
    /// </summary>
    protected virtual void SteamVR_Input_OnPosesUpdated(bool obj)
    {
        if (!this.skeletonAction.GetActive(this.steamInputSource))
        {
            SteamVR_Action_Pose fallbackPose = this.poseAction;
            // Skips the frame while the skeleton was active recently, or when the pose action is
            // also inactive, leaving the last transform in place.
            if (!this.skeletonWasValidTimer.UnsetOrFinished || !fallbackPose.GetActive(this.steamInputSource))
                return;
            fallbackPose.UpdateTransform(this.steamInputSource, this.transform.parent);
            this.olHandAnimator.Knuckles = false;
            // Without finger data, the hand counts as a fist exactly while HoldItem is held, and
            // it counts as a handshake otherwise.
            this.fist = this.HoldItem;
            this.handshake = !this.fist;
        }
        else
        {
            // Restarted on every active-skeleton update, so the fallback above waits until the
            // skeleton has been silent for this span.
            this.skeletonWasValidTimer.Set(0.5f);
            this.skeletonAction.UpdateTransform(this.steamInputSource, this.transform.parent);
            this.olHandAnimator.Knuckles = true;
            float thumbCurl;
            float indexCurl;
            float middleCurl;
            float ringCurl;
            float pinkyCurl;
            switch (this.skeletonMode)
            {
                // Indices 26 to 30 are the auxiliary bones from eBone_Aux_Thumb to
                // eBone_Aux_PinkyFinger in HandSkeletonBone, and each curl is the length of that
                // bone's position vector in the chosen transform space.
                case SkeletonMode.AUX:
                    Vector3[] bonePositions = this.skeletonAction.GetBonePositions(this.steamInputSource);
                    thumbCurl = bonePositions[26].magnitude;
                    indexCurl = bonePositions[27].magnitude;
                    middleCurl = bonePositions[28].magnitude;
                    ringCurl = bonePositions[29].magnitude;
                    pinkyCurl = bonePositions[30].magnitude;
                    break;
                // Indices 5, 10, 15, 20 and 25 are the last bone of each finger (eBone_Thumb3,
                // then eBone_IndexFinger4 through eBone_PinkyFinger4), and each curl is the length
                // of its position vector.
                case SkeletonMode.TIPS:
                    Vector3[] tipPositions = this.skeletonAction.GetBonePositions(this.steamInputSource);
                    thumbCurl = tipPositions[5].magnitude;
                    indexCurl = tipPositions[10].magnitude;
                    middleCurl = tipPositions[15].magnitude;
                    ringCurl = tipPositions[20].magnitude;
                    pinkyCurl = tipPositions[25].magnitude;
                    break;
                // Reads the z Euler angle of eBone_Thumb2 (4) and the first joints
                // eBone_IndexFinger1, MiddleFinger1, RingFinger1 and PinkyFinger1 (7, 12, 17, 22).
                // The thumb gets its own limits.
                case SkeletonMode.BONE2ROTATION:
                    Quaternion[] boneRotations = this.skeletonAction.GetBoneRotations(this.steamInputSource);
                    thumbCurl = this.ConvertAngle(boneRotations[4].eulerAngles.z, 25f, -50f);
                    indexCurl = this.ConvertAngle(boneRotations[7].eulerAngles.z, -10f, -60f);
                    middleCurl = this.ConvertAngle(boneRotations[12].eulerAngles.z, -10f, -60f);
                    ringCurl = this.ConvertAngle(boneRotations[17].eulerAngles.z, -10f, -60f);
                    pinkyCurl = this.ConvertAngle(boneRotations[22].eulerAngles.z, -10f, -60f);
                    break;
                default:
                    // Unknown modes report fully open fingers, so neither the fist check below nor
                    // the animator sees a curl.
                    pinkyCurl = ringCurl = middleCurl = indexCurl = thumbCurl = 0.0f;
                    break;
            }
            // GripForce is passed alongside the curls, read from the GripForce action for this
            // hand.
            this.olHandAnimator.UpdateFingerCurls(thumbCurl, indexCurl, middleCurl, ringCurl, pinkyCurl, this.GripForce);
            // A fist needs every finger curl above 0.9. A handshake only looks at indexCurl, the index
            // finger, which must be under 0.5.
            this.fist = thumbCurl > 0.9f && indexCurl > 0.9f && middleCurl > 0.9f && ringCurl > 0.9f && pinkyCurl > 0.9f;
            this.handshake = indexCurl < 0.5f;
        }
    }

    /// <summary>
    /// Angles above 60 are moved into the negative range, then shifted by min and divided by max.
    /// For example, for the index finger with min -10 and max -60, 300 becomes -60 and gives
    /// (-60+10)/-60 ≈ 0.83, while 350 becomes -10 and gives 0. For the thumb with min 25 and max
    /// -50, 335 becomes -25 and gives 1.
    /// </summary>
    private float ConvertAngle(float val, float min, float max)
    {
        if (val > 60f)
            val -= 360f;
        return (val - min) / max;
    }

    protected virtual void OnDisable() => SteamVR_Input.OnPosesUpdated -= this.SteamVR_Input_OnPosesUpdated;

    public override bool TriggerDown => false;
    public override bool TriggerUp => false;
    public override bool Trigger => false;
    public override float TriggerValue => 0.0f;
    public override bool SecondaryDown => false;
    public override bool SecondaryUp => false;
    public override bool Secondary => false;
    public override bool MenuToggleDown => SteamVR_Input.__actions_default_in_Inventory.GetStateDown(SteamVR_Input_Sources.Any);
    public override bool MenuTabNextDown => SteamVR_Input.__actions_default_in_MenuTabNext.GetStateDown(SteamVR_Input_Sources.Any);
    public override bool MenuTabPrevDown => SteamVR_Input.__actions_default_in_MenuTabPrev.GetStateDown(SteamVR_Input_Sources.Any);
    /// <summary>
    /// The OrMove snap actions only count while Teleport is not held; the plain SnapTurn actions
    /// count at any time. Both action sets are checked regardless of the swap option, and the three
    /// properties below follow the same pattern.
    /// </summary>
    public override bool SnapRightDown => SteamVR_Input.__actions_MovementAndCommand_in_SnapTurnRight.GetStateDown(this.steamInputSource) || SteamVR_Input.__actions_SwappedMovementAndCommand_in_SnapTurnRight.GetStateDown(this.steamInputSource) || (!this.Teleport && (SteamVR_Input.__actions_MovementAndCommand_in_SnapTurnRightOrMove.GetStateDown(this.steamInputSource) || SteamVR_Input.__actions_SwappedMovementAndCommand_in_SnapTurnRightOrMove.GetStateDown(this.steamInputSource)));
    public override bool SnapLeftDown => SteamVR_Input.__actions_MovementAndCommand_in_SnapTurnLeft.GetStateDown(this.steamInputSource) || SteamVR_Input.__actions_SwappedMovementAndCommand_in_SnapTurnLeft.GetStateDown(this.steamInputSource) || (!this.Teleport && (SteamVR_Input.__actions_MovementAndCommand_in_SnapTurnLeftOrMove.GetStateDown(this.steamInputSource) || SteamVR_Input.__actions_SwappedMovementAndCommand_in_SnapTurnLeftOrMove.GetStateDown(this.steamInputSource)));
    public override bool SnapRight => SteamVR_Input.__actions_MovementAndCommand_in_SnapTurnRight.GetState(this.steamInputSource) || SteamVR_Input.__actions_SwappedMovementAndCommand_in_SnapTurnRight.GetState(this.steamInputSource) || (!this.Teleport && (SteamVR_Input.__actions_MovementAndCommand_in_SnapTurnRightOrMove.GetState(this.steamInputSource) || SteamVR_Input.__actions_SwappedMovementAndCommand_in_SnapTurnRightOrMove.GetState(this.steamInputSource)));
    public override bool SnapLeft => SteamVR_Input.__actions_MovementAndCommand_in_SnapTurnLeft.GetState(this.steamInputSource) || SteamVR_Input.__actions_SwappedMovementAndCommand_in_SnapTurnLeft.GetState(this.steamInputSource) || (!this.Teleport && (SteamVR_Input.__actions_MovementAndCommand_in_SnapTurnLeftOrMove.GetState(this.steamInputSource) || SteamVR_Input.__actions_SwappedMovementAndCommand_in_SnapTurnLeftOrMove.GetState(this.steamInputSource)));
    /// <summary>
    /// Held left snap takes precedence and gives -1, held right snap gives 1, and otherwise the
    /// continuous TurnAxis value is returned.
    /// </summary>
    public override float MotionFPSTurn
    {
        get
        {
            if (SteamVR_Input.__actions_MovementAndCommand_in_SnapTurnLeft.GetState(this.steamInputSource) || SteamVR_Input.__actions_SwappedMovementAndCommand_in_SnapTurnLeft.GetState(this.steamInputSource))
                return -1f;
            return SteamVR_Input.__actions_MovementAndCommand_in_SnapTurnRight.GetState(this.steamInputSource) || SteamVR_Input.__actions_SwappedMovementAndCommand_in_SnapTurnRight.GetState(this.steamInputSource) ? 1f : this.TurnAxis;
        }
    }

    /// <summary>
    /// TakeOutMap reads a press-down state, so it adds to AnyButton only on the frame the map
    /// action is pressed.
    /// </summary>
    public override bool AnyButton => this.Trigger || this.Secondary || this.CallBird || this.CommandBird || this.DrawMapLandmark || this.TakeOutMap || this.Teleport;
    public override bool MenuPageLeftDown => false;
    public override bool MenuPageRightDown => false;
    public override bool BatonToggleDown => false;
    public override Vector3 velocity => this.GetTrackedObjectVelocity();
    public override Vector3 angularVelocity => this.GetTrackedObjectAngularVelocity();
    public override Vector3 acceleration => this.GetTrackedObjectacceleration();

    /// <summary>
    /// Returns zero while the skeleton action is missing or inactive. TransformVector applies
    /// origin's rotation and scale, while the angular version below uses TransformDirection, which
    /// applies rotation only.
    /// </summary>
    public Vector3 GetTrackedObjectVelocity() => this.skeletonAction == null || !this.skeletonAction.GetActive(this.steamInputSource) ? Vector3.zero : this.origin.TransformVector(this.skeletonAction.GetVelocity(this.steamInputSource));

    public Vector3 GetTrackedObjectAngularVelocity() => this.skeletonAction == null || !this.skeletonAction.GetActive(this.steamInputSource) ? Vector3.zero : this.origin.TransformDirection(this.skeletonAction.GetAngularVelocity(this.steamInputSource));

    /// <summary>
    /// Acceleration is taken as the change between the current and last reported velocity, not
    /// divided by any time step, then brought into world space like velocity.
    /// </summary>
    public Vector3 GetTrackedObjectacceleration() => this.skeletonAction == null || !this.skeletonAction.GetActive(this.steamInputSource) ? Vector3.zero : this.origin.TransformVector(this.skeletonAction.GetVelocity(this.steamInputSource) - this.skeletonAction.GetLastVelocity(this.steamInputSource));

    /// <summary>
    /// A duration of 0 and an inactive skeleton both send nothing. The duration is cast to char
    /// because the OpenVR binding takes it in that type, on axis 0 of the skeleton's device.
    /// </summary>
    public override void TriggerHapticPulse(ushort duration)
    {
        if (duration <= 0 || this.skeletonAction == null || !this.skeletonAction.GetActive(this.steamInputSource))
            return;
        OpenVR.System.TriggerHapticPulse(this.skeletonAction.GetDeviceIndex(this.steamInputSource), 0U, (char) duration);
    }

    public override bool CallBird => SteamVR_Input.__actions_default_in_Whistle.GetState(this.steamInputSource);
    public override bool CallBirdDown => SteamVR_Input.__actions_default_in_Whistle.GetStateDown(this.steamInputSource);
    public override bool ConversationSelectDown => SteamVR_Input.__actions_default_in_Interact.GetStateDown(SteamVR_Input_Sources.Any);
    /// <summary>
    /// The swap option picks which action set supplies the command button, and the Down and Up
    /// versions below use the same choice.
    /// </summary>
    public override bool CommandBird => Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1 ? SteamVR_Input.__actions_SwappedMovementAndCommand_in_CommandBird.GetState(this.steamInputSource) : SteamVR_Input.__actions_MovementAndCommand_in_CommandBird.GetState(this.steamInputSource);
    public override bool CommandBirdDown => Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1 ? SteamVR_Input.__actions_SwappedMovementAndCommand_in_CommandBird.GetStateDown(this.steamInputSource) : SteamVR_Input.__actions_MovementAndCommand_in_CommandBird.GetStateDown(this.steamInputSource);
    public override bool CommandBirdUp => Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1 ? SteamVR_Input.__actions_SwappedMovementAndCommand_in_CommandBird.GetStateUp(this.steamInputSource) : SteamVR_Input.__actions_MovementAndCommand_in_CommandBird.GetStateUp(this.steamInputSource);
    public override bool DrawMapLandmark => SteamVR_Input.__actions_default_in_Interact.GetState(this.steamInputSource);
    public override bool DrawMapLandmarkDown => SteamVR_Input.__actions_default_in_Interact.GetStateDown(this.steamInputSource);
    public override bool Grip => SteamVR_Input.__actions_default_in_GrabGrip.GetState(this.steamInputSource);
    public override bool HoldItem => SteamVR_Input.__actions_default_in_GrabGrip.GetState(this.steamInputSource) || SteamVR_Input.__actions_default_in_GrabPinch.GetState(this.steamInputSource);
    /// <summary>
    /// Fires when grip and pinch go down together, or when one goes down while the other is not
    /// held, so pressing the second button while the first is held does not fire again.
    /// </summary>
    public override bool HoldItemDown => SteamVR_Input.__actions_default_in_GrabGrip.GetStateDown(this.steamInputSource) && SteamVR_Input.__actions_default_in_GrabPinch.GetStateDown(this.steamInputSource) || SteamVR_Input.__actions_default_in_GrabGrip.GetStateDown(this.steamInputSource) && !SteamVR_Input.__actions_default_in_GrabPinch.GetState(this.steamInputSource) || SteamVR_Input.__actions_default_in_GrabPinch.GetStateDown(this.steamInputSource) && !SteamVR_Input.__actions_default_in_GrabGrip.GetState(this.steamInputSource);
    /// <summary>
    /// Releasing either grip or pinch counts as an up, even if the other is still held, unless
    /// GrabHold is true.
    /// </summary>
    public override bool HoldItemUp => !this.GrabHold && (SteamVR_Input.__actions_default_in_GrabGrip.GetStateUp(this.steamInputSource) || SteamVR_Input.__actions_default_in_GrabPinch.GetStateUp(this.steamInputSource));
    public override bool TakeOutMap => SteamVR_Input.__actions_default_in_Map.GetStateDown(SteamVR_Input_Sources.Any);
    /// <summary>
    /// Reads both action sets regardless of the swap option, as do TeleportDown and TeleportUp.
    /// </summary>
    public override bool Teleport => SteamVR_Input.__actions_SwappedMovementAndCommand_in_Teleport.GetState(this.steamInputSource) || SteamVR_Input.__actions_MovementAndCommand_in_Teleport.GetState(this.steamInputSource);
    public override bool TeleportDown => SteamVR_Input.__actions_SwappedMovementAndCommand_in_Teleport.GetStateDown(this.steamInputSource) || SteamVR_Input.__actions_MovementAndCommand_in_Teleport.GetStateDown(this.steamInputSource);
    public override bool TeleportUp => SteamVR_Input.__actions_SwappedMovementAndCommand_in_Teleport.GetStateUp(this.steamInputSource) || SteamVR_Input.__actions_MovementAndCommand_in_Teleport.GetStateUp(this.steamInputSource);
    public override bool WorldInteract => SteamVR_Input.__actions_default_in_Interact.GetState(this.steamInputSource);
    public override bool WorldInteractDown => SteamVR_Input.__actions_default_in_Interact.GetStateDown(this.steamInputSource);
    public override bool WorldInteractUp => SteamVR_Input.__actions_default_in_Interact.GetStateUp(this.steamInputSource);

    /// <summary>
    /// Gives zero in teleport mode or without Secondary; otherwise it returns this transform's
    /// forward passed through Flatten(0.0f), then normalized.
    /// </summary>
    public override Vector3 FPSMove => VRModeManager.instance.TeleportMode || !this.Secondary ? Vector3.zero : this.transform.forward.Flatten(0.0f).normalized;
    
    /// <summary>
    /// Tries the joystick first, and any nonzero deflection wins. If the joystick is centered, it
    /// returns the MoveDirection axis only while MovePressed is held, and zero otherwise. Reads
    /// from any hand, not just this one.
    /// </summary>
    public override Vector2 StrafeAxes
    {
        get
        {
            Vector2 axes = Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) != 1 ? SteamVR_Input.__actions_MovementAndCommand_in_MoveJoystick.GetAxis(SteamVR_Input_Sources.Any) : SteamVR_Input.__actions_SwappedMovementAndCommand_in_MoveJoystick.GetAxis(SteamVR_Input_Sources.Any);
            if (axes.sqrMagnitude > 0f)
                return axes;
            if (Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1)
            {
                if (SteamVR_Input.__actions_SwappedMovementAndCommand_in_MovePressed.GetState(SteamVR_Input_Sources.Any))
                    return SteamVR_Input.__actions_SwappedMovementAndCommand_in_MoveDirection.GetAxis(SteamVR_Input_Sources.Any);
            }
            else if (SteamVR_Input.__actions_MovementAndCommand_in_MovePressed.GetState(SteamVR_Input_Sources.Any))
                return SteamVR_Input.__actions_MovementAndCommand_in_MoveDirection.GetAxis(SteamVR_Input_Sources.Any);
            return Vector2.zero;
        }
    }

    public override Vector2 TeleportAxes => Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1 ? SteamVR_Input.__actions_SwappedMovementAndCommand_in_TeleportAxes.GetAxis(this.steamInputSource) : SteamVR_Input.__actions_MovementAndCommand_in_TeleportAxes.GetAxis(this.steamInputSource);
    public override float TurnAxis
    {
        get
        {
            // The swapped TurnPressed is checked first and the normal one second, whatever the
            // option says. Only the final joystick fallback follows the swap option.
            if (SteamVR_Input.__actions_SwappedMovementAndCommand_in_TurnPressed.GetState(SteamVR_Input_Sources.Any))
                return SteamVR_Input.__actions_SwappedMovementAndCommand_in_TurnDirection.GetAxis(SteamVR_Input_Sources.Any).x;
            if (SteamVR_Input.__actions_MovementAndCommand_in_TurnPressed.GetState(SteamVR_Input_Sources.Any))
                return SteamVR_Input.__actions_MovementAndCommand_in_TurnDirection.GetAxis(SteamVR_Input_Sources.Any).x;
            return Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1 ? SteamVR_Input.__actions_SwappedMovementAndCommand_in_Turn.GetAxis(SteamVR_Input_Sources.Any).x : SteamVR_Input.__actions_MovementAndCommand_in_Turn.GetAxis(SteamVR_Input_Sources.Any).x;
        }
    }

    public override float PitchAxis => Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1 ? SteamVR_Input.__actions_SwappedMovementAndCommand_in_Turn.GetAxis(SteamVR_Input_Sources.Any).y : SteamVR_Input.__actions_MovementAndCommand_in_Turn.GetAxis(SteamVR_Input_Sources.Any).y;
    public override bool TeleportPreview => Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1 ? SteamVR_Input.__actions_SwappedMovementAndCommand_in_PreviewTeleport.GetState(SteamVR_Input_Sources.Any) : SteamVR_Input.__actions_MovementAndCommand_in_PreviewTeleport.GetState(SteamVR_Input_Sources.Any);
    public override bool TeleportPreviewUp => Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1 ? SteamVR_Input.__actions_SwappedMovementAndCommand_in_PreviewTeleport.GetStateUp(SteamVR_Input_Sources.Any) : SteamVR_Input.__actions_MovementAndCommand_in_PreviewTeleport.GetStateUp(SteamVR_Input_Sources.Any);
    public override bool CommandBirdPreview => Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1 ? SteamVR_Input.__actions_SwappedMovementAndCommand_in_PreviewCommand.GetState(SteamVR_Input_Sources.Any) : SteamVR_Input.__actions_MovementAndCommand_in_PreviewCommand.GetState(SteamVR_Input_Sources.Any);
    public override float WhipValue => SteamVR_Input.__actions_default_in_WhipTrigger.GetAxis(SteamVR_Input_Sources.Any);
    public override bool ReleaseBaton => !SteamVR_Input.__actions_default_in_GrabGrip.GetState(this.steamInputSource);
    public override float GripForce => SteamVR_Input.__actions_default_in_GripForce.GetAxis(this.steamInputSource);
    /// <summary>
    /// True on the release frame when the hold lasted under 0.06 seconds, as counted in Update. For
    /// example, a press released three frames later at 90 frames a second has about 0.022 seconds
    /// added, so it launches.
    /// </summary>
    public override bool LaunchBirdDown => this.CommandBirdUp && this.commandBirdDownFor < 0.06f;
    public override bool SupportsSqueeze => true;
    public override bool IsFist => this.fist;
    public override bool IsHandshake => this.handshake;

    /// <summary>
    /// Chooses the curl source: tip bone positions, auxiliary bone positions, or the rotation of
    /// each finger's first joint.
    /// </summary>
    public enum SkeletonMode
    {
      TIPS,
      AUX,
      BONE2ROTATION,
    }

    /// <summary>
    /// The ordinals give names to the numeric bone indices read in the pose handler; for example,
    /// eBone_Aux_Thumb is 26 and eBone_PinkyFinger4 is 25.
    /// </summary>
    private enum HandSkeletonBone
    {
      eBone_Root,
      eBone_Wrist,
      eBone_Thumb0,
      eBone_Thumb1,
      eBone_Thumb2,
      eBone_Thumb3,
      eBone_IndexFinger0,
      eBone_IndexFinger1,
      eBone_IndexFinger2,
      eBone_IndexFinger3,
      eBone_IndexFinger4,
      eBone_MiddleFinger0,
      eBone_MiddleFinger1,
      eBone_MiddleFinger2,
      eBone_MiddleFinger3,
      eBone_MiddleFinger4,
      eBone_RingFinger0,
      eBone_RingFinger1,
      eBone_RingFinger2,
      eBone_RingFinger3,
      eBone_RingFinger4,
      eBone_PinkyFinger0,
      eBone_PinkyFinger1,
      eBone_PinkyFinger2,
      eBone_PinkyFinger3,
      eBone_PinkyFinger4,
      eBone_Aux_Thumb,
      eBone_Aux_IndexFinger,
      eBone_Aux_MiddleFinger,
      eBone_Aux_RingFinger,
      eBone_Aux_PinkyFinger,
      eBone_Count,
    }
}
