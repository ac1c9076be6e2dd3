/*
 * Flies a physics-driven creature by running a state machine of maneuvers (wait, dive attack,
 * recover, gain altitude, circle, fly direct, land on, landed, take off, falling) over its
 * Rigidbody. ManeuverTo queues a target in nextManeuverTarget, and StartNextManeuver turns that
 * target into a state. Most flying states take the target on entry and clear the field, so a later
 * non-null field ends the running maneuver, which then calls StartNextManeuver again. States steer
 * through shared helpers that turn, set forward speed and climb by adding accelerations.
 * FixedUpdate refreshes wobble and obstacle casts before ticking the machine, then averages the
 * recorded accelerations into an animator effort value.
 */
using System.Collections;
using ExtensionMethods;
using UnityEngine;

/// <summary>
/// Awake reads FlyStats and the Rigidbody with GetComponent, so these attributes make sure both
/// exist on the same GameObject.
/// </summary>
[RequireComponent(typeof(FlyStats))]
[RequireComponent(typeof(Rigidbody))]
public class PhysicsFlyManeuvers : FlyManeuversBase
{
    /// <summary>
    /// FallingState moves this target to the body's position when a fall stalls. Awake unparents
    /// it, so setting its world position there is not affected by this object's own movement.
    /// </summary>
    [SerializeField]
    protected FlyToTarget fallLandingtarget;

    /// <summary>
    /// Sampled with speed mapped so that trailMinSpeed gives 0 and trailMaxSpeed gives 1. A sampled
    /// alpha of zero or less switches trail emission off instead of setting a colour.
    /// </summary>
    [SerializeField]
    protected Gradient trailColorBySpeed;

    [SerializeField]
    protected float trailMinSpeed;

    [SerializeField]
    protected float trailMaxSpeed;

    /// <summary>
    /// When VRModeManager.neoMode is false, Awake destroys these and replaces the array with an
    /// empty one, which makes Update skip all trail work.
    /// </summary>
    [SerializeField]
    protected Ara.AraTrail[] trails;

    /// <summary>
    /// When assigned, trail speed comes from how far this transform moved since the last Update
    /// rather than from the body's velocity.
    /// </summary>
    [SerializeField]
    protected Transform trailVelocityTransform;

    /// <summary>
    /// Target and launch velocity used only by the TestLaunch context-menu command.
    /// </summary>
    public FlyToTarget testLaunchTarget;
    public Vector3 testLaunchVel;

	/// <summary>
	/// Replaced wholesale by UpdateStats, so every tuning value read below comes from whichever
	/// FlyStats was handed in last.
	/// </summary>
	FlyStats stats;
    Rigidbody body;
    /// <summary>
    /// Its centre, moved into world space, is the origin of the obstacle overlap test and of the
    /// sphere casts.
    /// </summary>
    SphereCollider coll;

    /// <summary>
    /// Single pending command. ManeuverTo writes it, and states read it on entry, most of them
    /// setting it back to null. Their loops stop as soon as it turns non-null again. States also
    /// write their current target back here before calling StartNextManeuver, so the same target is
    /// planned again.
    /// </summary>
    FlyToTarget nextManeuverTarget;
    /// <summary>
    /// True from SetLanding until CancelLanding, OnLanded, FinishTakeoff or OnTakeOff clears it.
    /// While it is true, AccelToSpeed uses minPhysicsAccelLanding as its lower clamp.
    /// </summary>
    bool landing;

    /// <summary>
    /// One WaitForFixedUpdate shared by every instance and every state coroutine. It is created
    /// once in Awake and used to resume after the next physics step.
    /// </summary>
    static WaitForFixedUpdate fixedWait;

    /// <summary>
    /// Length in seconds of the window opened by each "disruptflight" trigger. DiveAttack opens a
    /// shorter 0.2 second window on its own.
    /// </summary>
    readonly float cheatAnimDuration = 1f;
    /// <summary>
    /// Level time at which the cheat window closes; CanCheatNow compares against it.
    /// </summary>
    float cheatFinishTime;

    /// <summary>
    /// Bank goal in degrees, set by TurnTowardsPoint. Update moves currentBank toward it at
    /// animBankSpeed and sends currentBank divided by animBankRange as "bankblend".
    /// </summary>
    float desiredBank;
    float currentBank = 0f;

    /// <summary>
    /// Launch velocity applied as an impulse by the exit handlers of LandedState, TakeOffState and
    /// FallingState. A near-zero value (squared magnitude under 0.2) gets jumpSpeed added upward,
    /// so a plain takeoff still hops.
    /// </summary>
    Vector3 startingVelocity;

    /// <summary>
    /// Frame number of the last obstacle check, so several physics steps inside one rendered frame
    /// run the casts at most once.
    /// </summary>
    int lastObstacleCheckFrame = -1;
    /// <summary>
    /// Collider behind currentObstacle. Once Unity reports it destroyed (it compares equal to
    /// null), CheckObstacleSentinels drops hasObstacle, so a hit on a removed object is not steered
    /// around. directObstacleSentinel does the same for the direct hit.
    /// </summary>
    Object obstacleSentinel;
    Object directObstacleSentinel;
    /// <summary>
    /// Result of the forward sphere cast, or of an overlap in front of the body. TurnTowardsPoint,
    /// ClimbTowardsAltitude and CircleState read it.
    /// </summary>
    bool hasObstacle;
    RaycastHit currentObstacle;
    /// <summary>
    /// Result of the sphere cast from the body toward the current state's IGetTarget point, or of
    /// an overlap in front. It decides whether something stands between the body and its goal.
    /// </summary>
    bool hasDirectObstacle;
    RaycastHit currentDirectObstacle;
    /// <summary>
    /// Flips on each obstacle check that finds no overlap, so forward casts and target casts
    /// alternate.
    /// </summary>
    bool lastCastForward;
    /// <summary>
    /// ClimbTowardsAltitude keeps steering over or under climbObstacle until this level time. It
    /// sets the time 0.1 seconds past the latest obstacle pick, so one frame without a hit does not
    /// drop the avoidance.
    /// </summary>
    float endClimbObstacleTime;
    RaycastHit climbObstacle;
    /// <summary>
    /// Re-armed by every SetLanding call. CancelLanding without force does nothing until the timer
    /// runs out, so a landing intent survives short lapses out of the landing window.
    /// </summary>
    SimpleTimer cancelLandingTimer;

    /// <summary>
    /// Last target landed on, set by OnLanded. Its SkipTakeoff flag lets StartNextManeuver skip the
    /// TakeOff state.
    /// </summary>
    FlyToTarget landTarget;
    /// <summary>
    /// Level time before which DiveAttack will not begin a dive. FlyDirect sets it after dropping
    /// an item.
    /// </summary>
    float diveAttackPause;
    /// <summary>
    /// Random rates picked by UpdateWobble. The offsets they drive are added to the climb altitude
    /// in units and to the turn heading in degrees.
    /// </summary>
    float currentWobbleVertVel;
    float currentWobbleAngVel;
    float currentVertWobble;
    float currentTurnWobble;

    /// <summary>
    /// Times each new pair of wobble rates; UpdateWobble re-arms it whenever it is unset or
    /// finished.
    /// </summary>
    SimpleTimer currentWobbleTimer;
    /// <summary>
    /// Bitmask built in Awake from the "Ground" and "OtherTerrain" layers. CheckBounce also bounces
    /// off anything tagged "Ground".
    /// </summary>
    int bounceLayers;

    /// <summary>
    /// Holds one instance of each state, created in Awake with its enum value as the key.
    /// </summary>
    OLStateMachine<FlyManeuverStates> stateMachine;

    /// <summary>
    /// Total acceleration added through AddForce this frame
    /// </summary>
    Vector3 thisFrameTotalAccel;

    /// <summary>
    /// Sum of the accelerations currently held in recentAppliedAcceleration. FixedUpdate maintains
    /// it incrementally rather than re-adding the buffer each step.
    /// </summary>
    Vector3 totalEffort;

    /// <summary>
    /// Holds the last 10 per-step totals from thisFrameTotalAccel. FixedUpdate divides
    /// totalEffort's magnitude by its Length to get the "effort" parameter.
    /// </summary>
    CircularBuffer<Vector3> recentAppliedAcceleration = new CircularBuffer<Vector3>(10);

    /// <summary>
    /// Trail transform position from the previous Update, used to measure the trail's speed.
    /// </summary>
    Vector3 trailTransformLastPosition = Vector3.zero;

    /// <summary>
    /// Raised only from OnCollisionEnter. DiveAttackState and FlyDirectState subscribe on entry and
    /// unsubscribe on exit, so only the state currently running listens.
    /// </summary>
    event System.Action<Collision> OnCollision;
    
    /// <summary>
    /// True during the window after a "disruptflight" or dive trigger. In that window
    /// TurnTowardsPoint turns five times faster, AccelToSpeed triples its limits, and
    /// RecoverState's wait loop ends at once.
    /// </summary>
    bool CanCheatNow
    {
        get
        {
            return Time.timeSinceLevelLoad < cheatFinishTime;
        }
    }

    protected void Awake()
    {
        // Outside neoMode the trail objects are destroyed and the array emptied, so the
        // trails.Length check in Update skips trail work from then on.
        if (!VRModeManager.neoMode)
        {
            for (var i = 0; i < trails.Length; i++)
            {
                Destroy(trails[i].gameObject);
            }
            trails = new Ara.AraTrail[0];
        }

        // Detaches the fall landing target so its world position can be set freely.
        fallLandingtarget.transform.SetParent(null);

        stats = GetComponent<FlyStats>();
        body = GetComponent<Rigidbody>();
        coll = GetComponent<SphereCollider>();

        if(fixedWait == null)
        {
            fixedWait = new WaitForFixedUpdate();
        }

        // Two single-bit masks ORed together. A collider's layer is tested against it as 1 shifted
        // left by that layer number.
        bounceLayers = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("OtherTerrain"));

        // set up state machine

        stateMachine = new OLStateMachine<FlyManeuverStates>(10);

        // Every state except WaitState gets this component, so it can drive the body and reach
        // private helpers and fields.
        stateMachine.AddState(new WaitState(FlyManeuverStates.Wait));
        stateMachine.AddState(new DiveAttackState(FlyManeuverStates.DiveAttack, this));
        stateMachine.AddState(new RecoverState(FlyManeuverStates.Recover, this));
        stateMachine.AddState(new GainAltitudeState(FlyManeuverStates.GainAltitude, this));
        stateMachine.AddState(new CircleState(FlyManeuverStates.Circle, this));
        stateMachine.AddState(new FlyDirectState(FlyManeuverStates.FlyDirect, this));
        stateMachine.AddState(new LandOnState(FlyManeuverStates.LandOn, this));
        stateMachine.AddState(new LandedState(FlyManeuverStates.Landed, this));
        stateMachine.AddState(new TakeOffState(FlyManeuverStates.TakeOff, this));
        stateMachine.AddState(new FallingState(FlyManeuverStates.Falling, this));

