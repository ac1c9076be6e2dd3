/*
 * Controls a ground prey creature that wanders, flees from the player's head or the flying pet,
 * hides at hiding spots and can be caught by the pet. The behaviour runs as one state machine
 * whose nested state classes read the outer creature's tuning fields and move it between states;
 * the wander state runs its own small sub-machine. The fleeFrom field passes the threat from the
 * detecting state to the flee state. The whip-target list, map icon and pet attack target are
 * turned off when the creature hides and back on when it stops hiding. The same list and the
 * owning spawner are kept in step through pooling, defeat and respawn.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.AI;
using ExtensionMethods;

public class GroundEnemyPrey : GroundEnemyBase
{
    [SerializeField] protected float playerDetectionRadius;
    [SerializeField, Tooltip("Runs at least this far from player when it sees player")] protected float playerFleeDistance;

    [SerializeField] protected float hideMinTime;
    [SerializeField] protected float hideMaxTime;

    [SerializeField] protected float wanderPauseMinTime;
    [SerializeField] protected float wanderPauseMaxTime;

    [SerializeField] protected float wanderSpeed;
    [SerializeField] protected float fleeSpeed;

    [SerializeField] protected float minWanderDistance;
    [SerializeField] protected float maxWanderDistance;

    [SerializeField, Tooltip("Don't use if player is this close to it")] protected float minHidingSpotPlayerDistance;
    [SerializeField] protected float hidingSpotCheckRange;
    [SerializeField] protected float leaveHidingSpotPlayerRange;

    [SerializeField] protected PooledPrefab hideEffectPrefab;
    [SerializeField] protected PooledPrefab unhideEffectPrefab;
    
    [SerializeField] protected float birdLinkupTime;
    [SerializeField] protected float disappearTime;
    [SerializeField] protected GameObject spawnAfterLinkup;
    [SerializeField] protected PooledPrefab disappearEffectPrefab;
    [SerializeField, MasterAudioProperty] protected string disappearSound;

    [SerializeField] protected float minBirdDetectionRange;
    [SerializeField] protected float maxBirdDetectionRange;
    [SerializeField] protected float maxBirdDetectionSunAngle;

    [SerializeField] protected PooledPrefab whipImpactEffectPrefab;
    [SerializeField] protected bool whipImpactStuns;
    [SerializeField] protected string birdLinkupTrigger;
    [SerializeField] protected bool canRespawn;
    [SerializeField] protected bool whipNoAutoBreak;

    public bool isHidden { get; private set; }

    /// <summary>
    /// Threat the flee state runs from. Detection code sets it before switching to PREY_FLEE; if it
    /// is null, the flee state uses the player's head.
    /// </summary>
    private Transform fleeFrom;

    /// <summary>
    /// Spawner that last placed this creature through OnRespawnSetPosition; it is told when the
    /// creature returns to the pool or is defeated with respawn enabled.
    /// </summary>
    protected PreySpawner mySpawner;

    protected PetAttackTarget petAttackTarget;

    /// <summary>
    /// Instances that are not pooled join the whip-target list here, once. Pooled instances join in
    /// OnTakeFromPool instead.
    /// </summary>
    protected new void Awake()
    {
        base.Awake();

        if (thisPooledPrefab == null)
        {
            PlayerToolWhip.AddWhipTarget(this);
        }

        petAttackTarget = GetComponent<PetAttackTarget>();
    }
    
    /// <summary>
    /// Removal is skipped while in PREY_HIDE, matching the registration checks on the pool paths.
    /// </summary>
    protected void OnDestroy()
    {
        if (stateMachine.state != GroundEnemyState.PREY_HIDE)
        {
            PlayerToolWhip.RemoveWhipTarget(this);
        }
    }

    protected override void OnTakeFromPool()
    {
        base.OnTakeFromPool();

        // Clearing the linkup target lets a reused instance be caught by the pet again;
        // HandlePetAttack only starts a linkup while this is null.
        linkupTarget = null;

        if (stateMachine.state != GroundEnemyState.PREY_HIDE)
        {
            PlayerToolWhip.AddWhipTarget(this);
        }
        
        stateMachine.SetState(GroundEnemyState.PREY_WANDER);
    }

    protected override void OnReturnToPool()
    {
        base.OnReturnToPool();

        if (stateMachine.state != GroundEnemyState.PREY_HIDE)
        {
            PlayerToolWhip.RemoveWhipTarget(this);
        }

        if (mySpawner != null)
        {
            mySpawner.TargetReturnedToPool(thisPooledPrefab);
        }
    }

    /// <summary>
    /// Builds the state set: wait, hide, wander, flee, bird linkup and stun. The hide state is
    /// created first because the flee state needs a reference to it to start hiding. The machine
    /// starts in PREY_WANDER.
    /// </summary>
    protected override void SetupStateMachine()
    {
        stateMachine = new OLStateMachine<GroundEnemyState>(20);

        stateMachine.AddState(new WaitState());

        var hideState = new PreyHide(this);
        stateMachine.AddState(hideState);

        stateMachine.AddState(new PreyWander(this));
        stateMachine.AddState(new PreyFlee(this, hideState));
        stateMachine.AddState(new PreyBirdLinkup(this));
        stateMachine.AddState(new StunState(this, true));

        stateMachine.Startup(GroundEnemyState.PREY_WANDER);
    }

    /// <summary>
    /// Only whips configured to stun without auto-break hold the creature until release, so only
    /// that combination clears the stun here, and only while the creature is not defeated.
    /// </summary>
    public override void Release()
    {
        if (whipNoAutoBreak && whipImpactStuns)
        {
            if (!this.damageable.defeated)
            {
                this.damageable.UnStun();
            }
        }
    }

    /// <summary>
    /// The base impact runs only when auto-break is allowed. A stunning whip stuns for 3600 when
    /// auto-break is off and 0 otherwise. A non-stunning whip makes the creature flee from the
    /// player's head, but the state only changes if it is wandering.
    /// </summary>
    public override void DoImpact(PlayerToolWhip whip)
    {
        if (!whipNoAutoBreak)
        {
            base.DoImpact(whip);
        }

        if (whipImpactEffectPrefab != null)
        {
            PooledPrefab instance = PrefabPools.instance.GetInstance(whipImpactEffectPrefab);
            instance.transform.position = transform.position;
            instance.transform.rotation = transform.rotation;
        }

        if (whipImpactStuns)
        {
            damageable.Stun(whipNoAutoBreak ? 3600 : 0);
        }
        else
        {
            fleeFrom = VRModeManager.instance.ActiveConfig.head;

            if (stateMachine.state == GroundEnemyState.PREY_WANDER)
            {
                stateMachine.SetState(GroundEnemyState.PREY_FLEE);
            }

            // No whipped animation while hiding or defeated.
            if (stateMachine.state != GroundEnemyState.PREY_HIDE && !this.damageable.defeated)
                animator.SetTrigger("whipped");
        }
    }

    public override bool BirdCanAttack()
    {
        return !isHidden && !this.damageable.defeated;
    }

    public override PlayerToolMelee.MeleeHitSound GetMeleeHitSound()
    {
        return PlayerToolMelee.MeleeHitSound.ORGANIC;
    }

    /// <summary>
    /// Rejoins the whip-target list, which OnDefeated left.
    /// </summary>
    public void Respawning()
    {
        PlayerToolWhip.AddWhipTarget(this);
    }

    /// <summary>
    /// After the base handling, the creature leaves the whip list. With respawn enabled and a
    /// pooled prefab, the prefab is queued for respawn and the spawner is told its target is gone.
    /// </summary>
    protected override void OnDefeated(Damageable dam)
    {
        base.OnDefeated(dam);

        PlayerToolWhip.RemoveWhipTarget(this);

        if (canRespawn && thisPooledPrefab != null)
        {
            PreySpawnManager.instance.AddRespawn(thisPooledPrefab.MyPrefab);

            if (mySpawner != null)
            {
                mySpawner.TargetReturnedToPool(thisPooledPrefab);
            }
        }
    }

    /// <summary>
    /// Stops motion and the speed animation before the stun state. The agent is only stopped when
    /// it is on a NavMesh, because that property can only be set there.
    /// </summary>
    protected override void Damageable_OnStunned(Damageable obj)
    {
        animator.SetFloat("speed", 0f);

        if (navAgent.isOnNavMesh)
        {
            navAgent.isStopped = true;
        }

        RequestState(GroundEnemyState.STUN);
    }

    /// <summary>
    /// Once a stun ends, the creature always flees rather than going back to what it was doing
    /// before.
    /// </summary>
    protected override void Damageable_OnEndStunned(Damageable obj)
    {
        navAgent.isStopped = false;
        RequestState(GroundEnemyState.PREY_FLEE);
    }

    /// <summary>
    /// Called when a spawner places the creature. Turning an enabled agent off and on makes it
    /// rebind to the NavMesh at the new position; an agent that is disabled, such as a hidden
    /// creature's, is left alone.
    /// </summary>
    public void OnRespawnSetPosition(PreySpawner spawner)
    {
        mySpawner = spawner;

        if (navAgent.enabled)
        {
            navAgent.enabled = false;
            navAgent.enabled = true;
        }
    }

    /// <summary>
    /// Wander behaviour. Each tick it first checks for the player and then for the pet, and only if
    /// neither is close does it tick its sub-machine, which switches between walking to a random
    /// point and pausing.
    /// </summary>
    protected class PreyWander : OLBehaviorState<GroundEnemyState, GroundEnemyPrey>
    {
        private enum WanderStates
        {
            WANDERING,
            WAITING,
            NONE
        }

        /// <summary>
        /// Picks a random point and walks to it. A rejected or unreachable point makes it pick
        /// again on a later tick.
        /// </summary>
        private class WanderState : OLBehaviorState<WanderStates, GroundEnemyPrey>
        {
            private bool destinationSet;

            public WanderState(GroundEnemyPrey behavior) : base(WanderStates.WANDERING, behavior)
            {
            }

            public override void OnStateEnter()
            {
                base.OnStateEnter();
                destinationSet = false;
            }

            public override void OnTick()
            {
                base.OnTick();

                NavMeshAgent agent = myBehavior.navAgent;
                Vector3 playerPos = VRModeManager.instance.ActiveConfig.head.position;

                // The target is minWanderDistance to maxWanderDistance away in a random horizontal
                // direction. A target within the player detection radius, measured on the flat, is
                // dropped and retried next tick, so the creature does not wander toward the
                // player.
                if (!destinationSet)
                {
                    float dist = Random.Range(myBehavior.minWanderDistance, myBehavior.maxWanderDistance);
                    Quaternion rot = Quaternion.Euler(0, Random.Range(0.0f, 360.0f), 0);
                    Vector3 targetPos = myBehavior.transform.position + rot * Vector3.forward * dist;

                    if ((targetPos - playerPos).Flatten().sqrMagnitude < myBehavior.playerDetectionRadius * myBehavior.playerDetectionRadius)
                    {
                        return;
                    }

                    agent.SetDestination(targetPos);
                    destinationSet = true;
                }
                else
                {
                    // A complete path counts as arrived once remainingDistance drops below the
                    // stopping distance. A partial path counts as arrived by the agent's own
                    // distance to the requested destination.
                    if (agent.pathStatus == NavMeshPathStatus.PathComplete && agent.remainingDistance < agent.stoppingDistance)
                    {
                        myMachine.SetState(WanderStates.WAITING);
                    }
                    else if (agent.pathStatus == NavMeshPathStatus.PathPartial)
                    {
                        if ((myBehavior.transform.position - agent.destination).sqrMagnitude < agent.stoppingDistance)
                        {
                            myMachine.SetState(WanderStates.WAITING);
                        }
                    }
                    else if (agent.pathStatus == NavMeshPathStatus.PathInvalid)
                    {
                        // An invalid path is only acted on once no path is pending. Clearing
                        // destinationSet makes the next tick choose a new point.
                        if (!agent.pathPending)
                        {
                            destinationSet = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pauses for a random time between the two wander pause settings, then goes back to
        /// walking.
        /// </summary>
        private class WaitingState : OLBehaviorState<WanderStates, GroundEnemyPrey>
        {
            private SimpleTimer timer;

            public WaitingState(GroundEnemyPrey behavior) : base(WanderStates.WAITING, behavior)
            {
            }

            public override void OnStateEnter()
            {
                base.OnStateEnter();
                timer.Set(Random.Range(myBehavior.wanderPauseMinTime, myBehavior.wanderPauseMaxTime));
            }

            public override void OnTick()
            {
                base.OnTick();

                if (timer.finished)
                {
                    myMachine.SetState(WanderStates.WANDERING);
                }
            }
        }

        /// <summary>
        /// Idle sub-state that holds the sub-machine while the creature is in another top-level
        /// state.
        /// </summary>
        private class NoneState : OLState<WanderStates>
        {
            public NoneState() : base(WanderStates.NONE)
            {
            }
        }

        private OLStateMachine<WanderStates> wanderStateMachine;
        /// <summary>
        /// State entered on spotting the player. It defaults to flee and can be changed through the
        /// two-argument constructor.
        /// </summary>
        private GroundEnemyState playerDetectionState = GroundEnemyState.PREY_FLEE;

        public PreyWander(GroundEnemyPrey behavior, GroundEnemyState playerDetectionState) : base(GroundEnemyState.PREY_WANDER, behavior)
        {
            wanderStateMachine = new OLStateMachine<WanderStates>(3);
            wanderStateMachine.AddState(new WanderState(myBehavior));
            wanderStateMachine.AddState(new WaitingState(myBehavior));
            wanderStateMachine.AddState(new NoneState());

            this.playerDetectionState = playerDetectionState;
        }

        public PreyWander(GroundEnemyPrey behavior) : base(GroundEnemyState.PREY_WANDER, behavior)
        {
            wanderStateMachine = new OLStateMachine<WanderStates>(3);
            wanderStateMachine.AddState(new WanderState(myBehavior));
            wanderStateMachine.AddState(new WaitingState(myBehavior));
            wanderStateMachine.AddState(new NoneState());
        }

        /// <summary>
        /// Sets the walking speed and restarts the sub-machine at the walking state, so every entry
        /// starts by choosing a fresh destination.
        /// </summary>
        public override void OnStateEnter()
        {
            base.OnStateEnter();

            myBehavior.navAgent.speed = myBehavior.wanderSpeed;
            wanderStateMachine.SetState(WanderStates.WANDERING);
        }

        public override void OnTick()
        {
            base.OnTick();

            // Player check uses the full 3D distance to the head, unlike the flattened target
            // check above.
            Vector3 playerPos = VRModeManager.instance.ActiveConfig.head.position;
            if ((myBehavior.transform.position - playerPos).sqrMagnitude < myBehavior.playerDetectionRadius * myBehavior.playerDetectionRadius)
            {
                myBehavior.fleeFrom = VRModeManager.instance.ActiveConfig.head;
                myBehavior.stateMachine.SetState(playerDetectionState);
                return;
            }

            // The pet detection range is a lerp between the min and max ranges by the angle
            // between the main light's forward and the vector from pet to prey, divided by
            // maxBirdDetectionSunAngle (clamped by Lerp). For example, with min 2, max 10, max
            // angle 90 and an angle of 45, t is 0.5 and the range is 6.
            if (MainLight.instance != null)
            {
                Vector3 birdPosDelta = myBehavior.transform.position - FlyingPetBrain.pet.transform.position;

                float birdAngle = Vector3.Angle(MainLight.instance.transform.forward, birdPosDelta);
                float checkRange = Mathf.Lerp(myBehavior.minBirdDetectionRange, myBehavior.maxBirdDetectionRange, birdAngle / myBehavior.maxBirdDetectionSunAngle);

                if (birdPosDelta.sqrMagnitude < checkRange * checkRange)
                {
                    myBehavior.fleeFrom = FlyingPetBrain.pet.transform;
                    myBehavior.stateMachine.SetState(GroundEnemyState.PREY_FLEE);
                    return;
                }
            }

            wanderStateMachine.Tick();
        }

        /// <summary>
        /// Parks the sub-machine so its states do not carry over into the next top-level state.
        /// </summary>
        public override void OnStateExit(GroundEnemyState nextState)
        {
            wanderStateMachine.SetState(WanderStates.NONE);
        }
    }

    /// <summary>
    /// Flee behaviour. It runs directly away from the threat, trying several angle offsets over
    /// time, and takes any good hiding spot it finds along the way.
    /// </summary>
    protected class PreyFlee : OLBehaviorState<GroundEnemyState, GroundEnemyPrey>
    {
        /// <summary>
        /// Offsets in degrees from the straight-away direction, tried in this order, each with up
        /// to 5 degrees of random jitter.
        /// </summary>
        private float[] anglesToTry = new float[] {0, -45, 45, -90, 90};
        /// <summary>
        /// Index into anglesToTry. -1 means the next repath starts again at the straight-away
        /// direction.
        /// </summary>
        private int lastAngle;
        private bool pathSet;
        private SimpleTimer repathTimer;
        private PreyHide hideState;

        public PreyFlee(GroundEnemyPrey behavior, PreyHide hideState) : base(GroundEnemyState.PREY_FLEE, behavior)
        {
            this.hideState = hideState;
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();

            lastAngle = -1;
            pathSet = false;

            myBehavior.navAgent.speed = myBehavior.fleeSpeed;
        }

        public override void OnTick()
        {
            base.OnTick();

            // A new run direction is chosen when no path is set or the 0.75 to 1.5 second repath
            // timer runs out. After all five angles the index wraps to -1 and the state looks once
            // for the nearest hiding spot that satisfies the player-distance setting; if none is
            // found, the next repath starts again at angle 0.
            if (!pathSet || repathTimer.finished)
            {
                lastAngle++;
                if (lastAngle >= anglesToTry.Length)
                {
                    lastAngle = -1;

                    if (hideState != null)
                    {
                        var hidingSpot = PreyHidingSpot.FindMinimumDist(myBehavior.transform.position, myBehavior.minHidingSpotPlayerDistance);
                        if (hidingSpot != null)
                        {
                            hideState.Hide(hidingSpot);
                        }
                    }
                }
                else
                {
                    // The run target is playerFleeDistance along the rotated away direction. For
                    // example, with a distance of 8 and angle -45, the target is 8 units out at 45
                    // degrees to one side of straight away.
                    Vector3 targetPos = myBehavior.fleeFrom != null ? myBehavior.fleeFrom.position : VRModeManager.instance.ActiveConfig.head.position;

                    Vector3 dir = (myBehavior.transform.position - targetPos).Flatten().normalized;

                    Quaternion rot = Quaternion.Euler(0, anglesToTry[lastAngle] + Random.Range(-5f, 5f), 0);
                    Vector3 runDir = rot * dir;

                    Vector3 runTo = myBehavior.transform.position + runDir * myBehavior.playerFleeDistance;

                    myBehavior.navAgent.SetDestination(runTo);

                    pathSet = true;

                    repathTimer.Set(Random.Range(0.75f, 1.5f));
                }
            }
            else
            {
                // While running, it looks up a hiding spot every tick and goes to it as soon as
                // that spot scores within hidingSpotCheckRange.
                if (hideState != null)
                {
                    var nextSpot = PreyHidingSpot.FindMinimumDist(myBehavior.transform.position, myBehavior.minHidingSpotPlayerDistance);
                    if (nextSpot != null && HideDistSq(nextSpot) < myBehavior.hidingSpotCheckRange * myBehavior.hidingSpotCheckRange)
                    {
                        hideState.Hide(nextSpot);
                    }
                }

                // If the computed path ends inside the player detection radius, the path is
                // dropped so the next tick tries the next angle.
                if (!myBehavior.navAgent.pathPending)
                {
                    if ((myBehavior.navAgent.pathEndPosition - VRModeManager.instance.ActiveConfig.head.position).sqrMagnitude < myBehavior.playerDetectionRadius * myBehavior.playerDetectionRadius)
                    {
                        pathSet = false;
                    }
                }
            }
        }

        /// <summary>
        /// Squared distance from the creature to the spot. A spot whose flattened distance to the
        /// player is under minHidingSpotPlayerDistance gets 100000 added, which puts it beyond any
        /// check range under about 316 units.
        /// </summary>
        private float HideDistSq(PreyHidingSpot nextSpot)
        {
            float sq = (myBehavior.transform.position - nextSpot.transform.position).sqrMagnitude;
            if ((nextSpot.transform.position - VRModeManager.instance.ActiveConfig.head.position).Flatten().sqrMagnitude < myBehavior.minHidingSpotPlayerDistance * myBehavior.minHidingSpotPlayerDistance)
            {
                return sq + 100000f;
            }
            return sq;
        }
    }

    /// <summary>
    /// Hide behaviour. It runs to a chosen spot, then hides there for a random time, and comes out
    /// early if the player gets close.
    /// </summary>
    protected class PreyHide : OLBehaviorState<GroundEnemyState, GroundEnemyPrey>
    {
        private PreyHidingSpot hideSpot;

        private SimpleTimer hideTimer;

        public PreyHide(GroundEnemyPrey behavior) : base(GroundEnemyState.PREY_HIDE, behavior)
        {
        }

        /// <summary>
        /// The way into this state. The spot has to be stored before the state change, because
        /// OnStateEnter reads it.
        /// </summary>
        public void Hide(PreyHidingSpot spot)
        {
            this.hideSpot = spot;
            this.myMachine.SetState(GroundEnemyState.PREY_HIDE);
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();

            myBehavior.navAgent.speed = myBehavior.fleeSpeed;

            myBehavior.navAgent.SetDestination(hideSpot.transform.position);
        }

        public override void OnTick()
        {
            base.OnTick();

            // Hiding starts only once, on first reaching the spot's hideRadius measured on the
            // flat. From then on the creature drops off the whip list, its agent and map icon are
            // off, and the pet cannot target it.
            if ((myBehavior.transform.position - hideSpot.transform.position).Flatten().sqrMagnitude < hideSpot.hideRadius * hideSpot.hideRadius && !myBehavior.isHidden)
            {
                hideTimer.Set(Random.Range(myBehavior.hideMinTime, myBehavior.hideMaxTime));
                myBehavior.isHidden = true;
                
                myBehavior.animator.SetTrigger("hide");
                PlayerToolWhip.RemoveWhipTarget(myBehavior);
                myBehavior.navAgent.enabled = false;

                if (myBehavior.hideEffectPrefab != null)
                {
                    // The hide effect is parented to the hiding spot and zeroed locally, so it
                    // sits at the spot's origin.
                    Transform targetTransform = hideSpot != null ? hideSpot.transform : myBehavior.transform;
                    PooledPrefab instance = PrefabPools.instance.GetInstance(myBehavior.hideEffectPrefab, targetTransform);
                    instance.transform.localPosition = Vector3.zero;
                    instance.transform.localRotation = Quaternion.identity;
                }

                if (myBehavior.mapIcon != null)
                {
                    myBehavior.mapIcon.SetActive(false);
                }

                if (myBehavior.petAttackTarget != null)
                {
                    myBehavior.petAttackTarget.enabled = false;
                }
            }

            // The player check runs whether or not the creature has reached the spot. Getting
            // within leaveHidingSpotPlayerRange sends it to flee from the player's head.
            Vector3 playerPos = VRModeManager.instance.ActiveConfig.head.position;
            if ((myBehavior.transform.position - playerPos).Flatten().sqrMagnitude < myBehavior.leaveHidingSpotPlayerRange * myBehavior.leaveHidingSpotPlayerRange)
            {
                myBehavior.fleeFrom = VRModeManager.instance.ActiveConfig.head;
                myBehavior.stateMachine.SetState(GroundEnemyState.PREY_FLEE);
                return;
            }

            // Returns to wandering only when actually hidden; a creature still on its way to the
            // spot has no hide timer running.
            if (myBehavior.isHidden && hideTimer.finished)
            {
                myBehavior.stateMachine.SetState(GroundEnemyState.PREY_WANDER);
            }
        }
        
        /// <summary>
        /// Undoes everything hiding turned off, but only if the creature actually hid, so leaving
        /// before reaching the spot changes nothing.
        /// </summary>
        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);

            hideSpot = null;

            if (myBehavior.isHidden)
            {
                myBehavior.isHidden = false;

                myBehavior.animator.SetTrigger("unhide");
                PlayerToolWhip.AddWhipTarget(myBehavior);
                myBehavior.navAgent.enabled = true;

                if (myBehavior.unhideEffectPrefab != null)
                {
                    PooledPrefab instance = PrefabPools.instance.GetInstance(myBehavior.unhideEffectPrefab);
                    instance.transform.position = myBehavior.transform.position;
                    instance.transform.rotation = myBehavior.transform.rotation;
                }

                if (myBehavior.mapIcon != null)
                {
                    myBehavior.mapIcon.SetActive(true);
                }

                if (myBehavior.petAttackTarget != null)
                {
                    myBehavior.petAttackTarget.enabled = true;
                }
            }

        }
    }

    /// <summary>
    /// A pet attack on a hidden creature does nothing beyond the base handling. Otherwise only the
    /// first attack, while no linkup target is set, starts a linkup. That attack forces the pet to
    /// land on the target for birdLinkupTime, plays the matching trigger on both, and records the
    /// target so later attacks are ignored.
    /// </summary>
    public override void HandlePetAttack(System.Collections.Generic.KeyValuePair<Vector3, Vector3> impulse, FlyToTarget landTarget)
    {
        base.HandlePetAttack(impulse, landTarget);
        
        if (isHidden)
        {
            return;
        }

        if (linkupTarget == null)
        {
            RequestState(GroundEnemyState.BIRDLINKUP);

            FlyingPetBrain.pet.ForceLandImmediate(landTarget, birdLinkupTrigger, birdLinkupTime);

            animator.SetTrigger(birdLinkupTrigger);
            linkupTarget = landTarget;
        }
    }

    /// <summary>
    /// Capture sequence after the pet lands. The spawned object is created just before the linkup
    /// ends, then the creature fades out and is destroyed when the state exits.
    /// </summary>
    protected class PreyBirdLinkup : OLBehaviorState<GroundEnemyState, GroundEnemyPrey>
    {
        private SimpleTimer linkupTimer;
        private SimpleTimer disappearTimer;
        private SimpleTimer spawnThingTimer;
        private bool spawnedLinkup;
        private SimpleTimer stopHuntMusicTimer;

        public PreyBirdLinkup(GroundEnemyPrey behavior) : base(GroundEnemyState.BIRDLINKUP, behavior)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();

            // Collisions between the creature and the pet are ignored for the duration of the
            // linkup and turned back on in OnStateExit.
            Physics.IgnoreCollision(myBehavior.GetComponent<Collider>(), FlyingPetBrain.pet.GetComponent<Collider>());

            linkupTimer.Set(myBehavior.birdLinkupTime);
            // Spawns 0.1 seconds before the linkup timer ends, so the object exists before the pet
            // leaves.
            spawnThingTimer.Set(myBehavior.birdLinkupTime - 0.1f);

            disappearTimer.Clear();

            myBehavior.navAgent.isStopped = true;

            // With no spawnAfterLinkup prefab assigned, the spawn counts as already done and never
            // happens.
            spawnedLinkup = !myBehavior.spawnAfterLinkup;

            stopHuntMusicTimer.Set(myBehavior.birdLinkupTime);
        }

        public override void OnTick()
        {
            base.OnTick();

            if (!spawnedLinkup && spawnThingTimer.finished)
            {
                SpawnLinkup();
            }

            // The disappear countdown only runs while the pet is not landed on the linkup target.
            // It is set once after the linkup time, and when it ends the state switches to WAIT,
            // whose exit runs the cleanup below.
            if (myBehavior.linkupTarget == null || FlyingPetBrain.pet.LandedAt != myBehavior.linkupTarget.transform)
            {
                if (linkupTimer.finished && !disappearTimer.IsSet)
                {
                    disappearTimer.Set(myBehavior.disappearTime);
                }

                if (linkupTimer.finished && disappearTimer.finished)
                {
                    myMachine.SetState(GroundEnemyState.WAIT);
                }
            }

            // Runs once, at the end of the linkup time: the timer is cleared straight away, and
            // hunting music stops only if the pet is landed at that moment.
            if (stopHuntMusicTimer.SetAndFinished)
            {
                stopHuntMusicTimer.Clear();
                if (FlyingPetBrain.pet.Landed)
                {
                    MusicManager.SetHunting(false);
                }
            }
        }

        /// <summary>
        /// Leaving this state always ends the creature. It plays the disappear effect and sound,
        /// spawns the object if that has not happened yet, and then destroys itself through the
        /// destroyer.
        /// </summary>
        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);

            Physics.IgnoreCollision(myBehavior.GetComponent<Collider>(), FlyingPetBrain.pet.GetComponent<Collider>(), false);

            if (myBehavior.disappearEffectPrefab != null)
            {
                PooledPrefab instance = PrefabPools.instance.GetInstance(myBehavior.disappearEffectPrefab);
                instance.transform.position = myBehavior.transform.position;
                instance.transform.rotation = myBehavior.transform.rotation;
            }

            if (!string.IsNullOrEmpty(myBehavior.disappearSound))
            {
                MasterAudio.PlaySound3DAtVector3AndForget(myBehavior.disappearSound, myBehavior.transform.position);
            }

            if (!spawnedLinkup)
            {
                SpawnLinkup();
            }
            
            myBehavior.destroyer.DestroyGameobject();
        }

        /// <summary>
        /// The spawned object takes the creature's pose and is parented to its root with world
        /// position kept. If the pet is going to or locked onto a hand target, a pickupable object
        /// is handed over at once; otherwise it is stored for the pet to pick up when it takes off.
        /// </summary>
        private void SpawnLinkup()
        {
            spawnedLinkup = true;

            GameObject spawned = Object.Instantiate(myBehavior.spawnAfterLinkup, myBehavior.transform.position, myBehavior.transform.rotation);
            spawned.transform.SetParent(myBehavior.transform.root, true);

            bool handVariationExists = FlyingPetBrain.pet.savedLockoutTarget != null && FlyingPetBrain.pet.savedLockoutTarget is FlyToTargetHand ||
                                       FlyingPetBrain.pet.flyTo.target != null && (FlyingPetBrain.pet.flyTo.target is FlyToTargetHand || FlyingPetBrain.pet.flyTo.target.GetComponent<HandPrelandTarget>() != null);

            if (handVariationExists)
            {
                var pickuppable = spawned.GetComponent<BirdPickupableObject>();
                if (pickuppable != null)
                {
                    FlyingPetBrain.pet.FinishPickup(pickuppable);
                }
            }
            else
            {
                var pickuppable = spawned.GetComponent<BirdPickupableObject>();
                if (pickuppable != null)
                {
                    FlyingPetBrain.pet.takeoffPickupObject = pickuppable;
                }
            }
        }
    }
}
