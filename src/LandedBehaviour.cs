/*
 * Keeps a landed pet bird attached to whatever it perches on, which is a hand or some other
 * landing target. It detects a hand throw, turns the body toward a look target, and drives the
 * feet, shuffle and turn animator parameters. OnLanded enables the component and seeds its
 * position history. LateUpdate then runs once per frame: it samples the perch, may launch the
 * bird, follows the perch's rotation, applies smooth or fixed turns and checks the leash distance.
 * OnTakeOff disables it again, so `enabled` doubles as the landed flag. Other code steers turning
 * through SetTurnToTarget, the quick-turn calls and BlockFixedTurn.
 */
using UnityEngine;
using ExtensionMethods;

public class LandedBehaviour : MonoBehaviour
{
    /// <summary>
    /// Short history of perch positions and times, used to estimate velocity and acceleration for
    /// hand launches.
    /// </summary>
    private CircularBuffer<PositionData> pos;
    /// <summary>
    /// Number of history entries spanned by one velocity estimate; with 3, ApproximateVel
    /// differences the entries at indices -3 and -1.
    /// </summary>
    private readonly int velRange = 3;
    public float allowedPerchAcceleration;
    public float maxTurnRate;
    public float maxTurnAccel;
    public float fidgetUpAngle;
    public float makeUprightSpeed;
    public float maxUpAngle;
    public float rotationLaunchSpeed;
    private float angularVelocity;
    private Transform turnToTarget;
    private int tiltFeetFBAnimFloat;
    private int facingFeetAnimFloat;
    private int tiltFeetLRAnimFloat;
    private int landedangvelAnimFloat;
    private int shuffleAnimBool;
    /// <summary>
    /// Seconds a shuffle stays on after it starts. While it runs, LateUpdate keeps needShuffleAnim
    /// true.
    /// </summary>
    private readonly float shuffleDuration = 0.55f;
    /// <summary>
    /// Seconds into a shuffle after which the accumulated feet rotation is zeroed, so the feet
    /// reset just before the 0.55 s shuffle ends.
    /// </summary>
    private readonly float resetAccumulatedFeetDeltaTime = 0.5f;
    /// <summary>
    /// Dead zone in degrees for smooth turning toward a target. Within it the body coasts to a stop
    /// instead of accelerating.
    /// </summary>
    private readonly float normalDesiredMaxAngle = 45f;
    private readonly float straightenOutMaxAngle = 30f;
    /// <summary>
    /// Frame number of the last LateUpdate pass. It lets UpdateNow and Unity's own call share one
    /// update per frame.
    /// </summary>
    private int lastUpdateFrame = -1;

    [SerializeField] private float takeOffInitialSpeed;
    [SerializeField] private float minLaunchSpeed;

    [SerializeField] private Animator anim;
    public PetLookAt lookAt
    {
        get;
        private set;
    }
    public Transform landTarget
    {
        get;
        private set;
    }

    [SerializeField]
    protected bool requireTossFromHand;

    [SerializeField] private float landingTurnWait;
    [SerializeField] protected float feetYawPercent;
    [SerializeField] protected Transform[] defaultLookAtPoints;
    [SerializeField] protected float defaultLookAtPointMinInterval;
    [SerializeField] protected float defaultLookAtPointMaxInterval;
    [SerializeField]
    [Tooltip("How long does a fixed turn take")]
    protected float fixedTurnTime;
    [SerializeField]
    [Tooltip("How far is the bird looking before it wants to do a fixed turn?")]
    protected float fixedTurnAngleThreshold;
    [SerializeField]
    [Tooltip("How far is each fixed turn")]
    protected float fixedTurnAngle;
    private float fixedTurnDirection;
    private Quaternion fixedTurnStart;
    private SimpleTimer fixedTurnTimer;
    private SimpleTimer allowFixedTurnTimer;
    private bool turnTargetAllowTurn;
    //when you do a fixed turn, the point ur are turning towards might become behind the bird, hence the bird will keep doing 180
    private SimpleTimer ignoreTurnTarget;

    private SimpleTimer externalAllowFixedTurnTimer;

    [SerializeField] protected bool forceQuickTurn;
    private bool _useQuickTurn;

    /// <summary>
    /// Quick turning is enabled either by the inspector flag or at runtime, and is suppressed while
    /// a fixed turn is in progress.
    /// </summary>
    public bool UseQuickTurn
    {
        get {
            return (forceQuickTurn || _useQuickTurn) && !fixedTurnTimer.IsSet;
        }
        set { _useQuickTurn = value; }
    }

    private Transform currentDefaultLookAt;
    private SimpleTimer defaultLookSwitchTimer;

    /// <summary>
    /// Finger landings count as enabled only when a positive knuckle-hop speed is configured.
    /// </summary>
    public bool UsesFingerLandings {
        get {
            return knuckleHopSpeed > 0;
        }
    }