        // Starts idle in Wait; nothing moves until ManeuverTo or Fall changes state.
        stateMachine.Startup(FlyManeuverStates.Wait);
    }

    protected void Update()
    {
        // Runs before the state machine's Tick, so states do not read an obstacle whose collider
        // was destroyed since the last physics step.
        CheckObstacleSentinels();

        // move bank towards its desired value
        currentBank = Mathf.MoveTowards(currentBank, desiredBank, Time.deltaTime * stats.animBankSpeed);

        // set the anim bank blend
        anim.SetFloat("bankblend", currentBank / stats.animBankRange);

        // cede control to the state machine

        stateMachine.Tick();

        

        // set the speed anim parameters if rigidbody simulated
        if (!body.isKinematic)
        {
            // Speed parameters are left untouched while the body is kinematic, so the animator
            // keeps the last simulated values while perched or taking off.
            anim.SetFloat("speed", body.velocity.magnitude);
            anim.SetFloat("horizontalspeed", body.velocity.Flatten(0f).magnitude);
            anim.SetFloat("verticalvelocity", body.velocity.y);
        }

        // trails
        if(trails.Length > 0)
        {
            // Trail speed example with a trail transform: moving 0.1 units in a 0.0125 second
            // frame gives 8 units per second. A jump of 2 units or more counts as a teleport and
            // gives 0.
            float speed = 0f;

            if (trailVelocityTransform != null)
            {
                Vector3 currentPosition = trailVelocityTransform.position;

                // While the pet is landed on the hand, speed stays 0, but the last position is
                // still refreshed below. The first frame after leaving the hand therefore measures
                // only one frame of movement.
                if (!FlyingPetBrain.pet.LandedOnHand)//Only update trail color if not landed. Avoid teleporessing
                {
                    float trailDist = (currentPosition - trailTransformLastPosition).magnitude;
                    speed = trailDist < 2 ? (trailDist / Time.deltaTime) : 0;
                }
                trailTransformLastPosition = currentPosition;
            }
            else
            {
                speed = body.velocity.magnitude;
            }

            // Example: trailMinSpeed 5, trailMaxSpeed 15 and speed 10 give 0.5, the middle of the
            // gradient.
            float normalizedSpeed = (speed - trailMinSpeed) / (trailMaxSpeed - trailMinSpeed);
            Color trailColor = trailColorBySpeed.Evaluate(normalizedSpeed);
            foreach (Ara.AraTrail t in trails)
            {
                // Every trail is set from the same sampled colour each frame, so all trails start
                // and stop emitting together.
                if (trailColor.a <= 0)
                {
                    t.emit = false;
                }
                else
                {
                    t.emit = true;
                    t.initialColor = trailColor;
                }
            }
        }
        
    }

    /// <summary>
    /// Only the flying states listed in flying can start a fall. Calls while waiting, landed,
    /// taking off or already falling are ignored.
    /// </summary>
    public override void Fall()
    {
        if (flying)
        {
            stateMachine.SetState(FlyManeuverStates.Falling);
        }
    }

    /// <summary>
    /// Every acceleration the maneuvers add passes through here so thisFrameTotalAccel can feed the
    /// effort parameter. With applyForce false, an amount is recorded without pushing the body;
    /// this is used for impulses applied separately and for the gravity offset in
    /// ClimbTowardsAltitude. A vector with any NaN component is logged and dropped, so it reaches
    /// neither the body nor the effort total.
    /// </summary>
    void AddAcceleration(Vector3 accel, bool applyForce = true)
    {
        if(float.IsNaN(accel.x) || float.IsNaN(accel.y) || float.IsNaN(accel.z))
        {
            WriteConsole.LogError("Bird AddAcceleration NaN");
            return;
        }
        thisFrameTotalAccel += accel;
        
        if(applyForce)
        {
            // ForceMode.Acceleration ignores mass, so accel is applied as a direct change of
            // velocity per second squared.
            body.AddForce(accel, ForceMode.Acceleration);
        }
    }

    /// <summary>
    /// Swaps in the stats of the given FlyTo, and all later calculations read the new values.
    /// </summary>
    public override void UpdateStats(FlyTo flyto)
    {
        stats = flyto.Stats;
    }

	#region External Methods

	/// <summary>
	/// Same test as TakingOff: true only while the TakeOff state runs, which is when SetHandLaunch
	/// is accepted.
	/// </summary>
	public override bool IsPreTakeoff
	{
		get {
			return stateMachine.state == FlyManeuverStates.TakeOff;
		}
	}

    /// <summary>
    /// The six airborne maneuver states. Wait, Landed, TakeOff and Falling all read as not flying.
    /// </summary>
    public override bool flying
    {
        get
        {
            
            return stateMachine.state == FlyManeuverStates.DiveAttack
                    || stateMachine.state == FlyManeuverStates.Recover
                    || stateMachine.state == FlyManeuverStates.GainAltitude
                    || stateMachine.state == FlyManeuverStates.Circle
                    || stateMachine.state == FlyManeuverStates.FlyDirect
                    || stateMachine.state == FlyManeuverStates.LandOn;
        }
    }

    public override bool TakingOff
    {
        get
        {
            return stateMachine.state == FlyManeuverStates.TakeOff;
        }
    }

    /// <summary>
    /// A zero velocity means the launch impulse on leaving Landed or TakeOff becomes a plain
    /// jumpSpeed hop.
    /// </summary>
    public override void ManeuverTo(FlyToTarget target, bool noCheat = false)
    {
        ManeuverTo(target, Vector3.zero, noCheat);
    }

    public override void ManeuverTo(FlyToTarget target, Vector3 velocity, bool noCheat = false)
    {
        // Redirecting while airborne plays "disruptflight" and opens the cheat window, so the body
        // turns and accelerates harder for cheatAnimDuration seconds. Passing noCheat, or being
        // landed, skips both.
        if (!landed && !noCheat)
        {
            anim.SetTrigger("disruptflight");
            cheatFinishTime = cheatAnimDuration + Time.timeSinceLevelLoad;
        }
        nextManeuverTarget = target;
        startingVelocity = velocity;

        // Only idle states are switched here. The flying states watch nextManeuverTarget in their
        // loops and hand over to StartNextManeuver once it is set.
        if ((stateMachine.state == FlyManeuverStates.Wait || stateMachine.state == FlyManeuverStates.Landed))
        {
            StartNextManeuver();
        }
    }

    [ContextMenu("Testlaunch")]
    protected void TestLaunch()
    {
        // Launches only from a landed state, using the inspector's test target and velocity.
        if(landed)
        {
            ManeuverTo(testLaunchTarget, testLaunchVel);
        }
    }
    #endregion

    /// <summary>
    /// Chooses how to begin an attack on the queued target, which must be a PetAttackFlyTo. Within
    /// alwaysDirectRange it dives at once with the cheat window. A target that needs more climb
    /// goes to GainAltitude. Otherwise it dives, opening the cheat window only when the target's
    /// elevation angle is at least minDiveAngle.
    /// </summary>
    void StartAttackManeuver()
    {
        var currentTarget = nextManeuverTarget as PetAttackFlyTo;
        var targetDisp = currentTarget.transform.position - transform.position;
        var normalizedTargetDisp = targetDisp.normalized;
        // The angle between normalizedTargetDisp and its flattened copy is the target's elevation
        // angle above or below the horizon. Example: 10 ahead and 2 down gives about 11.3 degrees.
        var normalizedFlatTargetDisp = normalizedTargetDisp.Flatten(0f).normalized;

        // Squared comparison avoids a square root. A target closer than alwaysDirectRange is dived
        // at whatever the geometry.
        if (targetDisp.sqrMagnitude < currentTarget.alwaysDirectRange * currentTarget.alwaysDirectRange)
        {
            anim.SetTrigger("disruptflight");
            cheatFinishTime = Time.timeSinceLevelLoad + cheatAnimDuration;
            stateMachine.SetState(FlyManeuverStates.DiveAttack);
            return;
        }

        // NeedsExtraClimb is false for targets below, so only targets above that cruise climbing
        // cannot reach go through GainAltitude.
        if (NeedsExtraClimb(currentTarget))
        {
            stateMachine.SetState(FlyManeuverStates.GainAltitude);
            return;
        }
        else if (Vector3.Angle(normalizedTargetDisp, normalizedFlatTargetDisp) < currentTarget.minDiveAngle)
        {
            // Shallow target, with elevation under minDiveAngle: DiveAttack without the disrupt
            // animation. Example: 11.3 degrees against a minDiveAngle of 30.
            stateMachine.SetState(FlyManeuverStates.DiveAttack);
        }
        else
        {
            // Steep target: the cheat window lets the dive turn fast enough to point at it.
            anim.SetTrigger("disruptflight");
            cheatFinishTime = Time.timeSinceLevelLoad + cheatAnimDuration;
            stateMachine.SetState(FlyManeuverStates.DiveAttack);
        }

        
    }

    /// <summary>
    /// Central dispatcher, called from idle states and at the end of the flying maneuvers. It reads
    /// nextManeuverTarget and the current state and sets the next state, returning right after the
    /// states that need their own follow-up.
    /// </summary>
    void StartNextManeuver()
    {
        // Clears the bank goal, so the new maneuver starts level until TurnTowardsPoint sets it
        // again.
        desiredBank = 0f;

        //Extra logic since I'm not sure if he needs circle over or landing

        if (nextManeuverTarget == null)
        {
            // No target while idle: ask the brain for a circle-over at the current position and
            // recover meanwhile. RecoverState ends by calling back here.
            if (stateMachine.state == FlyManeuverStates.Wait)
            {
                FlyingPetBrain.pet.RequestCircleOver(transform.position);
                stateMachine.SetState(FlyManeuverStates.Recover);
                return;
            }
            else if(stateMachine.state == FlyManeuverStates.Landed)
            {
                // already perched, not taking off
                return;
            }
        }

        // takeoff animation
        if (landed && stateMachine.state != FlyManeuverStates.TakeOff)
        {
            // Leaving a perch goes through TakeOff, whose end calls back here once FinishTakeoff
            // has cleared landed. A landTarget with SkipTakeoff finishes takeoff now and carries
            // on choosing a flight state in this same call.
            if(landTarget == null || !landTarget.SkipTakeoff)
            {
                stateMachine.SetState(FlyManeuverStates.TakeOff);
                return;
            }
            else
            {
                FinishTakeoff();
            }
        }

        // emergency flip for being upside down
        // make no other moves, jump right to default for now
        if (Vector3.Angle(transform.up, Vector3.up) > 10f)
        {
			// More than 10 degrees off upright means Recover runs first. RecoverState reads
			// nextManeuverTarget without clearing it, so the queued target is planned again when
			// recovery ends. The level rotation set by TurnTowardsPoint is what rights the body.
			stateMachine.SetState(FlyManeuverStates.Recover);
            return;
        }
        else if(nextManeuverTarget.circle)
        {            
            // Circle targets win over every later check, including attack targets.
            stateMachine.SetState(FlyManeuverStates.Circle);
        }
        else if(nextManeuverTarget is PetAttackFlyTo)
        {
            // An attack target that is not currently valid is circled. CircleState leaves and
            // re-queues it once it becomes valid.
            if((nextManeuverTarget as PetAttackFlyTo).attackTarget.IsValidTarget)
            {
                StartAttackManeuver();
                return;
            }
            else
            {
                stateMachine.SetState(FlyManeuverStates.Circle);
                return;
            }
            
        }
        else if (nextManeuverTarget.landAt && WithinLandingRange(nextManeuverTarget))
        {
            // Landing directly needs landAt and a 3D distance within landingRange. Landable
            // targets farther away go through FlyDirect or GainAltitude first.
            stateMachine.SetState(FlyManeuverStates.LandOn);
        }
        else if (!NeedsExtraClimb(nextManeuverTarget))
        {
            // When cruise climbing is enough, fly straight; otherwise gain altitude first.
            stateMachine.SetState(FlyManeuverStates.FlyDirect);
        }
        else
        {
            stateMachine.SetState(FlyManeuverStates.GainAltitude);
        }

    }

    /// <summary>
    /// SendMessage reaches every component on the GameObject, this one's OnTakeOff included, before
    /// the landed and landing flags are cleared.
    /// </summary>
    void FinishTakeoff()
    {
        SendMessage("OnTakeOff");
        landed = false;
        landing = false;
    }

    /// <summary>
    /// Runs on entering and on staying in contact, so resting against ground keeps pushing the body
    /// off it. Destroyed objects and the Falling state are skipped, which lets a falling body come
    /// to rest.
    /// </summary>
    void CheckBounce(Collision coll)
    {
        if (!coll.gameObject)
        {
            return;
        }
        // Don't bounce if we're falling
        if (stateMachine.state == FlyManeuverStates.Falling)
        {
            return;
        }
        bool bounced = false;
        // Bounces off anything tagged "Ground" or on a bounceLayers layer. Only the first contact
        // normal is used.
        if (coll.gameObject.CompareTag("Ground") || ((1<<coll.gameObject.layer) & bounceLayers) != 0)
        {
            // Impulse of normal times jumpSpeed. With ForceMode.Impulse, the velocity change is
            // this value divided by the body's mass.
            Vector3 jumpVel = coll.contacts[0].normal * stats.jumpSpeed;
            Vector3 currentVel = body.velocity - jumpVel;

            body.AddForce(jumpVel, ForceMode.Impulse);

            // Records (current velocity minus jump velocity) per fixed step in the effort total
            // without pushing the body again.
            AddAcceleration((currentVel) / Time.fixedDeltaTime, false);

            bounced = true;
        }

        if (bounced)
        {
            anim.SetTrigger("terraincollision");
        }
    }

    /// <summary>
    /// Bounces first, then raises OnCollision so the running dive or direct-flight state can react
    /// to touching its target.
    /// </summary>
    protected void OnCollisionEnter(Collision coll)
    {
        CheckBounce(coll);

        if(OnCollision != null)
        {
            OnCollision(coll);
        }
    }

    protected void OnCollisionStay(Collision coll)
    {
        CheckBounce(coll);
    }

    /// <summary>
    /// Compares the 3D distance from the body to the target's actual position with landingRange,
    /// inclusive. A null target is never in range.
    /// </summary>
    bool WithinLandingRange(FlyToTarget target)
    {
        if(target == null)
        {
            return false;
        }
        Vector3 disp = target.GetActualTargetPosition(body) - transform.position;
        float dist = disp.magnitude;
        if (dist <= target.landingRange)
        {
            return true;
        }
        return false;
    }

    #region Climbing
    /// <summary>
    /// Decides whether a target above is too steep for cruise climbing by comparing climb time at
    /// maxCruiseClimb with flight time at MinCruiseSpeed. Example: 20 units away flat at 5 units/s
    /// takes 4 s, while 12 units up at 2 units/s takes 6 s, so extra climb is needed. At 6 units up
    /// (3 s) it is not. Targets below never need it.
    /// </summary>
    bool NeedsExtraClimb(FlyToTarget target)
    {
        if(target == null)
        {
            return false;
        }
        float extraHeight = 0f;
        // Attack targets add extraTargetHeight to the climb, matching the height GainAltitude aims
        // for.
        if(target is PetAttackFlyTo)
        {
            PetAttackFlyTo paft = target as PetAttackFlyTo;
            extraHeight = paft.extraTargetHeight;
        }
        Vector3 disp = target.GetActualTargetPosition(body) - transform.position;
        disp.y += extraHeight;

        float flatDist = disp.Flatten(0f).magnitude;
        float timeToFlatDist = flatDist / stats.MinCruiseSpeed;
        float timeToTargetAltitude = disp.y / stats.maxCruiseClimb;

        // If we can climb fast enough to hit it while still moving fast enough that it will provide hang time
        // then we don't need extra time and climbing is irrelevant
        if (timeToTargetAltitude < timeToFlatDist || disp.y < 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tags the maneuver name for one physics step, then removes the tag.
    /// </summary>
    IEnumerator LevelOffFromClimb(FlyToTarget target)
    {
        currentManeuverName += " LevelOffFromClimb";
        yield return fixedWait;
        currentManeuverName = currentManeuverName.Replace(" LevelOffFromClimb", string.Empty);
    }
    #endregion

   

    /// <summary>
    /// Snaps straight onto the target. Coroutines started on this component stop, the queued
    /// command is dropped, and body and transform are both set to the target's pose before landing
    /// is finished and the state is made Landed. StartNextManeuver then finds no target in Landed
    /// and stays perched.
    /// </summary>
    public override void ForceLanding(FlyToTarget target)
    {
        StopAllCoroutines();
        nextManeuverTarget = null;
        body.isKinematic = true;
        body.position = target.transform.position;
        body.rotation = target.transform.rotation;
        transform.position = target.transform.position;
        transform.rotation = target.transform.rotation;
        
        FinishLanding(target);
        stateMachine.SetState(FlyManeuverStates.Landed);
        StartNextManeuver();
    }

	/// <summary>
	/// SendMessage lets other components on the GameObject react to landing as well; OnLanded below
	/// is this component's handler.
	/// </summary>
	void FinishLanding(FlyToTarget landTarget)
	{
		SendMessage("OnLanded", landTarget);
	}

    /// <summary>
    /// Marks the body landed, remembers the target for the SkipTakeoff check, and enters Landed,
    /// which makes the body kinematic.
    /// </summary>
    void OnLanded(FlyToTarget landTarget)
    {
        landed = true;
        landing = false;
        this.landTarget = landTarget;
        stateMachine.SetState(FlyManeuverStates.Landed);
    }

    /// <summary>
    /// Swaps the brain's animator triggers from preland to takeoff.
    /// </summary>
    void OnTakeOff()
    {
        FlyingPetBrain.pet.SetAnimTrigger(FlyingPetBrain.takeoffTriggers);
        FlyingPetBrain.pet.ResetAnimTrigger(FlyingPetBrain.prelandTriggers);
        landing = false;
    }
    
    /// <summary>
    /// Without force, does nothing until cancelLandingTimer has run out since the last SetLanding.
    /// The animator triggers and hand preland are reset only when anim exists, but landing is
    /// cleared either way.
    /// </summary>
    void CancelLanding(bool force = false)
    {
        if(!force && !cancelLandingTimer.finished)
        {
            return;
        }

        if (anim != null)
        {
            FlyingPetBrain.pet.SetAnimTrigger(FlyingPetBrain.takeoffTriggers);
            FlyingPetBrain.pet.ResetAnimTrigger(FlyingPetBrain.prelandTriggers);
            PlayerToolHand.leftHand.Anim.Preland = false;
        }
        landing = false;
    }

    /// <summary>
    /// Used in FlyDirect's loop test: true ends direct flight so StartNextManeuver can start the
    /// attack. It is true inside alwaysDirectRange, where it also opens the cheat window. It is
    /// also true when the target is below, at least minDiveDist away, and at an elevation of at
    /// least minDiveAngle. Example: 5 ahead and 10 down is about 11.2 away at 63 degrees, true with
    /// minDiveDist 8 and minDiveAngle 30. Non-attack targets give false.
    /// </summary>
    bool AttackCheck(FlyToTarget target)
    {
        if (target is PetAttackFlyTo)
        {
            PetAttackFlyTo currentTarget = target as PetAttackFlyTo;
            Vector3 disp = currentTarget.transform.position - transform.position;
            Vector3 normDisplay = disp.normalized;
            Vector3 flatNormDisp = normDisplay.Flatten(0f).normalized;
            if (disp.sqrMagnitude < currentTarget.alwaysDirectRange * currentTarget.alwaysDirectRange)
            {
                anim.SetTrigger("disruptflight");
                cheatFinishTime = Time.timeSinceLevelLoad + cheatAnimDuration;
                return true;
            }
            else if (disp.y > 0)
            {
                return false;
            }
            else if (disp.sqrMagnitude < currentTarget.minDiveDist * currentTarget.minDiveDist)
            {
                return false;
            }
            else if (Vector3.Angle(normDisplay, flatNormDisp) < currentTarget.minDiveAngle)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Loop test for FlyDirect, where true keeps flying. Non-item targets always pass. An inactive
    /// item stops the flight, and an item within reachTolerance is pecked and stops it. A farther
    /// item keeps the flight going while CheckValid holds; otherwise the flight stops.
    /// </summary>
    bool ItemCheck(FlyToTarget target, float distSq)
    {
        FlyToTargetItem itemTarget = target as FlyToTargetItem;
        if(itemTarget)
        {
            if(!itemTarget.gameObject.activeInHierarchy)
            {
                return false;
            }

            // Squared tolerance against the squared distance the caller already computed.
            if(itemTarget.reachTolerance * itemTarget.reachTolerance >= distSq)
            {
                // Taking an item out of the player's hand awards a trophy before the peck.
                if (itemTarget.GetComponent<PlayerPickupableObject>() && itemTarget.GetComponent<PlayerPickupableObject>().Held)
                {
                    TrophyManager.AwardTrophy(TrophyManager.TrophyValues.BIRDGRABFROMHAND);
                }
                itemTarget.GetComponent<PeckTarget>().OnPeck();
                // Circles over only when no other command is queued (or the queued one is this
                // same target), and not while the brain is fetching this frame.
                if (nextManeuverTarget == null || nextManeuverTarget == target)
                {
					if(!FlyingPetBrain.pet.FetchingThisFrame)
                    {
                        FlyingPetBrain.pet.RequestCircleOver(transform.position);
                    }
                }
                return false;
            }
            else
            {
                if (itemTarget.CheckValid() == true)
                {
                    return true;
                }
                else
                {
                    // An invalid item with no other command queued makes the brain circle over
                    // instead.
                    if (nextManeuverTarget == null || nextManeuverTarget == target)
                    {
                        FlyingPetBrain.pet.RequestCircleOver(transform.position);
                    }
                    return false;
                }
            }
        }

        return true;
    }

	/// <summary>
	/// Labels the maneuver and waits one physics step.
	/// </summary>
	IEnumerator StoopTo(FlyToTarget target)
	{
		currentManeuverName = "StoopTo";
		yield return fixedWait;
	}

    /// <summary>
    /// True when the last direct-cast hit is nearer the body than target, by squared distance.
    /// DiveAttack uses it to hold off its dive or strike.
    /// </summary>
    bool isDirectObstacleCloser(Vector3 target)
    {
        if (hasDirectObstacle)
        {
            float directDistance = (currentDirectObstacle.point - transform.position).sqrMagnitude;
            float objectiveDistance = (target - transform.position).sqrMagnitude;


            if (directDistance < objectiveDistance){ return true; }
        }
        return false;
    }

    /// <summary>
    /// Steers the yaw toward point, first bending point around an obstacle. Rotation is set
    /// directly each step, limited by the speed-dependent turn rate. Sideways drift is damped with
    /// a small acceleration, and the bank goal follows how far velocity points away from the
    /// facing.
    /// </summary>
    void TurnTowardsPoint(Vector3 point)
    {
        // Avoidance needs both a forward and a direct hit, and the forward hit must be nearer than
        // the goal.
        if (hasObstacle && hasDirectObstacle)
        {

            float obstacleDistance = (currentObstacle.point - transform.position).sqrMagnitude;
            float objectiveDistance = (point - transform.position).sqrMagnitude;


            if (obstacleDistance < objectiveDistance)
            {
                // avoidancePoint stands obstacleAvoidanceDistance off the hit along its normal.
                // The goal is kept only when it lies on the open side of the surface by more than
                // that distance. Example: a hit at the origin with normal +z and distance 2 gives
                // (0,0,2). A goal at (5,0,6) is 4 out along the normal and kept, while (5,0,-3) is
                // behind the surface and replaced by (0,0,2).
                Vector3 avoidancePoint = currentObstacle.point + (currentObstacle.normal * stats.obstacleAvoidanceDistance);
                Vector3 avoidance = point - avoidancePoint;

                float projection = Vector3.Dot(avoidance, currentObstacle.normal);
                Vector3 projectedPoint = (Vector3.Project(avoidance, currentObstacle.normal));

                if (projection > 0 && projectedPoint.sqrMagnitude > stats.obstacleAvoidanceDistance * stats.obstacleAvoidanceDistance)
                {
                    Debug.DrawLine(currentObstacle.point, point, Color.cyan, 0.2f);

                    Debug.DrawRay(currentObstacle.point, projectedPoint, Color.grey, 0.2f);
                }
                else
                {
                    point = avoidancePoint;
                }

                Debug.DrawLine(transform.position, currentObstacle.point, Color.red, 0.2f);

                Debug.DrawLine(currentObstacle.point, avoidancePoint, Color.blue, 0.2f);
            }

        }

        Vector3 disp = point - transform.position;
        Vector3 flatDisp = disp.Flatten(0f);

        // Five times the turn rate while the cheat window is open.
        float mod = CanCheatNow ? 5f : 1f;

        float currentSpeed = body.velocity.Flatten(0f).magnitude;
        Vector3 flatForward = transform.forward.Flatten(0f);

        // wobble turning

        if (stats.WobbleChangeTime > 0)
        {
            // Wobble rotates the desired flat heading by the current turn wobble.
            flatDisp = TurnWobble(flatDisp);
        }
        // The max step is in radians: mod times fixedDeltaTime times GetMaxTurn, taken as degrees
        // per second at the current share of maxSpeedBuffed. Example: 90 degrees per second at
        // 0.02 s is 1.8 degrees per step, or 9 in the cheat window. A zero magnitude delta keeps
        // the vector length.
        Vector3 newForward = Vector3.RotateTowards(flatForward, flatDisp, mod * Time.fixedDeltaTime * stats.GetMaxTurn(currentSpeed / stats.maxSpeedBuffed) * Mathf.Deg2Rad, 0f);
        // LookRotation with the flattened forward and world up removes pitch and roll, which is
        // what lets RecoverState right an upside-down body.
        Quaternion newRotation = Quaternion.LookRotation(newForward.normalized, Vector3.up);

        // Zeroing angular velocity stops physics spin from fighting the MoveRotation.
        body.angularVelocity = Vector3.zero;
        body.MoveRotation(newRotation);

        // strafe correction
        float pushMag = 5f;

        // Sideways speed along the body's right axis after the turn.
        float lateralVelocity = Vector3.Dot(body.velocity, transform.right);

        if (lateralVelocity != 0)
        {
            // The acceleration that would cancel lateral speed in one step, capped at pushMag.
            // Example: 0.05 units/s sideways at 0.02 s gives 2.5, applied as -2.5 along right. At
            // 1 unit/s sideways it is capped to -5.
            float fProp = -Mathf.Clamp(lateralVelocity / Time.fixedDeltaTime, -pushMag, pushMag);

            AddAcceleration(fProp * transform.right);
        }

        Vector3 flatVel = body.velocity.Flatten(0f);
        //wobble anim
        float fwdToVelocity = Vector3.Angle(flatVel, transform.forward);

        // Bank equals the angle between flat velocity and facing, capped at animBankRange and
        // negated when drifting to the right.
        desiredBank = Mathf.Min(fwdToVelocity, stats.animBankRange);
        if (lateralVelocity > 0f)
        {
            desiredBank *= -1;
        }



    }

    /// <summary>
    /// Same as AccelerateToPercent: the target is a fraction of maxSpeedBuffed.
    /// </summary>
    void AccelToSpeedPercent(float percent)
    {
        AccelToSpeed(percent * stats.maxSpeedBuffed);
    }

    /// <summary>
    /// Pushes forward speed toward targetSpeed along the body's own z axis. Forward speed is the
    /// forward component of horizontal velocity. The needed acceleration is the gap divided by
    /// Time.deltaTime, clamped between the min and max physics accelerations (the landing minimum
    /// while landing), scaled by maxAccelPercent and tripled in the cheat window. Example: target
    /// 10, current 8 and 0.02 s give 100, clamped down to maxPhysicsAccel. This force bypasses
    /// AddAcceleration, so it is not counted in effort.
    /// </summary>
    void AccelToSpeed(float targetSpeed, float maxAccelPercent = 1f)
    {
        //Calculate speed
        Vector3 flatVel = Vector3.ProjectOnPlane(body.velocity, Vector3.up);
        float currentSpeed = Vector3.Dot(transform.forward, flatVel);
        float deltaSpeed = targetSpeed - currentSpeed;
        float yproportion = deltaSpeed / Time.deltaTime;
        //clamp

        float maxForwardForce = stats.maxPhysicsAccel * maxAccelPercent * (CanCheatNow ? 3f : 1f);
        float minForwardForce = (landing ? stats.minPhysicsAccelLanding : stats.minPhysicsAccel) * maxAccelPercent * (CanCheatNow ? 3f : 1f);
        yproportion = Mathf.Clamp(yproportion, minForwardForce, maxForwardForce);

        body.AddRelativeForce(new Vector3(0f, 0f, yproportion), ForceMode.Acceleration);

    }

    void AccelerateToPercent(float val)
    {
        float desiredSpeed = val * stats.maxSpeedBuffed;
        AccelToSpeed(desiredSpeed);
    }

    /// <summary>
    /// Estimates time to destination from flat distance over the larger of current flat speed and
    /// landing speed. This keeps a slow body from getting a huge time and so a timid climb.
    /// Example: 30 units at flat speed 3, with maxSpeedBuffed 20 and landingSpeedPercent 0.25, uses
    /// a speed of 5 and gives 6 s.
    /// </summary>
    void ClimbTowardsAltitude(float y, Vector3 pointDest, float maxObstacleDistSq = float.MaxValue)
    {
        float flatVelMag = body.velocity.Flatten(0f).magnitude;
        float timeToDest = (pointDest.Flatten(0f) - body.position.Flatten(0f)).magnitude / Mathf.Max(flatVelMag, stats.maxSpeedBuffed * stats.landingSpeedPercent);
        ClimbTowardsAltitude(y, pointDest, timeToDest, maxObstacleDistSq);
    }

    /// <summary>
    /// Sets vertical acceleration so the body reaches altitude y within timeToDest, after adding
    /// wobble and obstacle overrides. maxObstacleDistSq limits how far away a forward hit may be
    /// and still count, and directObstacleOnly ignores forward hits.
    /// </summary>
    void ClimbTowardsAltitude(float y, Vector3 pointDest, float timeToDest, float maxObstacleDistSq = float.MaxValue, bool directObstacleOnly = false)
    {
        if (stats.WobbleChangeTime > 0)
        {
            y = ClimbWobble(pointDest, y);
        }

        // Only the direct hit counts when forced or when the forward hit is farther than
        // maxObstacleDistSq, and then only if it sticks up above the destination. Otherwise the
        // forward hit is used when it is nearer than the direct one or the direct one lies below
        // the destination.
        if (hasObstacle && hasDirectObstacle)
        {
            float obstacleDistance = (currentObstacle.point - transform.position).sqrMagnitude;
            if (directObstacleOnly || obstacleDistance > maxObstacleDistSq)
            {
                if (currentDirectObstacle.point.y > pointDest.y)
                {
                    climbObstacle = currentDirectObstacle;
                    // Each fresh pick extends the avoidance window by 0.1 s.
                    endClimbObstacleTime = Time.timeSinceLevelLoad + 0.1f;
                }
            }
            else
            {

                if (obstacleDistance < (transform.position - currentDirectObstacle.point).sqrMagnitude || currentDirectObstacle.point.y < pointDest.y)
                {
                    climbObstacle = currentObstacle;
                }
                else
                {
                    climbObstacle = currentDirectObstacle;
                }
                endClimbObstacleTime = Time.timeSinceLevelLoad + 0.1f;
            }
        }

        if (Time.timeSinceLevelLoad < endClimbObstacleTime)
        {
            // Sign is +1 when the surface normal is more than 45 degrees from straight down,
            // meaning a wall or floor to go over. It is -1 for a downward-facing surface to go
            // under.
            float sign = (Vector3.Angle(Vector3.down, climbObstacle.normal) > 45f) ? 1 : -1;
            float obstacleDistance = (climbObstacle.point - transform.position).sqrMagnitude;
            float objectiveDistance = (pointDest - transform.position).sqrMagnitude;
            if (obstacleDistance < objectiveDistance)
            {
                // Pushing the goal 1000 units makes disp over timeToDest hit the clamp, so the
                // climb or descent runs at the limit rate while the obstacle is nearer than the
                // destination.
                y += sign * 1000;
                Debug.DrawLine(pointDest, pointDest.Flatten(y), Color.green, 0.2f);
                Debug.DrawLine(transform.position, climbObstacle.point);
            }
        }

        Vector3 currentVel = body.velocity;

        float speed = currentVel.Flatten(0).magnitude;
        // Above maxClimbRateBelowSpeed the cruise climb rate and acceleration apply; slower flight
        // uses the low-speed limits.
        bool needsCruiseClimb = speed > stats.maxClimbRateBelowSpeed;
        float maxAccel = (needsCruiseClimb ? stats.maxCruiseClimbAccel : stats.maxLowSpeedClimbAccel);

        float disp = y - body.position.y;
        // Desired vertical speed is the remaining height over the time left, clamped between
        // minDesiredVerticalRate and the climb limit.
        float targetVertSpeed = Mathf.Clamp(disp / timeToDest, stats.minDesiredVerticalRate, needsCruiseClimb ? stats.maxCruiseClimb : stats.maxLowSpeedClimbRate);
        // The clamp runs from gravity.y to maxAccel plus gravity.y, so after subtracting gravity
        // the applied value lies between 0 and maxAccel. Example with gravity -9.81 and maxAccel
        // 15: wanting +2 units/s from 0 at 0.02 s asks for 100, clamps to 5.19, and becomes 15
        // applied, a net climb of 5.19. When already rising too fast, the applied value is 0 and
        // gravity alone slows the body.
        float deltaVertVel = Mathf.Clamp(((targetVertSpeed - currentVel.y) / Time.fixedDeltaTime), Physics.gravity.y, maxAccel + Physics.gravity.y);
        deltaVertVel -= Physics.gravity.y;
        anim.SetFloat("verticalacceleration", deltaVertVel, 0.2f, Time.fixedDeltaTime);
        AddAcceleration(new Vector3(0, deltaVertVel, 0));

        // negate some gravity if it's climbing
        if (deltaVertVel > 0f && needsCruiseClimb)
        {
            // Effort-only gravity offset for fast climbs. eff grows from 0 at MinCruiseSpeed
            // toward maxSpeedBuffed and is capped at 0.8. Up to that share of gravity is
            // subtracted from the recorded effort but not from the force. Example: min 5, max 15
            // and speed 12 give 0.7, offsetting 6.87 of an applied 15.
            float lowSpeedDisp = speed - stats.MinCruiseSpeed;
            float range = (stats.maxSpeedBuffed - stats.MinCruiseSpeed);
            float eff = lowSpeedDisp / range;
            eff = Mathf.Clamp(eff, 0f, 0.8f);//no more than 80% negation
            float gravityNegator = Mathf.Min(-Physics.gravity.y * eff, deltaVertVel);
            AddAcceleration(new Vector3(0f, -gravityNegator, 0f), false);

        }

        

    }

    /// <summary>
    /// Scales the target speed by how far the destination is off the nose. Up to
    /// maxFullSpeedFlyAngle the body goes flat out. Beyond that, Lerp moves toward
    /// lowSpeedAccelPercent at minSpeedFlyAngle and, since Lerp clamps, stays there for wider
    /// angles. Example: 30 and 90 degree limits, lowSpeedAccelPercent 0.3 and 60 degrees off give
    /// 0.65.
    /// </summary>
    void AccelerateToDesiredSpeedForAngle(Vector3 point)
    {
        float angle = Vector3.Angle(point - transform.position, transform.forward.Flatten(0f));
        if (angle > stats.maxFullSpeedFlyAngle)
        {
            AccelerateToPercent(Mathf.Lerp(stats.lowSpeedAccelPercent, 1f, (stats.minSpeedFlyAngle - angle) / (stats.minSpeedFlyAngle - stats.maxFullSpeedFlyAngle)));

        }
        else
        {
            AccelerateToPercent(1f);
        }

    }

    /// <summary>
    /// One step of ordinary flight: turn, climb, then set speed, all toward point. The reach test
    /// uses the position from before this step's physics runs.
    /// </summary>
    bool FlyTowardsPoint(Vector3 point, float tolerance = 0.5f)
    {
        Debug.DrawLine(transform.position, point, Color.black);

        TurnTowardsPoint(point);
        ClimbTowardsAltitude(point.y, point);
        AccelerateToDesiredSpeedForAngle(point);

        if ((point - transform.position).sqrMagnitude < tolerance * tolerance)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Finds the point on the target's circle where a line from the body touches it tangentially,
    /// raised by the circle height. theta = acos(radius / distance) is the angle at the centre
    /// between the body direction and the touch point. Example: radius 10 at distance 20 gives 60
    /// degrees. Inside the radius the ratio exceeds 1, so it returns a spot 5 ahead at circle
    /// height instead.
    /// </summary>
    Vector3 CalculateCircleStartPos(FlyToTarget target)
    {
        Vector3 start;
        Vector3 targetHorizon = target.GetActualTargetPosition(body);

        Vector3 disp = (transform.position - targetHorizon).Flatten(0f);

        float dist = disp.magnitude;

        Vector3 normDisp = disp / dist;

        float targetExtraHeight = target.extraTargetHeight;
        // Attack targets circle at their defeated-circle height instead.
        if(target is PetAttackFlyTo)
        {
            targetExtraHeight = (target as PetAttackFlyTo).extraDefeatedCircleHeight;
        }

        if (dist < target.circleRadius)
        {
            return (transform.position + transform.forward * 5f).Flatten(targetHorizon.y + targetExtraHeight);
        }

        float theta = Mathf.Acos(target.circleRadius / dist);

        float thetaDeg = Mathf.Rad2Deg * theta;

        Vector3 firstPoint = normDisp * target.circleRadius;

        Quaternion deltaRot = Quaternion.AngleAxis(thetaDeg, Vector3.up);
        start = targetHorizon + deltaRot * firstPoint;

        if(float.IsNaN(start.x))
        {
            Debug.Log("NaN");
        }

        start.y += targetExtraHeight;

        return start;
    }

    void HoverTowardsDestination(Vector3 dest)
    {

    }

    /// <summary>
    /// Re-arms cancelLandingTimer on every call, then starts the preland triggers only on the first
    /// call. Landing on a FlyToTargetHand also raises the hand's preland pose.
    /// </summary>
    void SetLanding(FlyToTarget target)
    {
        cancelLandingTimer.Set(stats.cancelLandingTime);
        if (landing)
        {
            return;
        }
        
        FlyingPetBrain.pet.SetAnimTrigger(FlyingPetBrain.prelandTriggers);

        landing = true;
        if (target != null && target is FlyToTargetHand)
        {
            PlayerToolHand.leftHand.Anim.Preland = true;
        }
    }

    /// <summary>
    /// Hover-style move toward goal, used by VTOLTowardsPoint. The velocity goal points at goal at
    /// maxSpeed, has its vertical part limited and the whole vector scaled so the direction holds,
    /// then is slowed for arrival. The acceleration to reach it in one step is clamped and applied
    /// with gravity cancelled.
    /// </summary>
    void PhysicsTranslateTo(Vector3 goal, float maxSpeed)
    {
        Vector3 displacement = goal - transform.position;
        float dist = displacement.magnitude;
        Vector3 velocityGoal = (displacement / dist) * maxSpeed;
        //Clamp to achieve proper displacement

        float yTime = displacement.y / velocityGoal.y;
        // yTime equals dist over maxSpeed. Rising is limited to yTime times maxLowSpeedClimbRate,
        // and sinking to yTime times gravity.
        float yDisplacementGoalVelocity;
        if (displacement.y > 0)
        {
            yDisplacementGoalVelocity = Mathf.Min(yTime * stats.maxLowSpeedClimbRate, velocityGoal.y);
        }
        else
        {
            yDisplacementGoalVelocity = Mathf.Max(yTime * Physics.gravity.y, velocityGoal.y);
        }

        if (velocityGoal.y != 0 && yDisplacementGoalVelocity != 0)
        {
            // Scaling the whole vector keeps its direction while honouring the vertical limit.
            float proportion = (yDisplacementGoalVelocity / velocityGoal.y);
            velocityGoal *= proportion;
        }
        float desiredAccelerationMagnitude = stats.maxPhysicsAccel;
        //Reduce acceleration for better stopping
        if (Vector3.Dot(velocityGoal, body.velocity) < 0f)
        {
            // When moving against the goal, the landing acceleration is used for a softer stop.
            desiredAccelerationMagnitude = Mathf.Abs(stats.minPhysicsAccelLanding);
        }
        float potentialVelocity = Mathf.Max(velocityGoal.magnitude, stats.minLandingSpeed);

        float estimatedTimeToDest = displacement.magnitude / potentialVelocity;
        // Speed from which the body could still slow to minLandingSpeed in the estimated time.
        // Example: 2 units at 4 units/s is 0.5 s; with acceleration 6 and minLandingSpeed 1 that
        // gives 4, which is not below 4, so 4 is kept. At 0.5 units it gives 1.75, and the goal
        // slows to 1.75.
        float decellerationVel = Mathf.Min(estimatedTimeToDest * desiredAccelerationMagnitude + stats.minLandingSpeed, maxSpeed);

        if (decellerationVel < potentialVelocity)
        {
            velocityGoal = velocityGoal.normalized * Mathf.Max(decellerationVel, stats.minLandingSpeed);
        }
        else
        {
            velocityGoal = velocityGoal.normalized * Mathf.Max(potentialVelocity, stats.minLandingSpeed);
        }

        Vector3 accel = (velocityGoal - body.velocity) / Time.fixedDeltaTime;

        Vector3 flatAccel = accel.Flatten(0f);
        float yAccel = accel.y;

        float flatAccelMag = flatAccel.magnitude;
        if (flatAccelMag > desiredAccelerationMagnitude)
        {
            flatAccel = accel.normalized * desiredAccelerationMagnitude;
        }
        // Vertical acceleration is clamped symmetrically to the same magnitude.
        yAccel = Mathf.Clamp(yAccel, -desiredAccelerationMagnitude, desiredAccelerationMagnitude);
        accel = flatAccel;
        accel.y = yAccel;

        // Subtracting gravity adds an equal upward push, so the body hovers at zero acceleration.
        AddAcceleration(accel - Physics.gravity);//we want to counter the default




    }

    /// <summary>
    /// Hover landing step: translates through PhysicsTranslateTo capped at maxSpeedBuffed, and sets
    /// a level rotation that keeps the current heading.
    /// </summary>
    void VTOLTowardsPoint(Vector3 point, float maxSpeed, Vector3 flatDisp)
    {
        PhysicsTranslateTo(point, stats.maxSpeedBuffed);
        //Turn fast
        Quaternion destRot = Quaternion.LookRotation(transform.forward.Flatten(0f).normalized, Vector3.up);

        body.angularVelocity = Vector3.zero;
        body.MoveRotation(destRot);
    }

    #region Takeoff methods
    /// <summary>
    /// Called as the TakeOff state starts, so the brain can react before the launch.
    /// </summary>
    void PreTakeoff()
    {
        FlyingPetBrain.pet.OnPreTakeoff();
    }
    #endregion

    #region External Methods
    /// <summary>
    /// Accepted only during TakeOff. It ends takeoff early and stores the hand's velocity as the
    /// launch velocity. The state change made by StartNextManeuver then runs TakeOffState's exit,
    /// which applies that impulse.
    /// </summary>
    public override void SetHandLaunch(Vector3 handLaunch)
    {
        if(IsPreTakeoff)
        {
            FinishTakeoff();
            startingVelocity = handLaunch;
            StartNextManeuver();
        }
    }
    #endregion

    #region MonoBehaviour Methods
    /// <summary>
    /// Landed clears obstacle data so nothing stale is used after takeoff. Otherwise wobble and
    /// obstacles refresh before the machine's FixedTick reads them.
    /// </summary>
    protected void FixedUpdate()
    {
        if (stateMachine.state == FlyManeuverStates.Landed)
        {
            hasObstacle = false;
            hasDirectObstacle = false;
            obstacleSentinel = null;
            directObstacleSentinel = null;
        }
        else
        {
            UpdateWobble();
            CheckObstacleSentinels();
            CheckForObstacles();
        }

        stateMachine.FixedTick();

        // Subtracts the entry at index 0, inserts this step's total and adds it, then resets the
        // accumulator for the next step. The animator gets totalEffort's magnitude over the buffer
        // length, damped over 0.1 s.
        totalEffort -= recentAppliedAcceleration.Get(0);
        recentAppliedAcceleration.Insert(thisFrameTotalAccel);
        totalEffort += thisFrameTotalAccel;
        thisFrameTotalAccel = Vector3.zero;
        anim.SetFloat("effort", totalEffort.magnitude / recentAppliedAcceleration.Length, 0.1f, Time.fixedDeltaTime);
    }
    #endregion

    #region Wobbles

    /// <summary>
    /// Every WobbleChangeTime seconds, picks new random vertical and turn rates. The offsets
    /// integrate those rates each step and are clamped to their limits. Example: MaxWobbleVertical
    /// 1 at a rate of 0.5 per second reaches 1 after 2 s and holds there until new rates arrive. A
    /// WobbleChangeTime of zero or less disables wobble.
    /// </summary>
    void UpdateWobble()
    {
        if(stats.WobbleChangeTime <= 0)
        {
            return;
        }

        if(currentWobbleTimer.UnsetOrFinished)
        {
            currentWobbleTimer.Set(stats.WobbleChangeTime);
            float vertSpeed = Random.Range(-stats.MaxWobbleVerticalSpeed, stats.MaxWobbleVerticalSpeed);
            float turnSpeed = Random.Range(-stats.MaxWobbleHorizontalSpeed, stats.MaxWobbleHorizontalSpeed);
            currentWobbleVertVel = vertSpeed;
            currentWobbleAngVel = turnSpeed;
        }

        currentVertWobble = Mathf.Clamp(currentVertWobble + currentWobbleVertVel * Time.fixedDeltaTime, -stats.MaxWobbleVertical, stats.MaxWobbleVertical);
        currentTurnWobble = Mathf.Clamp(currentTurnWobble + currentWobbleAngVel * Time.fixedDeltaTime, -stats.MaxWobbleHorizontal, stats.MaxWobbleHorizontal);
    }

    /// <summary>
    /// Adds the vertical wobble to y, faded near the destination: full beyond
    /// MaxWobbleReduceDistance and zero at MinWobbleReduceDistance or closer. Example: limits 2 and
    /// 10 with 6 units of flat distance give half the wobble.
    /// </summary>
    float ClimbWobble(Vector3 point, float y)
    {
        Vector3 pos = body.position;
        float dist = (point.Flatten(0f) - pos.Flatten(0f)).magnitude;
        float wobbleMod = 1f;
        if(dist < stats.MaxWobbleReduceDistance)
        {
            wobbleMod = Mathf.Clamp01((dist - stats.MinWobbleReduceDistance) / (stats.MaxWobbleReduceDistance - stats.MinWobbleReduceDistance));
        }
        return y + currentVertWobble * wobbleMod;
    }

    /// <summary>
    /// Rotates the flat heading by the turn wobble, in degrees about world up. It fades by distance
    /// the same way as ClimbWobble, so the aim is exact near the target.
    /// </summary>
    Vector3 TurnWobble(Vector3 flatDisp)
    {
        Vector3 pos = body.position;
        float dist = flatDisp.magnitude;
        float wobbleMod = 1f;
        if (dist < stats.MaxWobbleReduceDistance)
        {
            wobbleMod = Mathf.Clamp01((dist - stats.MinWobbleReduceDistance) / (stats.MaxWobbleReduceDistance - stats.MinWobbleReduceDistance));
        }
        return Quaternion.Euler(0, wobbleMod * currentTurnWobble, 0f) * flatDisp ;
    }
    #endregion

    /// <summary>
    /// A destroyed collider compares equal to null in Unity, so a hit on an object removed since
    /// the cast is forgotten.
    /// </summary>
    void CheckObstacleSentinels()
    {
        if(hasObstacle && obstacleSentinel == null)
        {
            hasObstacle = false;
        }

        if (hasDirectObstacle && directObstacleSentinel == null)
        {
            hasDirectObstacle = false;
        }
    }

    /// <summary>
    /// Sweeps for obstacles at most once per rendered frame and only on odd frame numbers. An
    /// overlap in front of the body sets both hits and ends the check. Otherwise it alternates
    /// between a cast along the facing, which refreshes currentObstacle, and a cast toward the
    /// state's target, which refreshes currentDirectObstacle.
    /// </summary>
    void CheckForObstacles()
    {
        // only check every other frame
        if (Time.frameCount == lastObstacleCheckFrame || Time.frameCount % 2 == 0)
        {
            return;
        }
        lastObstacleCheckFrame = Time.frameCount;

        RaycastHit hit;
        Vector3 center = transform.TransformPoint(coll.center);
        // The origin sits obstacleCastVerticalOffset up and half a cast radius back from the
        // collider centre, so the sphere also covers what is right at the nose.
        Vector3 castOrigin = center + new Vector3(0f, stats.obstacleCastVerticalOffset, 0f) - transform.forward * stats.obstacleCastRadius / 2f;
        // Looks ahead obstacleCastTime seconds of travel, never less than minObstacleDist.
        // Example: 0.5 s at 12 units/s casts 6 units.
        float castDistance = Mathf.Max(stats.obstacleCastTime * body.velocity.magnitude, stats.minObstacleDist);

        // anything already overlapping in front counts as both obstacles
        int overlapCount = Physics.OverlapSphereNonAlloc(castOrigin, stats.obstacleCastRadius, Preallocations.colliderArray, stats.obstacleLayers, QueryTriggerInteraction.Ignore);
        // Hits are read from a shared preallocated array, filled up to overlapCount.
        Collider[] overlaps = Preallocations.colliderArray;
        for (int i = 0; i < overlapCount; i++)
        {
            Collider overlap = overlaps[i];
            MeshCollider meshCollider = overlap as MeshCollider;
            // ClosestPoint is used only for collider types that support it (convex mesh, box,
            // sphere, capsule); the others fall back to the bounds.
            bool supportsClosestPoint = (meshCollider && meshCollider.convex) || overlap is BoxCollider || overlap is SphereCollider || overlap is CapsuleCollider;
            Vector3 toOverlap = (supportsClosestPoint ? overlap.ClosestPoint(center) : overlap.ClosestPointOnBounds(center)) - center;
            // A zero vector means the centre is inside the collider, so the bounds centre gives a
            // direction instead.
            if (toOverlap.sqrMagnitude == 0f)
            {
                toOverlap = overlap.bounds.center - center;
            }

            // Overlaps behind the facing are ignored. For an overlap ahead, a raycast toward it
            // gets a surface point and normal for both hits.
            bool behind = Vector3.Dot(transform.forward, toOverlap) < 0f;
            if (!behind && overlap.Raycast(new Ray(center, toOverlap.normalized), out hit, 2000f))
            {
                hasObstacle = true;
                hasDirectObstacle = true;
                currentObstacle = hit;
                currentDirectObstacle = hit;
                obstacleSentinel = hit.collider;
                directObstacleSentinel = hit.collider;
                return;
            }
        }

        // alternate between casting towards the target and casting forward
        if (lastCastForward)
        {
            // On a target-cast pass, the direct hit is cleared first, so it survives only while
            // the cast keeps finding something. States without IGetTarget leave it cleared.
            hasDirectObstacle = false;
            directObstacleSentinel = null;
            lastCastForward = false;

            IGetTarget targetState = stateMachine.currentState as IGetTarget;
            if (targetState != null)
            {
                Vector3 targetPoint = targetState.target;
                Vector3 toTarget = targetPoint - castOrigin;
                float targetDist = toTarget.magnitude;
                toTarget /= targetDist;

                RaycastHit triggerHit;
                // Trigger volumes on triggerObstacleLayers count as obstacles, while the solid
                // cast ignores triggers. Both casts reach the full distance to the target.
                bool hitTrigger = Physics.SphereCast(castOrigin, stats.obstacleCastRadius, toTarget, out triggerHit, targetDist, stats.triggerObstacleLayers, QueryTriggerInteraction.Collide);
                bool hitSolid = Physics.SphereCast(castOrigin, stats.obstacleCastRadius, toTarget, out hit, targetDist, stats.obstacleLayers, QueryTriggerInteraction.Ignore);

                // ignore triggers that hold the target itself
                if (hitTrigger)
                {
                    // A trigger within 1 unit of the target point, or one containing it, holds the
                    // destination itself and is not an obstacle.
                    Vector3 closestPoint = triggerHit.collider.ClosestPoint(targetPoint);
                    if ((closestPoint - targetPoint).sqrMagnitude < 1f || triggerHit.collider.bounds.Contains(targetState.target))
                    {
                        hitTrigger = false;
                    }
                }

                // With both hits, the one nearer the cast origin wins. A lone trigger hit is
                // treated as solid.
                if (hitTrigger && hitSolid)
                {
                    if ((triggerHit.point - castOrigin).sqrMagnitude < (hit.point - castOrigin).sqrMagnitude)
                    {
                        hit = triggerHit;
                    }
                }
                else if (hitTrigger)
                {
                    hitSolid = true;
                    hit = triggerHit;
                }

                if (hitSolid)
                {
                    hasDirectObstacle = true;
                    currentDirectObstacle = hit;
                    directObstacleSentinel = hit.collider;
                }
            }
        }
        else
        {
            // Forward-cast pass over castDistance. Unlike the target cast, a miss here clears
            // hasObstacle explicitly.
            lastCastForward = true;

            RaycastHit triggerHit;
            bool hitTrigger = Physics.SphereCast(castOrigin, stats.obstacleCastRadius, transform.forward, out triggerHit, castDistance, stats.triggerObstacleLayers, QueryTriggerInteraction.Collide);
            bool hitSolid = Physics.SphereCast(castOrigin, stats.obstacleCastRadius, transform.forward, out hit, castDistance, stats.obstacleLayers, QueryTriggerInteraction.Ignore);

            // ignore triggers that hold the target itself
            IGetTarget targetState = stateMachine.currentState as IGetTarget;
            // Here the trigger test runs only when the state has a target; otherwise any trigger
            // hit counts.
            if (hitTrigger && targetState != null)
            {
                Vector3 targetPoint = targetState.target;
                Vector3 closestPoint = triggerHit.collider.ClosestPoint(targetPoint);
                if ((closestPoint - targetPoint).sqrMagnitude < 1f || triggerHit.collider.bounds.Contains(targetState.target))
                {
                    hitTrigger = false;
                }
            }

            if (hitTrigger && hitSolid)
            {
                if ((triggerHit.point - castOrigin).sqrMagnitude < (hit.point - castOrigin).sqrMagnitude)
                {
                    hit = triggerHit;
                }
            }
            else if (hitTrigger)
            {
                hitSolid = true;
                hit = triggerHit;
            }

            if (hitSolid)
            {
                hasObstacle = true;
                currentObstacle = hit;
                obstacleSentinel = hit.collider;
            }
            else
            {
                hasObstacle = false;
                obstacleSentinel = null;
            }
        }
    }

    /// <summary>
    /// Keys for the state machine; StartNextManeuver and the states switch between them.
    /// </summary>
    private enum FlyManeuverStates
    {
        Wait,
        DiveAttack,
        Recover,
        GainAltitude,
        Circle,
        FlyDirect,
        LandOn,
        Landed,
        TakeOff,
        Falling
    }

    /// <summary>
    /// Point a state is heading for. CheckForObstacles casts toward it, and states without it get
    /// no direct cast.
    /// </summary>
    interface IGetTarget
    {
        Vector3 target { get; }
    }

    /// <summary>
    /// Idle: no per-step behaviour, so the body is left to physics until StartNextManeuver or Fall
    /// changes state.
    /// </summary>
    private class WaitState : OLState<FlyManeuverStates>
    {
        public WaitState(FlyManeuverStates state) : base(state)
        {
        }
    }

    /// <summary>
    /// Attack run toward a PetAttackFlyTo. Each step it approaches while climbing above the target,
    /// and switches to a steep dive or a short final strike once the geometry allows. Touching the
    /// target sends the hit and ends the state on the next step.
    /// </summary>
    private class DiveAttackState : OLBehaviorState<FlyManeuverStates, PhysicsFlyManeuvers>, IGetTarget
    {
        private Rigidbody body { get { return myBehavior.body; } }

        PetAttackFlyTo target;

        bool setAttackTrigger = false;

        bool wasDiving = false;

        public DiveAttackState(FlyManeuverStates state, PhysicsFlyManeuvers behavior) : base (state, behavior)
        {

        }

        Vector3 IGetTarget.target
        {
            get
            {
                // Falls back to the body's own position once a hit has cleared the target.
                return target != null ? target.GetActualTargetPosition(body) : myBehavior.transform.position;
            }
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            // Takes the queued target and clears the queue, so any later ManeuverTo shows up as a
            // non-null field and aborts the attack.
            target = myBehavior.nextManeuverTarget as PetAttackFlyTo;
            myBehavior.nextManeuverTarget = null;
            setAttackTrigger = false;
            myBehavior.OnCollision += OnCollision;
            wasDiving = false;
        }

        public override void OnStateExit(FlyManeuverStates nextState)
        {
            base.OnStateExit(nextState);
            target = null;

            // Unsubscribing here keeps the handler from firing after the state has ended.
            myBehavior.OnCollision -= OnCollision;
        }

        public override void OnFixedTick()
        {
            base.OnFixedTick();

            // Ends after a hit (target cleared) or when a new command is queued; StartNextManeuver
            // then plans whatever is queued.
            if(target == null || myBehavior.nextManeuverTarget != null)
            {
                myBehavior.anim.ResetTrigger("flyattack01");
                myMachine.SetState(FlyManeuverStates.Wait);
                myBehavior.StartNextManeuver();
                return;
            }

            // A target that stops being valid is re-queued, and StartNextManeuver turns it into
            // circling.
            if (!target.attackTarget.IsValidTarget)
            {
                myBehavior.nextManeuverTarget = target;
                myBehavior.anim.ResetTrigger("flyattack01");
                myMachine.SetState(FlyManeuverStates.Wait);
                myBehavior.StartNextManeuver();
                return;
            }

            // A hit on the target itself is not an obstacle; clearing it here lets the body fly
            // into its target.
            if (myBehavior.hasObstacle)
            {
                if ((myBehavior.currentObstacle.collider && myBehavior.currentObstacle.collider.gameObject == target.gameObject) 
                        || (myBehavior.currentObstacle.rigidbody && myBehavior.currentObstacle.rigidbody.gameObject == target.gameObject))
                {
                    myBehavior.hasObstacle = false;
                    myBehavior.obstacleSentinel = null;
                }
            }

            if (myBehavior.hasDirectObstacle)
            {
                if ((myBehavior.currentDirectObstacle.collider && myBehavior.currentDirectObstacle.collider.gameObject == target.gameObject)
                        || (myBehavior.currentDirectObstacle.rigidbody && myBehavior.currentDirectObstacle.rigidbody.gameObject == target.gameObject))
                {
                    myBehavior.hasDirectObstacle = false;
                    myBehavior.directObstacleSentinel = null;
                }
            }

            Vector3 targetPosition = target.GetActualTargetPosition(body);

            Vector3 targetDisp = targetPosition - myBehavior.transform.position;

            Vector3 flatDisp = targetDisp.Flatten(0f);

            float dist = targetDisp.magnitude;

            float currentSpeed = body.velocity.magnitude;

            float flatDist = targetDisp.Flatten(0f).magnitude;

            // Short strike: within attackAnimDist, with flat velocity within 15 degrees of the
            // target direction and moving toward it.
            bool withinShortDistance = dist < target.attackAnimDist && Vector3.Angle(body.velocity.Flatten(0f), targetDisp) < 15f && Vector3.Dot(body.velocity.Flatten(0f), targetDisp) > 0f;

            // Dive entry needs the target more than minDiveDist below, flat velocity heading
            // toward it, the target within minDiveAngle of straight down, and the pause expired.
            // Once diving, the depth and heading tests are dropped and the angle limit becomes
            // abortDiveAngle, so a dive keeps going through small changes. Example: with
            // minDiveAngle 40 and minDiveDist 8, a target 10 down and 5 ahead, about 27 degrees
            // off vertical, is accepted.
            bool withinDiveDistance = (wasDiving || target.minDiveDist < -targetDisp.y) && (wasDiving || Vector3.Dot(flatDisp, body.velocity.Flatten(0f)) > 0f) && Vector3.Angle(targetDisp, Vector3.up) > 180f - (wasDiving ? target.abortDiveAngle : target.minDiveAngle) && myBehavior.diveAttackPause < Time.timeSinceLevelLoad;
            

            if(withinDiveDistance || withinShortDistance)
            {
                // An obstacle nearer than the target blocks both the dive and the strike.
                if (myBehavior.isDirectObstacleCloser(targetPosition))
                {
                    withinShortDistance = withinDiveDistance = false;
                }
            }

            if (!withinShortDistance && !withinDiveDistance)
            {
                wasDiving = false;
                // The approach only speeds up; it does not slow down from above maxSpeedBuffed.
                if (currentSpeed < myBehavior.stats.maxSpeedBuffed)
                {
                    myBehavior.AccelerateToPercent(1f);
                }

                myBehavior.TurnTowardsPoint(targetPosition);

                float climbGoal;

                // Climb goal above the target is none when the target is below and under 2 s away
                // horizontally at current speed. Otherwise it is extraTargetHeight capped by flat
                // distance. Example: extraTargetHeight 6 at 4 units of flat distance climbs to 4
                // above.
                if (targetDisp.y < 0 && flatDisp.magnitude / currentSpeed < 2)
                {
                    climbGoal = 0;
                }
                else
                {
                    climbGoal = Mathf.Min(target.extraTargetHeight, flatDist);
                }

                myBehavior.ClimbTowardsAltitude(targetPosition.y + climbGoal, targetPosition);

                // Re-arms the trigger, so the next dive or strike plays "flyattack01" again.
                setAttackTrigger = false;
            }
            else
            {
                if (withinDiveDistance)
                {
                    wasDiving = true;
                    if (!setAttackTrigger)
                    {
                        myBehavior.anim.SetTrigger("flyattack01");
                        setAttackTrigger = true;
                        // A 0.2 s cheat window lets the body swing onto the dive line.
                        myBehavior.cheatFinishTime = Time.timeSinceLevelLoad + 0.2f;
                    }

                    Vector3 curVel = body.velocity;
                    float curMagnitude = curVel.magnitude;
                    Vector3 diveDirection = targetDisp.normalized;
                    // Keeps current speed and only turns velocity toward the target; the
                    // correction is capped at maxDiveCorrectionAccel.
                    Vector3 targetVel = diveDirection * curMagnitude;//only try to correct direction

                    Vector3 accel = (targetVel - curVel) / Time.fixedDeltaTime;
                    float accelMagSq = accel.sqrMagnitude;

                    if (accelMagSq > myBehavior.stats.maxDiveCorrectionAccel * myBehavior.stats.maxDiveCorrectionAccel)
                    {
                        accel = accel.normalized * myBehavior.stats.maxDiveCorrectionAccel;
                    }

                    myBehavior.AddAcceleration(accel);

                    // Below maxDiveSpeed it also accelerates along the dive by maxPhysicsAccel.
                    if (curMagnitude < myBehavior.stats.maxDiveSpeed)
                    {
                        myBehavior.AddAcceleration(targetDisp.normalized * myBehavior.stats.maxPhysicsAccel);
                    }

                    // Turns the facing toward the velocity at maxDiveRotationRate radians per
                    // second, keeping the current up.
                    Vector3 facingTarget = Vector3.RotateTowards(myBehavior.transform.forward, body.velocity, myBehavior.stats.maxDiveRotationRate * Time.fixedDeltaTime, 0f);
                    body.MoveRotation(Quaternion.LookRotation(facingTarget, myBehavior.transform.up));

                }
                else if (withinShortDistance)
                {
                    // Strike: same trigger handling and a boosted speed, with heading and height
                    // aimed straight at the target.
                    wasDiving = false;
                    if (!setAttackTrigger)
                    {
                        myBehavior.anim.SetTrigger("flyattack01");
                        setAttackTrigger = true;
                        myBehavior.cheatFinishTime = Time.timeSinceLevelLoad + 0.2f;
                    }
                    if (currentSpeed < myBehavior.stats.maxSpeedBuffed + myBehavior.stats.attackSpeedBoost)
                    {
                        myBehavior.AccelerateToPercent(myBehavior.stats.maxSpeedBuffed + myBehavior.stats.attackSpeedBoost);
                    }
                    
                    myBehavior.TurnTowardsPoint(targetPosition);

                    myBehavior.ClimbTowardsAltitude(targetPosition.y, targetPosition);
                }

            }
            

            
            
        }

        void OnCollision(Collision coll)
        {
            if (!target)
            {
                return;
            }
            // Matches the target object directly or through the collider's rigidbody.
            if (coll.gameObject == target.gameObject || (coll.rigidbody && coll.rigidbody.gameObject == target.gameObject))
            {
                // Sends the target half the body's velocity times its mass, paired with the body's
                // position, then tells the brain.
                target.SendMessage("OnPetAttack", new System.Collections.Generic.KeyValuePair<Vector3, Vector3>(body.velocity / 2f * myBehavior.body.mass, myBehavior.transform.position));

                FlyingPetBrain.pet.OnPetAttack(target);

                // Re-queues the target unless another command is waiting, so StartNextManeuver
                // attacks again if it is still valid or circles it otherwise.
                if (myBehavior.nextManeuverTarget == null)
                {
                    myBehavior.nextManeuverTarget = target;
                }

                // Clearing the target makes the next OnFixedTick leave the state.
                target = null;
            }
        }
    }

    /// <summary>
    /// Levels the body for recoveryDelay seconds, or ends at once while the cheat window is open,
    /// then returns to Wait and calls StartNextManeuver. It reads the queued target without
    /// clearing it, so the same target is planned after recovery.
    /// </summary>
    private class RecoverState : OLCoroutineState<FlyManeuverStates, PhysicsFlyManeuvers>, IGetTarget
    {
        private Rigidbody body { get { return myBehavior.body; } }

        public FlyToTarget target
        {
            get;
            private set;
        }

        Vector3 IGetTarget.target
        {
            get
            {
                return target == null ? body.position : target.GetActualTargetPosition(body);
            }
        }

        public RecoverState(FlyManeuverStates state, PhysicsFlyManeuvers behavior) : base(state, behavior)
        {

        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            target = myBehavior.nextManeuverTarget;
        }

        public override IEnumerator Coroutine()
        {

            myBehavior.currentManeuverName = "RecoverOrientation";
            float startTime = Time.timeSinceLevelLoad;
            Vector3 velocity = body.velocity;

            while (startTime + myBehavior.stats.recoveryDelay > Time.timeSinceLevelLoad && !myBehavior.CanCheatNow)
            {
                Vector3 targetPos = (target != null ? target.GetActualTargetPosition(body) : body.position);
                myBehavior.TurnTowardsPoint(targetPos);
                // Zero percent brakes forward speed while TurnTowardsPoint sets a level rotation.
                myBehavior.AccelerateToPercent(0f);
                myBehavior.ClimbTowardsAltitude(targetPos.y, targetPos);
                yield return fixedWait;

            }
            myMachine.SetState(FlyManeuverStates.Wait);
            myBehavior.StartNextManeuver();
        }

    }

    /// <summary>
    /// Climbs before heading for a target that cruise climbing cannot reach. While faster than
    /// MinCruiseSpeed, it sets speed toward the low percent and adds extra lift, trading speed for
    /// height. Once slow, it holds the low speed and turns toward the target while climbing. When
    /// no more climb is needed, it re-queues the target and hands over.
    /// </summary>
    private class GainAltitudeState : OLCoroutineState<FlyManeuverStates, PhysicsFlyManeuvers>, IGetTarget
    {
        public FlyToTarget target
        {
            get;
            private set;
        }

        PetAttackFlyTo paft;

        Vector3 IGetTarget.target
        {
            get
            {
                return target == null ? myBehavior.body.position : target.GetActualTargetPosition(myBehavior.body);
            }
        }

        public GainAltitudeState(FlyManeuverStates state, PhysicsFlyManeuvers behavior) : base(state, behavior)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();

            // Takes and clears the queue, so a new command ends both climb loops.
            target = myBehavior.nextManeuverTarget;
            myBehavior.nextManeuverTarget = null;
        }

        

        public override void OnFixedTick()
        {
            base.OnFixedTick();

            // GainAltitude re-checks each step whether a PetAttackFlyTo has come within
            // alwaysDirectRange and dives at once. The leash check is inside the same condition,
            // so it runs only for attack targets with no command queued.
            if (myBehavior.stateMachine.currentState == this && paft && !myBehavior.nextManeuverTarget)
            {
                var targetDisp = paft.transform.position - myBehavior.transform.position;
                var normalizedTargetDisp = targetDisp.normalized;
                var normalizedFlatTargetDisp = normalizedTargetDisp.Flatten(0f).normalized;

                if (targetDisp.sqrMagnitude < paft.alwaysDirectRange * paft.alwaysDirectRange)
                {
                    myBehavior.anim.SetTrigger("disruptflight");
                    myBehavior.cheatFinishTime = Time.timeSinceLevelLoad + myBehavior.cheatAnimDuration;
                    myBehavior.nextManeuverTarget = paft;
                    myBehavior.stateMachine.SetState(FlyManeuverStates.DiveAttack);
                    return;
                }
                // Leash: a target farther horizontally than flightLeashDist from the player's head
                // makes the brain circle over the head instead.
                if(target != null && target.leash && PlayerSpawning.SpawnSucceeded && FlyingPetBrain.pet.flyTo.enabled)
                {
                    if((target.transform.position - VRModeManager.instance.ActiveConfig.head.position).Flatten(0).sqrMagnitude > target.flightLeashDist * target.flightLeashDist)
                    {
                        FlyingPetBrain.pet.RequestCircleOver(VRModeManager.instance.ActiveConfig.head.position);
                    }
                }
            }
        }

        public override IEnumerator Coroutine()
        {
            myBehavior.currentManeuverName = "GainAltitude";
            // Set here so OnFixedTick can watch for the attack target coming into direct range.
            paft = target as PetAttackFlyTo;
            float extraHeight = paft ? paft.extraTargetHeight : 0f;
            yield return fixedWait;
            while (target != null && myBehavior.nextManeuverTarget == null)
            {
                // Once the climb is no longer needed, re-queues the target (unless another command
                // arrived) and lets StartNextManeuver choose the next state.
                if (!myBehavior.NeedsExtraClimb(target))
                {
                    if (myBehavior.nextManeuverTarget == null)
                    {
                        myBehavior.nextManeuverTarget = target;
                    }
                    myMachine.SetState(FlyManeuverStates.Wait);
                    myBehavior.StartNextManeuver();
                    yield break;
                }

                float startPitchTime = Time.timeSinceLevelLoad;
                float currentPitchTime = startPitchTime;
                // Speed-trading phase: no turning, only setting speed toward lowSpeedAccelPercent
                // of maxSpeedBuffed while climbing, with physicsDecelIntoClimbExtraUpAccel added
                // on top.
                while (myBehavior.body.velocity.sqrMagnitude > myBehavior.stats.MinCruiseSpeed * myBehavior.stats.MinCruiseSpeed && target != null && myBehavior.nextManeuverTarget == null && myBehavior.NeedsExtraClimb(target))
                {
                    Vector3 targetPosition;


                    targetPosition = target.GetActualTargetPosition(myBehavior.body);
                    myBehavior.ClimbTowardsAltitude(targetPosition.y + extraHeight, targetPosition);
                    myBehavior.AccelerateToPercent(myBehavior.stats.lowSpeedAccelPercent);
                    float extraUpAccel = myBehavior.stats.physicsDecelIntoClimbExtraUpAccel;
                    myBehavior.AddAcceleration(new Vector3(0f, extraUpAccel, 0f));

                    yield return fixedWait;
                    currentPitchTime = Time.timeSinceLevelLoad;
                }
                // Slow-climb phase: holds the low speed, keeps climbing and now turns toward the
                // target until the climb is no longer needed or a command arrives.
                while (myBehavior.nextManeuverTarget == null && myBehavior.NeedsExtraClimb(target) && target != null)
                {
                    Vector3 targetPosition;

                    targetPosition = target.GetActualTargetPosition(myBehavior.body);
                    myBehavior.AccelToSpeedPercent(myBehavior.stats.lowSpeedAccelPercent);
                    myBehavior.ClimbTowardsAltitude(targetPosition.y + extraHeight, targetPosition);
                    myBehavior.TurnTowardsPoint(targetPosition);
                    yield return fixedWait;
                }
            }
            // Leaves through Wait with the target re-queued, unless another command replaced it.
            if (myBehavior.nextManeuverTarget == null)
            {
                myBehavior.nextManeuverTarget = target;
            }
            myMachine.SetState(FlyManeuverStates.Wait);
            myBehavior.StartNextManeuver();
            yield break;
        }
    }

    /// <summary>
    /// Circles a target. Outside the radius it flies to the tangent start point; inside, it flies
    /// ahead at circle height until the radius is exceeded again. An attack target is circled only
    /// while its attack target is invalid; once valid, it is re-queued for an attack.
    /// </summary>
    private class CircleState : OLCoroutineState<FlyManeuverStates, PhysicsFlyManeuvers>, IGetTarget
    {
        FlyToTarget target;
        Vector3 targetPoint;
        float extraCircleHeight;

        public CircleState(FlyManeuverStates state, PhysicsFlyManeuvers behavior) : base(state, behavior)
        {
        }

        Vector3 IGetTarget.target
        {
            get
            {
                return targetPoint;
            }
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            target = myBehavior.nextManeuverTarget;
            myBehavior.nextManeuverTarget = null;

            // Initial point for the obstacle casts, used until the coroutine updates it.
            targetPoint = target.GetActualTargetPosition(myBehavior.body);

            // extraCircleHeight only grows while the state runs, and it starts at zero on each
            // entry.
            extraCircleHeight = 0f;
        }

        public override IEnumerator Coroutine()
        {
            PetAttackFlyTo paft = target as PetAttackFlyTo;

            myBehavior.currentManeuverName = "CircleTarget";
            float extraTargetHeight = target.extraTargetHeight;
            if(paft)
            {
                extraTargetHeight = paft.extraDefeatedCircleHeight;
            }
            yield return fixedWait;
            // Outer loop: each pass rechecks whether the body is outside or inside the circle.
            while (target != null && myBehavior.nextManeuverTarget == null && (paft == null || !paft.attackTarget.IsValidTarget))
            {
                Vector3 disp = (myBehavior.transform.position - target.GetActualTargetPosition(myBehavior.body)).Flatten(0f);
                float dispSqrMag = disp.sqrMagnitude;
                float circleRadSq = target.circleRadius * target.circleRadius;

                if (dispSqrMag > circleRadSq)
                {
                    // Inner loop: recomputes the tangent point every step as the body moves, until
                    // the point is reached, the leash triggers, or the target or command changes.
                    while (target != null && myBehavior.nextManeuverTarget == null && (paft == null || !paft.attackTarget.IsValidTarget))
                    {
                        Vector3 circleStartPos = myBehavior.CalculateCircleStartPos(target);
                        circleStartPos.y += extraCircleHeight;
                        // dispToPlayer points from the player's head to the target, and dispToDest
                        // from the target to the body, both flat.
                        Vector3 dispToPlayer = (target.transform.position - VRModeManager.instance.ActiveConfig.head.position).Flatten(0f);
                        Vector3 dispToDest = (myBehavior.transform.position - target.transform.position).Flatten(0f);

                        // Near the ring with an obstacle within 8 units, the point moves 15 units
                        // farther out from the target.
                        if(CheckExtraCircleHeight(dispToDest.sqrMagnitude, circleStartPos))
                        {
                            circleStartPos += dispToDest.normalized * 15f;
                        }

                        targetPoint = circleStartPos;

                        bool reachedPoint = myBehavior.FlyTowardsPoint(circleStartPos, 0.5f);

                        // A positive dot means the body is on the far side of the target from the
                        // player.
                        bool passedPoint = Vector3.Dot(dispToDest, dispToPlayer) > 0f;

                        float circleLeashDist = Mathf.Max(myBehavior.stats.circleLeashDistance, target.flightLeashDist);

                        // When the start point is reached or passed and the target is farther from
                        // the head than the larger leash distance, the brain is asked to circle
                        // over the head and the inner loop ends. A flightLeashDist of 100000 or
                        // more disables this.
                        if ((reachedPoint || passedPoint) && dispToPlayer.sqrMagnitude > circleLeashDist * circleLeashDist && target.flightLeashDist < 100000f && PlayerSpawning.SpawnSucceeded)
                        {
                            FlyingPetBrain.pet.RequestCircleOver(VRModeManager.instance.ActiveConfig.head.position, true);
                            yield return fixedWait;
                            break;
                        }
                        if (reachedPoint)
                        {
                            yield return fixedWait;
                            break;
                        }
                        yield return fixedWait;
                        if (target == null)
                        {
                            break;
                        }

                    }
                }
                else
                {
                    // Inside the radius, the point is 5 ahead at circle height, or 15 units along
                    // the facing when an obstacle is near.
                    targetPoint = (myBehavior.transform.position + myBehavior.transform.forward * 5f).Flatten(target.GetActualTargetPosition(myBehavior.body).y + extraTargetHeight + extraCircleHeight);
                    if(CheckExtraCircleHeight(dispSqrMag, targetPoint))
                    {
                        targetPoint = myBehavior.transform.position + myBehavior.transform.forward * 15f;
                    }
                    myBehavior.FlyTowardsPoint(targetPoint);
                    yield return fixedWait;
                }
            }
            // Exit because the attack target became valid: queue it so StartNextManeuver starts
            // the attack.
            if (myBehavior.nextManeuverTarget == null && paft && paft.attackTarget.IsValidTarget)
            {
                myBehavior.nextManeuverTarget = paft;
            }

            myMachine.SetState(FlyManeuverStates.Wait);
            myBehavior.StartNextManeuver();
            yield break;
        }

        /// <summary>
        /// Returns whether an obstacle is within 8 units. When the body is also within 1 unit of
        /// the circle radius and the obstacle's hit point is above destPoint, it raises
        /// extraCircleHeight. Example: height 0 with an obstacle 3 above gives max(0, 3) + 1.5 =
        /// 4.5.
        /// </summary>
        bool CheckExtraCircleHeight(float dispSqrMag, Vector3 destPoint)
        {
            bool obstacleNearby = myBehavior.hasObstacle && (myBehavior.currentObstacle.point - myBehavior.transform.position).sqrMagnitude < 8f * 8f;
            if (dispSqrMag < (target.circleRadius + 1f) * (target.circleRadius + 1f) 
                && dispSqrMag > (target.circleRadius - 1f) * (target.circleRadius - 1f) && obstacleNearby)
            {
                if (myBehavior.currentObstacle.point.y > destPoint.y)
                {
                    extraCircleHeight = Mathf.Max(extraCircleHeight, myBehavior.currentObstacle.point.y - destPoint.y - extraCircleHeight) + 1.5f;
                }
            }
            return obstacleNearby;
        }
    }

    /// <summary>
    /// Flies straight to a target until it is reached, touched, attacked or replaced. Near landable
    /// or slow-to-reach targets it starts the landing approach, switching to hover when the target
    /// is nearly straight above or within vtolRadius horizontally.
    /// </summary>
    private class FlyDirectState : OLCoroutineState<FlyManeuverStates, PhysicsFlyManeuvers>, IGetTarget
    {
        private Rigidbody body { get { return myBehavior.body; } }

        public FlyToTarget target
        {
            get;
            private set;
        }

        Vector3 IGetTarget.target
        {
            get
            {
                return target == null ? body.position : target.GetActualTargetPosition(body);
            }
        }

        public FlyDirectState(FlyManeuverStates state, PhysicsFlyManeuvers behavior) : base(state, behavior)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            myBehavior.OnCollision += OnCollision;

            target = myBehavior.nextManeuverTarget;
            myBehavior.nextManeuverTarget = null;
        }

        public override void OnStateExit(FlyManeuverStates nextState)
        {
            base.OnStateExit(nextState);
            myBehavior.OnCollision -= OnCollision;

            // A landing intent set during this flight is dropped unless the next state continues
            // it in LandOn.
            if(myBehavior.landing && nextState != FlyManeuverStates.LandOn)
            {
                myBehavior.CancelLanding(true);
            }
        }

        /// <summary>
        /// Touching the item pecks it and may request a circle-over; the flight itself ends through
        /// ItemCheck in the loop test.
        /// </summary>
        void OnCollision(Collision coll)
        {
            FlyToTargetItem item = target as FlyToTargetItem;
            if ( item)
            {
                if(coll.gameObject == item.gameObject || (coll.rigidbody && coll.rigidbody.gameObject == item.gameObject))
                {
                    item.GetComponent<PeckTarget>().OnPeck();

                    if (myBehavior.nextManeuverTarget == null || myBehavior.nextManeuverTarget == target)
                    {
                        FlyingPetBrain.pet.RequestCircleOver(myBehavior.transform.position);
                    }
                }
            }
        }

        public override IEnumerator Coroutine()
        {
            myBehavior.currentManeuverName = "FlyDirectToTarget";
            float extraHeight = 0f;
            if (target is PetAttackFlyTo)
            {
                PetAttackFlyTo paft = target as PetAttackFlyTo;
                // Attack targets are approached minDiveDist plus extraTargetHeight above, so
                // arrival leaves room to dive. dispSqrMag, the reach test and the landing checks
                // all use that raised point.
                extraHeight = paft.minDiveDist + paft.extraTargetHeight;//if we're diving it should be same as dive attack dist
            }
            Vector3 targetPosition = target.GetActualTargetPosition(body);
            Vector3 disp = targetPosition - myBehavior.transform.position;
            
            disp.y += extraHeight;

            float dispSqrMag = disp.sqrMagnitude;

            float dist = disp.Flatten(0).magnitude;
            bool forceReach = false;
            do
            {
                // The landing approach starts once the body is within vtolMaxHeight vertically,
                // has under beginLandingTimeToTarget seconds to the reach tolerance, and has
                // velocity within prelandAngle of the target direction. Example: 12 units,
                // tolerance 1 and speed 10 give 1.1 s.
                bool withingLandingVert = Mathf.Abs(disp.y) < myBehavior.stats.vtolMaxHeight;
                bool deceleratingToFinal = false;
                float speed = body.velocity.Flatten(0).magnitude;
                if (withingLandingVert && speed > 0)
                {
                    if ((dist - target.reachTolerance) / speed < myBehavior.stats.beginLandingTimeToTarget && Vector3.Angle(body.velocity, disp) < myBehavior.stats.prelandAngle)
                    {
                        if (target.landAt)
                        {
                            myBehavior.SetLanding(target);
                        }
                        if (target.landAt || target.slowToReach)
                        {
                            deceleratingToFinal = true;
                        }
                    }
                }
                float minTimepercent = dist / myBehavior.stats.maxSpeedBuffed;
                float cruiseAltGainTime = disp.y / myBehavior.stats.maxCruiseClimb;
                bool vtol = false;
                float upAngle = Vector3.Angle(disp, Vector3.up);
                // Hover landing applies to landable targets within vtolMaxHeight that are nearly
                // straight above or within vtolRadius horizontally. Rotation is then left to
                // VTOLTowardsPoint.
                if (target.landAt && Mathf.Abs(disp.y) < myBehavior.stats.vtolMaxHeight)
                {
                    if (upAngle < myBehavior.stats.vtolAngle || upAngle > 360f - myBehavior.stats.vtolAngle || disp.Flatten(0f).sqrMagnitude < myBehavior.stats.vtolRadius * myBehavior.stats.vtolRadius)
                    {
                        vtol = true;
                        myBehavior.SetLanding(target);
                        myBehavior.VTOLTowardsPoint(targetPosition, myBehavior.stats.maxSpeedBuffed, disp.Flatten(0));
                    }
                }

                if (!vtol && !deceleratingToFinal)
                {
                    // Not a forced cancel, so it waits for cancelLandingTimer after the last
                    // SetLanding.
                    if (myBehavior.landing)
                    {
                        myBehavior.CancelLanding();
                    }

                    // When descending, or when the climb finishes before the flight does, speed is
                    // set by heading angle.
                    if (disp.y < 0)//descending overrids climb calculations
                    {
                        myBehavior.AccelerateToDesiredSpeedForAngle(targetPosition);
                    }
                    else if (cruiseAltGainTime < minTimepercent)
                    {
                        myBehavior.AccelerateToDesiredSpeedForAngle(targetPosition);
                    }
                    else
                    {
                        // Otherwise the climb is the slow part: fly at distance over climb time,
                        // 90 percent of it, so the height is reached first. Example: 20 flat units
                        // and 10 up at 2 units/s give 5 s, so 3.6 units/s.
                        float adjustedTime = disp.y / myBehavior.stats.maxCruiseClimb;

                        myBehavior.AccelToSpeed(dist / adjustedTime * 0.9f);///0.9f to give a little room
                    }
                }
                else if (!vtol)
                {
                    // Final deceleration to landing speed.
                    myBehavior.AccelToSpeedPercent(myBehavior.stats.landingSpeedPercent);
                }

                //Climb goal depends on target location

                if (target.landAt)
                {
                    // For a landable target, the flat squared distance is the limit for forward
                    // hits, so obstacles past the target do not bend the descent.
                    myBehavior.ClimbTowardsAltitude(targetPosition.y, targetPosition, (targetPosition.Flatten(0f) - myBehavior.transform.position.Flatten(0f)).sqrMagnitude);
                }
                else
                {
                    myBehavior.ClimbTowardsAltitude(targetPosition.y, targetPosition);
                }
                if (!vtol)
                {
                    myBehavior.TurnTowardsPoint(targetPosition);
                }



                yield return fixedWait;
                if (target != null)
                {
                    targetPosition = target.GetActualTargetPosition(body);
                    disp = targetPosition - myBehavior.transform.position;
                    disp.y += extraHeight;
                    dist = disp.Flatten(0).magnitude;
                    dispSqrMag = disp.sqrMagnitude;

                    // reachOnCollision targets count as reached once their point is within 0.1 of
                    // obstacle geometry.
                    if (target.reachOnCollision && Physics.CheckSphere(targetPosition, 0.1f, myBehavior.stats.obstacleLayers, QueryTriggerInteraction.Ignore))
                    {
                        forceReach = true;
                    }

                    if(target.leash && PlayerSpawning.SpawnSucceeded && FlyingPetBrain.pet.flyTo.enabled)
                    {
                        if ((target.transform.position - VRModeManager.instance.ActiveConfig.head.position).Flatten(0).sqrMagnitude > target.flightLeashDist * target.flightLeashDist)
                        {
                            FlyingPetBrain.pet.RequestCircleOver(VRModeManager.instance.ActiveConfig.head.position);
                        }
                    }
                }
            } while (!forceReach && target != null && myBehavior.nextManeuverTarget == null && myBehavior.ItemCheck(target, dispSqrMag) && dispSqrMag > target.reachTolerance * target.reachTolerance && !myBehavior.AttackCheck(target));

            // After the loop, Reached fires only for a real reach, not for attacks, invalid items
            // or new commands.
            if (target != null)
            {
                if (forceReach || dispSqrMag <= target.reachTolerance * target.reachTolerance)
                {
                    target.Reached();
                }
            }

            
            // Drop targets: drop the item with a velocity adjusted to hit, pause dives for
            // dropItemAttackPauseTime, and queue the linked target next.
            if (myBehavior.nextManeuverTarget == null && target != null && target is FlyToDropTarget)
            {
                FlyToDropTarget ftdt = target as FlyToDropTarget;
                FlyingPetBrain.pet.TryDropOn(ftdt, ftdt.AdjustVelocityToHit(body.position,body.velocity));
                myBehavior.diveAttackPause = Time.timeSinceLevelLoad + myBehavior.stats.dropItemAttackPauseTime;
                myBehavior.nextManeuverTarget = ftdt.LinkedTarget;
            }

            // With nothing else queued and the body still airborne, the same target is queued
            // again so StartNextManeuver picks its next step. A landable target already in range
            // goes straight to LandOn.
            if(myBehavior.nextManeuverTarget == null && target != null && !myBehavior.landed)
            {
                myBehavior.nextManeuverTarget = target;

                // if target is landable and we're already within landing range of it, just go directly on to landing
                // currently used for PetAttackFlyTo where target moved recently but is still alive
                if (myBehavior.nextManeuverTarget != null && myBehavior.nextManeuverTarget.landAt && myBehavior.WithinLandingRange(myBehavior.nextManeuverTarget))
                {
                    myMachine.SetState(FlyManeuverStates.LandOn);
                    yield break;
                }
            }

            myMachine.SetState(FlyManeuverStates.Wait);
            myBehavior.StartNextManeuver();
            yield break;
        }
    }

    /// <summary>
    /// Final approach onto a landable target. Each step it caps speed so horizontal and vertical
    /// arrival match, and climbs toward the target height over the estimated landing time. It then
    /// hovers or flies in until within 0.02 units, after which the body becomes kinematic and the
    /// landing finishes.
    /// </summary>
    private class LandOnState : OLCoroutineState<FlyManeuverStates, PhysicsFlyManeuvers>, IGetTarget
    {
        private Rigidbody body { get { return myBehavior.body; } }

        public FlyToTarget target
        {
            get;
            private set;
        }

        Vector3 IGetTarget.target
        {
            get
            {
                return target == null ? body.position : target.GetActualTargetPosition(body);
            }
        }

        public LandOnState(FlyManeuverStates state, PhysicsFlyManeuvers behavior) : base(state, behavior)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            target = myBehavior.nextManeuverTarget;
            myBehavior.nextManeuverTarget = null;
        }

        public override void OnStateExit(FlyManeuverStates nextState)
        {
            base.OnStateExit(nextState);
            // Leaving without having landed forces the landing intent off.
            if (!myBehavior.landed)
            {
                myBehavior.CancelLanding(true);
            }
        }

        public override IEnumerator Coroutine()
        {
            myBehavior.currentManeuverName = "LandOnTarget";
            Vector3 targetPosition = target.GetActualTargetPosition(body);
            Vector3 disp = targetPosition - myBehavior.transform.position;
            float dist = disp.magnitude;

            myBehavior.SetLanding(target);

            do
            {
                // Times to cover the remaining flat and vertical distance at current speed.
                float flatspeed = body.velocity.Flatten(0).magnitude;
                float flatTime = disp.Flatten(0).magnitude / flatspeed;

                float ySpeed = body.velocity.y;
                float yTime = disp.y / ySpeed;

                float maxSpeed = myBehavior.stats.landingSpeedPercent * myBehavior.stats.maxSpeedBuffed;

                // When horizontal arrival would come first, the flat speed is slowed to fit the
                // vertical time. Example: 2 flat at 4 units/s is 0.5 s and 3 up at 1 unit/s is 3
                // s, so the cap is about 0.67.
                if(flatTime < yTime)
                {
                    maxSpeed = Mathf.Min(disp.Flatten(0).magnitude / yTime, myBehavior.stats.landingSpeedPercent * myBehavior.stats.maxSpeedBuffed);
                }

                // Turning hard, with 20 to 120 degrees between target and flat velocity, caps the
                // speed at 0.2, nearly stopping until the nose comes around.
                float ang = Vector3.Angle(disp, body.velocity.Flatten(0));
                if(ang > 20 && ang < 120)
                {
                    maxSpeed = Mathf.Min(maxSpeed, 0.2f);
                }

                float landingSpeed = Mathf.Max(myBehavior.stats.maxSpeedBuffed * myBehavior.stats.landingSpeedPercent, flatspeed);

                float estimatedLandingTime = disp.Flatten(0).magnitude / landingSpeed;

                // Only direct obstacles affect the landing climb.
                myBehavior.ClimbTowardsAltitude(targetPosition.y, targetPosition, estimatedLandingTime, float.MaxValue, true);

                float upAngle = Vector3.Angle(disp, Vector3.up);

                // Hovers in when vertically close and either nearly above, within vtolRadius
                // horizontally, or within physicsLandHoverRange. Otherwise it flies in with
                // heading control.
                if (Mathf.Abs(disp.y) < myBehavior.stats.vtolMaxHeight && (upAngle < myBehavior.stats.vtolAngle || upAngle > 360f - myBehavior.stats.vtolAngle || (disp.Flatten(0f).sqrMagnitude < myBehavior.stats.vtolRadius * myBehavior.stats.vtolRadius || disp.magnitude < myBehavior.stats.physicsLandHoverRange)))
                {
                    myBehavior.VTOLTowardsPoint(targetPosition, maxSpeed, disp.Flatten(0));
                }
                else
                {
                    myBehavior.AccelToSpeed(maxSpeed);
                    myBehavior.TurnTowardsPoint(targetPosition);
                }
            

                Vector3 lastPos = myBehavior.transform.position;

                yield return fixedWait;
                if (target != null)
                {
                    targetPosition = target.GetActualTargetPosition(body);
                    disp = targetPosition - myBehavior.transform.position;
                    dist = disp.magnitude;
                    // Close but not there yet: if the last step moved away from the target,
                    // distance is measured from the line of that step instead, so skimming past
                    // within 0.02 counts as arrival.
                    if(dist < 0.5f && dist > 0.02f)//closing in and not reached yet
                    {
                        Vector3 travelDir = (myBehavior.transform.position - lastPos).normalized;
                        if (Vector3.Dot(disp, travelDir) < 0)//Gone past the point that we're trying to reach
                        {
                            // Closest point to the target on the line through lastPos along
                            // travelDir.
                            Vector3 closestPoint = lastPos + travelDir * Vector3.Dot(travelDir, targetPosition - lastPos);
                            dist = (closestPoint - targetPosition).magnitude;
                        }
                    }

                    if (target.leash && PlayerSpawning.SpawnSucceeded && FlyingPetBrain.pet.flyTo.enabled)
                    {
                        if ((target.transform.position - VRModeManager.instance.ActiveConfig.head.position).Flatten(0).sqrMagnitude > target.flightLeashDist * target.flightLeashDist)
                        {
                            FlyingPetBrain.pet.RequestCircleOver(VRModeManager.instance.ActiveConfig.head.position);
                        }
                    }
                }

            } while (dist > 0.02f && target != null && target.landAt && myBehavior.nextManeuverTarget == null);
            //Aftermath

            if (target == null || !target.landAt)
            {
                // Target lost or no longer landable: go idle and replan.
                myMachine.SetState(FlyManeuverStates.Wait);
                myBehavior.StartNextManeuver();
            }
            else if (myBehavior.nextManeuverTarget != null)//fly out or next thing?
            {
                // A new command interrupts the landing.
                myMachine.SetState(FlyManeuverStates.Wait);
                myBehavior.StartNextManeuver();
            }
            else
            {
                // Arrived: physics is frozen and the landing finished, and the OnLanded handler
                // enters Landed.
                myBehavior.body.isKinematic = true;
                myBehavior.FinishLanding(target);
            }

            yield break;
        }
    }

    /// <summary>
    /// Perched: the body is kinematic while here, and leaving for any state but TakeOff launches
    /// it.
    /// </summary>
    private class LandedState : OLBehaviorState<FlyManeuverStates, PhysicsFlyManeuvers>
    {
        public LandedState(FlyManeuverStates state, PhysicsFlyManeuvers behavior) : base(state, behavior)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            // Kinematic so the body stays put at the landing pose.
            myBehavior.body.isKinematic = true;
            myBehavior.startingVelocity = Vector3.zero;
        }

        public override void OnStateExit(FlyManeuverStates nextState)
        {
            base.OnStateExit(nextState);
            if(nextState == FlyManeuverStates.TakeOff)
            {
                return;
            }

            myBehavior.body.isKinematic = false;
            // A launch velocity with squared magnitude under 0.2 becomes a hop with jumpSpeed
            // added upward. Example: zero gives (0, jumpSpeed, 0).
            if(myBehavior.startingVelocity.sqrMagnitude < 0.2f)
            {
                myBehavior.startingVelocity.y += myBehavior.stats.jumpSpeed;
            }

            // Recorded for effort as (current velocity minus launch velocity) per fixed step.
            Vector3 launchAccel = myBehavior.body.velocity - myBehavior.startingVelocity;

            // ForceMode.Impulse divides by mass, so the velocity change equals startingVelocity
            // only for a mass of 1.
            myBehavior.body.AddForce(myBehavior.startingVelocity, ForceMode.Impulse);

            myBehavior.AddAcceleration(launchAccel / Time.fixedDeltaTime, false);
        }
    }

    /// <summary>
    /// Waits takeOffTime while kinematic, then finishes takeoff and replans. Its target stays
    /// queued, so StartNextManeuver can use it. Exiting to anything but Landed launches the body
    /// the same way LandedState's exit does.
    /// </summary>
    private class TakeOffState : OLBehaviorState<FlyManeuverStates, PhysicsFlyManeuvers>
    {
        SimpleTimer takeOffTimer;

        public FlyToTarget target
        {
            get;
            private set;
        }

        public TakeOffState(FlyManeuverStates state, PhysicsFlyManeuvers behavior) : base(state, behavior)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            target = myBehavior.nextManeuverTarget;
            myBehavior.body.isKinematic = true;//When starting nav seem to launch in air
            myBehavior.startingVelocity = Vector3.zero;
            // The timer starts after the launch velocity is cleared; SetHandLaunch can end this
            // state early.
            takeOffTimer.Set(myBehavior.stats.takeOffTime);

            myBehavior.PreTakeoff();
        }

        public override void OnFixedTick()
        {
            base.OnFixedTick();

            // FinishTakeoff clears landed first, so StartNextManeuver skips the takeoff branch and
            // picks a flight state.
            if(takeOffTimer.finished)
            {
                myBehavior.FinishTakeoff();
                myBehavior.StartNextManeuver();
            }
        }

        public override void OnStateExit(FlyManeuverStates nextState)
        {
            base.OnStateExit(nextState);
            // Going back to Landed keeps the body kinematic with no launch.
            if(nextState == FlyManeuverStates.Landed)
            {
                return;
            }

            myBehavior.body.isKinematic = false;//When starting nav seem to launch in air
            
            if (myBehavior.startingVelocity.sqrMagnitude < 0.2f)
            {
                myBehavior.startingVelocity.y += myBehavior.stats.jumpSpeed;
            }

            Vector3 launchAccel = myBehavior.body.velocity - myBehavior.startingVelocity;//have to compensate

            myBehavior.body.AddForce(myBehavior.startingVelocity, ForceMode.Impulse);

            myBehavior.AddAcceleration(launchAccel / Time.fixedDeltaTime, false);
        }
    }

    /// <summary>
    /// Controlled fall: levels the heading, bleeds forward speed and softens the descent. Once
    /// vertical speed stays near zero for 0.5 s, it lands on the spot.
    /// </summary>
    private class FallingState : OLBehaviorState<FlyManeuverStates, PhysicsFlyManeuvers>
    {
        SimpleTimer vertVelTimer;

        public FallingState(FlyManeuverStates state, PhysicsFlyManeuvers behavior) : base(state, behavior)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            // Drops any queued command. ManeuverTo does not start a new maneuver from this state,
            // since it does that only from Wait or Landed.
            myBehavior.nextManeuverTarget = null;
            vertVelTimer.Clear();
        }

        public override void OnFixedTick()
        {
            base.OnFixedTick();
            // Turning toward a point straight ahead keeps the heading but levels pitch and roll.
            myBehavior.TurnTowardsPoint(myBehavior.transform.forward + myBehavior.body.position);
            // Brakes forward speed toward zero with a tenth of the normal limits.
            myBehavior.AccelToSpeed(0f, 0.1f);

            //cancel a bit of gravity
            Vector3 vel = myBehavior.body.velocity;
            // When falling faster than minDesiredVerticalRate, 105 percent of gravity is applied
            // upward, so the descent slows gently.
            if (vel.y < myBehavior.stats.minDesiredVerticalRate)
            {
                myBehavior.body.AddForce(-Physics.gravity * 1.05f, ForceMode.Acceleration);
            }

            // Vertical speed under 0.01 (squared under 0.0001) held for 0.5 s triggers the landing
            // at the body's position. A fresh vertical movement clears the timer.
            if (vertVelTimer.SetAndFinished)
            {
                myBehavior.fallLandingtarget.transform.position = myBehavior.body.position;
                FlyingPetBrain.pet.ForceLandImmediate(myBehavior.fallLandingtarget);//Land on the floor remotely
            }
            else if(!vertVelTimer.IsSet && vel.y * vel.y < 0.0001f)
            {
                // Started once, when vertical speed first drops near zero.
                vertVelTimer.Set(0.5f);//some weird stuff possible where the rigidbody gets stuck, so let's use a timer instead of sqrt
            }
            else if(vertVelTimer.IsSet && vel.y * vel.y > 0.0001f)
            {
                vertVelTimer.Clear();
            }
        }

        public override void OnStateExit(FlyManeuverStates nextState)
        {
            base.OnStateExit(nextState);
            // Same launch as LandedState's exit, skipped when going to Landed.
            if (nextState == FlyManeuverStates.Landed)
            {
                return;
            }

            myBehavior.body.isKinematic = false;
            if (myBehavior.startingVelocity.sqrMagnitude < 0.2f)
            {
                myBehavior.startingVelocity.y += myBehavior.stats.jumpSpeed;
            }

            Vector3 launchAccel = myBehavior.body.velocity - myBehavior.startingVelocity;

            myBehavior.body.AddForce(myBehavior.startingVelocity, ForceMode.Impulse);
            myBehavior.AddAcceleration(launchAccel / Time.fixedDeltaTime, false);
        }
    }
}
