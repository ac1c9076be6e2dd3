/*
 * Drives VR arc-teleport locomotion and in-place turning for one hand tool. Each frame DoUpdate
 * reads hand input; while aiming, DrawLine simulates a ballistic arc with segment raycasts, picks
 * a target (possibly a PlayerTeleportSnap), tilts the landing marker to sampled ground, and gates
 * the target on a charge-up timer and on a nav path cost that FindPathCostHelper gathers across
 * frames. On release it either moves cameraRoot toward the target and turns it over later frames,
 * or it turns the root in place, raising the static events along the way. Static lists, changed
 * through the static Add/Remove methods, record what immobilizes or cages the player, and DoUpdate
 * shows the cage and direction glows from them.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using VacuumShaders.TerrainToMesh;

/// <summary>
/// Pointing tool for teleporting; lineRenderer, LineEnd, BlockedLineEnd, validLayers,
/// blockingLayers, MaxRange, raycastHitValid and GetCurrentHit are not declared here and come from
/// the base class.
/// </summary>
public class PlayerTeleport : PlayerPointingTool
{
    /// <summary>
    /// Vertical acceleration of the simulated arc; DrawLine derives launch speed from it and
    /// MaxRange, so changing it alters flight time but not level-ground range.
    /// </summary>
    [SerializeField] private float arcGravity = -9.81f;
    /// <summary>
    /// Upper bound on raycast segments per arc; if none of them hits, the arc ends with no target.
    /// </summary>
    [SerializeField] private uint maxRaycasts = 10;
    [SerializeField] private float minRaycastStep = 2f;
    /// <summary>
    /// DrawLine cancels aiming when sourceForward.y is at least sin(cancelAngle); at 50 degrees
    /// that threshold is about 0.766, and a short stub line is drawn instead.
    /// </summary>
    [SerializeField] private float cancelAngle = 50f;
    [SerializeField] private GameObject chargeUpConfirm;
    /// <summary>
    /// When set, the arc grows from the hand after chargeUpDelay, and the target only counts once
    /// the reveal reaches the hit.
    /// </summary>
    [SerializeField] private bool useChargeUp = false;

    [SerializeField] private bool useFadeAlways = false;

    /// <summary>
    /// Cage object shown by DoUpdate while isCaged holds.
    /// </summary>
    [SerializeField] private GameObject immobilizingCage;
    [SerializeField] private GameObject[] immobilizingDirectionGlows;
    /// <summary>
    /// Maps a position in cageObjects to an index into immobilizingDirectionGlows; Awake fills it
    /// in identity order and RemoveImmobilizingObject rotates it.
    /// </summary>
    private static int[] immobilizingGlowIndex;
    /// <summary>
    /// Awake stops the agent from syncing its transform; this class otherwise only sets isStopped
    /// on it.
    /// </summary>
    [SerializeField] private NavMeshAgent navAgent;
    [SerializeField] private float maxNavRange;
    [Header("Navmesh cost properties")]
    [SerializeField] protected bool useNavCost = false;
    [SerializeField] protected float maxCost = 0;
    [SerializeField] protected float rotationAngleScale = 2f;
    [Range(0f, 45f)]
    [SerializeField] private float rotationDeadZone = 15f;
    [Range(0f, 45f)]
    [SerializeField] private float rotationDeadZoneOffset = 5f;
    /// <summary>
    /// NewRotation rounds the turn angle to multiples of this, with hysteresis of a third of it.
    /// </summary>
    [SerializeField] private float rotationGranularity = 15f;
    [SerializeField] private float rotationStep = 30f;
    /// <summary>
    /// Units per second cameraRoot moves toward the target; zero or less makes teleports instant.
    /// </summary>
    [SerializeField] private float transitionSpeed = 100f;
    /// <summary>
    /// Degrees per second cameraRoot turns toward _teleportRotation; zero or less applies a pending
    /// turn at once when movement ends.
    /// </summary>
    [SerializeField] private float rotationSpeed = 1080f;
    [SerializeField] protected Vector3 findPathCostExtents;
    [SerializeField] protected int pathNodePoolSize = 256;
    [SerializeField] protected int pathAreaMask = -1;
    [SerializeField] protected int pathAgentType = 0;
    [SerializeField] protected int pathIterations = 32;
    /// <summary>
    /// Cost paid per second of charge; invalidStartCostFactor reaches 1 once chargeTime times this
    /// is at least currentCost.
    /// </summary>
    [SerializeField] protected float chargeupCostPerSecond = 0;
    /// <summary>
    /// Replaces currentCost when EndFindCost returns -2.
    /// </summary>
    [SerializeField] protected float invalidStartCost = 0;
    /// <summary>
    /// _chargeUpStart is set this many seconds in the future, so the charge timer starts negative.
    /// </summary>
    [SerializeField] private float chargeUpDelay = 0.05f;
    /// <summary>
    /// Real seconds of charge needed to reveal one second of simulated arc flight.
    /// </summary>
    [SerializeField] private float chargeUpDuration = 0.5f;
    /// <summary>
    /// Evaluated at the clamped turn input in [-1, 1]; times horizontalMultiplier and a
    /// speed-option factor it gives smooth-turn degrees per second.
    /// </summary>
    [SerializeField] private AnimationCurve horizontalCurve;
    [SerializeField] private float horizontalMultiplier;
    [SerializeField]
    private Animator lineEndAnimator;
    [SerializeField]
    private Renderer lineEndAnimatorRenderer;
    [SerializeField]
    private Renderer otherLineEndRenderer;

    [Space]
    [SerializeField] private PlayerToolHand otherHand;

    /// <summary>
    /// Aim point passed to the path-cost search; for a snap location it is the snap transform's
    /// position, not the hit point.
    /// </summary>
    private Vector3 lastHitPosition;
    /// <summary>
    /// Kept so the looping cage sound can be stopped when the cage goes away.
    /// </summary>
    private PlaySoundResult cageLoopSoundResult;

    public static event Action OnTeleportAim;
    public static event Action OnTeleportAimEnd;

    //On Teleport: this fires when you determine that a teleport is successful, this always fires remotely and is always in the same frame as OnTeleportMovement, OnTeleportRotateInPlace may occur in the same frame
    public static event Action OnTeleport;

    //On Teleport End: this fires after the OnTeleport, when the player has ended movement/rotation lerping
    public static event Action OnTeleportEnd;



    public static event Action OnTeleportMovement;
    public static event Action OnTeleportRotateInPlace;

    private int IsTeleportStickAiming = 0; //0 none; 1 right; 2 left
    /// <summary>
    /// Stick vector read while stick aiming; NewRotation turns the landing heading by its
    /// direction, so a stick pushed right, (1,0), adds 90 degrees to the right.
    /// </summary>
    Vector2 teleportStickAxis;

    /// <summary>
    /// Zero or less means no aim in progress; release and preview-up reset it to -1.
    /// </summary>
    private float _chargeUpStart = -1f;
    /// <summary>
    /// Latest path cost; -1 until a result arrives, and any negative value makes DrawLine use a
    /// factor of 0.8.
    /// </summary>
    private float currentCost = -1f;
    /// <summary>
    /// True from the start of an animated teleport until both its movement and rotation finish;
    /// OnDisable also clears it.
    /// </summary>
    public static bool IsTeleporting { get; private set; }

    /// <summary>
    /// Rig root that teleports and turns move, read from the active VR config on each access.
    /// </summary>
    protected Transform cameraRoot => VRModeManager.instance.ActiveConfig.teleportRoot;

    /// <summary>
    /// Root position that puts the head camera over _teleportPosition: target plus (root minus
    /// camera), with Flatten given the target height. Camera 0.3 right of the root and target x 10
    /// gives root x 9.7.
    /// </summary>
    private Vector3 _rootTeleportPosition => (_teleportPosition + cameraRoot.position - Camera.main.transform.position).Flatten(_teleportPosition.y);

    /// <summary>
    /// Equals sqrt(abs(gravity) times MaxRange), the speed at which a 45-degree launch on level
    /// ground lands MaxRange away; -9.81 and 10 give about 9.9.
    /// </summary>
    private float _arcSpeed;
    /// <summary>
    /// DoUpdate consumes these across frames; a release sets both together, so moving and turning
    /// overlap.
    /// </summary>
    private bool _doTeleport = false;
    private bool _doRotation = false;
    /// <summary>
    /// Simulated flight seconds to the hit, including the fraction of the hit segment; it is
    /// compared with the charge progress and sizes the drawn line.
    /// </summary>
    private float _arcDuration;
    /// <summary>
    /// Target head position and heading taken on release; the landing-sound ray also starts from
    /// _teleportPosition.
    /// </summary>
    private Vector3 _teleportPosition;
    private Quaternion _teleportRotation;

    private TeleportCameraEffects _camEffects;

    /// <summary>
    /// Created the first time a path cost is needed; pathCostHelperReady guards EndFindCost and
    /// Dispose.
    /// </summary>
    private FindPathCostHelper pathCostHelper;
    private bool pathCostHelperReady;
    private Renderer _confirmRenderer;
    /// <summary>
    /// Exists only when chargeUpConfirm is assigned; it carries the ground normal to the confirm
    /// renderer.
    /// </summary>
    private MaterialPropertyBlock _matBlock;
    /// <summary>
    /// Mirrors otherLineEndRenderer; SetLineEnd only acts when this changes, and DoUpdate starts
    /// path searches only while it is true.
    /// </summary>
    private bool lineEndActive;
    /// <summary>
    /// Last quantized angle from NewRotation, used for hysteresis.
    /// </summary>
    private float _lastAngle;
    /// <summary>
    /// Snap location found by the current DrawLine, cleared at the start of each call.
    /// </summary>
    private PlayerTeleportSnap _snapLoc;
    private bool chargeConfirmed;
    /// <summary>
    /// Global shader vector holding the target point with w = 1, or zero when there is no target.
    /// </summary>
    private int _arcPointID = Shader.PropertyToID("_TeleportArcPoint");
    private int _groundNormalID = Shader.PropertyToID("_GroundNormal");

    /// <summary>
    /// With motion controls or no main camera the arc comes from startTransform; otherwise the head
    /// camera aims it.
    /// </summary>
    protected override Transform sourceTransform
    {
        get
        {
            if (myHand.handHandler.IsMotionControls || Camera.main == null)
            {
                return startTransform;
            }
            else
            {
                return Camera.main.transform;
            }
        }
    }

    private Vector3 sourceForward
    {
        get
        {
            Vector3 f = sourceTransform.forward;
            if (!myHand.handHandler.IsMotionControls)
            {
                //Because the camera is always (presumably) the same distance from the base of the player, it can be forced to face downwards at the appropriate angle
                f.y *= 1.5f;
                // A level gaze (0,0,1) becomes (0,0.35,1), whose normalized y is about 0.33, a
                // launch about 19 degrees upward.
                f.y += 0.35f;
                f = f.normalized;
            }

            return f;
        }
    }
    /// <summary>
    /// True only when otherHand is assigned and the swap option equals 1.
    /// </summary>
    private bool UseSwappedHands => otherHand != null && Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1;
    private PlayerToolHand activeHand => UseSwappedHands ? otherHand : myHand;

    /// <summary>
    /// Stick aiming on this hand wins over the swap option; stick aiming on the other hand or
    /// swapping uses otherHand.
    /// </summary>
    private Transform startTransform => IsTeleportStickAiming == 1 ? transform : ((UseSwappedHands || IsTeleportStickAiming == 2) ? otherHand.transform : transform);

    /// <summary>
    /// Awake replaces these lists, so the static Add/Remove methods and immobilized need an
    /// instance to have woken first, and a newly woken instance drops earlier entries.
    /// </summary>
    static List<object> immobilizingObjects;
    static List<object> cageObjects;
    static List<object> fullyImmobilizingObjects;

    static List<object> spawnImmobilizingObjects;

    public static bool isCaged => cageObjects != null && cageObjects.Count > 0;
    public static int cagedCount => cageObjects != null ? cageObjects.Count : 0;

    /// <summary>
    /// Duplicates are ignored; while any entry exists, DoUpdate starts no aim, release or turn.
    /// </summary>
    public static void AddFullyImmobilizingObject(object obj)
    {
        if (!fullyImmobilizingObjects.Contains(obj))
        {
            fullyImmobilizingObjects.Add(obj);
        }
    }

    /// <summary>
    /// With addCage the object also shows the cage, and its position in cageObjects picks its
    /// direction glow.
    /// </summary>
    public static void AddImmobilizingObject(object obj, bool addCage = false)
    {
        if (!immobilizingObjects.Contains(obj))
        {
            immobilizingObjects.Add(obj);
        }

        if (addCage)
        {
            if (!cageObjects.Contains(obj))
            {
                cageObjects.Add(obj);
            }
        }
    }

    /// <summary>
    /// Removal is safe for objects that were never added. The glow slot is only recycled when the
    /// cage index is below the number of glows; a cage object past that count is still removed from cageObjects.
    /// </summary>
    public static void RemoveImmobilizingObject(object obj)
    {
        // A single call clears the object from every list, however many Add methods registered it.
        immobilizingObjects.Remove(obj);
        fullyImmobilizingObjects.Remove(obj);
        spawnImmobilizingObjects.Remove(obj);

        int index = cageObjects.IndexOf(obj);
        if (index > -1)
        {
            cageObjects.RemoveAt(index);
        }
        // Example: glow order [0,1,2] with cage entry 0 removed becomes [1,2,0], so the entries
        // now at 0 and 1 keep glows 1 and 2 and the freed glow goes last.
        if (index > -1 && index < immobilizingGlowIndex.Length)
        {
            int t = immobilizingGlowIndex[index];
            for (int i = index; i < immobilizingGlowIndex.Length - 1; i++)
            {
                immobilizingGlowIndex[i] = immobilizingGlowIndex[i + 1];
            }
            immobilizingGlowIndex[immobilizingGlowIndex.Length - 1] = t;
        }
    }

    public static void AddSpawnImmobilizingObject(object obj)
    {
        if (!spawnImmobilizingObjects.Contains(obj))
        {
            spawnImmobilizingObjects.Add(obj);
        }
    }

    /// <summary>
    /// cageObjects is not checked, but AddImmobilizingObject puts every caged object in
    /// immobilizingObjects as well.
    /// </summary>
    public static bool immobilized => immobilizingObjects.Count > 0 || fullyImmobilizingObjects.Count > 0 || spawnImmobilizingObjects.Count > 0;
    public static bool fullyImmobilized => fullyImmobilizingObjects.Count > 0;

    //Immobilize during spawn events
    public static bool spawnImmobilized => spawnImmobilizingObjects.Count > 0;

    protected void Awake()
    {
        // Registers this instance with RaycastUpdateOrder; Update is empty and the per-frame work
        // is in the public DoUpdate.
        RaycastUpdateOrder.teleport = this;
        immobilizingObjects = new List<object>();
        fullyImmobilizingObjects = new List<object>();
        spawnImmobilizingObjects = new List<object>();
        cageObjects = new List<object>();
        if (navAgent != null)
        {
            // The agent must not move or turn the transform it sits on.
            navAgent.updatePosition = false;
            navAgent.updateRotation = false;
        }

        VRModeManager.instance.OnControllerModeChanged += OnControllerModeChanged;

        if (chargeUpConfirm != null)
        {
            _confirmRenderer = chargeUpConfirm.GetComponent<Renderer>();
            _matBlock = new MaterialPropertyBlock();
            // The confirm marker starts with an upright ground normal until DrawLine fits one.
            _matBlock.SetVector(_groundNormalID, Vector3.up);
            _confirmRenderer.SetPropertyBlock(_matBlock);
        }

        // One slot per glow object; cage entries past that count get no glow.
        immobilizingGlowIndex = new int[immobilizingDirectionGlows.Length];
        for (int i = 0; i < immobilizingGlowIndex.Length; i++)
        {
            immobilizingGlowIndex[i] = i;
        }

        //Explicit check and disable on the case the component is enabled before the LineEnd gets moved to this component
        lineEndActive = true;
        SetLineEnd(false);
    }

    private void OnControllerModeChanged(VRModeManager.ControllerModes controllerMode)
	{
        // Outside teleport mode the indicators are hidden; entering it refreshes them with no
        // target.
        if (!VRModeManager.instance.TeleportMode)
        {
            DisableSnapIndicators();
        }
        else
        {
            UpdateSnapIndicators();
        }
    }

    protected void OnDestroy()
    {
        if (pathCostHelperReady)
        {
            pathCostHelper.Dispose();
        }
    }

    private void OnDisable()
    {
        // Line ends parented to cameraRoot during aiming return under this tool so they do not
        // stay on the rig while disabled.
        LineEnd.transform.SetParent(transform);
        BlockedLineEnd.transform.SetParent(transform);

        if (pathCostHelperReady)
        {
            // Closes any search started last frame; the result is discarded.
            pathCostHelper.EndFindCost();
        }
        DisableSnapIndicators();
        IsTeleporting = false;
    }

    public override void StopTool()
    {
        //nothing to do
    }

    /// <summary>
    /// DoUpdate calls this only after GetCurrentHit succeeds, so the zero fallback marks no hit.
    /// </summary>
    protected Vector3 NewPosition()
    {
        if (GetCurrentHit(out RaycastHit hit))
        {
            if (_snapLoc != null && _snapLoc.IsValid)
            {
                return _snapLoc.position;
            }

            return hit.point;
        }

        return Vector3.zero;
    }

    protected Quaternion NewRotation()
    {
        // Gaze-facing option; when on, snap locations do not dictate the landing heading.
        bool trackGaze = Options.GetOption(Options.AllOptions.VR_FACING) == 1;
        if (GetCurrentHit(out RaycastHit hit))
        {
            // Snap rotation is used here without checking IsValid.
            if (!trackGaze && _snapLoc != null)
            {
                return _snapLoc.rotation;
            }
        }

        float angle;
        // Stick aiming: the heading comes from the stick direction instead of hand roll.
        if (IsTeleportStickAiming > 0)
        {
            PlayerToolHand stickHand = IsTeleportStickAiming == 1 ? myHand : otherHand;
            Transform t = stickHand.transform;
            Vector3 startDirection = t.forward.Flatten().normalized;
            // Without gaze facing the angle is from the hand's flat forward to the root forward,
            // so after AngleAxis(-angle) the heading starts from the hand's heading; with it both
            // vectors are the hand forward, the angle is 0, and the heading starts from the root.
            angle = Vector3.SignedAngle(startDirection, trackGaze ? stickHand.transform.forward.Flatten().normalized : cameraRoot.forward, Vector3.up);
            angle -= Mathf.Atan2(teleportStickAxis.x, teleportStickAxis.y) * Mathf.Rad2Deg;
        }
        else
        {
            Vector3 startDirection = sourceTransform.forward;
            Vector3 raw = Vector3.up;
            // Makes raw the world up projected perpendicular to the aim; the signed angle from it
            // to the source's up is the controller's roll.
            Vector3.OrthoNormalize(ref startDirection, ref raw);
            angle = Vector3.SignedAngle(raw, sourceTransform.up, sourceTransform.forward);

            if (rotationDeadZone > 0)
            {
                // With dead zone 15 and offset 5, a roll of 30 gives 10 and a roll of -30 gives
                // -20; rolls between -10 and 20 give 0.
                angle = Mathf.Max(0, Mathf.Abs(angle - rotationDeadZoneOffset) - rotationDeadZone) * Mathf.Sign(angle);
            }
            // Scaled roll minus the hand's TeleportAngle; at scale 2 a result of 10 becomes 20
            // before that offset.
            angle = angle * rotationAngleScale - activeHand.handHandler.TeleportAngle;

            if (rotationGranularity > 0f)
            {
                // Changes under a third of the granularity keep the last angle; with 15, a move
                // from 15 to 19 stays 15, while 23 rounds to 30 and becomes the new last angle.
                if (Mathf.Abs(angle - _lastAngle) < rotationGranularity/3)
                {
                    angle = _lastAngle;
                }
                else
                {
                    angle = Mathf.Round(angle / rotationGranularity) * rotationGranularity;
                    _lastAngle = angle;
                }
            }
        }
        // Yaw only, applied in the root's local frame, so 0 keeps the root heading.
        Quaternion rootRotation = Quaternion.AngleAxis(-angle, Vector3.up);
        return cameraRoot.rotation * rootRotation;
    }

    protected void DrawLine()
    {
        _arcSpeed = Mathf.Sqrt(Mathf.Abs(arcGravity)) * Mathf.Sqrt(MaxRange);

        _snapLoc = null;



        RaycastHit hit;
        // Time per segment; each segment spans at least MaxRange*2/maxRaycasts of launch-speed
        // travel and at least minRaycastStep. With range 10, 10 rays, step 2 and speed 9.9, both
        // give about 0.2 s.
        float arcStep = Mathf.Max(MaxRange*2 / maxRaycasts / _arcSpeed, minRaycastStep / _arcSpeed);



        Vector3 cursor = startTransform.position;
        // velocity holds the constant gravity acceleration; frameStep holds the running velocity.
        Vector3 velocity = new Vector3(0f, arcGravity, 0f);
        Vector3 startForward = sourceForward;

        // Stays false unless a valid, unblocked target is found and fully charged.
        raycastHitValid = false;
        float enableNavCost = float.PositiveInfinity;
        float invalidStartCostFactor = 1f;
        if (useChargeUp)
        {
            float chargeTime = Time.timeSinceLevelLoad - _chargeUpStart;
            // Arc seconds revealed so far, infinite without charge-up; duration 0.5 and 0.25 s of
            // charge reveal 0.5 s of flight, and before the delay it is negative.
            enableNavCost = chargeTime / chargeUpDuration;

            if (useNavCost)
            {
                if (currentCost < 0f)
                {
                    // No usable cost yet: cap the line at 80 percent and keep the target invalid.
                    invalidStartCostFactor = 0.8f;
                }
                else
                    invalidStartCostFactor = Mathf.Min(chargeTime * chargeupCostPerSecond / currentCost, 1f);
            }
        }

        _arcDuration = 0;
        bool targetValid = false;
        bool dropped = false;
        // Invalid until a valid target switches it below.
        lineRenderer.sharedMaterial = InvalidLineMaterial;
        lineRenderer.useWorldSpace = true;

        // Aim steeper than cancelAngle skips simulation and draws a stub.
        if (startForward.y < Mathf.Sin(cancelAngle * Mathf.Deg2Rad))
        {
            Vector3 frameStep = startForward * _arcSpeed;
            for (uint i = 0; i < maxRaycasts; i++)
            {
                // Exact displacement over one step under constant gravity; the velocity is
                // advanced afterwards.
                Vector3 shift = frameStep * arcStep + 0.5f * velocity * arcStep * arcStep;
                frameStep += velocity * arcStep;

                // Tests this segment against valid and blocking layers, ignoring triggers.
                bool isHit = Physics.Raycast(cursor, shift, out hit, shift.magnitude, validLayers.value | blockingLayers.value, QueryTriggerInteraction.Ignore);

                if (isHit)
                {
                    raycastHitValid = false;

                    // Computed while _snapLoc is null, so it is the aimed heading and not a snap
                    // rotation.
                    Vector3 angleFrom = NewRotation() * Vector3.forward;
                    // Stored even if the hit turns out blocked; raycastHitValid stays false in
                    // that case.
                    SetCurrentHit = hit;

                    cursor = hit.point;
                    // Ends the loop after this pass with the cursor at the hit.
                    i = maxRaycasts;
                    // Adds only the fraction of the step before the hit; halfway along a 0.2 s
                    // segment adds 0.1 s.
                    _arcDuration += hit.distance / shift.magnitude * arcStep;
                    _snapLoc = hit.collider.GetComponent<PlayerTeleportSnap>();

                    // A snap component may sit on the collider or on its parent.
                    if (_snapLoc == null && hit.collider.transform.parent != null)
                    {
                        _snapLoc = hit.collider.transform.parent.GetComponent<PlayerTeleportSnap>();
                    }

                    if (_snapLoc == null)
                    {
                        // Otherwise the first valid snap location within sqrt(1.1), about 1.05
                        // units, whose facing is within about 45 degrees of the aim (dot 0.7 or
                        // more when angle checked) is taken.
                        foreach (PlayerTeleportSnap loc in allSnapLocations)
                        {
                            if (loc.IsValid)
                            {
                                if ((hit.point - loc.position).sqrMagnitude < 1.1f)
                                {
                                    if (loc.UseAngleCheck)
                                    {
                                        Vector3 angleTo = loc.rotation * Vector3.forward;
                                        float dot = Vector3.Dot(angleFrom, angleTo);
                                        if (dot < 0.7f)
                                        {
                                            continue;
                                        }
                                    }

                                    _snapLoc = loc;
                                    break;
                                }
                            }
                        }
                    }

                    // Blocked when the hit collider's layer is in blockingLayers or the snap
                    // location is invalid.
                    if ((blockingLayers.value & (1 << hit.collider.gameObject.layer)) != 0 || (_snapLoc && !_snapLoc.IsValid))
                    {
                        dropped = true;
                        raycastHitValid = false;

                        // Shows the blocked marker at the hit, aligned to the surface.
                        BlockedLineEnd.transform.position = hit.point;
                        BlockedLineEnd.transform.up = hit.normal;

                        if (navAgent != null)
                        {
                            navAgent.isStopped = true;
                        }
                        UpdateSnapIndicators(hit.point);
                    }
                    else
                    {
                        raycastHitValid = true;
                        SetCurrentHit = hit;

                        targetValid = true;


                        // Path searches aim at the snap location's transform when there is one.
                        lastHitPosition = hit.point;
                        if (_snapLoc)
                        {
                            lastHitPosition = _snapLoc.transform.position;
                        }

                        lineRenderer.sharedMaterial = ValidLineMaterial;


                        Vector3 targetPosition = hit.point;
                        Vector3 frontNormal = hit.normal;

                        if (_snapLoc != null && _snapLoc.IsValid)
                        {
                            // Valid snaps place the marker at their IndicatorPosition.
                            targetPosition = _snapLoc.IndicatorPosition;
                        }

                        Vector3 limitRotation = Camera.main.transform.forward;
                        limitRotation.y = 0;
                        // For yaw-only rotations, adding -lockValue turns the marker from the
                        // root's heading to the head's heading after the chosen turn.
                        float lockValue = Vector3.SignedAngle(limitRotation, cameraRoot.forward, Vector3.up);

                        Quaternion targetRotation = NewRotation();
                        Quaternion confirmRotation = targetRotation;

                        // Ground fitting only for free targets; snap locations keep their own
                        // placement.
                        if (_snapLoc == null)
                        {
                            confirmRotation *= Quaternion.AngleAxis(-lockValue, Vector3.up);
                            RaycastHit[] ground = new RaycastHit[6];
                            bool[] groundHit = new bool[6];

                            // Six samples on a hexagon of radius 0.5 around the hit, turned by the
                            // marker heading, each starting 0.5 above and cast 1 down, so for a
                            // level root they find ground within half a unit of the hit height.
                            Ray[] groundRay = new Ray[6];
                            //UP
                            groundRay[0] = new Ray(hit.point + confirmRotation * (new Vector3(0, 1 * 0.5f, 1 * 0.5f)), Vector3.down);
                            //RIGHT
                            groundRay[1] = new Ray(hit.point + confirmRotation * (new Vector3(0.433f, 1 * 0.5f, 0.5f * 0.5f)), Vector3.down);
                            //RIGHT-OFF
                            groundRay[2] = new Ray(hit.point + confirmRotation * (new Vector3(0.433f, 1 * 0.5f, -0.5f * 0.5f)), Vector3.down);
                            //DOWN
                            groundRay[4] = new Ray(hit.point + confirmRotation * (new Vector3(0, 1 * 0.5f, -1 * 0.5f)), Vector3.down);
                            //LEFT
                            groundRay[3] = new Ray(hit.point + confirmRotation * (new Vector3(-0.433f, 1 * 0.5f, -0.5f * 0.5f)), Vector3.down);
                            //LEFT-OFF
                            groundRay[5] = new Ray(hit.point + confirmRotation * (new Vector3(-0.433f, 1 * 0.5f, 0.5f * 0.5f)), Vector3.down);

                            for (int g = 0; g < 6; g++)
                            {
                                groundHit[g] = Physics.Raycast(groundRay[g], out ground[g], 1f, validLayers.value | blockingLayers.value, QueryTriggerInteraction.Ignore);
                            }

                            Vector3 groundNormal = hit.normal;
                            // A normal with y under 0.707 is steeper than 45 degrees.
                            if (groundNormal.y < 0.707f)
                            {
                                //do not accept walls, just the ground
                                groundNormal = Vector3.up;
                            }

                            int calcGroundN = 0;
                            for (int g = 0; g < 6; g++)
                            {
                                calcGroundN += groundHit[g] ? 1 : 0;
                            }

                            // At least three samples must hit to fit a plane.
                            if (calcGroundN > 2)
                            {
                                int g = 0;
                                float calcGroundCount = 0;
                                groundNormal = Vector3.zero;
                                // Each hit pairs with the next hit in index order, wrapping
                                // through g%6, and the outer loop resumes after the partner. With
                                // all six hits the pairs are (0,1), (2,3) and (4,5), each giving
                                // an upward cross product on flat ground; with hits 0, 2 and 5 the
                                // pairs are (0,2) and (5,0).
                                for (; g < 6; g++)
                                {
                                    if (groundHit[g])
                                    {
                                        Vector3 first = ground[g].point;
                                        while (g <= 6)
                                        {
                                            g++;
                                            if (groundHit[g % 6])
                                            {
                                                break;
                                            }
                                        }

                                        Vector3 second = ground[g % 6].point;
                                        groundNormal += Vector3.Cross(first - hit.point, second - hit.point);
                                        calcGroundCount++;
                                    }
                                }

                                // Averages the summed cross products by normalizing.
                                groundNormal = groundNormal.normalized;
                            }

                            if (groundNormal.y < 0.707f)
                            {
                                //yet again
                                groundNormal = Vector3.up;
                            }

                            // Highest sample above the hit along the normal, never below zero; a
                            // sample 0.2 above on flat ground lifts the marker 0.2.
                            float diffHeight = 0;
                            for (int g = 0; g < 6; g++)
                            {
                                if (groundHit[g])
                                {
                                    diffHeight = Mathf.Max(diffHeight, Vector3.Dot(ground[g].point - hit.point, groundNormal));
                                }
                            }
                            targetPosition.y += groundNormal.y * diffHeight;

                            if(Vector3.up != groundNormal)
                            {
                                Vector3 groundRotation = Vector3.Cross(Vector3.up, groundNormal);
                                // Unnormalized shortest-arc rotation from up to groundNormal; the
                                // 0.707 floor keeps 1 + dot at least 1.707, so the construction
                                // never degenerates.
                                Quaternion rotationToGround = new Quaternion(groundRotation.x, groundRotation.y, groundRotation.z, 1 + Vector3.Dot(Vector3.up, groundNormal));

                                confirmRotation = rotationToGround * confirmRotation;
                                targetRotation = rotationToGround * targetRotation;
                            }

                            // Sent to the confirm renderer with the block below.
                            _matBlock.SetVector(_groundNormalID, groundNormal);
                        }

                        LineEnd.transform.position = targetPosition;
                        LineEnd.transform.rotation = confirmRotation;
                        
                        chargeUpConfirm.transform.rotation = targetRotation;

                        if(_confirmRenderer)
						{
                            _confirmRenderer.SetPropertyBlock(_matBlock);
						}

                        // Indicators are shown around the marker position.
                        UpdateSnapIndicators(targetPosition);
                    }
                }
                else
                {
                    cursor += shift;
                    _arcDuration += arcStep;
                }
            }

            // Until the reveal covers the whole flight and the cost is paid, the end animation is
            // hidden and the target is not valid.
            if (enableNavCost < _arcDuration || invalidStartCostFactor < 1)
            {
                lineEndAnimator.enabled = false;
                lineEndAnimatorRenderer.enabled = false;
                raycastHitValid = false;
            }
            else if (!lineEndAnimator.enabled)
            {
                // Runs once when the charge completes; the landing cue sounds only for an
                // unblocked end.
                lineEndAnimator.enabled = true;
                lineEndAnimator.SetTrigger("reset");
                lineEndAnimatorRenderer.enabled = true;

                if (!dropped)
                {
                    Singleton<AudioManager>.instance.PlaySound3DAtTransformAndForget("teleport_target_land", chargeUpConfirm.transform);
                }
            }

            // With no hit at all, indicators are shown around the player.
            if (!targetValid && !dropped)
            {
                UpdateSnapIndicators(cameraRoot.position);
            }

            //Now draw the arc line
            cursor = startTransform.position;

            //Draw less points for the line
            arcStep = Mathf.Max(0.25f / _arcSpeed, _arcDuration / 50f);
            frameStep = startForward * _arcSpeed;
            // Duration 1.0 at speed 9.9 gives a step of about 0.025 s and 40 points; a 0.5 reveal
            // cuts this to 20 and a factor of 0.8 to 16, for 17 positions.
            int points = (int)(Mathf.Min(_arcDuration, enableNavCost) / arcStep);
            points = Mathf.FloorToInt(points * invalidStartCostFactor);
            lineRenderer.positionCount = points > 0 ? points + 1 : 1;
            lineRenderer.SetPosition(0, cursor);
            for (int i = 1; i <= points; i++)
            {
                Vector3 shift = frameStep * arcStep + 0.5f * velocity * arcStep * arcStep;
                frameStep += velocity * arcStep;
                cursor += shift;
                lineRenderer.SetPosition(i, cursor);
            }
        }
        else
        {
            // Stub line of 0.1 units along the aim from this transform.
            BlockedLineEndActive = false;
            SetLineEnd(false);
            lineRenderer.sharedMaterial = InvalidLineMaterial;
            lineRenderer.positionCount = 2;
            lineRenderer.SetPosition(0, transform.position);
            lineRenderer.SetPosition(1, transform.position + startForward * 0.1f);
        }

        // These run after either branch and set the final visibility of both markers.
        SetLineEnd(targetValid);
        BlockedLineEndActive = dropped;
    }

    protected void UpdateSnapIndicators()
    {
        UpdateSnapIndicators(Vector3.zero);
    }
    /// <summary>
    /// Zero means no target and is written to the shader as zero; a target exactly at the world
    /// origin counts as no target.
    /// </summary>
    protected void UpdateSnapIndicators(Vector3 targetPos)
    {
        if(targetPos != Vector3.zero)
		{
            Shader.SetGlobalVector(_arcPointID, new Vector4(targetPos.x, targetPos.y, targetPos.z, 1f));
		}
		else
		{
            Shader.SetGlobalVector(_arcPointID, Vector4.zero);
		}

        foreach (PlayerTeleportSnap loc in allSnapLocations)
        {
            if (loc.IndicatorRenderer != null)
            {
                bool show = false;
                if (loc.IsValid)
                {
                    Vector3 pos = loc.position;
                    float distMain = (pos - cameraRoot.position).sqrMagnitude;
                    float distTarget = float.PositiveInfinity;
                    if (targetPos != Vector3.zero)
                    {
                        distTarget = (pos - targetPos).sqrMagnitude;
                    }

                    // Shown within 8 units of the target or 12 units of the root, compared as
                    // squared distances 64 and 144.
                    if (distTarget < 64 || distMain < 144)
                    {
                        show = true;
                    }
                }

                loc.IndicatorRenderer.enabled = show;
            }
        }
    }

    /// <summary>
    /// Clears the shader point and hides every indicator regardless of distance.
    /// </summary>
    protected void DisableSnapIndicators()
    {
        Shader.SetGlobalVector(_arcPointID, Vector4.zero);
        foreach (PlayerTeleportSnap loc in allSnapLocations)
        {
            if (loc.IndicatorRenderer != null)
            {
                loc.IndicatorRenderer.enabled = false;
            }
        }
    }



    protected float GetSnapRotationDegrees()
    {
        // Option index 0 to 4 selects 15, 30, 45, 60 or 90 degrees; option 2 gives 45.
        float[] values = {15, 30, 45, 60, 90 };
        int option = Options.GetOption(Options.AllOptions.SNAP_TURN_DEGREES);
        return values[option];
    }


    protected void Update()
    {

    }
    /// <summary>
    /// Order matters: collect last frame's path cost, update the cage, advance any move or turn,
    /// read stick aiming, aim or stop aiming, then handle release or in-place turning.
    /// </summary>
    public void DoUpdate()
    {
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return;
        }

        // Cleared every frame; DrawLine sets it again while a target is aimed.
        Shader.SetGlobalVector(_arcPointID, Vector4.zero);
        if(pathCostHelperReady)
        {
            // Collects the search that was started later in the previous frame, so the cost lags
            // the aim by one frame.
            currentCost = pathCostHelper.EndFindCost();
        }
        if(currentCost == -2)
        {
            currentCost = invalidStartCost;
        }

        if (Camera.main == null)
        {
            return;
        }

        // Previous cage state, used to detect start and end transitions for the sounds.
        bool cage = immobilizingCage.activeSelf;
        bool want = isCaged;
        immobilizingCage.SetActive(want);

        if (want)
        {
            immobilizingCage.transform.rotation = Quaternion.identity;
            Vector3 pos = immobilizingCage.transform.position;

            int requestCount = cageObjects.Count;
            for (int i = 0; i < immobilizingGlowIndex.Length; i++)
            {
                int gi = immobilizingGlowIndex[i];
                // Glow slots past the number of cage entries are hidden.
                if (i >= requestCount)
                {
                    immobilizingDirectionGlows[gi].SetActive(false);
                    continue;
                }

                // Only DroneAlarm and GroundEnemyBase entries get a glow, aimed 1.2 above a ground
                // enemy or 0.75 along a drone's down axis.
                if (cageObjects[i] is DroneAlarm || cageObjects[i] is GroundEnemyBase)
                {
                    Transform enemy = (cageObjects[i] as MonoBehaviour).transform;
                    Vector3 target = enemy.position;
                    if (cageObjects[i] is GroundEnemyBase)
                    {
                        target += new Vector3(0f, 1.2f, 0f);
                    }
                    else
                    {
                        target += enemy.up * -0.75f;
                    }

                    // Rolls each glow by 72 degrees per slot so stacked glows do not overlap.
                    immobilizingDirectionGlows[gi].transform.rotation = Quaternion.LookRotation(target - pos) * Quaternion.Euler(0, 0, 72*i);
                    immobilizingDirectionGlows[gi].SetActive(true);
                }
                else
                {
                    immobilizingDirectionGlows[gi].SetActive(false);
                }
             }
        }

        // The loop sound starts when the cage appears; when it goes, the end sound plays and the
        // loop stops.
        if (want && !cage && Camera.main != null)
        {
            cageLoopSoundResult = MasterAudio.PlaySound3DAtVector3("vfx_sentrybot_cage_loop", Camera.main.transform.position);
        } else if (cage && !want)
        {
            MasterAudio.PlaySound3DAtVector3("vfx_sentrybot_cage_end", VRModeManager.instance.ActiveConfig.head.position);
            if (cageLoopSoundResult != null && cageLoopSoundResult.ActingVariation != null)
            {
                cageLoopSoundResult.ActingVariation.Stop();
                cageLoopSoundResult = null;
            }
        }


        if (_doTeleport)
        {
            // While immobilized the root stays put and the move ends on this frame.
            Vector3 newPos = immobilized ? cameraRoot.position : Vector3.MoveTowards(cameraRoot.position, _rootTeleportPosition, transitionSpeed * Time.deltaTime);

            if (immobilized || newPos == _rootTeleportPosition)
            {
                _doTeleport = false;
                UpdateSnapIndicators();


                if (_teleportRotation != cameraRoot.rotation)
                {
                    if (rotationSpeed <= 0f)
                    {
                        cameraRoot.rotation = _teleportRotation;
                    }
                    else
                    {
                        // With rotationSpeed 0 or less the turn is applied here at once.
                        _doRotation = true;
                    }
                }

                // A release sets _doRotation too, so the end is usually raised from the rotation
                // block below.
                if (!_doTeleport && !_doRotation)
                {
                    OnTeleportEnd?.Invoke();
                    IsTeleporting = false;
                    PlayTeleportLandSound();
                }
            }

            cameraRoot.position = newPos;

            FlyingPetBrain.pet.OnPlayerTeleport();
        }

        //If we are fully immobile, we should still process the teleport until it lands, but shouldn't start a new teleport
        if (_doRotation && Camera.main != null)
        {
            Vector3 cp = Camera.main.transform.position;
            Quaternion a = Quaternion.RotateTowards(cameraRoot.rotation, _teleportRotation, rotationSpeed * Time.deltaTime);
            if (a == _teleportRotation)
            {
                _doRotation = false;
            }
            cameraRoot.rotation = a;
            // Keeps the head at the same world point while the root rotates around it.
            cameraRoot.position = (cp + cameraRoot.position - Camera.main.transform.position).Flatten(cameraRoot.position.y);

            if (_doRotation)
            {
                FlyingPetBrain.pet.OnPlayerTeleport();
            } else if (!_doRotation && !_doTeleport)
            {
                // Raised once both movement and rotation have finished.
                OnTeleportEnd?.Invoke();
                IsTeleporting = false;
                PlayTeleportLandSound();
            }
        }

        // Previous stick state; a drop from nonzero to zero below counts as a release.
        int lastStickAiming = IsTeleportStickAiming;
        if (VRModeManager.instance.TeleportMode)
        {
            if (VRModeManager.instance.MotionMode)
            {
                if (IsTeleportStickAiming == 0)
                {
                    Vector2 teleportAxes = myHand.handHandler.TeleportAxes;
                    // Stick aiming starts when a stick's magnitude exceeds 0.6 (squared 0.36) and
                    // it leans more forward or back than sideways; this hand is checked first.
                    if (teleportAxes.sqrMagnitude > 0.36f && Mathf.Abs(teleportAxes.y) > Mathf.Abs(teleportAxes.x))
                    {
                        IsTeleportStickAiming = 1;
                        teleportStickAxis = teleportAxes;
                    }
                    else
                    {
                        teleportAxes = otherHand.handHandler.TeleportAxes;
                        if (teleportAxes.sqrMagnitude > 0.36f && Mathf.Abs(teleportAxes.y) > Mathf.Abs(teleportAxes.x))
                        {
                            IsTeleportStickAiming = 2;
                            teleportStickAxis = teleportAxes;
                        }
                    }
                }
                else
                {
                    Vector2  teleportAxes = (IsTeleportStickAiming == 1 ? myHand : otherHand).handHandler.TeleportAxes;
                    if (teleportAxes.sqrMagnitude <= 0.36f)
                    {
                        //No longer aiming, finish this teleport
                        IsTeleportStickAiming = 0;
                    }
                    else
                    {
                        teleportStickAxis = (IsTeleportStickAiming == 1 ? myHand : otherHand).handHandler.TeleportAxes;
                    }


                }
            }
        }

        // Aiming continues while teleport or preview is held or a stick aims, and never while
        // fully immobilized.
        if (VRModeManager.instance.TeleportMode && (activeHand.handHandler.Teleport || activeHand.handHandler.TeleportPreview || IsTeleportStickAiming > 0) && !fullyImmobilized)
        {
            if(_chargeUpStart <= 0)
            {
                // First aim frame: the charge timer starts after the delay and the aim event fires
                // once.
                _chargeUpStart = Time.timeSinceLevelLoad + chargeUpDelay;
                OnTeleportAim?.Invoke();
            }
            lineRenderer.positionCount = 2;
            // Line ends follow the rig during aiming.
            LineEnd.transform.SetParent(cameraRoot);
            BlockedLineEnd.transform.SetParent(cameraRoot);
            TurnOnLine();
            DrawLine();

            if (useNavCost && lineEndActive)
            {
                if (!pathCostHelperReady)
                {
                    pathCostHelper = new FindPathCostHelper(pathNodePoolSize, findPathCostExtents, pathAgentType, pathIterations, pathAreaMask);
                    pathCostHelperReady = true;
                }
                // Starts a search from the rig root to the aim point; its result is read at the
                // top of the next DoUpdate.
                pathCostHelper.StartFindCost(VRModeManager.instance.ActiveConfig.teleportRoot.position, lastHitPosition, true);
            }
        }
        else
        {
            LineEnd.transform.SetParent(transform);
            BlockedLineEnd.transform.SetParent(transform);
            TurnOffLine();


            if (navAgent != null)
            {
                navAgent.isStopped = true;
            }
        }

        if (!fullyImmobilized && Camera.main != null)
        {
            // Release is the teleport button coming up or stick aiming just ending.
            if (activeHand.handHandler.TeleportUp || (IsTeleportStickAiming == 0 && lastStickAiming != 0))
            {
                _chargeUpStart = -1f;
                OnTeleportAimEnd?.Invoke();

                // An aim more than 70 degrees from the head's view (dot below cos 70, about 0.342)
                // is a turn-around gesture instead of a teleport.
                if (Vector3.Dot(sourceTransform.forward, Camera.main.transform.forward) < Mathf.Cos(70 * Mathf.Deg2Rad))
                {
                    Vector3 fv = sourceTransform.forward;
                    // An aim more than 70 degrees upward ends DoUpdate for this frame.
                    if (fv.y > Mathf.Sin(70 * Mathf.Deg2Rad))
                    {
                        //looking up, do not 180 turn
                        return;
                    }
                    fv.y = 0;
                    Vector3 cf = Camera.main.transform.forward;
                    cf.y = 0;
                    float ffvAngle = Vector3.SignedAngle(Vector3.forward, cameraRoot.forward, Vector3.up);
                    float fcAngle = Vector3.SignedAngle(cameraRoot.forward, fv, Vector3.up);



                    // Only an aim more than 120 degrees from the root's heading gives a 180-degree
                    // turn; anything else ends this frame.
                    if (Mathf.Abs(fcAngle) > 120)
                    {
                        fcAngle = 180;
                    }
                    else
                    {
                        //fwd and player forward are not facing 180,
                        return;
                    }

                    if (sourceTransform == startTransform)//do not flip if they use the HMD to determine body direction
                    {
                        _doRotation = true;
                    }

                    // Root heading plus 180 degrees.
                    _teleportRotation = Quaternion.AngleAxis(ffvAngle + fcAngle, Vector3.up);

                    DoFadeIn(0.25f);
                }
                else if (GetCurrentHit(out RaycastHit hit))
                {
                    // Restores the stick state so NewRotation uses the stick heading; it is
                    // cleared again below.
                    IsTeleportStickAiming = lastStickAiming;

                    if (transitionSpeed > 0f)
                    {
                        // Animated teleport: position and heading are taken now and DoUpdate moves
                        // toward them on later frames.
                        _doTeleport = true;
                        _doRotation = true;
                        OnTeleportMovement?.Invoke();
                        OnTeleport?.Invoke();
                        IsTeleporting = true;
                        FlyingPetBrain.pet.OnPlayerTeleport();

                        _teleportPosition = NewPosition();
                        _teleportRotation = NewRotation();
                    }
                    else
                    {
                        OnTeleportMovement?.Invoke();
                        OnTeleport?.Invoke();
                        // Instant teleport: every event fires in this frame.
                        cameraRoot.position = NewPosition();
                        cameraRoot.rotation = NewRotation();
                        OnTeleportEnd?.Invoke();
                        IsTeleporting = false;
                        PlayTeleportLandSound();
                        FlyingPetBrain.pet.OnPlayerTeleport();
                    }

                    IsTeleportStickAiming = 0;
                    lastStickAiming = 0;
                    // Fades whenever a fade is forced or the heading will change.
                    if (useFadeAlways || _teleportRotation != cameraRoot.rotation)
                    {
                        DoFadeIn(0.25f);
                    }
                }
            }
            else
            {
                // Releasing preview without teleport held cancels the charge and does nothing
                // else.
                if (activeHand.handHandler.TeleportPreviewUp && !activeHand.handHandler.Teleport)
                {
                    _chargeUpStart = -1f;
                    return;
                }

                float turnAmount = 0;
                bool snap = Options.GetOption(Options.AllOptions.SNAP_TURNS_IN_VR) != 0;


                if (VRModeManager.instance.TeleportMode && Time.timeScale > 0 && !PlayerInventoryUI.instance.IsRootOpen)
                {
                    if (snap)
                    {
                        if (VRModeManager.instance.MotionMode)
                        {
                            // This local shadows the otherHand field; it is the opposite hand of
                            // the rightHand/leftHand pair.
                            HandHandlerBase otherHand = myHand == PlayerToolHand.rightHand ? PlayerToolHand.leftHand.handHandler : PlayerToolHand.rightHand.handHandler;
                            // A hand used for stick aiming is skipped for turning.
                            if (IsTeleportStickAiming != 2)
                            {
                                if (otherHand.SnapLeftDown)
                                {
                                    turnAmount = -GetSnapRotationDegrees();
                                }
                                else if (otherHand.SnapRightDown)
                                {
                                    turnAmount = GetSnapRotationDegrees();
                                }
                            }
                        }

                        if (IsTeleportStickAiming != 1)
                        {
                            if (myHand.handHandler.SnapRightDown)
                            {
                                turnAmount = GetSnapRotationDegrees();
                            }
                            else if (myHand.handHandler.SnapLeftDown)
                            {
                                turnAmount = -GetSnapRotationDegrees();
                            }
                        }
                    }
                    else
                    {
                        //Linear turning (smooth)
                        float lSpeed = 0;
                        if (IsTeleportStickAiming != 1)
                        {
                            var inputAxes = myHand.handHandler.TeleportAxes;
                            // Analog input from this hand's stick with dead zone 0.2 and
                            // saturation at 0.9.
                            lSpeed = GamepadLook.ApplyDeadZone(inputAxes.x, inputAxes.y, 0.2f, 0.9f).x;
                        }

                        if (VRModeManager.instance.MotionMode && IsTeleportStickAiming != 2)
                        {
                            HandHandlerBase otherHand = myHand == PlayerToolHand.rightHand ? PlayerToolHand.leftHand.handHandler : PlayerToolHand.rightHand.handHandler;
                            if (otherHand.SnapLeft)
                            {
                                lSpeed -= 1;
                            }

                            if (otherHand.SnapRight)
                            {
                                lSpeed += 1;
                            }
                        }

                        // Digital left/right is read from the right hand, not from myHand.
                        if (IsTeleportStickAiming != 1)
                        {
                            if (PlayerToolHand.rightHand.handHandler.SnapLeft)
                            {
                                lSpeed -= 1;
                            }

                            if (PlayerToolHand.rightHand.handHandler.SnapRight)
                            {
                                lSpeed += 1;
                            }
                        }

                        lSpeed = Mathf.Clamp(lSpeed, -1, 1);
                        // This local shadows the rotationSpeed field. Input 1, curve 1, multiplier
                        // 90 and option fraction 0.5 give 90 times 0.525, about 47 degrees per
                        // second.
                        float rotationSpeed = horizontalCurve.Evaluate(lSpeed) * horizontalMultiplier * Mathf.Lerp(0.05f, 1f, Options.GetFraction(Options.AllOptions.SMOOTH_TURN_VR_SPEED));
                        turnAmount = rotationSpeed * Time.deltaTime;
                    }
                }

                // No turn input: nothing else to do this frame.
                if (turnAmount == 0)
                {
                    return;
                }

                float lastAngle = Vector3.SignedAngle(Vector3.forward, cameraRoot.forward, Vector3.up);
                OnTeleportRotateInPlace?.Invoke();
                if (snap)
                {
                    OnTeleport?.Invoke();
                    FlyingPetBrain.pet.OnPlayerTeleport();
                }

                _doRotation = true;
                // Target yaw is the current root yaw plus the turn; the rotation block applies it
                // on following frames.
                _teleportRotation = Quaternion.AngleAxis(lastAngle + turnAmount, Vector3.up);


                if (Options.GetOption(Options.AllOptions.SNAP_TURN_BLINKS) != 0 && snap)
                {
                    float blinkDuration = 1- Options.GetFraction(Options.AllOptions.SNAP_TURN_BLINK_SPEED);
                    // Speed fraction 1 gives a 0.125 s blink and fraction 0 gives 0.75 s.
                    blinkDuration = Mathf.Lerp(0.125f, 0.75f, blinkDuration);

                    //Blink harder on snap turns
                    DoFadeIn(blinkDuration);
                }
            }
        }
    }

    private void DoFadeIn(float duration)
    {
        if (Camera.main == null)
        {
            return;
        }

        // Fetched again from the main camera when the cached effect is missing or inactive.
        if (_camEffects == null || !_camEffects.gameObject.activeInHierarchy)
        {
            _camEffects = Camera.main.GetComponent<TeleportCameraEffects>();
        }
        if (_camEffects)
        {
            _camEffects.DoFadeIn(duration);
        }
    }

    private void PlayTeleportLandSound()
    {
        string selectedSound = "teleport_land_dirt";
        RaycastHit hit;
        // Probes one unit down from half a unit above the landing point; if nothing is found, the
        // dirt sound plays.
        if (Physics.Raycast(_teleportPosition + Vector3.up * 0.5f, Vector3.down, out hit, 1, (int)validLayers, QueryTriggerInteraction.Ignore))
        {
            TerrainLoadTracker.TerrainSoundType type = TerrainLoadTracker.TerrainSoundType.DEFAULT;
            if(hit.collider != null)
			{
                // Terrain gets its sound type from the hit point; other colliders may override it
                // through WalkableObject.
                if(hit.collider is TerrainCollider)
				{
                    type = AnimEventAudio.GetSoundType(hit.point);
                }
				else
				{
                    GameObject g = hit.collider.gameObject;
                    if(g != null)
					{
                        var walkableObj = g.GetComponent<WalkableObject>();
                        if (walkableObj != null)
                        {
                            type = walkableObj.SoundTypeOverride;
                        }
					}
				}
            }

            switch (type)
            {
                case TerrainLoadTracker.TerrainSoundType.METAL:
                    selectedSound = "teleport_land_metal";
                    break;
                case TerrainLoadTracker.TerrainSoundType.GRASS:
                    selectedSound = "teleport_land_grass";
                    break;
                case TerrainLoadTracker.TerrainSoundType.SAND:
                    selectedSound = "teleport_land_sand";
                    break;
                case TerrainLoadTracker.TerrainSoundType.ROCK:
                    selectedSound = "teleport_land_rock";
                    break;
                case TerrainLoadTracker.TerrainSoundType.WATER:
                    selectedSound = "teleport_land_water";
                    break;
                case TerrainLoadTracker.TerrainSoundType.WOOD:
                    selectedSound = "teleport_land_water";
                    break;
                default:
                    break;
            }
        }

        // Plays at the landing head position.
        MasterAudio.PlaySound3DAtVector3AndForget(selectedSound, _teleportPosition);
    }

    protected override void SetLineEnd(bool active)
    {
        // Acts only on a change: hides the animated end until DrawLine re-enables it and sets the
        // other end renderer to match.
        if(active != lineEndActive)
        {
            lineEndActive = active;
            lineEndAnimator.enabled = false;
            lineEndAnimatorRenderer.enabled = false;
            otherLineEndRenderer.enabled = active;
        }
    }

    /// <summary>
    /// Shared by all instances; this class only reads it when choosing snaps and showing
    /// indicators.
    /// </summary>
    public static List<PlayerTeleportSnap> allSnapLocations = new List<PlayerTeleportSnap>();
}