    /// <summary>
    /// The bird may turn on the spot unless its current landing target locks its landed rotation;
    /// with no landing target, turning is allowed.
    /// </summary>
    private bool CanTurnOnLandingSpot {
        get {
            return !landedFlyTarget || !landedFlyTarget.lockLandedRotation;
        }
    }

    public bool IsFixedTurning
    {
        get {
            return fixedTurnTimer.SetAndNotFinished;
        }
    }

    private bool pendingLaunch;
    private float maxLaunchSpeed;
    private float landedTime;
    private float teleportTime;

    /// <summary>
    /// Starts disabled because the component is only active while landed. Animator parameter names
    /// are hashed once here, so per-frame calls avoid string lookups.
    /// </summary>
    void Awake()
    {
        this.enabled = false;
        // Five entries, each pre-allocated, so the update loop rewrites existing PositionData
        // objects instead of allocating new ones.
        pos = new CircularBuffer<PositionData>(5, (index) => new PositionData());
        lookAt = GetComponent<PetLookAt>();

        tiltFeetFBAnimFloat = Animator.StringToHash("tiltfeetFB");
        tiltFeetLRAnimFloat = Animator.StringToHash("tiltfeetLR");
        facingFeetAnimFloat = Animator.StringToHash("facingfeet");
        shuffleAnimBool = Animator.StringToHash("shuffle");
        landedangvelAnimFloat = Animator.StringToHash("landedangvel");
    }

    /// <summary>
    /// If the component is disabled in the middle of a knuckle hop, the hop is cancelled and the
    /// hand target is re-parented. A petting block left over from a fixed turn is also released.
    /// </summary>
    protected void OnDisable() {
        if (landedOnHand && knuckleHopTimer.IsSet) {
            knuckleHopTimer.Clear();
            (landedFlyTarget as FlyToTargetHand).ResetParent();
        }
        if (pettingBlocked) {
            FlyingPetBrain.RemovePettingBlocker(this);
            pettingBlocked = false;
        }
    }

    private bool waitingForFixedUpdate;

    private bool readyToFly;

    private Quaternion landTargetLandedRotation;
    private SimpleTimer landingTurnWaitTimer;
    private Vector3 accumulatedFeetDelta;

    private float shuffleStartTime;

    private FlyToTarget flyTarget;

    private FlyToTarget landedFlyTarget;

    public bool landed {
        get {
            return enabled;
        }
    }

    public bool landedOnHand {
        get {
            return enabled && landTarget != null && landedFlyTarget != null && landedFlyTarget is FlyToTargetHand;
        }
    }

    public bool ignoreAcceleration {
        get {
            if (landedOnHand) {
                var handTarget = landedFlyTarget as FlyToTargetHand;
                return !handTarget.Hand.handHandler.IsMotionControls;
            }
            else if (landedFlyTarget) {
                return landedFlyTarget.landedIgnoreAcceleration;
            }
            return false;
        }
    }

    Vector3 lastTeleportRootForward;

    //custom turn logic, allows us to set a target that we will turn towards the target. Temporary but used by end of double jump which will always pick up the bird when we are near them
    Transform initialTurnTo;

    /// <summary>
    /// Entry point when the bird touches down. It resets turning and hop state, fires the landing
    /// animation, and enables the component. It also records the perch's rotation so that later
    /// frames can measure how the perch has turned since.
    /// </summary>
    void OnLanded(FlyToTarget landTarget)
    {
        knuckleHopTimer.Clear();
        knuckleHopComplete = false;
        angularVelocity = 0;

        if (anim != null) {
            // Hand landings use the hand-specific end triggers and hide the map icon. Other
            // targets use their own trigger if one is named, and fall back to the generic landing
            // triggers otherwise.
            if (landTarget is FlyToTargetHand) {
                FlyingPetBrain.pet.SetAnimTrigger(FlyingPetBrain.landEndHandTriggers);

                if (mapIcon != null) {
                    mapIcon.gameObject.SetActive(false);
                }
            }
            else if (!string.IsNullOrEmpty(landTarget.landTrigger)) {
                anim.SetTrigger(landTarget.landTrigger);
            }
            else {
                FlyingPetBrain.pet.SetAnimTrigger(FlyingPetBrain.landEndTriggers);
            }
            FlyingPetBrain.pet.ResetAnimTrigger(FlyingPetBrain.prelandTriggers);
            FlyingPetBrain.pet.ResetAnimTrigger(FlyingPetBrain.takeoffTriggers);

            PlayerToolHand.leftHand.Anim.Preland = false;
            anim.SetBool("landed", true);
            anim.SetFloat(landedangvelAnimFloat, angularVelocity);
        }

        // Turning is held off for landingTurnWait seconds after touchdown.
        landingTurnWaitTimer.Set(landingTurnWait);

        pendingLaunch = false;

        landedTime = Time.timeSinceLevelLoad;
        this.enabled = true;
        this.landTarget = landTarget.transform;
        var t = Time.timeSinceLevelLoad;
        // Every history entry gets the same position and the same time. Both estimators then see
        // dt == 0 and return zero, so touchdown itself can't register as a throw.
        for (int i = 0; i < pos.Length; i++) {
            pos.Get(i).Set(landTarget.OverrideAccelTrackingPosition(), t);
        }

        landTarget.SendMessage("OnPetLandedMessage", SendMessageOptions.DontRequireReceiver);

        flyTarget = null;
        readyToFly = false;
        maxLaunchSpeed = 0;

        landTargetLandedRotation = landTarget.transform.rotation;

        FlyingPetBrain.pet.FireOnLandedEvent(landTarget.transform);

        landedFlyTarget = landTarget;

        initialTurnTo = landedFlyTarget ? landedFlyTarget.turnToFaceOnLanding : null;

        if (landedOnHand) {
            // Baseline for detecting rotation of the teleport root while the bird sits on the
            // hand.
            lastTeleportRootForward = VRModeManager.instance.ActiveConfig.teleportRoot.forward.Flatten(0);
        }
    }

