/*
 * Turns the hand tool into a whip. A throw gesture or button press scores the registered targets
 * and sends a rope tip out to the best one, or straight ahead if none qualifies; the player can
 * then pull the hooked target in a chosen direction. LateUpdate runs everything each frame as a
 * state machine over doWhip, doWhipProj (tip travelling), doWhipProjRetract (tip returning) and a
 * non-null currentTarget (hooked), with separate input paths for gamepad and motion controls.
 * DoWhip starts a throw through ScoreValidTargets and ChooseTarget over the shared static
 * registry, and BreakWhip and ReleaseTarget end it. Timers gate each step, and static events
 * report connect, release, pull, miss and form changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;

public class PlayerToolWhip : PlayerHandTool {
    [SerializeField]
    private Transform trackedPos;

    [SerializeField]
    private WhipRope whipRope;

    [SerializeField]
    protected PooledPrefab whipImpactEffect;

    [SerializeField]
    protected PooledPrefab whipConnectEffect;

    [SerializeField]
    protected LayerMask blockingLayers;

    [SerializeField]
    private float minAutoReleaseSpeed;

    [SerializeField]
    private Transform audioPositionTransform;

    [SerializeField]
    private SoundPlayer loopingSoundPlayer;

    [SerializeField]
    protected Animator whipAnimator;

    [SerializeField]
    protected GameObject[] whipUpgradeGameobjects;

    /// <summary>
    /// Starts true so that, if the whip is still locked on the first LateUpdate, the upgrade
    /// objects are switched off once; after that it only flips when the unlock state changes.
    /// </summary>
    private bool whipUpgradeDetected = true;

    public enum WhipPullDirection {
        Back,
        Down,
        Left,
        Right,
        TO_PLAYER,
        TO_WHIP
    }

    /// <summary>
    /// A target's weight is multiplied into its score in ScoreValidTargets, so with equal aim a
    /// weight of 1 outranks 0.75, which outranks 0.5.
    /// </summary>
    public static class WhipWeights {
        public const float Cruft = 0.5f;
        public const float Pickup = 0.75f;
        public const float Enemy = 1f;
    }

    /// <summary>
    /// Holds the last state reported through events, so the setter fires OnWhipConnected only on a
    /// false-to-true change and OnWhipReleased only on true-to-false; setting the same value again
    /// fires nothing.
    /// </summary>
    private bool _whipWasConnected;

    public bool whipConnected {
        get {
            return _whipConnected;
        }

        private set {
            _whipConnected = value;
            if (_whipConnected) {
                if (!_whipWasConnected) {
                    _whipWasConnected = true;
                    if (OnWhipConnected != null) {
                        OnWhipConnected();
                    }
                }
            } else if (_whipWasConnected) {
                _whipWasConnected = false;
                if (OnWhipReleased != null) {
                    OnWhipReleased();
                }
            }
        }
    }

    private bool _whipConnected;

    public static event Action OnWhipWiff;
    public static event Action OnWhipConnected;
    public static event Action OnWhipReleased;
    public static event Action OnWhipPull;
    public static event Action OnWhipEnabled;
    public static event Action OnWhipDisabled;

    /// <summary>
    /// Shared by every whip instance and filled through AddWhipTarget and RemoveWhipTarget; hint
    /// display and GetValidTargets both iterate it.
    /// </summary>
    private static List<IWhipTarget> allWhipTargets = new List<IWhipTarget>();

    public static void AddWhipTarget(IWhipTarget target) {
        allWhipTargets.Add(target);
    }

    /// <summary>
    /// The hint is turned off before removal, since the hint-clearing loops in LateUpdate no longer
    /// reach a removed target.
    /// </summary>
    public static void RemoveWhipTarget(IWhipTarget target) {
        target.EnableWhipHint(false);
        allWhipTargets.RemoveSwap(target);
    }

    /// <summary>
    /// Hand positions are sampled in this transform's space, so moving or teleporting the root does
    /// not show up as hand velocity.
    /// </summary>
    protected Transform cameraRoot {
        get {
            return VRModeManager.instance.ActiveConfig.teleportRoot;
        }
    }

    /// <summary>
    /// Angle limits are stored as cosines so later checks compare a dot product of unit vectors
    /// directly: maxAngle 30 gives about 0.866, maxCamAngle 75 about 0.259, and a dot above the
    /// value means inside the limit.
    /// </summary>
    protected void Awake() {
        if (whipRope != null) {
            whipRope.gameObject.SetActive(false);
        }

        maxWhipCos = Mathf.Cos(maxAngle * Mathf.Deg2Rad);
        maxCamCos = Mathf.Cos(maxCamAngle * Mathf.Deg2Rad);
        maxNoVRCos = Mathf.Cos(maxNoVRAngle * Mathf.Deg2Rad);
        maxNoVRNearCos = Mathf.Cos(maxNoVRNearAngle * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Zeroing the ring and resetting lastPos keeps samples from before the disable, and any
    /// distance moved meanwhile, out of the first velocity estimates; watchTrigger arms the tool
    /// for a new throw.
    /// </summary>
    protected void OnEnable() {
        for (int i = 0; i < VELOCITY_RING_MAX; i++) {
            velocityRing[i] = Vector3.zero;
        }

        lastPos = trackedPos != null ? trackedPos.position : transform.position;
        watchTrigger = true;
    }

    /// <summary>
    /// Any throw or hook is cancelled, every state flag is cleared and the rope collapses onto its
    /// own origin, so re-enabling starts from idle.
    /// </summary>
    protected void OnDisable() {
        BreakWhip();
        ReleaseTarget();

        watchTrigger = false;
        whipProjPos = whipRope.transform.position;
        doWhip = doWhipProj = doWhipProjRetract = doingPull = false;
        whipRope.SetEndPoints(whipProjPos, whipProjPos);
    }

    public override void StopTool() {
    }

    /// <summary>
    /// Returns early while the tip is already coming back, so repeated calls do not restart the
    /// retract. If the tip is out or a target is hooked, retracting starts from the target's
    /// current position and the target is released; with nothing out, it only re-arms watchTrigger.
    /// </summary>
    public void BreakWhip() {
        if (doWhipProjRetract)
            return;

        if (doWhipProj || currentTarget != null) {
            doWhipProj = false;
            doWhipProjRetract = true;

            if (currentTargetGO != null) {
                whipProjPos = currentTarget.position;
            }

            ReleaseTarget();
        } else {
            watchTrigger = true;
        }
    }

    /// <summary>
    /// Gesture throws require whipBounceTimer to be UnsetOrFinished, so this blocks them for 0.15
    /// seconds.
    /// </summary>
    public void DelayMotionControls() {
        whipBounceTimer.Set(0.15f);
    }

    [SerializeField]
    private float maxRange = 20;

    [SerializeField]
    private float maxAngle = 30;

    [SerializeField]
    private float maxCamAngle = 75;

    [SerializeField]
    private float maxNoVRAngle = 10;

    [SerializeField]
    private float maxNoVRNearAngle = 25;

    [SerializeField]
    private float nearRange = 1f;

    [SerializeField]
    private float minWhipVelocity = 5;

    [SerializeField]
    private float whipProjSpeed = 20;

    [SerializeField]
    private float whipProjRetractSpeed = 100;

    [SerializeField]
    private float motionPostPullDelay = 0.25f;

    [SerializeField]
    private float gamepadWhipDelay = 0.1f;

    [SerializeField]
    private float impactDelayBeforePull = 0.25f;

    [SerializeField]
    private float connectTimeBeforePull = 0.1f;

    [SerializeField]
    private float outOfRangeBreakDelay = 0.25f;

    /// <summary>
    /// The last VELOCITY_RING_MAX hand velocities in cameraRoot space, written at velocityRingIndex
    /// and read by VelocityLinearRegression.
    /// </summary>
    private Vector3[] velocityRing = new Vector3[VELOCITY_RING_MAX];

    private Vector3[] positionRing = new Vector3[VELOCITY_RING_MAX];
    private float lastTriggerValue = 1;
    /// <summary>
    /// Fastest world-space swing seen while the trigger is held, used for auto-release; reset by
    /// DoWhip and by any frame that neither qualifies nor triggers a release.
    /// </summary>
    private Vector3 maxVelocity = Vector3.zero;

    private SimpleTimer connectPullWaitTimer;
    private SimpleTimer connectSnapTimer;
    private SimpleTimer impactWaitTimer;
    private SimpleTimer whipBounceTimer;
    private SimpleTimer outOfRangeTimer;
    private SimpleTimer gamepadWhipDelayTimer;
    private SimpleTimer motionPostPullDelayTimer;
    private bool animatorWhipMode;
    private bool animatorNeedsCrossfade;
    private bool doWhip;
    private bool doWhipProj;
    private bool doWhipProjRetract;
    private bool doingPull;
    private Vector3 whipProjPos;
    private Vector3 whipProjTarget;
    private bool whipAttached;
    private IWhipTarget currentTarget;
    private UnityEngine.GameObject currentTargetGO;

    const int VELOCITY_RING_MAX = 4;

    private int velocityRingIndex;
    private Vector3 lastPos;
    private bool watchTrigger;
    /// <summary>
    /// LateUpdate overwrites this at the end of every frame with its local copy, which is zero
    /// outside motion controls, so a value set for a gamepad throw only lasts until DoWhip has run.
    /// </summary>
    private Vector3 latestAvgVelocity;

    private float maxWhipCos;
    private float maxCamCos;
    private float maxNoVRCos;
    private float maxNoVRNearCos;

    private bool wasWhipFormLastFrame;
    private bool wasRetractingLastFrame;

    private bool showingHints;

    void LateUpdate() {
        // BreakWhip returns early while retracting, so the reference to a destroyed or deactivated
        // target is also dropped here.
        if (currentTargetGO == null || !currentTargetGO.activeInHierarchy) {
            if (currentTarget != null) {
                BreakWhip();
                currentTarget = null;
            }
        }

        // While the whip is locked, the upgrade objects are hidden once and the rest of the frame
        // is skipped, but only after any throw in flight has finished.
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP) && !doWhipProj && !doWhipProjRetract && !doWhip) {
            if (whipUpgradeDetected) {
                whipUpgradeDetected = false;
                for (int i = 0; i < whipUpgradeGameobjects.Length; i++) {
                    whipUpgradeGameobjects[i].SetActive(false);
                }
            }
            return;
        } else if (!whipUpgradeDetected) {
            whipUpgradeDetected = true;
            for (int i = 0; i < whipUpgradeGameobjects.Length; i++) {
                whipUpgradeGameobjects[i].SetActive(true);
            }
        }

        // Openness toward whip form, 0 to 1: a button state on gamepad, the analog WhipValue on
        // motion controls; it also drives the animator and becomes next frame's lastTriggerValue.
        float gamepadOrbMode = 0;
        // This local shadows the field and stays zero unless motion controls fill it; the
        // hooked-target snap check reads it, and it is written back to the field at the end of the
        // frame.
        Vector3 latestAvgVelocity = Vector3.zero;

        if (VRModeManager.instance.GamepadMode) {
            bool requestThrow = false;
            bool requestRelease = false;

            // A press only counts while time is running and the inventory root menu is closed.
            requestThrow = myHand.handHandler.UseWhipDown && TimeManager.instance.timeScale != 0 && !PlayerInventoryUI.instance.IsRootOpen;
            requestRelease = myHand.handHandler.UseWhipUp;
            gamepadOrbMode = requestThrow ? 1 : 0;

            // A press first plays the swing animation and starts gamepadWhipDelayTimer; when the
            // timer ends, the throw is aimed from the hand at the point maxRange ahead of the
            // camera. Example: camera at the origin facing +z, maxRange 20, hand at (0.3, -0.4,
            // 0.2) gives (-0.3, 0.4, 19.8).
            if (gamepadWhipDelayTimer.SetAndFinished && Camera.main != null) {
                gamepadWhipDelayTimer.Clear();
                this.latestAvgVelocity = Camera.main.transform.position + Camera.main.transform.forward * maxRange - trackedPos.position;
                DoWhip();
            } else if (!doWhip && !gamepadWhipDelayTimer.IsSet) {
                if (watchTrigger && requestThrow) {
                    ReleaseTarget();
                    myHand.Anim.WhipSwing();
                    watchTrigger = false;
                    gamepadWhipDelayTimer.Set(gamepadWhipDelay);
                } else if (!watchTrigger && requestRelease) {
                    // Releasing the button while a throw is out (watchTrigger false) breaks it.
                    BreakWhip();
                }
            }
        } else if (myHand.handHandler.IsMotionControls) {
            // Velocity is this frame's displacement in cameraRoot space over deltaTime, or zero
            // for a frame with no time, stored at the current ring slot; realSpaceVelocity
            // converts it back to world space for the camera-angle tests.
            Vector3 currPos = trackedPos != null ? trackedPos.position : transform.position;
            currPos = cameraRoot.InverseTransformPoint(currPos);
            Vector3 velocity = velocityRing[velocityRingIndex] = Time.deltaTime > 0f ? (currPos - lastPos) / Time.deltaTime : Vector3.zero;
            Vector3 realSpaceVelocity = velocity;
            realSpaceVelocity = cameraRoot.TransformVector(realSpaceVelocity);
            positionRing[velocityRingIndex] = currPos;
            lastPos = currPos;

            // While ready to throw, hints show on targets within maxRange - 1 of cameraRoot (under
            // 19 m with the default 20); once a throw is out they are switched off.
            if (watchTrigger && !doWhipProj && !doWhipProjRetract) {
                showingHints = true;
                for (int i = 0; i < allWhipTargets.Count; i++) {
                    IWhipTarget target = allWhipTargets[i];
                    bool enable = Vector3.Distance(target.position, cameraRoot.position) < maxRange - 1;
                    target.EnableWhipHint(enable);
                }
            } else if (showingHints) {
                for (int i = 0; i < allWhipTargets.Count; i++) {
                    IWhipTarget target = allWhipTargets[i];
                    target.EnableWhipHint(false);
                }
            }

            gamepadOrbMode = myHand.handHandler.WhipValue;

            // Smoothed velocity from the last four samples, evaluated at the newest one.
            this.latestAvgVelocity = latestAvgVelocity = VelocityLinearRegression(1);

            // Letting go of the trigger throws: a value that is falling and under 0.9, or any
            // value under 0.1, counts as a release. The throw fires only if the swing points
            // within maxCamAngle of the view and whipBounceTimer allows it; watchTrigger is
            // cleared either way.
            if (watchTrigger && motionPostPullDelayTimer.UnsetOrFinished) {
                if ((gamepadOrbMode < lastTriggerValue && gamepadOrbMode < 0.9f) || gamepadOrbMode < 0.1f) {
                    watchTrigger = false;
                    if (!doWhip && Camera.main != null && Vector3.Dot(Camera.main.transform.forward,
                            this.latestAvgVelocity.normalized) > maxCamCos && whipBounceTimer.UnsetOrFinished) {
                        for (int i = 0; i < validTargetCount; i++) {
                            validTargetScores[i] = 0.1f;
                        }

                        DoWhip();
                    }
                } else if (myHand.handHandler.IsMotionControls && !doWhip) {
                    float vel = realSpaceVelocity.sqrMagnitude;
                    float maxVel = maxVelocity.sqrMagnitude;
                    bool satisfiesVelocity = vel > minAutoReleaseSpeed * minAutoReleaseSpeed;
                    bool satisfiesAngle = Camera.main != null && Vector3.Dot(Camera.main.transform.forward,
                        realSpaceVelocity.normalized) > maxCamCos;
                    if (satisfiesVelocity && satisfiesAngle) {
                        if (maxVel < vel) {
                            maxVelocity = realSpaceVelocity;
                        }

                        Color col = Color.blue;

                        if (maxVelocity.sqrMagnitude > realSpaceVelocity.sqrMagnitude) {
                            col = Color.cyan;
                        }
                    } else if (maxVel > minAutoReleaseSpeed * minAutoReleaseSpeed * 1.1f && whipBounceTimer.UnsetOrFinished && Camera.main != null) {
                        // The peak is projected onto the plane normal to the camera's up axis and
                        // set to length minWhipVelocity + 0.5, so DoWhip's speed check passes:
                        // with minWhipVelocity 5, 30.25 exceeds 25.
                        this.latestAvgVelocity = Vector3.ProjectOnPlane(maxVelocity, Camera.main.transform.up).normalized *
                                                 (minWhipVelocity + 0.5f);
                        DoWhip();
                    } else {
                        maxVelocity = Vector3.zero;
                        // A fast swing pointing away from the view blocks gesture throws for 0.075
                        // seconds.
                        if (satisfiesVelocity && !satisfiesAngle) {
                            whipBounceTimer.Set(0.075f);
                        }
                    }
                }
            } else if (!watchTrigger && gamepadOrbMode > 0.9f) {
                // With a throw out, squeezing the trigger past 0.9 breaks it.
                BreakWhip();
            }

        }

        // On the first frame of every retract, after pulls as well as misses, the return sound
        // plays and the loop stops. OnWhipWiff fires, and the swing animation ends unless a pull
        // is being animated.
        if (doWhipProjRetract) {
            if (!wasRetractingLastFrame) {
                AudioManager.instance.PlaySound3DFollowTransformAndForget("baton_whip_retract", audioPositionTransform);
                loopingSoundPlayer.Stop();

                wasRetractingLastFrame = true;

                if (!doingPull) myHand.Anim.StopWhipSwing();
                if (OnWhipWiff != null) OnWhipWiff();
            }

            ReleaseTarget();
            // The tip chases the rope origin, which moves with the hand; MoveTowards returns the
            // destination itself once within one step, so the equality test ends the retract,
            // resets every flag to idle and re-arms watchTrigger.
            whipProjPos = Vector3.MoveTowards(whipProjPos, this.whipRope.transform.position, whipProjRetractSpeed * Time.deltaTime);
            whipRope.SetEndPoints(whipProjPos, this.whipRope.transform.position);

            if (whipProjPos == this.whipRope.transform.position) {
                AudioManager.instance.PlaySound3DFollowTransformAndForget("baton_whip_retract_end", audioPositionTransform);
                doWhip = false;
                doWhipProjRetract = false;
                doingPull = false;
                this.whipRope.gameObject.SetActive(false);
                myHand.handHandler.TriggerHapticPulse(500);
                wasRetractingLastFrame = false;
                watchTrigger = true;
            }
        } else if (doWhipProj) {
            // Chase target
            if (currentTarget != null) {
                whipProjTarget = currentTarget.position;
            }

            // The segment covered this frame is linecast against blockingLayers, so geometry
            // cannot be skipped between frames even at high speed.
            Vector3 prevPos = whipProjPos;
            if (!impactWaitTimer.IsSet) {
                whipProjPos = Vector3.MoveTowards(whipProjPos, whipProjTarget, whipProjSpeed * Time.deltaTime);

                // Check for world impact
                RaycastHit hit;
                if (Physics.Linecast(prevPos, whipProjPos, out hit, this.blockingLayers)) {
                    impactWaitTimer.Set(impactDelayBeforePull);
                    // A hit pins the tip at the contact point and releases any target. It also
                    // spawns the impact effect facing along the surface normal; with no target
                    // left, the throw retracts after impactDelayBeforePull.
                    whipProjPos = hit.point;
                    whipProjTarget = whipProjPos;

                    if (currentTarget != null) {
                        currentTarget.Release();
                    }
                    currentTarget = null;
                    currentTargetGO = null;

                    if (whipImpactEffect) {
                        var inst = PrefabPools.instance.GetInstance(whipImpactEffect);
                        if (inst) {
                            inst.transform.position = hit.point;
                            inst.transform.rotation = Quaternion.LookRotation(hit.normal);
                        }
                    }
                } else if (whipProjPos == whipProjTarget) {
                    impactWaitTimer.Set(impactDelayBeforePull);
                }
            } else {
                whipProjPos = whipProjTarget;
            }

            whipRope.SetEndPoints(whipProjPos, this.whipRope.transform.position);

            // After the delay, a miss retracts. A hit calls DoImpact, pulses haptics, starts
            // connectPullWaitTimer and sets whipConnected, which fires OnWhipConnected.
            if (impactWaitTimer.SetAndFinished) {
                impactWaitTimer.Clear();
                doWhipProj = false;
                if (currentTarget == null) {
                    doWhipProjRetract = true;

                    whipRope.SetNoiseAmplitudeScale(0.0f, 0.05f);
                } else {
                    connectPullWaitTimer.Set(connectTimeBeforePull);
                    currentTarget.DoImpact(this);
                    myHand.handHandler.TriggerHapticPulse(500);
                    whipConnected = true;
                }
            }
        } else if (currentTarget != null) {
            whipProjPos = currentTarget.position;
            whipRope.SetEndPoints(whipProjPos, this.whipRope.transform.position);

            // When the connect wait ends, the connect effect spawns at the tip; TrackTransform
            // attaches it to the target using the tip's offset in the target's local space, so it
            // moves with the target.
            if (connectPullWaitTimer.SetAndFinished) {
                connectPullWaitTimer.Clear();
                whipRope.SetNoiseAmplitudeScale(0.0f, 0.0f);
                whipRope.SetNoiseAmplitudeScale(0.5f, 0.5f);

                if (whipConnectEffect) {
                    var inst = PrefabPools.instance.GetInstance(whipConnectEffect);
                    if (inst) {
                        inst.transform.position = whipProjPos;
                        TrackTransform tt = inst.GetComponent<TrackTransform>();
                        if (tt != null && currentTargetGO.transform != null) {
                            tt.SetTarget(currentTargetGO.transform, currentTargetGO.transform.InverseTransformPoint(whipProjPos));
                        }
                    }
                }
            }

            // Pulls are accepted only once the connect wait is unset or finished; on gamepad, the
            // put-away button breaks the whip instead.
            if (connectPullWaitTimer.UnsetOrFinished) {
                if (VRModeManager.instance.GamepadMode && myHand.handHandler.PutAwayBatonDown) {
                    BreakWhip();
                } else {
                    bool doPull = false;
                    // Points from the target toward the hand; every pull vector below is derived
                    // from it.
                    Vector3 pullDirNoncanon = trackedPos.position - currentTarget.position;
                    WhipPullDirection pullDir = WhipPullDirection.Back;

                    if (myHand.handHandler.WhipPullBack) {
                        doPull = true;
                        pullDir = WhipPullDirection.Back;
                    } else if (myHand.handHandler.WhipPullLeft) {
                        doPull = true;
                        pullDir = WhipPullDirection.Left;
                    } else if (myHand.handHandler.WhipPullRight) {
                        doPull = true;
                        pullDir = WhipPullDirection.Right;
                    } else if (myHand.handHandler.WhipPullDown) {
                        doPull = true;
                        pullDir = WhipPullDirection.Down;
                    } else if (VRModeManager.instance.GamepadMode) {
                        // A baton or whip press pulls in the target's AutoWhipDirection and stores
                        // the current frame in PlayerToolMelee.SkipFrame.
                        if (myHand.handHandler.UseBatonDown || myHand.handHandler.UseWhipDown) {
                            doPull = true;
                            PlayerToolMelee.SkipFrame = Time.frameCount;
                            pullDir = currentTarget.AutoWhipDirection;
                            // In FPS mode with the aiming-direction option, a strafe stick with
                            // squared length over 0.7 (length about 0.84) overrides the direction.
                            // A mostly sideways stick picks Left or Right; a mostly vertical one
                            // picks Down for positive y, otherwise Back, but only on a baton
                            // press.
                            if (VRModeManager.instance.FPSMode && Options.GetOption(Options.AllOptions.MOVEMENT_CONTROLS_WHIP_DIRECTION) == (int)Options.MovementControlsWhipDirection.AIMING_DIR) {
                                Vector2 strafeAxes;
                                if (VRModeManager.instance.CanSwapLocomotion && Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1) {
                                    strafeAxes = PlayerToolHand.rightHand.handHandler.StrafeAxesRaw;
                                } else {
                                    strafeAxes = PlayerToolHand.leftHand.handHandler.StrafeAxesRaw;
                                }
                                if (strafeAxes.sqrMagnitude > 0.7f) {
                                    if (Mathf.Abs(strafeAxes.x) > Mathf.Abs(strafeAxes.y)) {
                                        pullDir = strafeAxes.x > 0 ? WhipPullDirection.Right : WhipPullDirection.Left;
                                    // only move orb to a new direction if batonDown, in case we then hold whip down and continue to move
                                    } else if (myHand.handHandler.UseBatonDown) {
                                        pullDir = strafeAxes.y > 0 ? WhipPullDirection.Down : WhipPullDirection.Back;
                                    }
                                }
                            }
                        }
                    }

                    // Back pulls toward the hand and Down straight down. Left and Right use the
                    // cross product with up: for example, (0, 0, -1) crossed with up is (1, 0, 0),
                    // so Right is +x for a player facing +z. Any pull starts the retract and fires
                    // OnWhipPull.
                    if (doPull) {
                        switch (pullDir) {
                            case WhipPullDirection.Back:
                                pullDirNoncanon = pullDirNoncanon.normalized;
                                break;
                            case WhipPullDirection.Left:
                                pullDirNoncanon = -Vector3.Cross(pullDirNoncanon, Vector3.up).normalized;
                                break;
                            case WhipPullDirection.Right:
                                pullDirNoncanon = Vector3.Cross(pullDirNoncanon, Vector3.up).normalized;
                                break;
                            case WhipPullDirection.Down:
                                pullDirNoncanon = -Vector3.up;
                                break;
                        }

                        currentTarget.DoWhipPull(pullDir, pullDirNoncanon);
                        myHand.Anim.WhipPull(pullDir);
                        doingPull = true;
                        doWhipProjRetract = true;

                        whipRope.SetNoiseAmplitudeScale(0.0f, 0.05f);

                        if (OnWhipPull != null) OnWhipPull();
                    }
                }
            }

            // if motion controls, listen for snap
            if (VRModeManager.instance.MotionMode && latestAvgVelocity.sqrMagnitude > minWhipVelocity * minWhipVelocity && connectPullWaitTimer.UnsetOrFinished) { // re-use the wait time
                // The swing is rotated into a frame whose z axis points from the hand toward the
                // target, built with x_z(0). A dominant downward or toward-target motion becomes
                // Down, backward or upward becomes Back, and sideways becomes Right or Left by
                // sign. Example: a local swing of (0, -1, 0) gives Down.
                Vector3 centerOnTargetNoninverted = trackedPos.position - currentTarget.position;
                Quaternion rot = Quaternion.LookRotation(-centerOnTargetNoninverted.x_z(0));
                Vector3 normalizedVelocity = Quaternion.Inverse(rot) * latestAvgVelocity.normalized;
                if (-normalizedVelocity.y > Mathf.Max(Mathf.Abs(normalizedVelocity.x), Mathf.Abs(normalizedVelocity.z)) ||
                    normalizedVelocity.z > Mathf.Max(Mathf.Abs(normalizedVelocity.x), Mathf.Abs(normalizedVelocity.y))) {
                    currentTarget.DoWhipPull(WhipPullDirection.Down, -Vector3.up);
                } else if (-normalizedVelocity.z > Mathf.Max(Mathf.Abs(normalizedVelocity.x), Mathf.Abs(normalizedVelocity.y)) ||
                            normalizedVelocity.y > Mathf.Max(Mathf.Abs(normalizedVelocity.x), Mathf.Abs(normalizedVelocity.z))) {
                    currentTarget.DoWhipPull(WhipPullDirection.Back, centerOnTargetNoninverted.normalized);
                } else if (Mathf.Abs(normalizedVelocity.x) > Mathf.Max(Mathf.Abs(normalizedVelocity.y), Mathf.Abs(normalizedVelocity.z))) {
                    if (normalizedVelocity.x > 0) {
                        currentTarget.DoWhipPull(WhipPullDirection.Right, Vector3.Cross(centerOnTargetNoninverted, Vector3.up).normalized);
                    } else {
                        currentTarget.DoWhipPull(WhipPullDirection.Left, -Vector3.Cross(centerOnTargetNoninverted, Vector3.up).normalized);
                    }
                }
                // The delay, event and retract run even when no axis strictly dominates and
                // DoWhipPull was not called; motionPostPullDelayTimer keeps the next trigger
                // release from throwing at once.
                motionPostPullDelayTimer.Set(motionPostPullDelay);

                if (OnWhipPull != null) OnWhipPull();
                doWhipProjRetract = true;
                whipRope.SetNoiseAmplitudeScale(0.0f, 0.05f);
            }

            // While hooked and not retracting, a tip farther than maxRange from the camera or
            // outside maxCamAngle of its view starts outOfRangeTimer. Staying out until the timer
            // finishes breaks the whip; coming back clears it.
            if (!doWhipProjRetract) {
                Vector3 dif = whipProjPos - Camera.main.transform.position;
                float distSq = dif.sqrMagnitude;
                float camDot = Camera.main != null ? Vector3.Dot(Camera.main.transform.forward, dif.normalized) : 0;
                if (distSq > maxRange * maxRange || camDot < maxCamCos) {
                    if (!outOfRangeTimer.IsSet) {
                        outOfRangeTimer.Set(outOfRangeBreakDelay);
                    } else if (outOfRangeTimer.SetAndFinished) {
                        outOfRangeTimer.Clear();
                        BreakWhip();
                    }
                } else if (outOfRangeTimer.IsSet) {
                    outOfRangeTimer.Clear();
                }
            }
        }

        // Whip form shows while a throw is pending or out. On gamepad, the animator opens once and
        // the form stays on until DisableWhipMode closes it. On other controls, openness follows
        // the trigger (1 during a throw) and form also counts as on above 0.9.
        if (!PlayerToolMelee.BatonMenuMode) {
            bool orbScale = gamepadWhipDelayTimer.IsSet || doWhip;
            if (VRModeManager.instance.GamepadMode) {
                if (orbScale && !animatorWhipMode) {
                    whipAnimator.SetTrigger("open");
                    animatorWhipMode = true;
                    animatorNeedsCrossfade = true;
                }
                orbScale = animatorWhipMode;
            } else {
                // animator states are edited so that crossfading out WhipOpen keeps bat at scale 1
                if (animatorNeedsCrossfade) {
                    // Runs once after leaving gamepad mode, so the animator leaves the triggered
                    // open state before openness is driven by the float.
                    animatorNeedsCrossfade = false;
                    whipAnimator.CrossFade("blendstate", 0);
                }
                whipAnimator.SetFloat("batonopeness", doWhip ? 1f : gamepadOrbMode);
                orbScale = orbScale || gamepadOrbMode > 0.9f;
            }

            // Events and sounds fire only when the form changes, tracked through
            // wasWhipFormLastFrame.
            if (wasWhipFormLastFrame) {
                if (!orbScale) {
                    if (OnWhipDisabled != null)
                        OnWhipDisabled();
                    AudioManager.instance.PlaySound3DFollowTransformAndForget("baton_deactivate_whip", audioPositionTransform);
                    wasWhipFormLastFrame = false;
                }
            } else if (orbScale) {
                if (OnWhipEnabled != null)
                    OnWhipEnabled();
                AudioManager.instance.PlaySound3DFollowTransformAndForget("baton_activate_whip", audioPositionTransform);
                wasWhipFormLastFrame = true;
            }
        }

        // Kept for next frame's falling-trigger test.
        lastTriggerValue = gamepadOrbMode;
        this.latestAvgVelocity = latestAvgVelocity;

        // The index advances after this frame's sample, so the newest sample is always at
        // velocityRingIndex when the regression runs.
        velocityRingIndex = (velocityRingIndex + 1) % VELOCITY_RING_MAX;

        if (whipRope.gameObject.activeInHierarchy) {
            whipRope.DoUpdate();
        }
    }

    /// <summary>
    /// Counterpart to the open trigger set in LateUpdate on gamepad; clearing animatorWhipMode ends
    /// whip form there on the next frame.
    /// </summary>
    public void DisableWhipMode() {
        if (animatorWhipMode) {
            whipAnimator.SetTrigger("close");
            animatorNeedsCrossfade = false;
        }
        animatorWhipMode = false;
    }

    /// <summary>
    /// Fits a least-squares line to each velocity component against sample time, with the four
    /// samples ordered oldest to newest at x = 0, 1/3, 2/3, 1. The slope a and intercept b are
    /// evaluated at t, and the result is turned back to world space. With n = 4, bxx is always
    /// 20/9. Example: x components 0, 1, 2, 3 give a = 3, b = 0, so t = 1 returns 3.
    /// </summary>
    Vector3 VelocityLinearRegression(float t) {
        float e_x = 0, e_x2 = 0;
        Vector3 e_xy = Vector3.zero, e_y = Vector3.zero, e_y2 = Vector3.zero;

        float n = VELOCITY_RING_MAX;
        float invTMult = 1 / (n - 1);
        for (int i = 0; i < VELOCITY_RING_MAX; i++) {
            float index = invTMult * i;
            // Starting at velocityRingIndex + 1 reads the oldest slot first and ends on the
            // newest.
            Vector3 p = velocityRing[(i + velocityRingIndex + 1) % VELOCITY_RING_MAX];

            e_x += index;
            e_x2 += index * index;
            e_xy += p * index;
            e_y += p;
            e_y2 += new Vector3(p.x * p.x, p.y * p.y, p.z * p.z);
        }

        float bxx = n * e_x2 - e_x * e_x;
        Vector3 a = new Vector3((n * e_xy.x - e_x * e_y.x) / bxx, (n * e_xy.y - e_x * e_y.y) / bxx, (n * e_xy.z - e_x * e_y.z) / bxx);
        Vector3 b = new Vector3((e_y.x * e_x2 - e_x * e_xy.x) / bxx, (e_y.y * e_x2 - e_x * e_xy.y) / bxx, (e_y.z * e_x2 - e_x * e_xy.z) / bxx);
        return cameraRoot.TransformVector(t * a + b);
    }

    /// <summary>
    /// Bails unless the whip is unlocked, a motion swing reaches minWhipVelocity, baton menu mode
    /// is off and a camera exists.
    /// </summary>
    private void DoWhip() {
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP)) return;

        if (myHand.handHandler.IsMotionControls && this.latestAvgVelocity.sqrMagnitude < minWhipVelocity * minWhipVelocity) return;
        if (PlayerToolMelee.BatonMenuMode) return;
        if (Camera.main == null) return;

        ReleaseTarget();

        // On motion controls, targets are scored along the swing and then along the view, keeping
        // each target's higher score, so alignment with either can win. The list is cleared after
        // choosing, so the next throw gathers a fresh one.
        if (myHand.handHandler.IsMotionControls) {
            ScoreValidTargets(trackedPos.position, this.latestAvgVelocity);
        }

        ScoreValidTargets(trackedPos.position, Camera.main.transform.forward);
        currentTarget = ChooseTarget(trackedPos.position);
        ClearValidTargets();

        // Clearing here keeps a delay left running by an interrupted throw from ending this one
        // early.
        impactWaitTimer.Clear();
        doWhip = true;
        doWhipProj = true;

        whipProjPos = whipRope.transform.position;
        whipRope.gameObject.SetActive(true);

        whipRope.SetNoiseAmplitudeScale(0.5f, 0);
        whipRope.SetNoiseAmplitudeScale(1.5f, 0.15f);

        // With no target, the tip flies maxRange along the swing direction from the rope origin;
        // with a target, the first projectile frame replaces whipProjTarget with the target's
        // position.
        if (currentTarget == null) {
            currentTargetGO = null;
            Vector3 vel = this.latestAvgVelocity;
            Vector3 projVel = vel.normalized;
            whipProjTarget = whipProjPos + projVel.normalized * maxRange;
        } else {
            currentTargetGO = currentTarget.go;
            whipProjTarget = trackedPos.position;
        }
        maxVelocity = Vector3.zero;

        AudioManager.instance.PlaySound3DFollowTransform("baton_whip_send", audioPositionTransform);
        loopingSoundPlayer.PlayIfNotPlaying();
    }

    #region Scoring
    /// <summary>
    /// At most 32 in-range targets are considered per throw, taken in registry order.
    /// </summary>
    private const int VALID_TARGET_MAX = 32;

    private int validTargetCount;

    private IWhipTarget[] validTargets = new IWhipTarget[VALID_TARGET_MAX];
    private float[] validTargetScores = new float[VALID_TARGET_MAX];

    /// <summary>
    /// Collects registered targets within maxRange of the camera, stopping once the arrays are
    /// full.
    /// </summary>
    private void GetValidTargets() {
        ClearValidTargets();
        if (Camera.main == null) return;

        float maxRangeSq = maxRange * maxRange;
        Vector3 camPos = Camera.main.transform.position;

        for (int i = 0; i < allWhipTargets.Count; i++) {
            IWhipTarget target = allWhipTargets[i];
            float distSq = (target.position - camPos).sqrMagnitude;
            if (distSq > maxRangeSq) {
                continue;
            }

            if (validTargetCount == VALID_TARGET_MAX) break;

            validTargets[validTargetCount] = target;
            validTargetCount++;
        }
    }

    /// <summary>
    /// The whole arrays are cleared because ChooseTarget sorts all VALID_TARGET_MAX slots and
    /// relies on empty ones scoring 0.
    /// </summary>
    private void ClearValidTargets() {
        Array.Clear(validTargets, 0, VALID_TARGET_MAX);
        Array.Clear(validTargetScores, 0, VALID_TARGET_MAX);
        validTargetCount = 0;
    }

    /// <summary>
    /// Fills the candidate list on the first call; a second call in the same throw reuses it and
    /// can only raise scores.
    /// </summary>
    private void ScoreValidTargets(Vector3 origin, Vector3 velocity, float weight = 1) {
        if (validTargetCount == 0) {
            GetValidTargets();
        }

        if (Camera.main == null) return;

        Vector3 dirNorm = velocity.normalized;
        // Vertical offset is scaled by 0.65 before normalising, so height counts less toward the
        // angle: a target 3 m ahead and 3 m up reads as about 33 degrees off level instead of 45.
        Vector3 dirNormXZ = dirNorm.x_z(dirNorm.y * 0.65f).normalized;

        Vector3 camPos = Camera.main.transform.position;
        Vector3 camDir = Camera.main.transform.forward;

        for (int i = 0; i < validTargetCount; i++) {
            IWhipTarget target = validTargets[i];
            if (target == null) {
                validTargetScores[i] = 0;
                continue;
            }

            Vector3 targetDir = target.position - origin;
            float projDot = Vector3.Dot(targetDir.x_z(targetDir.y * 0.65f).normalized, dirNormXZ);

            Vector3 targetCamDir = target.position - camPos;
            float camDot = Vector3.Dot(targetCamDir.normalized, camDir);

            // In VR, a target must lie within maxAngle of the throw direction and within
            // maxCamAngle of the view. Without VR, only the view test applies, with the wider
            // maxNoVRNearAngle for targets closer than nearRange to the origin.
            if (VRModeManager.instance.isVR) {
                if (projDot < maxWhipCos || camDot < maxCamCos) {
                    continue;
                }
            } else {
                if (targetDir.sqrMagnitude < nearRange * nearRange) {
                    if (camDot < maxNoVRNearCos) {
                        continue;
                    }
                } else if (camDot < maxNoVRCos) {
                    continue;
                }
            }

            // Score is alignment times the target's weight and the call's weight, for example 0.9
            // * 0.75 = 0.675; a score of zero or less is never chosen.
            float score = projDot * target.weight * weight;
            validTargetScores[i] = Mathf.Max(score, validTargetScores[i]);
        }
    }

    /// <summary>
    /// Sorting by score moves targets with their scores in ascending order, so the walk from the
    /// last slot visits the best first and stops at the first score of zero or less.
    /// </summary>
    private IWhipTarget ChooseTarget(Vector3 origin) {
        IWhipTarget chosenTarget = null;

        if (Camera.main == null) return null;

        Vector3 camPos = Camera.main.transform.position;

        Array.Sort(validTargetScores, validTargets);

        for (int i = VALID_TARGET_MAX - 1; i >= 0; i--) {
            if (validTargetScores[i] <= 0) {
                break;
            }

            IWhipTarget target = validTargets[i];
            if (target == null) continue;

            RaycastHit hit;
            // A target is skipped only when both the camera's and the hand's lines to it are
            // blocked; being visible from either is enough.
            if (Physics.Linecast(camPos, target.position, out hit, blockingLayers.value) &&
                Physics.Linecast(origin, target.position, out hit, blockingLayers.value)) {
                continue;
            }

            chosenTarget = target;
            break;
        }

        return chosenTarget;
    }

    /// <summary>
    /// Release is called only while the target's object still exists. The references are always
    /// cleared and whipConnected goes false, firing OnWhipReleased if it was connected.
    /// </summary>
    private void ReleaseTarget() {
        if (currentTargetGO != null) {
            if (!doingPull) myHand.Anim.StopWhipSwing();
            if (currentTarget != null) {
                currentTarget.Release();
            }
        }
        currentTarget = null;
        currentTargetGO = null;

        whipConnected = false;
    }
    #endregion
}
