/*
 * Drives a shock-armoured sentry enemy that patrols a route, builds up a detection value from
 * line-of-sight and proximity checks, then approaches and grabs the player. Scene-placed and
 * pooled instances differ throughout: only scene-placed ones load and save their defeated state
 * and react to being disabled and re-enabled, while pooled ones start in LURK, are reset in
 * OnTakeFromPool and despawn on a timer after defeat. Each frame Update turns the upper body and
 * feeds leg-facing animator parameters according to facingMode, which the nested states set
 * through LookForward, LookAtPoint and FreezeLookAt. The nested state classes share the detection
 * fields and the SentryPatrol instance, so detectionAmount carries over between PATROL, APPROACH
 * and the hit handlers. Melee, whip, explosion and pet attacks route through the public handlers,
 * which either adjust detection or request a state change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExtensionMethods;
using MasterAudio = DarkTonic.MasterAudio.MasterAudio;
using PlaySoundResult = DarkTonic.MasterAudio.PlaySoundResult;

public class GroundEnemySentry : GroundEnemyBase, IExplosionTarget, IWhipTarget, IExec, ITakeMeleeDamage
{
    [SerializeField]
    protected TrophyManager.TrophyValues defeatTrophy = TrophyManager.TrophyValues.DEFEATSENTRY;

    [SerializeField]
    protected float attackRange;

    [SerializeField]
    protected float groundAttackDuration;

    [SerializeField]
    protected Transform[] patrolRoute;

    /// <summary>
    /// Stays -1 until SetPatrol assigns an id, and PatrolId reports it unchanged.
    /// </summary>
    private int patrolId = -1;

    [SerializeField]
    protected float patrolMinWait;

    [SerializeField]
    protected float patrolMaxWait;

    [SerializeField]
    protected float detectionMaxRange;

    [SerializeField]
    protected float detectionMaxAngle;

    [SerializeField]
    protected Transform detectionRayOrigin;

    [SerializeField]
    protected float patrolPointReachRange;

    [SerializeField]
    protected AnimationCurve detectionRangeFalloff;

    [SerializeField]
    protected AnimationCurve detectionAngleFalloff;

    [SerializeField]
    protected float requiredDetectionAmount;

    [SerializeField]
    protected float maxDetectionAmount;

    [SerializeField]
    protected float detectionDecayRate;

    [SerializeField]
    protected float nearbyDetectionRange;

    [SerializeField]
    protected float nearbyDetectionAmount;

    /// <summary>
    /// Used as an integer modulus against Time.frameCount in UpdatePlayerRaycast, so it must be
    /// positive, and raycastFrameOffset must be below it or the raycast never fires.
    /// </summary>
    [SerializeField]
    protected int raycastFrameInterval;

    [SerializeField]
    protected int raycastFrameOffset;

    [SerializeField]
    protected LayerMask raycastLayers;

    [SerializeField]
    protected float petLinkupStunDuration;

    [SerializeField]
    protected float immobilizeDelayTime = 0.5f;

    [SerializeField]
    protected GameObject weakPoint;

    [SerializeField]
    protected GameObject weakPointTeleportPoint;

    [SerializeField]
    protected float whipBreakTime;

    [SerializeField]
    protected float whipBreakAnimTime;

    [SerializeField]
    protected float whipStaggerTime;

    [SerializeField]
    protected GameObject whipStaggerHint;

    [SerializeField]
    protected float walkSpeed;

    [SerializeField]
    protected float runSpeed;

    [SerializeField]
    protected float strafeLegsTurnRate;

    [SerializeField]
    protected float normalTurnRate;

    [SerializeField]
    protected float upperBodyTurnRate;

    [SerializeField]
    protected Transform skobTransform;

    [SerializeField]
    protected float minBirdAttackInterval;

    [SerializeField]
    protected string birdLinkup;

    [SerializeField]
    protected float shockDamage;

    [SerializeField]
    protected float shockImpulse;

    [SerializeField]
    protected float playerShockDamage;

    [SerializeField]
    protected Transform shockAttackTarget;

    [SerializeField]
    protected PooledPrefab shockAttackPrefab;

    [SerializeField]
    protected PooledPrefab birdShockPrefab;

    [SerializeField]
    protected GameObject[] shockBodyEffects;

    /// <summary>
    /// The one shock particle instance created by DoShockAttackEffect; later shocks replay it
    /// instead of taking a new one. OnShockAttachReturn clears it when the pool takes the instance
    /// back.
    /// </summary>
    private PooledPrefab shockAttachInstance;

    [SerializeField]
    protected GameObject immobilizeEffects;

    [SerializeField]
    [MasterAudioProperty]
    protected string birdAttackFailShockSound;

    [SerializeField]
    [MasterAudioProperty]
    protected string birdAttackSound;

    [SerializeField]
    [MasterAudioProperty]
    protected string birdRepelSound;

    [SerializeField]
    [MasterAudioProperty]
    protected string aliveLoopSound;

    [SerializeField]
    protected GameObject explosionObject;

    [SerializeField]
    protected float despawnTime;

    [SerializeField]
    protected float spawnLurkTime;

    [SerializeField]
    protected float shockUnexposeHitTime;

    [SerializeField]
    protected int batonHitsToStun;

    [SerializeField]
    protected float blockTime;

    /// <summary>
    /// Set to 10 seconds by IExec.Execute; patrol only despawns the sentry once this timer is unset
    /// or finished.
    /// </summary>
    private SimpleTimer wantsToDespawnTimer;

    private PlayerToolWhip _currentWhip;

    public enum FacingMode
    {
        FORWARD,
        ATPOINT,
        NOCHANGE
    }

    public int PatrolId { get { return patrolId; } }

    private Vector3 lastNavVelocityDirection;

    private Vector3 lastLegsDirection;

    protected virtual Vector3 lookingDirectionVec { get { return skobTransform.forward; } }

    protected virtual bool whippableSentry { get { return true; } }

    public override Vector3 position { get { return whipTarget.position; } }

    /// <summary>
    /// How long weak-point bashes are ignored after a hit unexposes the sentry. Once this runs out,
    /// further bashes shock the player instead (see OnBashWeakPoint).
    /// </summary>
    private readonly float unexposingTime = 1.5f;

    /// <summary>
    /// Set to minBirdAttackInterval whenever REPEL_BIRD exits; BirdCanAttack reads it to space out
    /// pet attacks.
    /// </summary>
    private SimpleTimer noBirdAttackTimer;

    private PlaySoundResult aliveLoopResult;


    private SentryExposed sentryExposed;

    /// <summary>
    /// True after an explosion stunned the sentry. While it holds, a damaging weak-point bash
    /// neither unexposes nor starts the unexposing timer. It is cleared every APPROACH tick and on
    /// return to pool.
    /// </summary>
    private bool wasBombStunned;

    protected SentryPatrol myPatrolState;

    protected SentryBlockState myBlockState;

    private SimpleTimer unexposingTimer;

    /// <summary>
    /// When true, patrol escalates straight to APPROACH as soon as any detection signal is present,
    /// whatever detectionAmount is.
    /// </summary>
    private bool alarmActive;

    protected FacingMode facingMode;

    protected Vector3 facingPoint;

    /// <summary>
    /// Set while a scene-placed sentry is disabled. Grab skips its animator resets and lurk skips
    /// its spawn trigger while it holds. OnEnable clears it and restores the right state.
    /// </summary>
    protected bool wasEnabled;

    /// <summary>
    /// Raised by IExec.Execute. The approach, recover and whipped states send the sentry back to
    /// patrol when they see it, and patrol's entry consumes it to start a 3-second window with no
    /// raycast or nearby detection.
    /// </summary>
    private bool needsReturnToPatrol;

    /// <summary>
    /// Cached so the same delegate instance is added in DoShockAttackEffect and removed in
    /// OnDisable and OnReturnToPool.
    /// </summary>
    private Action OnShockAttachReturnAction;

    /// <summary>
    /// Sets up both pooled and scene-placed instances. Scene-placed instances (thisPooledPrefab
    /// null) load their saved damage state here, and if already defeated they go straight to the
    /// dead pose with collider and map icon off.
    /// </summary>
    protected void Awake()
    {
        base.Awake();
        // A barely-positive duration makes the timer finish almost at once. Bashes on the weak
        // point then shock the player until a pet linkup clears the timer.
        if(playerShockDamage > 0)
            unexposingTimer.Set(0.01f);
        weakPoint.SetActive(false);
        weakPointTeleportPoint.SetActive(false);
        lastNavVelocityDirection = transform.forward;
        lastLegsDirection = transform.forward;
        PlayerDamageable.instance.OnHealthEmpty += OnPlayerHealthEmpty;
        if(thisPooledPrefab == null)
        {
            damageable.Load();
        }
        // Shock body effects are shown only for a living sentry; Damageable_OnStunned and
        // OnDefeated turn them off and the end of a stun turns them back on.
        SetShockBodyEffectsActive(!damageable.defeated);
        if(damageable.defeated)
        {
            RequestState(GroundEnemyState.WAIT);
            animator.SetTrigger("die01");
            GetComponent<Collider>().enabled = false;
            mapIcon.SetActive(false);
        }
        else if(thisPooledPrefab == null)
        {
            // Pooled instances register as whip targets and start the loop sound in OnTakeFromPool
            // instead, so only scene-placed ones do it here.
            PlayerToolWhip.AddWhipTarget(this);
            aliveLoopResult = MasterAudio.PlaySound3DFollowTransform(aliveLoopSound, transform);
        }
    }

    /// <summary>
    /// Only scene-placed instances react. Coming back after a disable, a defeated sentry replays
    /// its death trigger and a living one restarts at SENTRY_PATROL.
    /// </summary>
    protected void OnEnable()
    {
        if(thisPooledPrefab != null)
            return;
        if(wasEnabled)
        {
            wasEnabled = false;
            if(damageable.defeated)
            {
                RequestState(GroundEnemyState.WAIT);
                animator.SetTrigger("die01");
            }
            else
            {
                stateMachine.SetState(GroundEnemyState.SENTRY_PATROL);
            }
        }
    }

    /// <summary>
    /// Setting wasEnabled before switching to WAIT lets the exiting state see that the object is
    /// going inactive. The shock particle is handed back to its pool after unsubscribing, so
    /// OnShockAttachReturn does not fire for it, and any attached whip is broken.
    /// </summary>
    protected void OnDisable()
    {
        if(thisPooledPrefab != null)
            return;
        wasEnabled = true;
        if(!damageable.defeated)
        {
            stateMachine.SetState(GroundEnemyState.WAIT);
        }
        if(shockAttachInstance != null)
        {
            shockAttachInstance.OnReturnToPool -= OnShockAttachReturnAction;
            shockAttachInstance.ReturnToPool();
            shockAttachInstance = null;
        }
        BreakWhip();
    }

    private void OnShockAttachReturn()
    {
        shockAttachInstance = null;
    }

    /// <summary>
    /// Only a living sentry outside patrol reacts. Example: while grabbing the player it gets a
    /// 10-second despawn timer and needsReturnToPatrol, and the states that check that flag route
    /// back to SENTRY_PATROL.
    /// </summary>
    void IExec.Execute()
    {
        if(damageable != null &&
            !damageable.defeated &&
            stateMachine != null &&
            stateMachine.state != GroundEnemyState.SENTRY_PATROL)
        {
            wantsToDespawnTimer.Set(10);
            needsReturnToPatrol = true;
        }
    }

    /// <summary>
    /// Damage is reset before base.OnTakeFromPool so the reused instance starts undefeated. The
    /// weak point is hidden, whip and sound registration are redone, and the collider, disabled on
    /// defeat, is re-enabled.
    /// </summary>
    protected override void OnTakeFromPool()
    {
        damageable.Reset();
        base.OnTakeFromPool();
        weakPoint.SetActive(false);
        weakPointTeleportPoint.SetActive(false);
        PlayerToolWhip.AddWhipTarget(this);
        aliveLoopResult = MasterAudio.PlaySound3DFollowTransform(aliveLoopSound, transform);
        lastNavVelocityDirection = transform.forward;
		GetComponent<Collider>().enabled = true;
	}

    /// <summary>
    /// Clears everything a previous life attached: bomb-stun flag, state (to WAIT), whip
    /// registration, combat music entry, the alive loop sound, the explosion object and the shock
    /// particle instance.
    /// </summary>
    protected override void OnReturnToPool()
    {
        base.OnReturnToPool();
        wasBombStunned = false;
        stateMachine.SetState(GroundEnemyState.WAIT);
        PlayerToolWhip.RemoveWhipTarget(this);
        MusicManager.RemoveCombatant(this);
        if(aliveLoopResult != null)
        {
            if(aliveLoopResult.ActingVariation != null)
            {
                aliveLoopResult.ActingVariation.Stop();
            }
            aliveLoopResult = null;
        }
        if(explosionObject != null)
        {
            explosionObject.SetActive(false);
        }
        if(shockAttachInstance != null)
        {
            shockAttachInstance.OnReturnToPool -= OnShockAttachReturnAction;
            shockAttachInstance.ReturnToPool();
            shockAttachInstance = null;
        }
    }

    /// <summary>
    /// The event handler is removed because PlayerDamageable.instance outlives this object. The
    /// whip timers are removed so they don't call BreakWhip or BreakWhipAnim after destruction.
    /// </summary>
    protected void OnDestroy()
    {
        PlayerDamageable.instance.OnHealthEmpty -= OnPlayerHealthEmpty;
        if(stateMachine != null)
        {            
            // These three states take hold of the player or the pet. Switching to WAIT lets their
            // exit steps run: releasing the player's immobilization, restoring pet collision and
            // unsubscribing from onTakeOff.
            if(stateMachine.state == GroundEnemyState.GROUNDATTACK ||
                stateMachine.state == GroundEnemyState.SENTRY_EXPOSED ||
                stateMachine.state == GroundEnemyState.REPEL_BIRD)
            {
                stateMachine.SetState(GroundEnemyState.WAIT);
            }
        }
        PlayerToolWhip.RemoveWhipTarget(this);
        TimerManager.RemoveTimer(BreakWhip);
        TimerManager.RemoveTimer(BreakWhipAnim);
        MusicManager.RemoveCombatant(this);
        if(aliveLoopResult != null)
        {
            if(aliveLoopResult.ActingVariation != null)
            {
                aliveLoopResult.ActingVariation.Stop();
            }
            aliveLoopResult = null;
        }
    }

    /// <summary>
    /// When the player dies, a living, active sentry forgets the fight: health is reset, detection
    /// flags are cleared, it leaves combat music and returns to patrol.
    /// </summary>
    private void OnPlayerHealthEmpty()
    {
        if(!damageable.defeated && gameObject.activeInHierarchy)
        {
            damageable.Reset();
            stateMachine.SetState(GroundEnemyState.SENTRY_PATROL);
            detectedPlayer = false;
            MusicManager.RemoveCombatant(this);
        }
    }

    /// <summary>
    /// Builds the state machine with every sentry state. The same SentryPatrol object is passed
    /// into SentryApproach so both share one detectionAmount.
    /// </summary>
    protected override void SetupStateMachine()
    {
        stateMachine = new OLStateMachine<GroundEnemyState>(20);
        stateMachine.AddState(new WaitState());
        myPatrolState = new SentryPatrol(this);
        ApproachState approachState = new SentryApproach(this, attackRange, myPatrolState, OnFinishApproach);
        stateMachine.AddState(approachState);
        stateMachine.AddState(new SentryGrab(this));
        stateMachine.AddState(new SentryRecoverState(this, AttackPlayer));
        stateMachine.AddState(new SentryStunState(this));
        stateMachine.AddState(new SentryKnockbackState(this));
        myBlockState = new SentryBlockState(this);
        stateMachine.AddState(myBlockState);
        stateMachine.AddState(myPatrolState);
        sentryExposed = new SentryExposed(this);
        stateMachine.AddState(sentryExposed);
        stateMachine.AddState(new SentryWhipped(this));
        stateMachine.AddState(new SentryRepelBird(this));
        stateMachine.AddState(new SentryLurk(this));
        // Scene-placed sentries begin patrolling at once; pooled ones begin in LURK, which runs
        // the spawn animation and hands over to patrol after spawnLurkTime.
        if(thisPooledPrefab == null)
            stateMachine.Startup(GroundEnemyState.SENTRY_PATROL);
        else
		    stateMachine.Startup(GroundEnemyState.LURK);
	}

    /// <summary>
    /// Turns the upper body (skobTransform) at upperBodyTurnRate degrees per second, converted to
    /// radians per frame for RotateTowards. Example: 180 at a 0.02 s frame turns 3.6 degrees. The
    /// legs follow the navigation velocity at strafeLegsTurnRate.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        float angleToLook;

        //navAgent is disabled when sentry is grabbing player, but we one to keep looking forward
        if(navAgent.enabled)
            lastNavVelocityDirection = navAgent.velocity.Flatten().normalized;

        // Taken from the last recorded velocity direction. When the agent is disabled, that
        // direction keeps its previous value instead of dropping to zero.
        Vector3 nextLegsDir = lastNavVelocityDirection;

        if(facingMode == FacingMode.FORWARD)
        {
            angleToLook = 0f;
            skobTransform.forward = Vector3.RotateTowards(skobTransform.forward, transform.forward, upperBodyTurnRate * Time.deltaTime * Mathf.Deg2Rad, 0f).Flatten().normalized;
        }
        else if(facingMode == FacingMode.ATPOINT)
        {
            Vector3 faceDir = (facingPoint - transform.position).Flatten().normalized;
            faceDir = Vector3.RotateTowards(skobTransform.forward, faceDir, upperBodyTurnRate * Time.deltaTime * Mathf.Deg2Rad, 0f).Flatten().normalized;
            skobTransform.forward = faceDir;
        }
        // In NOCHANGE both the leg direction and the animator facing parameters stay as they were,
        // freezing the pose during stuns, blocks and linkups.
        if(facingMode != FacingMode.NOCHANGE)
        {
            lastLegsDirection = Vector3.RotateTowards(lastLegsDirection, nextLegsDir, strafeLegsTurnRate * Time.deltaTime * Mathf.Deg2Rad, 0f).Flatten().normalized;
            angleToLook = Vector3.SignedAngle(lastLegsDirection, skobTransform.forward.Flatten(), Vector3.up);
            bool backwards = angleToLook < -90f || angleToLook > 90f;
            animator.SetBool("backwards", backwards);
            // SignedAngle returns -180..180 and the animator takes 0..360. Example: the body 30
            // degrees counter-clockwise of the legs gives -30, then 330, and backwards stays false
            // because -30 is inside ±90.
            if(angleToLook < 0)
                angleToLook += 360;
            animator.SetFloat("facing", angleToLook);
        }
    }

    protected void LookForward()
    {
        facingMode = FacingMode.FORWARD;
    }

    protected void LookAtPoint(Vector3 lookAt)
    {
        facingMode = FacingMode.ATPOINT;
        facingPoint = lookAt;
    }

    protected void FreezeLookAt()
    {
        facingMode = FacingMode.NOCHANGE;
    }

    protected void OnFinishApproach()
    {
        RequestState(GroundEnemyState.GROUNDATTACK);
    }

    /// <summary>
    /// The GROUNDATTACK state that holds the player. After immobilizeDelayTime it immobilizes the
    /// player and then drains health by dps each second until the state exits.
    /// </summary>
    protected class SentryGrab : OLBehaviorState<GroundEnemyState, GroundEnemySentry>
    {
        SimpleTimer immobilizeTimer;

        public SentryGrab(GroundEnemySentry behavior) : base(GroundEnemyState.GROUNDATTACK, behavior)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            myBehavior.animator.SetTrigger("attack");
            Singleton<AudioManager>.instance.PlaySound3DAtTransformAndForget(myBehavior.attackSound, myBehavior.transform);

            myBehavior.animator.SetBool("capturing", true);
            // Damage in OnTick waits on this timer. Once it finishes, the immobilize block runs
            // and clears the timer, and the cleared timer lets the damage branch run in the same
            // tick and every tick after.
            immobilizeTimer.Set(myBehavior.immobilizeDelayTime);
            FlyingPetBrain.pet.NotifyPlayerAttacked(myBehavior.GetComponent<PetAttackTarget>());
        }

        public override void OnTick()
        {
            base.OnTick();
            if(Camera.main != null)
            {
                myBehavior.LookAtPoint(Camera.main.transform.position);
            }
            if(immobilizeTimer.finished)
            {
                PlayerTeleport.AddImmobilizingObject(myBehavior, true);
                if(myBehavior.immobilizeEffects != null)
                {
                    myBehavior.immobilizeEffects.SetActive(true);
                }
                immobilizeTimer.Clear();
            }
            // Example: with a 0.5 s delay nothing is drained for the first half second. After that
            // each frame removes dps multiplied by deltaTime.
            if(immobilizeTimer.UnsetOrFinished)
            {
                PlayerDamageable.instance.ReduceHealth(myBehavior.dps * Time.deltaTime);
            }
        }

        /// <summary>
        /// The animator is left alone while the object is being disabled. The player's
        /// immobilization and the grab effects are always released, whatever state follows.
        /// </summary>
        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            if(!myBehavior.wasEnabled)
            {
                myBehavior.animator.ResetTrigger("attack");
                myBehavior.animator.SetBool("capturing", false);
            }
            PlayerTeleport.RemoveImmobilizingObject(myBehavior);
            if(myBehavior.immobilizeEffects != null)
            {
                myBehavior.immobilizeEffects.SetActive(false);
            }
            myBehavior.LookForward();
        }
    }

    /// <summary>
    /// The linkup state in which the pet has landed on the stunned sentry. The weak point is
    /// exposed, the pet takes linkup damage every tick, and pet collision is ignored until exit.
    /// </summary>
    protected class SentryExposed : OLBehaviorState<GroundEnemyState, GroundEnemySentry>
    {
        SimpleTimer simpleTimer;

        public SentryExposed(GroundEnemySentry behavior) : base(GroundEnemyState.SENTRY_EXPOSED, behavior)
        {
        }

        /// <summary>
        /// Acts only while the escape timer is still set, so it cannot run twice or after OnTick
        /// has already played the escape. It plays the escape on both sentry and pet and passes the
        /// escape animation length to the damageable's stun time.
        /// </summary>
        public void Unexpose()
        {
            if(simpleTimer.IsSet)
            {
                simpleTimer.Clear();
                myBehavior.animator.SetTrigger("sentryescape");
                FlyingPetBrain.pet.Anim.SetTrigger("sentryescape");
                myBehavior.animator.SetBool("exposed", false);
                myBehavior.damageable.UpdateStunTime(myBehavior.breakLinkupAnimLength);
            }
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            myBehavior.animator.SetBool("exposed", true);
            FlyingPetBrain.onTakeOff += OnTakeoff;
            Physics.IgnoreCollision(myBehavior.GetComponent<Collider>(), FlyingPetBrain.pet.GetComponent<Collider>(), true);
            myBehavior.weakPoint.SetActive(true);
            myBehavior.weakPointTeleportPoint.SetActive(true);
            myBehavior.weakPointTeleportPoint.transform.rotation = myBehavior.skobTransform.rotation;
            // The escape starts early enough for its animation to finish as the linkup stun ends.
            // Example: a 6 s stun with a 1.5 s escape animation triggers the escape at 4.5 s.
            simpleTimer.Set(myBehavior.petLinkupStunDuration - myBehavior.breakLinkupAnimLength);
            myBehavior.FreezeLookAt();
        }

        public override void OnTick()
        {
            base.OnTick();
            FlyingPetBrain.pet.damageable.TakeDamage(myBehavior.birdLinkupDPS * Time.deltaTime);
            // The automatic escape when the linkup runs its full time. Clearing the timer
            // afterwards stops Unexpose from replaying it.
            if(simpleTimer.SetAndFinished)
            {
                myBehavior.animator.SetTrigger("sentryescape");
                FlyingPetBrain.pet.Anim.SetTrigger("sentryescape");
                myBehavior.animator.SetBool("exposed", false);
                simpleTimer.Clear();
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            FlyingPetBrain.onTakeOff -= OnTakeoff;
            myBehavior.animator.SetBool("exposed", false);
            // If the pet is still landed on this sentry's linkup target and headed for it, it is
            // sent to this sentry's FlyToTarget. REPEL_BIRD is skipped because that state handles
            // the pet itself.
            if(myBehavior.linkupTarget != null && FlyingPetBrain.pet.LandedAt == myBehavior.linkupTarget.transform &&
                FlyingPetBrain.pet.flyTo.target == myBehavior.linkupTarget && nextState != GroundEnemyState.REPEL_BIRD)
            {
                FlyingPetBrain.pet.RequestFlyToTarget(myBehavior.GetComponent<FlyToTarget>(), false);
            }
            Physics.IgnoreCollision(myBehavior.GetComponent<Collider>(), FlyingPetBrain.pet.GetComponent<Collider>(), false);
            myBehavior.weakPoint.SetActive(false);
            myBehavior.weakPointTeleportPoint.SetActive(false);
            myBehavior.LookForward();
        }

        /// <summary>
        /// Fires when the pet takes off mid-linkup. The sentry returns to STUN if its stun is still
        /// running and otherwise goes straight after the player.
        /// </summary>
        protected virtual void OnTakeoff()
        {
            if(myBehavior.damageable.stunned)
            {
                myBehavior.stateMachine.SetState(GroundEnemyState.STUN);
            }
            else
            {
                myBehavior.stateMachine.SetState(GroundEnemyState.APPROACH);
            }
        }
    }

    protected class SentryRepelBird : RepelBird
    {
        private GroundEnemySentry sentryBehavior;

        public SentryRepelBird(GroundEnemySentry behavior) : base(behavior)
        {
            sentryBehavior = behavior;
        }

        /// <summary>
        /// The pet's counter animation differs depending on whether a whip is attached to the
        /// sentry.
        /// </summary>
        protected override string LinkupString { get { return sentryBehavior._currentWhip == null ? "sentrycounter" : "sentrycounter2"; } }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            sentryBehavior.FreezeLookAt();
        }

        protected override void TimerFinished()
        {
            sentryBehavior.PickState();
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            // Every exit from the repel starts the cooldown that BirdCanAttack checks, so the pet
            // cannot attack again until minBirdAttackInterval has passed.
            sentryBehavior.noBirdAttackTimer.Set(sentryBehavior.minBirdAttackInterval);
            sentryBehavior.LookForward();
        }
    }

    /// <summary>
    /// Entry state for pooled spawns: plays the spawn animation and moves to SENTRY_PATROL once
    /// spawnLurkTime has run. CanHit and BirdCanAttack are false here, and whip and pet attacks are
    /// ignored.
    /// </summary>
    protected class SentryLurk : OLBehaviorState<GroundEnemyState, GroundEnemySentry>
    {
        SimpleTimer timer;
        public SentryLurk(GroundEnemySentry behavior) : base(GroundEnemyState.LURK, behavior)
        {
        }
        public override void OnStateEnter()
        {
            base.OnStateEnter();
            timer.Set(myBehavior.spawnLurkTime);
            if(!myBehavior.wasEnabled)
                myBehavior.animator.SetTrigger("sentryspawn01");
        }
        public override void OnTick()
        {
            base.OnTick();
            if(timer.SetAndFinished)
            {
                timer.Clear();
                myBehavior.stateMachine.SetState(GroundEnemyState.SENTRY_PATROL);
            }
        }
        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
        }
    }

    /// <summary>
    /// Walks the patrol route in a loop and accumulates detectionAmount. It escalates to APPROACH
    /// when the amount reaches requiredDetectionAmount or the alarm is active. The route must be
    /// non-empty: an empty route leaves the point index at -1.
    /// </summary>
    protected class SentryPatrol : OLBehaviorState<GroundEnemyState, GroundEnemySentry>
    {
        int currentPatrolPointIndex = -1;
        public float detectionAmount;

        SimpleTimer forceReturnTimer;
        bool needsNav;

        public SentryPatrol(GroundEnemySentry behavior) : base(GroundEnemyState.SENTRY_PATROL, behavior)
        {
        }

        private Transform currentPatrolPoint { get { return myBehavior.patrolRoute[currentPatrolPointIndex]; } }

        /// <summary>
        /// Applies the walk destination and speed once needsNav is raised. If the agent is off the
        /// navmesh it is toggled off and on, and needsNav stays set so a later tick retries.
        /// </summary>
        private void SetNav()
        {
            if(needsNav && myBehavior.navAgent.enabled)
            {
                if(!myBehavior.navAgent.isOnNavMesh)
                {
                    myBehavior.navAgent.enabled = false;
                    myBehavior.navAgent.enabled = true;
                }
                else
                {
                    myBehavior.lastPlayerRaycastHit = false;
                    myBehavior.animator.SetBool("alert_bool", false);
                    myBehavior.navAgent.SetDestination(currentPatrolPoint.position);
                    myBehavior.navAgent.speed = myBehavior.walkSpeed;
                    myBehavior.navAgent.angularSpeed = myBehavior.normalTurnRate;
                    myBehavior.navAgent.updateRotation = true;
                    needsNav = false;
                }
            }
        }

        /// <summary>
        /// Resumes at the nearest point rather than the start of the route, and detection starts
        /// again from zero.
        /// </summary>
        public override void OnStateEnter()
        {
            base.OnStateEnter();

            currentPatrolPointIndex = FindNearestPatrolPoint();
            detectionAmount = 0;
            myBehavior.navAgent.enabled = true;
            needsNav = true;
            SetNav();
            GroundEnemySentry myBeh = myBehavior as GroundEnemySentry;
            // Consumes the despawn request. For the next 3 seconds the patrol tick neither
            // raycasts nor lets proximity add detection, so the sentry can walk away.
            if(myBeh.needsReturnToPatrol)
            {
                forceReturnTimer.Set(3);
                myBeh.needsReturnToPatrol = false;
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            myBehavior.navAgent.speed = myBehavior.runSpeed;
            myBehavior.navAgent.enabled = false;
            myBehavior.navAgent.updateRotation = false;
        }

        /// <summary>
        /// Raises detection while the player is seen, raises it by a fixed rate while the player is
        /// only nearby, and otherwise lets it decay. It is capped at maxDetectionAmount and floored
        /// at zero. APPROACH also calls this method.
        /// </summary>
        public void UpdateDetection()
        {
            if(myBehavior.lastPlayerRaycastHit)
            {
                // Both curves take normalised inputs. Example: seen at 5 of 10 range and 15 of 30
                // degrees evaluates each curve at 0.5. If those give 0.8 and 0.5, detection grows
                // by 0.4 per second.
                float detectionIncrement = myBehavior.detectionRangeFalloff.Evaluate(myBehavior.lastPlayerDist / myBehavior.detectionMaxRange) *
                                myBehavior.detectionAngleFalloff.Evaluate(myBehavior.lastPlayerAngle / myBehavior.detectionMaxAngle);
                detectionAmount += detectionIncrement * Time.deltaTime;
                if(detectionAmount > myBehavior.maxDetectionAmount)
                {
                    detectionAmount = myBehavior.maxDetectionAmount;
                }
            }
            else if(Camera.main != null && myBehavior.lastPlayerNearby && forceReturnTimer.UnsetOrFinished)
            {
                detectionAmount += myBehavior.nearbyDetectionAmount * Time.deltaTime;
                if(detectionAmount > myBehavior.maxDetectionAmount)
                {
                    detectionAmount = myBehavior.maxDetectionAmount;
                }
            }
            else if(detectionAmount > 0)
            {
                // Decay runs only when neither signal is present. Example: 0.3 decaying at 0.5 per
                // second reaches 0 after 0.6 s and stays clamped there.
                detectionAmount = Mathf.Max(0, detectionAmount - myBehavior.detectionDecayRate * Time.deltaTime);
            }
        }

        /// <summary>
        /// Runs in order: navigation, route advance, sensing, detection update, escalation or
        /// halting, facing, then despawn. Earlier steps feed later ones within the same tick.
        /// </summary>
        public override void OnTick()
        {
            base.OnTick();

            SetNav();
            float distToCurrentPatrolPoint = (currentPatrolPoint.position - myBehavior.transform.position).sqrMagnitude;
            // Compares squared distances to skip a square root. The index wraps, so after the last
            // point the route restarts at index 0.
            if(distToCurrentPatrolPoint <= myBehavior.patrolPointReachRange * myBehavior.patrolPointReachRange)
            {
                currentPatrolPointIndex = (currentPatrolPointIndex + 1) % myBehavior.patrolRoute.Length;
                if(myBehavior.navAgent.enabled)
                {
                    myBehavior.navAgent.SetDestination(currentPatrolPoint.position);
                }
            }

            // Remembers whether the player was seen before this tick's sensing. That decides
            // whether to halt the agent and whether despawning is allowed.
            bool lastRaycastHit = myBehavior.lastPlayerRaycastHit;
            if(forceReturnTimer.SetAndNotFinished)
            {
                myBehavior.lastPlayerRaycastHit = false;
            }
            else
            {
                myBehavior.UpdatePlayerRaycast();
            }

            // Lets the code below spot the one tick where detection decays from positive to zero.
            bool noDetectionLastFrame = detectionAmount == 0f;
            UpdateDetection();

            if(myBehavior.lastPlayerRaycastHit || myBehavior.lastPlayerNearby || myBehavior.alarmActive || myBehavior.damageable.immobilized)
            {
                if(detectionAmount >= myBehavior.requiredDetectionAmount || myBehavior.alarmActive)
                {
                    detectionAmount = myBehavior.requiredDetectionAmount;
                    myBehavior.animator.SetBool("alert_bool", true);
                    myBehavior.detectedPlayer = true;
                    if(!GameSave.IsExploreSave)
                    {
                        MusicManager.AddCombatant(myBehavior);
                    }
                    myBehavior.RequestState(GroundEnemyState.APPROACH);
                }
                else
                {
                    // The agent stops when a signal first appears, so the sentry stands and looks
                    // while suspicion builds.
                    if(!lastRaycastHit)
                        myBehavior.navAgent.enabled = false;
                }
            }
            else if(!noDetectionLastFrame && detectionAmount == 0)
            {
                // Detection has just fallen back to zero, so the halted agent resumes walking to
                // its current patrol point.
                myBehavior.navAgent.enabled = true;
                myBehavior.navAgent.SetDestination(currentPatrolPoint.position);
            }

            if(detectionAmount > 0f && !PlayerDamageable.instance.dead)
            {
                Vector3 lookPoint;
                if(myBehavior.lastPlayerRaycastHit)
                {
                    lookPoint = myBehavior.lastPlayerSeenPosition;
                }
                else
                {
                    lookPoint = VRModeManager.instance.ActiveConfig.head.position;
                }
                myBehavior.LookAtPoint(lookPoint);

            }
            else
            {
                myBehavior.LookForward();
            }

            // Despawning needs no current suspicion, no sighting before this tick, the base's
            // wantsToDespawn request and an unset or finished despawn timer.
            if(detectionAmount == 0f && !lastRaycastHit && myBehavior.wantsToDespawn && myBehavior.wantsToDespawnTimer.UnsetOrFinished)
            {
                myBehavior.Destroy();
            }
        }

        /// <summary>
        /// Linear scan by squared distance. With an empty route it returns -1.
        /// </summary>
        private int FindNearestPatrolPoint()
        {
            float nearestPointDistance = float.MaxValue;
            int nearestPointIndex = -1;
            for(int i = 0 ; i < myBehavior.patrolRoute.Length ; i++)
            {
                float dist = (myBehavior.patrolRoute[i].position - myBehavior.transform.position).sqrMagnitude;
                if(dist < nearestPointDistance)
                {
                    nearestPointDistance = dist;
                    nearestPointIndex = i;
                }
            }
            return nearestPointIndex;
        }
    }

    protected class SentryWhipped : OLBehaviorState<GroundEnemyState, GroundEnemySentry>
    {
        SimpleTimer breakWhipTime;

        public SentryWhipped(GroundEnemySentry behavior) : base(GroundEnemyState.SENTRY_WHIPPED, behavior)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            breakWhipTime.Set(myBehavior.whipStaggerTime);
            myBehavior.FreezeLookAt();
            if(myBehavior.whipStaggerHint != null)
            {
                myBehavior.whipStaggerHint.SetActive(true);
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            myBehavior.LookForward();
            if(myBehavior.whipStaggerHint != null && nextState != GroundEnemyState.STUN)
            {
                myBehavior.whipStaggerHint.SetActive(false);
            }
        }

        public override void OnTick()
        {
            base.OnTick();
            if(breakWhipTime.finished || myBehavior.needsReturnToPatrol)
            {
                myBehavior.RequestState(GroundEnemyState.RECOVER);
            }
        }
    }

    /// <summary>
    /// Chases the player. The shared patrol detection keeps decaying while the player is out of
    /// sight, and CanFinishApproach only lets the approach finish, and so start the grab, while the
    /// raycast currently sees the player.
    /// </summary>
    protected class SentryApproach : ApproachState
    {
        private SentryPatrol patrol;

        public SentryApproach(GroundEnemySentry behavior, float approachToRange, SentryPatrol patrol, params Action[] OnFinish) : base(behavior, approachToRange, OnFinish)
        {
            this.patrol = patrol;
        }

        protected override bool CanFinishApproach { get { return (myBehavior as GroundEnemySentry).lastPlayerRaycastHit; } }

        public override void OnTick()
        {
            base.OnTick();
            GroundEnemySentry sentryBehavior = myBehavior as GroundEnemySentry;
            sentryBehavior.wasBombStunned = false;

            if(sentryBehavior.needsReturnToPatrol)
            {
                patrol.detectionAmount = 0f;
                sentryBehavior.lastPlayerRaycastHit = false;
                sentryBehavior.RequestState(GroundEnemyState.SENTRY_PATROL);
                return;
            }

            sentryBehavior.UpdatePlayerRaycast();
            patrol.UpdateDetection();
            if(sentryBehavior.lastPlayerRaycastHit)
            {
                // While the player is in sight, detection is held at 0.25 or more. Once sight is
                // lost it decays. Example: from 0.25 at a decay of 0.5 per second, the chase gives
                // up after 0.5 s unless proximity adds more.
                patrol.detectionAmount = Mathf.Max(0.25f, patrol.detectionAmount);
            }

            // Giving up the chase is decided purely by the shared detection value reaching zero.
            if(patrol.detectionAmount <= 0)
            {
                sentryBehavior.RequestState(GroundEnemyState.SENTRY_PATROL);
            }
            else if(Camera.main != null)
            {
                sentryBehavior.LookAtPoint(Camera.main.transform.position);
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            (myBehavior as GroundEnemySentry).LookForward();
        }
    }

    /// <summary>
    /// Runs the recovery with the callback passed in SetupStateMachine, keeps the body turned to
    /// the camera, and leaves for patrol once a despawn request has raised needsReturnToPatrol.
    /// </summary>
    protected class SentryRecoverState : RecoverState
    {
        public SentryRecoverState(GroundEnemySentry behavior, params Action[] onEndRecover) : base(behavior, onEndRecover)
        {
        }

        public override void OnTick()
        {
            base.OnTick();
            GroundEnemySentry sentryBehavior = myBehavior as GroundEnemySentry;
            if(sentryBehavior.needsReturnToPatrol)
            {
                sentryBehavior.myPatrolState.detectionAmount = 0f;
                sentryBehavior.lastPlayerRaycastHit = false;
                sentryBehavior.RequestState(GroundEnemyState.SENTRY_PATROL);
                return;
            }
            if(Camera.main != null)
            {
                (myBehavior as GroundEnemySentry).LookAtPoint(Camera.main.transform.position);
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            (myBehavior as GroundEnemySentry).LookForward();
        }
    }

    /// <summary>
    /// Freezes the facing for the stun and shows the whip stagger hint while it lasts.
    /// </summary>
    protected class SentryStunState : StunState
    {
        public SentryStunState(GroundEnemySentry behavior, bool kinematicStun = true) : base(behavior, kinematicStun)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            (myBehavior as GroundEnemySentry).FreezeLookAt();
            if((myBehavior as GroundEnemySentry).whipStaggerHint != null)
            {
                (myBehavior as GroundEnemySentry).whipStaggerHint.SetActive(true);
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            (myBehavior as GroundEnemySentry).LookForward();
            if((myBehavior as GroundEnemySentry).whipStaggerHint != null)
            {
                (myBehavior as GroundEnemySentry).whipStaggerHint.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Reached as the DODGE state when a baton hits an unstunned sentry that has no shock. Each
    /// further hit inside blockTime counts toward batonHitsToStun, and quiet time returns to
    /// APPROACH.
    /// </summary>
    protected class SentryBlockState : OLBehaviorState<GroundEnemyState, GroundEnemySentry>
    {
        int blockHits;
        SimpleTimer blockTimer;

        public SentryBlockState(GroundEnemySentry behavior) : base(GroundEnemyState.DODGE, behavior)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            GroundEnemySentry thisBehavior = myBehavior;
            thisBehavior.FreezeLookAt();
            myBehavior.animator.SetBool("block", true);
            // The hit that caused the block counts as the first. Example: with batonHitsToStun 3,
            // the entering hit is 1, the next gives 2 and a hit reaction, and the third stuns.
            blockHits = 1;
            blockTimer.Set(thisBehavior.blockTime);
        }

        public void OnMeleeHit()
        {
            blockHits++;
            GroundEnemySentry thisBehavior = myBehavior;
            if(blockHits >= thisBehavior.batonHitsToStun)
            {
                myBehavior.damageable.Stun();
            }
            else
            {
                blockTimer.Set(thisBehavior.blockTime);
                myBehavior.animator.SetTrigger("hitreact02");
            }
        }

        public override void OnTick()
        {
            base.OnTick();
            if(blockTimer.finished)
            {
                myBehavior.RequestState(GroundEnemyState.APPROACH);
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            myBehavior.LookForward();
            myBehavior.animator.SetBool("block", false);
        }
    }

    protected class SentryKnockbackState : KnockbackState
    {
        public SentryKnockbackState(GroundEnemySentry behavior, bool kinematicKnockback = true) : base(behavior, kinematicKnockback)
        {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            (myBehavior as GroundEnemySentry).FreezeLookAt();
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            (myBehavior as GroundEnemySentry).LookForward();
        }
    }

    /// <summary>
    /// Weak-point hits go through three phases of unexposingTimer. While unset, hits damage and can
    /// unexpose. While running, hits are ignored. Once finished, hits shock the player.
    /// </summary>
    public void OnBashWeakPoint(float damage)
    {
        // This covers the initial 0.01 s set in Awake and every unexposing window that has run
        // out. Only a pet linkup clears the timer and lets damage through again.
        if(unexposingTimer.SetAndFinished)
        {
            PlayerDamageable.instance.ReduceHealth(playerShockDamage);
            return;
        }
        // Inside the 1.5 s window after an unexposing hit, further bashes are ignored.
        if(unexposingTimer.IsSet)
        {
            return;
        }
        if(!damageable.defeated)
        {
            damageable.AddDamage(damage);
            if(!damageable.defeated)
            {
                animator.SetTrigger("hitreact01");
                if(playerShockDamage > 0 && !wasBombStunned)
                {
                    sentryExposed.Unexpose();
                    unexposingTimer.Set(unexposingTime);
                }
            }
        }
    }

    void ITakeMeleeDamage.AddDamage(float amount)
    {
        OnBashWeakPoint(amount);
    }

    /// <summary>
    /// Any melee hit raises patrol detection to at least 0.95 and points it at the player's head.
    /// What follows depends on stun state, shock and batonHitsToStun.
    /// </summary>
    public override void OnMeleeHit()
    {
        base.OnMeleeHit();
        // 0.95 is set directly instead of adding to the value, so a value already above it is left
        // unchanged.
        if(myPatrolState != null && myPatrolState.detectionAmount < 0.95f)
        {
            myPatrolState.detectionAmount = 0.95f;
            lastPlayerSeenPosition = VRModeManager.instance.ActiveConfig.head.position;
        }
        if(!damageable.stunned)
        {
            if(playerShockDamage > 0)
            {
                PlayerDamageable.instance.ReduceHealth(playerShockDamage);
                DoShockAttackEffect();
                if(stateMachine.state == GroundEnemyState.SENTRY_PATROL)
                {
                    RequestState(GroundEnemyState.APPROACH);
                }
            }
            else if(batonHitsToStun > 0)
            {
                // Baton handling for sentries without shock: a reaction while whipped, a hit count
                // while blocking, and otherwise the start of a block.
                if(stateMachine.state == GroundEnemyState.SENTRY_WHIPPED)
                {
                    animator.SetTrigger("hitreact03");
                }
                else if(myBlockState.myMachine.currentState == myBlockState)
                {
                    myBlockState.OnMeleeHit();
                }
                else
                {
                    RequestState(GroundEnemyState.DODGE);
                }
            }
        }
        else if(playerShockDamage > 0 && stateMachine.state == GroundEnemyState.SENTRY_EXPOSED)
        {
            // A melee hit on a stunned, shocking sentry during linkup makes it escape early.
            sentryExposed.Unexpose();
        }
    }

    /// <summary>
    /// Direct hits are refused while the weak point is exposed, so OnBashWeakPoint handles damage
    /// instead, and while lurking.
    /// </summary>
    public override bool CanHit { get { return stateMachine.state != GroundEnemyState.SENTRY_EXPOSED && !(stateMachine.state == GroundEnemyState.LURK); } }

    /// <summary>
    /// Turns a defeat into effects, trophy, music removal and releasing the pet. Scene-placed
    /// sentries save their state; pooled ones schedule a despawn.
    /// </summary>
    protected override void OnDefeated(Damageable dam)
    {
        base.OnDefeated(dam);
        if(explosionObject != null)
        {
            explosionObject.SetActive(true);
        }
        MusicManager.RemoveCombatant(this);
        TrophyManager.AwardTrophy(defeatTrophy);
        if(linkupTarget != null && FlyingPetBrain.pet.LandedAt == linkupTarget.transform)
        {
            FlyingPetBrain.pet.RequestCircleOver(transform.position);
            FlyingPetBrain.pet.SetBoredomTimer(5f);
        }
        SetShockBodyEffectsActive(false);
        GetComponent<Collider>().enabled = false;
        PlayerToolWhip.RemoveWhipTarget(this);
        animator.SetTrigger("die01");
        FreezeLookAt();
        if(thisPooledPrefab == null)
        {
            dam.Save();
        }
        if(aliveLoopResult != null)
        {
            if(aliveLoopResult.ActingVariation != null)
            {
                aliveLoopResult.ActingVariation.Stop();
            }
            aliveLoopResult = null;
        }
        // Only pooled sentries despawn. Scene-placed ones keep their corpse, which Awake restores
        // from the save.
        if(thisPooledPrefab != null)
        {
            TimerManager.AddTimer(despawnTime, OnDespawnTimer, this);
        }
    }

    /// <summary>
    /// Checks again when the timer fires: the instance may have gone inactive, been pooled, or been
    /// reused and reset in the meantime.
    /// </summary>
    protected void OnDespawnTimer()
    {
        if(gameObject.activeInHierarchy && !thisPooledPrefab.IsInPool && damageable.defeated)
        {
            Destroy();
        }
    }

    /// <summary>
    /// While ShouldIgnorePlayer holds, every request to chase is turned into a patrol request,
    /// including ones from the states and from PickState.
    /// </summary>
    protected override void RequestState(GroundEnemyState newState)
    {
        if(ShouldIgnorePlayer && newState == GroundEnemyState.APPROACH)
        {
            newState = GroundEnemyState.SENTRY_PATROL;
        }
        base.RequestState(newState);
    }

    /// <summary>
    /// Three outcomes of a pet attack: shock the pet away if the sentry has shock and the pet isn't
    /// ShockProof, link up if stunned or whipped, otherwise repel. Defeated and lurking sentries
    /// ignore it.
    /// </summary>
    public override void HandlePetAttack(KeyValuePair<Vector3, Vector3> impulse, FlyToTarget landTarget)
    {
        base.HandlePetAttack(impulse, landTarget);
        if(damageable.defeated || stateMachine.state == GroundEnemyState.LURK)
            return;
        //if bird attacks sentry and isn't immune to shock, shock it away
        if(shockDamage > 0 && !FlyingPetBrain.pet.ShockProof) 
        {
            // Damages the pet, sends it circling, attaches the shock particle to its body and
            // knocks it away horizontally from the impulse point.
            FlyingPetBrain.pet.damageable.TakeDamage(shockDamage);
            FlyingPetBrain.pet.RequestCircleOver(transform.position, true);
            Vector3 knockbackDir = (impulse.Value - transform.position).Flatten().normalized;
            if(birdShockPrefab != null)
            {
                PooledPrefab birdShock = PrefabPools.instance.GetInstance(birdShockPrefab, FlyingPetBrain.pet.body.transform, false, false);
                if(birdShock != null)
                {
                    birdShock.transform.localPosition = Vector3.zero;
                }
            }
            DoShockAttackEffect();

            FlyingPetBrain.pet.body.AddForce(knockbackDir * shockImpulse, ForceMode.Impulse);
            MasterAudio.PlaySound3DAtVector3AndForget(birdAttackFailShockSound, FlyingPetBrain.pet.transform.position);
            return;
        }
        
        //if hit while stunned, link up! otherwise repel the bird.
        if(damageable.stunned && !damageable.defeated || stateMachine.state == GroundEnemyState.SENTRY_WHIPPED)
        {
            // Linkup path: the pet lands at once and the stun is restarted for the full linkup
            // duration. Clearing unexposingTimer opens the window in which weak-point bashes deal
            // damage.
            linkupTarget = landTarget;
            FlyingPetBrain.pet.ForceLandImmediate(landTarget, birdLinkup);
            damageable.Stun(petLinkupStunDuration);
            unexposingTimer.Clear();
            RequestState(GroundEnemyState.SENTRY_EXPOSED);
            MasterAudio.PlaySound3DAtVector3AndForget(birdAttackSound, FlyingPetBrain.pet.transform.position);
        }
        else
        {
            // Repel path: the target is kept so REPEL_BIRD and the stun handlers can check whether
            // the pet sits on this sentry.
            linkupTarget = landTarget;
            RequestState(GroundEnemyState.REPEL_BIRD);
            MasterAudio.PlaySound3DAtVector3AndForget(birdRepelSound, FlyingPetBrain.pet.transform.position);
        }
    }

    /// <summary>
    /// Plays the shock sound every time. The particle is taken from the pool only once and is
    /// replayed with its return timer reset while it is still out.
    /// </summary>
    protected void DoShockAttackEffect()
    {
        MasterAudio.PlaySound3DAtVector3AndForget("impact_shockLayer", shockAttackTarget.position);
        if(shockAttackPrefab != null)
        {
            if(shockAttachInstance == null)
            {
                shockAttachInstance = PrefabPools.instance.GetInstance(shockAttackPrefab, shockAttackTarget, true, false);
                if(shockAttachInstance != null)
                {
                    shockAttachInstance.transform.localPosition = Vector3.zero;
                    // Created on first use only, so repeated shocks reuse the cached delegate.
                    if(OnShockAttachReturnAction == null)
                    {
                        OnShockAttachReturnAction = OnShockAttachReturn;
                    }
                    shockAttachInstance.OnReturnToPool += OnShockAttachReturnAction;
                }
            }
            else
            {
                shockAttachInstance.GetComponent<ParticleSystem>().Play();
                shockAttachInstance.SetReturnTimer(shockAttachInstance.lifetime);
            }
        }
    }

    private void SetShockBodyEffectsActive(bool active)
    {
        for(int i = 0 ; i < shockBodyEffects.Length ; i++)
        {
            shockBodyEffects[i].SetActive(active);
        }
    }

    /// <summary>
    /// Stops the shock body effects and the agent. The sentry stays in place if the pet is landed
    /// on it, so the linkup is not broken; otherwise it is knocked back.
    /// </summary>
    protected override void Damageable_OnStunned(Damageable obj)
    {
        SetShockBodyEffectsActive(false);
        animator.SetFloat("speed", 0f);
        if(navAgent.isOnNavMesh)
        {
            navAgent.isStopped = true;
        }
        //if pet is using sentry as a landing spot, stay there after being knocked back
        if(linkupTarget != null && FlyingPetBrain.pet.LandedAt == linkupTarget.transform)
        {

        }
        else
        {
            RequestState(GroundEnemyState.KNOCKBACK);
        }
    }

    /// <summary>
    /// If the pet is still landed when the stun ends, REPEL_BIRD throws it off; otherwise the base
    /// end-of-stun handling runs.
    /// </summary>
    protected override void Damageable_OnEndStunned(Damageable obj)
    {
        SetShockBodyEffectsActive(true);
        //if flying one is still linked up after stun, start flying again
        if(linkupTarget != null && FlyingPetBrain.pet.LandedAt == linkupTarget.transform)
        {
            RequestState(GroundEnemyState.REPEL_BIRD);
        }
        else
        {
            base.Damageable_OnEndStunned(obj);
        }
    }

    /// <summary>
    /// A living sentry outside LURK accepts pet attacks only when the cooldown started by leaving
    /// REPEL_BIRD has finished.
    /// </summary>
    public override bool BirdCanAttack()
    {
        return !damageable.defeated && noBirdAttackTimer.finished && !(stateMachine.state == GroundEnemyState.LURK);
    }

    /// <summary>
    /// Blinding explosions only blind. Any other explosion defeats the sentry outright during
    /// linkup, or stuns it and deals 0.34 damage if it wasn't stunned already.
    /// </summary>
    public virtual void OnExplosionHit(ExploderBase exploder)
    {
        if(exploder is ExploderBlind)
        {
            Blind((exploder as ExploderBlind).BlindTime);
        }
        else if(stateMachine.state == GroundEnemyState.SENTRY_EXPOSED)
        {
            damageable.Defeat();
        }
        else if(!damageable.stunned)
        {
            // Marks the stun as bomb-caused so weak-point hits during it don't trigger Unexpose.
            wasBombStunned = true;
            damageable.Stun();
            damageable.AddDamage(0.34f);
        }
    }

    /// <summary>
    /// A whip attached outside LURK immobilizes the sentry and starts two timers: the break
    /// animation at whipBreakAnimTime and the actual whip break at whipBreakTime. Detection is
    /// raised to at least 0.5.
    /// </summary>
    public override void DoImpact(PlayerToolWhip whip)
    {
        // A lurking sentry takes no whip: it is not immobilized and no timers start.
        if(stateMachine.state == GroundEnemyState.LURK)
        {
            BreakWhip();
            return;
        }
        _currentWhip = whip;
        TimerManager.AddTimer(whipBreakTime, BreakWhip);
        TimerManager.AddTimer(whipBreakAnimTime, BreakWhipAnim);
        damageable.Immobilize(whip);
        animator.SetBool("whipattached", true);
        if(myPatrolState != null && myPatrolState.detectionAmount < 0.5f)
        {
            myPatrolState.detectionAmount = 0.5f;
            lastPlayerSeenPosition = VRModeManager.instance.ActiveConfig.head.position;
        }
    }

    /// <summary>
    /// Removes exactly what DoImpact added, the immobilization and both timers, so neither break
    /// fires after release.
    /// </summary>
    public override void Release()
    {
        damageable.ReleaseImmobilization(_currentWhip);
        //so that if sentry is patrolling and player walks on top of unconscious whipped sentry, it doesn't just stand up and attack
        lastPlayerSeenPosition = VRModeManager.instance.ActiveConfig.head.position;
        _currentWhip = null;
        TimerManager.RemoveTimer(BreakWhip);
        TimerManager.RemoveTimer(BreakWhipAnim);
        animator.SetBool("whipattached", false);
    }

    /// <summary>
    /// A pull on a living sentry sends it to SENTRY_WHIPPED, where a pet attack can link up, and
    /// raises detection to at least 0.5 like the impact does.
    /// </summary>
    public override void DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction)
    {
        if(!damageable.defeated)
        {
            animator.SetTrigger("whippulled");
            RequestState(GroundEnemyState.SENTRY_WHIPPED);
            if(myPatrolState != null && myPatrolState.detectionAmount < 0.5f)
            {
                myPatrolState.detectionAmount = 0.5f;
                lastPlayerSeenPosition = VRModeManager.instance.ActiveConfig.head.position;
            }
        }
    }

    protected void BreakWhip()
    {
        if(_currentWhip != null)
        {
            _currentWhip.BreakWhip();
        }
    }

    private void BreakWhipAnim()
    {
        if(_currentWhip != null)
        {
            animator.SetTrigger("breakwhip");
        }
    }

    /// <summary>
    /// Where REPEL_BIRD goes when its timer ends: stun if still stunned, chase if the player was
    /// detected, otherwise patrol.
    /// </summary>
    private void PickState()
    {
        if(damageable.stunned)
        {
            RequestState(GroundEnemyState.STUN);
        }
        else if(detectedPlayer)
        {
            RequestState(GroundEnemyState.APPROACH);
        }
        else
        {
            RequestState(GroundEnemyState.SENTRY_PATROL);
        }
    }

    public void ActivateAlarm()
    {
        alarmActive = true;
    }

    public void DeactivateAlarm()
    {
        alarmActive = false;
    }

    /// <summary>
    /// Set when patrol escalates and cleared when the player dies; PickState reads it to choose
    /// between chasing and patrolling.
    /// </summary>
    private bool detectedPlayer;

    /// <summary>
    /// Sensing results written by UpdatePlayerRaycast or DetectPlayer and read by the states.
    /// Between raycast frames they keep their last values.
    /// </summary>
    protected bool lastPlayerNearby;
    protected bool lastPlayerRaycastHit;
    protected Vector3 lastPlayerSeenPosition;
    protected float lastPlayerDist;
    protected float lastPlayerAngle;

    /// <summary>
    /// Forces a sighting at the head position with angle 0. Detection then uses the angle curve at
    /// zero and the range curve at the real distance.
    /// </summary>
    protected void DetectPlayer()
    {
        lastPlayerRaycastHit = true;
        lastPlayerSeenPosition = VRModeManager.instance.ActiveConfig.head.position;
        lastPlayerDist = (detectionRayOrigin.position - lastPlayerSeenPosition).magnitude;
        lastPlayerAngle = 0;
    }

    /// <summary>
    /// Proximity is measured before the range and angle check, so lastPlayerNearby updates even
    /// when the player is out of sight. A raycast is then cast only on every
    /// raycastFrameInterval-th frame.
    /// </summary>
    protected void UpdatePlayerRaycast()
    {
        if(ShouldIgnorePlayer)
        {
            lastPlayerRaycastHit = false;
            return;
        }
        if(Camera.main == null)
            return;
        Vector3 dirToPlayer = Camera.main.transform.position - detectionRayOrigin.position;
        float distToPlayer = dirToPlayer.magnitude;
        Vector3 lookDirection = lookingDirectionVec;
        float angleFromDir = Vector3.Angle(lookDirection, dirToPlayer);
        // Measured from the ray origin to the camera, with no line-of-sight test.
        lastPlayerNearby = distToPlayer < nearbyDetectionRange;
        if(distToPlayer > detectionMaxRange || angleFromDir > detectionMaxAngle || PlayerDamageable.instance.dead)
        {
            lastPlayerRaycastHit = false;
            return;
        }

        // Example: interval 4 and offset 1 raycast on frames 1, 5, 9 and so on. Between those
        // frames an earlier hit stays true unless the range or angle gate above clears it.
        if(Time.frameCount % raycastFrameInterval == raycastFrameOffset)
        {
            lastPlayerRaycastHit = false;
            Ray ray = new Ray(detectionRayOrigin.position, dirToPlayer / distToPlayer);
            RaycastHit hit;
            if(Physics.Raycast(ray, out hit, detectionMaxRange, raycastLayers, QueryTriggerInteraction.Collide))
            {
                if(hit.collider.GetComponent<PlayerDetectionTrigger>())
                {
                    lastPlayerRaycastHit = true;
                    lastPlayerSeenPosition = hit.point;
                    lastPlayerDist = distToPlayer;
                    lastPlayerAngle = angleFromDir;
                }
            }
        }
    }

    /// <summary>
    /// Installs a route from a spawner. A non-null route restarts the sentry in LURK, so the state
    /// machine must already exist.
    /// </summary>
    public void SetPatrol(Transform[] patrol, int patrolId)
    {
        patrolRoute = patrol;
        this.patrolId = patrolId;
        if(patrol != null)
        {
            stateMachine.SetState(GroundEnemyState.LURK);
        }
    }

    public override void DefeatSilently()
    {
        damageable.DefeatNoDestruction();
    }

    public override void OnSpawn(Vector3 spawnVelocity)
    {
        base.OnSpawn(spawnVelocity);
    }

    /// <summary>
    /// Pulls on this target always use the Down direction.
    /// </summary>
    PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection { get { return PlayerToolWhip.WhipPullDirection.Down; } }
}