    /// <summary>
    /// Leaves the landed state: cancels any knuckle hop, restores the map icon, notifies the perch,
    /// clears the landed animator bools and the launch state, and disables the component.
    /// </summary>
    void OnTakeOff()
    {
        if (landedOnHand && knuckleHopTimer.IsSet) {
            knuckleHopTimer.Clear();
            (landedFlyTarget as FlyToTargetHand).ResetParent();
        }

        if (mapIcon != null) {
            mapIcon.gameObject.SetActive(true);
        }

        UseQuickTurn = false;

        if (landTarget != null) {
            landTarget.SendMessage("OnPetTakeoffMessage", SendMessageOptions.DontRequireReceiver);
            if (landedFlyTarget) {
                landedFlyTarget.skipTakeoffOnce = false;
            }
        }

        enabled = false;
        pendingLaunch = false;

        anim.SetBool("landed", false);
        anim.SetBool("mantling", false); //just to be safe, we reset mantling anim
        anim.SetBool(shuffleAnimBool, false);

        flyTarget = null;
        readyToFly = false;
        maxLaunchSpeed = 0;

        accumulatedFeetDelta = Vector3.zero;
    }

    /// <summary>
    /// Average velocity across the last velRange samples. Example: with 0.3 units moved over 0.1 s,
    /// the result is 3 units/s. Equal timestamps give zero.
    /// </summary>
    private Vector3 ApproximateVel()
    {
        var beforeVel = pos.Get(-velRange);
        var laterVel = pos.Get(-1);
        var dt = laterVel.time - beforeVel.time;
        if (dt == 0) return Vector3.zero;
        return (laterVel.pos - beforeVel.pos) / dt;
    }

    /// <summary>
    /// Estimates acceleration as the change between two velocity estimates, one from indices 0..2
    /// and one from -3..-1. The difference is divided by the time gap between indices 1 and -1,
    /// because integer division makes (3-1)/2 = 1 and -3/2 = -1.
    /// </summary>
    private Vector3 ApproximateAcceleration()
    {
        if (landedOnHand) {
            var handTarget = landedFlyTarget as FlyToTargetHand;
            var handAcc = handTarget.Hand.handHandler.acceleration;
            // On the hand, the controller's own acceleration is used instead. A reading above
            // magnitude 200 (squared, above 40000) is discarded as zero.
            if (handAcc.sqrMagnitude > 200 * 200) {
                return Vector3.zero;
            }
            else {
                return handAcc;
            }
        }

        var beforeVel = pos.Get(0);
        var laterVel = pos.Get(velRange - 1);
        var dt = laterVel.time - beforeVel.time;
        if (dt == 0) return Vector3.zero;
        var startVel = (laterVel.pos - beforeVel.pos) / dt;

        beforeVel = pos.Get(-velRange);
        laterVel = pos.Get(-1);
        dt = laterVel.time - beforeVel.time;
        if (dt == 0) return Vector3.zero;
        var endVel = (laterVel.pos - beforeVel.pos) / dt;

        var delta = endVel - startVel;
        return delta / (pos.Get((velRange - 1) / 2).time - pos.Get(-velRange / 2).time);
    }

    /// <summary>
    /// Stores the target to fly to after a launch. readyToFly ends up true when the bird sits on a
    /// hand and false otherwise.
    /// </summary>
    public void SetFlyTarget(FlyToTarget flyTarget) {
        this.flyTarget = flyTarget;
        if (landedOnHand && !readyToFly) {
            readyToFly = true;
        }
        else if (!landedOnHand && readyToFly) {
            readyToFly = false;
        }
    }

    /// <summary>
    /// Signed yaw in degrees from the bird's forward to the landing target's turnToFaceOnLanding
    /// point, measured at the bird's own height. Positive values are turns to the right. Without a
    /// landing target it returns 0.
    /// </summary>
    public float CalculateDefaultAngle() {
        if (landedFlyTarget != null) {
            var p = landedFlyTarget.turnToFaceOnLanding.position.Flatten(transform.position.y);
            var dir = (p - transform.position).normalized;
            return Vector3.SignedAngle(transform.forward, dir, Vector3.up);
        }
        return 0f;
    }

    /// <summary>
    /// Lets other code force this frame's landed update early; the frame guard in LateUpdate then
    /// skips Unity's own call.
    /// </summary>
    public void UpdateNow() {
        LateUpdate();
    }

    void LateUpdate()
    {
        if (lastUpdateFrame == Time.frameCount)
        {
            return;
        }
        lastUpdateFrame = Time.frameCount;

        bool needShuffleAnim = false;
        float dt = Time.deltaTime;

        // Snap turns and other rotations of the teleport root would otherwise look like the hand
        // rotating. The root's yaw change is applied to both the bird and the stored landed
        // rotation, so it never reaches the feet delta.
        if (landedOnHand) {
            var root = VRModeManager.instance.ActiveConfig.teleportRoot;
            var flatFwd = root.forward.Flatten(0);
            var dotTeleportRoot = 0.0f;
            if (lastTeleportRootForward != flatFwd) {
                dotTeleportRoot = Vector3.SignedAngle(lastTeleportRootForward, flatFwd, Vector3.up);
            }
            lastTeleportRootForward = flatFwd;
            var turnFix = Quaternion.Euler(0, dotTeleportRoot, 0);

            var fwd = (turnFix * transform.forward).Flatten(0).normalized;

            transform.forward = fwd;
            landTargetLandedRotation = turnFix * landTargetLandedRotation;

            if (landedOnHand && knuckleHopSpeed > 0) {
                // Operator precedence groups the final test as (MotionMode & UpdateTarget(true)).
                // Because the single & does not short-circuit, UpdateTarget(true) runs whenever
                // the earlier checks pass.
                if (!knuckleHopTimer.IsSet && !IsFixedTurning && landingTurnWaitTimer.UnsetOrFinished && HandLandingFingerTargets.instance != null &&
                    VRModeManager.instance.MotionMode & HandLandingFingerTargets.instance.UpdateTarget(true)) {
                    knuckleHopComplete = false;
                    anim.SetTrigger("knucklehop");
                    knuckleHopTimer.Set(knuckleHopTime);
                    // The landing target is detached with its world pose kept, so that it can be
                    // moved toward the finger target below.
                    landedFlyTarget.transform.SetParent(null, true);
                }

                // If the hop timer runs out before the target is reached, the bird is launched
                // from the hand with zero velocity and this frame ends. If the target was reached,
                // only a haptic pulse plays.
                if (knuckleHopTimer.SetAndFinished) {
                    knuckleHopTimer.Clear();
                    if (!knuckleHopComplete) {
                        (landedFlyTarget as FlyToTargetHand).ResetParent();
                        if (landedFlyTarget != null) {
                            landedFlyTarget.skipTakeoffOnce = true;
                        }
                        FlyingPetBrain.pet.OnHandLaunch(Vector3.zero, flyTarget);
                        return;
                    }
                    else if (knuckleHopHapticStrength > 0) {
                        PlayerToolHand.leftHand.handHandler.TriggerHapticPulse(knuckleHopHapticStrength);
                    }
                }

                if (knuckleHopTimer.IsSet && !knuckleHopComplete) {
                    // Moves at knuckleHopSpeed units per second. On an exact arrival, the target
                    // is parented under the finger point with a zero local pose, so it follows the
                    // finger from then on.
                    var moveTowards = Vector3.MoveTowards(landedFlyTarget.transform.position, HandLandingFingerTargets.instance.currentTarget.position, Time.deltaTime * knuckleHopSpeed);
                    if (moveTowards == HandLandingFingerTargets.instance.currentTarget.position) {
                        knuckleHopComplete = true;
                        landedFlyTarget.transform.SetParent(HandLandingFingerTargets.instance.currentTarget, false);
                        landedFlyTarget.transform.localPosition = Vector3.zero;
                        landedFlyTarget.transform.localRotation = Quaternion.identity;
                    }
                    else {
                        landedFlyTarget.transform.position = moveTowards;
                    }
                }
            }
        }

        float dTurn = 0;
        bool allowTurn = false;

        if (landedFlyTarget == null || landedFlyTarget.bindToLand) {
            if (landTarget != null && !knuckleHopTimer.IsSet) {

                //turn to parent when player perches and requests to take off
                if (FlyingPetBrain.pet.flyTo.IsPreTakeoff) {
                    //turn towards the parent when the bird takes off off the parent
                    if (landedFlyTarget != null && landedFlyTarget.reorientDuringTakeoff) {
                        var parent = FlyingPetBrain.pet.flyTo.NavTargetTransform;
                        if (parent != null) {
                            allowTurn = true;
                        }
                        turnToTarget = parent;
                    }
                    else if (FlyingPetBrain.pet.flyTo.target != null) {
                        turnToTarget = FlyingPetBrain.pet.flyTo.target.transform;
                    }
                    else {
                        turnToTarget = null;
                    }
                }

                // The buffer entry returned by Update is overwritten in place with this frame's
                // tracked position and time.
                var posData = pos.Update();
                if (landedFlyTarget) {
                    posData.pos = landedFlyTarget.OverrideAccelTrackingPosition();
                }
                else {
                    posData.pos = transform.position;
                }
                posData.time = Time.timeSinceLevelLoad;

                Vector3 acc = ApproximateAcceleration();
                // Because && binds tighter than ||, a pending launch skips every threshold check.
                // Otherwise a launch needs all of these: enough acceleration, 0.1 s since landing
                // or the last reset, 0.2 s since a teleport, a target that allows hand launches,
                // and the hand-launch option turned on.
                if (pendingLaunch || acc.sqrMagnitude >= allowedPerchAcceleration * allowedPerchAcceleration && landedTime + 0.1f <= Time.timeSinceLevelLoad && teleportTime + 0.2f <= Time.fixedTime &&
                    (landedFlyTarget == null || !landedFlyTarget.noHandLaunch) && Options.GetOption(Options.AllOptions.BIRD_HAND_LAUNCH) != 0)
                {
                    Vector3 vel = ApproximateVel();

                    if (vel.sqrMagnitude > minLaunchSpeed * minLaunchSpeed && !ignoreAcceleration) {
                        pendingLaunch = true;
                        // A throw is tracked by its peak speed while the speed stays above
                        // minLaunchSpeed.
                        maxLaunchSpeed = Mathf.Max(maxLaunchSpeed, vel.magnitude);
                    }

                    // The launch fires once the speed drops 0.1 below the peak. Example: with a
                    // peak of 4 and a current speed of 3.85, the launch velocity keeps the current
                    // direction at magnitude 4.
                    if (pendingLaunch && vel.magnitude < maxLaunchSpeed - 0.1f)
                    {
                        var tn = vel.normalized;
                        vel = vel.normalized * maxLaunchSpeed;
                        pendingLaunch = false;
                        var plusSpeed = vel;
                        var launchAngle = Vector3.Angle(transform.forward, tn.Flatten(0));
                        // If the throw points within 60 degrees of the bird's flattened forward,
                        // an extra takeOffInitialSpeed push is added along the forward direction.
                        if (launchAngle < 60) {
                            plusSpeed += takeOffInitialSpeed * transform.forward.Flatten(0.5f).normalized;
                        }
                        if (landedFlyTarget != null) {
                            landedFlyTarget.skipTakeoffOnce = true;
                        }
                        FlyingPetBrain.pet.OnHandLaunch(plusSpeed, flyTarget);
                        return;
                    }
                    else
                    {
                        transform.position = landTarget.position;
                    }
                }
                else
                {
                    transform.position = landTarget.position;
                }

                // The shuffle stays active for shuffleDuration seconds after it starts.
                needShuffleAnim = shuffleStartTime + shuffleDuration >= Time.timeSinceLevelLoad;

                if (needShuffleAnim && shuffleStartTime + resetAccumulatedFeetDeltaTime < Time.timeSinceLevelLoad) {
                    accumulatedFeetDelta = Vector3.zero;
                }
                // Rotation of the perch since the last frame, re-expressed around the bird's local
                // axes. The resulting Euler angles are pitch, yaw and roll relative to the bird.
                var deltaTurn = landTarget.rotation * Quaternion.Inverse(landTargetLandedRotation);
                deltaTurn.ToAngleAxis(out float angle, out Vector3 axis);
                axis = transform.InverseTransformDirection(axis);
                deltaTurn = Quaternion.AngleAxis(angle, axis);
                Vector3 eulers = deltaTurn.eulerAngles;
                // Maps Unity's 0..360 Euler angles to signed values, so that 350 becomes -10.
                if (eulers.x < -180) eulers.x += 360;
                if (eulers.y < -180) eulers.y += 360;
                if (eulers.z < -180) eulers.z += 360;
                if (eulers.x > 180) eulers.x -= 360;
                if (eulers.y > 180) eulers.y -= 360;
                if (eulers.z > 180) eulers.z -= 360;

                // The body follows the (1 - feetYawPercent) share of the perch's yaw, and the rest
                // is left to the feet. Example: with feetYawPercent 0.3 and a 10 degree perch
                // turn, the body turns 7 degrees and 3 degrees go to the feet.
                if (turnToTarget == null && landingTurnWaitTimer.finished) {
                    dTurn = eulers.y * (1 - feetYawPercent);
                }
                else if (landingTurnWaitTimer.finished) {
                    var to = turnToTarget.position.Flatten(transform.position.y);
                    var dir = (to - transform.position).normalized;
                    var diff = Vector3.SignedAngle(transform.forward, dir, Vector3.up);
                    // With a look target, the body follows the perch only while that keeps the
                    // target within 45 degrees.
                    if (Mathf.Abs(diff + eulers.y) < normalDesiredMaxAngle) {
                        dTurn = eulers.y * (1 - feetYawPercent);
                    }
                }

                if (dTurn != 0) {
                    eulers.y -= dTurn;
                    transform.Rotate(Vector3.up, dTurn, Space.World);
                }

                // Rotation not absorbed by the body builds up as a feet offset.
                accumulatedFeetDelta += eulers;

                // Past 60 degrees on any axis the bird shuffles. The start time is set only once,
                // so an ongoing shuffle is not extended.
                if (Mathf.Abs(accumulatedFeetDelta.x) > 60 || Mathf.Abs(accumulatedFeetDelta.y) > 60 || Mathf.Abs(accumulatedFeetDelta.z) > 60 || needShuffleAnim) {
                    if (!needShuffleAnim) {
                        shuffleStartTime = Time.timeSinceLevelLoad;
                    }
                    needShuffleAnim = true;
                }
                // Rebaselines the perch rotation, so that the next frame measures only new
                // rotation.
                landTargetLandedRotation = landTarget.rotation;

                // The animator floats are normalised so that ±60 degrees maps to ±1. The
                // left-right tilt sign is inverted.
                anim.SetFloat(tiltFeetFBAnimFloat, accumulatedFeetDelta.x / 60);
                anim.SetFloat(facingFeetAnimFloat, accumulatedFeetDelta.y / 60);
                anim.SetFloat(tiltFeetLRAnimFloat, accumulatedFeetDelta.z / -60);
            }
        }

        // When the target locks rotation, the bird copies its pose exactly.
        if (!CanTurnOnLandingSpot && landedFlyTarget != null && landedFlyTarget.bindToLand && !knuckleHopTimer.IsSet) {
            transform.position = landedFlyTarget.transform.position;
            transform.rotation = landedFlyTarget.transform.rotation;
        }

        if (knuckleHopTimer.IsSet) {
            transform.position = landedFlyTarget.transform.position;
        }

        if (landingTurnWaitTimer.finished && CanTurnOnLandingSpot && !knuckleHopTimer.IsSet)
        {
            // A finished fixed turn snaps to its start rotation plus the full fixedTurnAngle,
            // clears its direction and releases the petting block.
            if (fixedTurnTimer.SetAndFinished) {
                if (pettingBlocked) {
                    FlyingPetBrain.RemovePettingBlocker(this);
                    pettingBlocked = false;
                }
                fixedTurnTimer.Clear();
                transform.localRotation = fixedTurnStart;
                transform.Rotate(Vector3.up, fixedTurnDirection * fixedTurnAngle);
                fixedTurnDirection = 0;
            }
            else if (fixedTurnTimer.IsSet)
            {
                // While a fixed turn runs, the rotation is rebuilt from its start each frame at
                // the timer's progress fraction, so error cannot build up.
                transform.localRotation = fixedTurnStart;
                transform.Rotate(Vector3.up, fixedTurnTimer.Percent(fixedTurnTime) * fixedTurnDirection * fixedTurnAngle);
            }

            Transform t = turnToTarget;
            // The look target is ignored in any of these cases: it is inactive (unless tagged
            // IgnoreInactiveTurn), turning was not allowed, or ignoreTurnTarget is running.
            if (t == null || (!t.gameObject.activeInHierarchy && !t.gameObject.CompareTag("IgnoreInactiveTurn")) || !turnTargetAllowTurn || ignoreTurnTarget.SetAndNotFinished)
            {
                t = null;
            }

            float maxAngle = normalDesiredMaxAngle;

            if (t) {
                initialTurnTo = null;
            }

            // A forced or initial turn target overrides the normal target and narrows the dead
            // zone to 1 degree. Any valid normal target clears it first.
            if (initialTurnTo) {
                t = initialTurnTo;
                maxAngle = 1;
            }

            if (UseQuickTurn) {
                maxAngle = 1;
            }

            if (t != null && landTarget != null)
            {
                Vector3 targetPos = t.position.Flatten(transform.position.y);

                Vector3 targetdir = (targetPos - transform.position).normalized;

                float angleDiff = Vector3.SignedAngle(transform.forward, targetdir, Vector3.up);

                float additionalTurnRateMult = 1;
                if (allowTurn)
                {
                    additionalTurnRateMult *= 3;
                }

                // Outside the dead zone, angular velocity grows by maxTurnAccel per second, in the
                // target's direction. Example: with maxTurnAccel 360 and dt 0.02, the step is 7.2
                // deg/s per frame.
                if (angleDiff > maxAngle)
                {
                    angularVelocity = angularVelocity + maxTurnAccel * additionalTurnRateMult * dt;
                    if (!needShuffleAnim) {
                        shuffleStartTime = Time.timeSinceLevelLoad;
                    }
                    needShuffleAnim = true;
                }
                else if (angleDiff < -maxAngle)
                {
                    angularVelocity = angularVelocity - maxTurnAccel * additionalTurnRateMult * dt;
                    if (!needShuffleAnim) {
                        shuffleStartTime = Time.timeSinceLevelLoad;
                    }
                    needShuffleAnim = true;
                }
                else
                {
                    // Inside the dead zone the bird brakes. Once the speed is below one frame's
                    // braking step it stops, and the forced target is cleared.
                    var stopShufflingTurnAmount = maxTurnAccel * additionalTurnRateMult * dt;
                    if (Mathf.Abs(angularVelocity) < stopShufflingTurnAmount) {
                        angularVelocity = 0f;
                        initialTurnTo = null;
                    }
                    else {
                        angularVelocity = angularVelocity + maxTurnAccel * additionalTurnRateMult * dt * -Mathf.Sign(angularVelocity);
                    }
                }

                // A fixed turn starts only when no turn is running and neither the target-switch
                // delay nor an external block is active. It also needs the angle to pass
                // fixedTurnAngleThreshold in either direction.
                if (!fixedTurnTimer.IsSet && allowFixedTurnTimer.UnsetOrFinished && externalAllowFixedTurnTimer.UnsetOrFinished)
                {
                    if (angleDiff > 0 && angleDiff > fixedTurnAngleThreshold)
                    {
                        fixedTurnDirection = 1;
                        anim.SetTrigger("fixedturnright");
                    }
                    else if (angleDiff < 0 && angleDiff < -fixedTurnAngleThreshold)
                    {
                        fixedTurnDirection = -1;
                        anim.SetTrigger("fixedturnleft");
                    }

                    if (fixedTurnDirection != 0)
                    {
                        // Petting is blocked for the duration of the fixed turn, and the block is
                        // released when the turn finishes.
                        if (!pettingBlocked) {
                            FlyingPetBrain.AddPettingBlocker(this);
                            pettingBlocked = true;
                        }
                        fixedTurnTimer.Set(fixedTurnTime);
                        fixedTurnStart = transform.localRotation;
                    }
                }

                // Smooth angular motion is kept only in quick-turn mode and outside fixed turns.
                // In every other case the body stays still apart from fixed turns.
                if (fixedTurnTimer.IsSet || !UseQuickTurn)
                {
                    angularVelocity = 0;
                    needShuffleAnim = false;
                }

                angularVelocity = Mathf.Clamp(angularVelocity, -maxTurnRate, maxTurnRate);

                float dAngle = angularVelocity * dt;

                // If this frame's step would reach or pass the target in the same direction, the
                // bird snaps to face the target and stops.
                if (Mathf.Abs(dAngle) >= Mathf.Abs(angleDiff) && Mathf.Sign(dAngle) == Mathf.Sign(angleDiff))
                {
                    transform.forward = targetdir;
                    angularVelocity = 0;
                    initialTurnTo = null;
                }
                else
                {
                    transform.Rotate(Vector3.up, dAngle);
                }
                // Removes any roll or pitch so the bird stays upright about world up.
                transform.rotation = Quaternion.LookRotation(transform.forward, Vector3.up);
                landTargetLandedRotation = landTarget.rotation;
            }
            else if (UseQuickTurn && accumulatedFeetDelta.y != 0 && accumulatedFeetDelta.y * lookAt.currentLookX > 0) {
                float normDTurn = Mathf.Sign(accumulatedFeetDelta.y);
                angularVelocity = angularVelocity + maxTurnAccel * dt * normDTurn;
                angularVelocity = Mathf.Clamp(angularVelocity, -maxTurnRate, maxTurnRate);
                float newDTurn = angularVelocity * dt;
                var oldAngularVelocity = Mathf.Clamp(newDTurn, -normDTurn * accumulatedFeetDelta.y, normDTurn * accumulatedFeetDelta.y);
                accumulatedFeetDelta.y -= oldAngularVelocity;
                transform.Rotate(Vector3.up, oldAngularVelocity);
                if (landTarget != null) {
                    landTargetLandedRotation = landTarget.rotation;
                }
                anim.SetFloat(facingFeetAnimFloat, accumulatedFeetDelta.y / 60);
            }
            else {
                angularVelocity = 0;
            }
        }

        anim.SetFloat(landedangvelAnimFloat, angularVelocity);
        anim.SetBool(shuffleAnimBool, needShuffleAnim);

        // With no turn target, the gaze goes to a random default point, which is re-picked after a
        // random interval within the configured range.
        if (turnToTarget == null) {
            if (!defaultLookSwitchTimer.IsSet || defaultLookSwitchTimer.finished) {
                currentDefaultLookAt = defaultLookAtPoints[Random.Range(0, defaultLookAtPoints.Length)];
                defaultLookSwitchTimer.Set(Random.Range(defaultLookAtPointMinInterval, defaultLookAtPointMaxInterval));
            }
            lookAt.LookAt(currentDefaultLookAt);
        }
        else {
            lookAt.LookAt(turnToTarget);
        }

        if (FlyingPetBrain.pet.flyTo.enabled && !FlyingPetBrain.pet.flyTo.TakingOff && landedFlyTarget != null) {
            // If the bird sits farther from the head, horizontally, than the target's leash
            // distance, it is brought back. When it holds an auto-fetch object and the option is
            // on, it flies to the whistle's hand target; otherwise it circles over the head.
            if ((transform.position - VRModeManager.instance.ActiveConfig.head.position).Flatten(0).sqrMagnitude > landedFlyTarget.landedLeashDist * landedFlyTarget.landedLeashDist && PlayerSpawning.SpawnSucceeded) {
                if (FlyingPetBrain.pet.HeldObject != null && FlyingPetBrain.pet.HeldObject.AutoFetch && Options.GetOption(Options.AllOptions.AUTOFETCH) != 0)
                {
                    FlyingPetBrain.pet.ForceFlyToHandNoAnim((PlayerToolHand.leftHand.FindTool(typeof(PlayerWhistle)) as PlayerWhistle).HandLandingTarget);
                }
                else
                {
                    FlyingPetBrain.pet.RequestCircleOver(VRModeManager.instance.ActiveConfig.head.position, false);
                }
            }
        }

        // Gaze updates are skipped during pre-takeoff and takeoff.
        if (!FlyingPetBrain.pet.flyTo.IsPreTakeoff && !FlyingPetBrain.pet.flyTo.TakingOff)
        {
            lookAt.DoUpdate();
        }

        if (MusicManager.instance != null) {
            anim.SetBool("mantling", MusicManager.instance.IsInCombat);
        }
    }

    /// <summary>
    /// The allow-turn flag always updates. The fixed-turn delay restarts only when the target
    /// changes: immediately when requested, otherwise after 0.7 s.
    /// </summary>
    public void SetTurnToTarget(Transform t, bool allowImmediateFixedTurn, bool allowTurn)
    {
        turnTargetAllowTurn = allowTurn;
        if (turnToTarget != t)
        {
            turnToTarget = t;
            if (allowImmediateFixedTurn)
            {
                allowFixedTurnTimer.Set(0);
            }
            else
            {
                allowFixedTurnTimer.Set(0.7f);
            }
        }
    }

    /// <summary>
    /// Clears the target only if it is still the one passed in, so an older caller can't drop a
    /// newer target.
    /// </summary>
    public void ForgetTurnToTarget(Transform t)
    {
        if (turnToTarget == t)
        {
            turnToTarget = null;
        }
    }

    /// <summary>
    /// Restarts the launch suppression windows and drops any pending throw, so the hand moving with
    /// the player isn't read as a toss.
    /// </summary>
    public void OnPlayerTeleport()
    {
        landedTime = Time.timeSinceLevelLoad;
        pendingLaunch = false;
        teleportTime = Time.fixedTime;
    }

    /// <summary>
    /// Same reset as after a teleport, applied to smooth locomotion.
    /// </summary>
    public void OnMotionMove()
    {
        landedTime = Time.timeSinceLevelLoad;
        pendingLaunch = false;
        teleportTime = Time.fixedTime;
    }

    /// <summary>
    /// The target is stored in initialTurnTo, which narrows the dead zone to 1 degree until the
    /// bird faces it.
    /// </summary>
    public void ForceQuickTurn(Transform quickTurnTarget) {
        UseQuickTurn = true;
        initialTurnTo = quickTurnTarget;
    }

    public void ForceQuickTurnToDefault() {
        if (landedFlyTarget) {
            ForceQuickTurn(landedFlyTarget.turnToFaceOnLanding);
        }
    }

    /// <summary>
    /// Also sets ignoreTurnTarget, so the normal look target can't take over while the forced turn
    /// runs.
    /// </summary>
    public void ReallyForceQuickTurnToDefault() {
        if (landedFlyTarget) {
            ignoreTurnTarget.Set(1.5f); //This duration is so that there is time for the forced turn. Ignore turning to new targets during this time as that will mess up the turn
            ForceQuickTurn(landedFlyTarget.turnToFaceOnLanding);
        }
    }

    /// <summary>
    /// Extends the external block only when the new duration outlasts the remaining time, so a
    /// shorter call never shortens an existing block.
    /// </summary>
    public void BlockFixedTurn(float duration) {
        if (externalAllowFixedTurnTimer.UnsetOrFinished || externalAllowFixedTurnTimer.Remaining < duration) {
            externalAllowFixedTurnTimer.Set(duration);
        }
    }

    // ==========================
    // = Knuckle Hopping Fields =
    // ==========================
    [SerializeField] protected float knuckleHopSpeed;
    /// <summary>
    /// Time allowed for a hop to reach the finger target before the bird is launched instead.
    /// </summary>
    [SerializeField] protected float knuckleHopTime;
    [SerializeField] protected ushort knuckleHopHapticStrength;
    [SerializeField] protected MegamapIcon mapIcon;

    private SimpleTimer knuckleHopTimer;
    private bool knuckleHopComplete;

    private bool pettingBlocked;

    /// <summary>
    /// One history sample, holding the tracked position and the timeSinceLevelLoad value at which
    /// it was taken.
    /// </summary>
    private class PositionData
    {
        public Vector3 pos;
        public float time;

        internal void Set(Vector3 pos, float time)
        {
            this.pos = pos;
            this.time = time;
        }
    }

    public bool RequireTossFromHand { get { return requireTossFromHand; } }
}
