/*
 * Drives a ground enemy that approaches the player, pounces, clings on contact, and reacts to
 * whips, melee, explosions and a pet bird. A state machine starts in APPROACH, and reaching pounce
 * range requests POUNCE. A player collision or trigger during the pounce sets a cling target and
 * requests CLING. Defeat starts finishExplodeTimer, which Update polls to spawn items, play the
 * finish sound and effect, and destroy the spider. BIRDLINKUP blocks every other state request
 * until it leaves on its own. Update also adds or removes the spider as a music combatant, and
 * pool take and return set up and tear down the whip registration, alive loop and cling state.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using ExtensionMethods;

public class GroundEnemySpider : GroundEnemyBase, IExplosionTarget, IWhipTarget, IDropNotify, IOnExplode, IExec
{
    #region private
    /// <summary>
    /// Passed to ApproachState together with OnFinishApproach, which requests POUNCE when the
    /// approach finishes.
    /// </summary>
    [SerializeField] protected float pounceRange;

    [SerializeField] protected float whipImpulse;
    [SerializeField] protected float whipUpImpulse;

    [SerializeField] protected float whipStunDuration;

    /// <summary>
    /// Collision damage is (impulse - damageImpulseThreshold) / (deathImpulseThreshold -
    /// damageImpulseThreshold); with thresholds 1 and 3, an impulse of 2 adds 0.5 and an impulse of
    /// 3 adds 1. This value must exceed damageImpulseThreshold, or the divisor is zero or negative.
    /// </summary>
    [SerializeField] protected float deathImpulseThreshold;
    [SerializeField] protected float damageImpulseThreshold;

    [SerializeField] protected float birdLinkupTime;

    /// <summary>
    /// Delay between defeat, or leaving a bird linkup while defeated, and the item spawn and
    /// destruction in Update.
    /// </summary>
    [SerializeField] protected float finishExplodeTime;
    [SerializeField] protected string spawnSound;
    [SerializeField, MasterAudioProperty] protected string bombExplodeSound;
    [SerializeField] protected PooledPrefab bombExplodeEffect;
    [SerializeField, MasterAudioProperty] protected string finishExplodeSound;
    [SerializeField] protected PooledPrefab finishExplodeEffect;
    [SerializeField, MasterAudioProperty] protected string aliveLoop;

    [SerializeField] protected ImpactBombBase bombBase;
    [SerializeField] protected SpawnExplodeItems explodeItems;

    /// <summary>
    /// One key object shared by all spiders; each Immobilize call made with it is undone only by
    /// ReleaseImmobilization with the same key.
    /// </summary>
    private static object whipImmobilizer = new object();
    /// <summary>
    /// -1 means the layer index has not been looked up yet; the first Awake fills it in.
    /// </summary>
    private static int worldItemLayer = -1;

    private GroundEnemyBase.ClingState clingState;

    private SimpleTimer finishExplodeTimer;

    /// <summary>
    /// Set on spawn so impacts from the launch do no damage; cleared by Update once the state is no
    /// longer KNOCKBACK, and by a whip pull.
    /// </summary>
    private bool immuneToCollision;
    /// <summary>
    /// Runs for 0.2 seconds after a melee hit, during which collision impulses add no damage.
    /// </summary>
    private SimpleTimer meleeHitTimer;

    /// <summary>
    /// Suppresses only the finish explode sound; reset on spawn and in Destroy.
    /// </summary>
    private bool silentDefeat;

    protected class SpiderBirdLinkup : OLBehaviorState<GroundEnemyBase.GroundEnemyState, GroundEnemySpider>
    {
        private SimpleTimer linkupTimer;

        public SpiderBirdLinkup(GroundEnemySpider behavior) : base(GroundEnemyBase.GroundEnemyState.BIRDLINKUP, behavior) {}

        public override void OnStateEnter()
        {
            base.OnStateEnter();

            // Lets the bird land on the spider without the two bodies colliding; turned back on in
            // OnStateExit.
            Physics.IgnoreCollision(myBehavior.GetComponent<Collider>(), FlyingPetBrain.pet.GetComponent<Collider>(), true);
            linkupTimer.Set(myBehavior.birdLinkupTime);

            // Cleared on enter and on every tick, so a defeat during the linkup cannot finish
            // exploding until the state exits.
            myBehavior.finishExplodeTimer.Clear();
        }

        public override void OnTick()
        {
            base.OnTick();
            
            // Falls back to WAIT when the timer runs out, the landing target is gone, or the bird
            // is no longer landed on that target.
            if (linkupTimer.finished || myBehavior.linkupTarget == null || FlyingPetBrain.pet.LandedAt != myBehavior.linkupTarget.transform)
            {
            	myMachine.SetState(GroundEnemyBase.GroundEnemyState.WAIT);
            }

            myBehavior.finishExplodeTimer.Clear();
        }

        public override void OnStateExit(GroundEnemyBase.GroundEnemyState nextState) 
        {
        	base.OnStateExit(nextState);

            Physics.IgnoreCollision(myBehavior.GetComponent<Collider>(), FlyingPetBrain.pet.GetComponent<Collider>(), false);

             // If the spider can still be pecked on exit, it becomes a kinematic item on the
             // WorldItems layer and the bird is sent to circle over it.
             BirdPickupableObject pob = myBehavior.GetComponent<BirdPickupableObject>();
            if (pob && pob.CanPeck)
            {
                pob.OnPeck(false);
                FlyingPetBrain.pet.RequestCircleOver(myBehavior.transform.position, false);
                FlyingPetBrain.pet.SetBoredomTimer(0.5f);
                myBehavior.body.isKinematic = true;
                myBehavior.gameObject.layer = worldItemLayer;
            }

            // A spider defeated while linked restarts the finish timer here, because the linkup
            // kept clearing it.
            if (myBehavior.damageable.defeated)
            {
                myBehavior.finishExplodeTimer.Set(myBehavior.finishExplodeTime);
            }
            else
            {
                myBehavior.finishExplodeTimer.Clear();
            }
        }
    }
    #endregion private

    protected void Awake()
    {
        base.Awake();
        
        if (worldItemLayer == -1)
        {
            worldItemLayer = LayerMask.NameToLayer("WorldItems");
        }

        // Removed again in OnDestroy so the player's health event does not keep a reference to a
        // destroyed spider.
        PlayerDamageable.instance.OnHealthEmpty += OnPlayerHealthEmpty;
    }

    void IExec.Execute()
    {
        DespawnWhenReady();
    }

    protected void OnDestroy()
    {
        PlayerDamageable.instance.OnHealthEmpty -= OnPlayerHealthEmpty;
        
        PlayerToolWhip.RemoveWhipTarget(this);
        clingState.OnDestroy();
    } 
    private void OnPlayerHealthEmpty()
    {
        Destroy(); // die when player dies. since this is sticky, want to force release
    }

    protected override void SetupStateMachine()
    {      
        stateMachine = new OLStateMachine<GroundEnemyBase.GroundEnemyState>(20);

        stateMachine.AddState(new WaitState());

        ApproachState approachState = new ApproachState(this, pounceRange, OnFinishApproach);
        stateMachine.AddState(approachState);

        stateMachine.AddState(new PounceState(this));
        stateMachine.AddState(new RecoverState(this, AttackPlayer));

        stateMachine.AddState(new StunState(this, false));
        stateMachine.AddState(new KnockbackState(this, false));

        clingState = new ClingState(this);
        stateMachine.AddState(clingState);

        stateMachine.AddState(new SpiderBirdLinkup(this));

        // A pooled spider is put back into APPROACH in OnTakeFromPool.
        stateMachine.Startup(GroundEnemyState.APPROACH);
    }

    public override void OnSpawn(Vector3 spawnVelocity)
    {
        base.OnSpawn(spawnVelocity);
        silentDefeat = false;

        // Spawning goes through KNOCKBACK so the velocity change launches the body, with collision
        // damage blocked until the state changes.
        stateMachine.SetState(GroundEnemyState.KNOCKBACK);
        body.AddForce(spawnVelocity, ForceMode.VelocityChange);
    
        immuneToCollision  = true;

        animator.SetTrigger("jump");

        if (spawnSound != string.Empty)
        {
            AudioManager.instance.PlaySound3DFollowTransform(spawnSound, this.transform);
        }
    }

    protected override void RequestState(GroundEnemyBase.GroundEnemyState newState)
    {
        // While linked, every request is ignored, including another BIRDLINKUP; only the linkup
        // state itself switches out.
        if (stateMachine.state == GroundEnemyState.BIRDLINKUP)
        {
            return;
        }

        // The linkup is set directly and skips base.RequestState.
        if (newState == GroundEnemyState.BIRDLINKUP)
        {
            stateMachine.SetState(newState);
            return;
        }

        // An APPROACH request becomes WAIT while ShouldIgnorePlayer is true.
        if (newState == GroundEnemyState.APPROACH && ShouldIgnorePlayer)
        {
            newState = GroundEnemyState.WAIT;
        }
        base.RequestState(newState);
    }

    protected override void Damageable_OnEndStunned(Damageable obj)
    {
        // An ending stun does not cut short a knockback that is still running.
        if (stateMachine.state != GroundEnemyState.KNOCKBACK)
        {
            RequestState(GroundEnemyState.RECOVER);
        }
    }

    protected void OnFinishApproach()
    {
        RequestState(GroundEnemyState.POUNCE);
    }

    protected void OnCollisionEnter(Collision coll)
    {
        // Impact damage applies only outside POUNCE and CLING, after the spawn immunity ends, and
        // not within 0.2 seconds of a melee hit.
        if (stateMachine.state != GroundEnemyState.POUNCE && stateMachine.state != GroundEnemyState.CLING && 
            !immuneToCollision && meleeHitTimer.UnsetOrFinished)
        {
            if (!coll.collider.GetComponent<OLFirstPersonController>()) // don't do damage on player collision. Let melee system handle it.
            {
                float collisionForce = coll.impulse.magnitude;
                if (collisionForce > damageImpulseThreshold)
                {
                    damageable.AddDamage((collisionForce - damageImpulseThreshold) / (deathImpulseThreshold - damageImpulseThreshold));
                }
            }
        }
        else if (stateMachine.state == GroundEnemyState.POUNCE)
        {
            OLFirstPersonController fpsController = coll.collider.GetComponent<OLFirstPersonController>();

            if (fpsController)
            {
                // An existing cling target is kept; if the sockets return no anchor, the spider
                // stays in POUNCE.
                if (clingState.target == null)
                {
                    clingState.target = PlayerSockets.instance.GetSpiderBotAnchor();
                }

                if (clingState.target != null)
                {
                    RequestState(GroundEnemyState.CLING);
                }
            }
        }
        // Fired for every collision, whichever branch ran.
        FireCollisionEnterEvent(coll);
    }

    protected void OnTriggerEnter(Collider coll)
    {
        if (stateMachine.state == GroundEnemyState.POUNCE)
        {
            // Same cling hand-off as the collision path, but the anchor comes from the trigger's
            // own sockets.
            PlayerDetectionTrigger playerTrigger = coll.GetComponent<PlayerDetectionTrigger>();

            if (playerTrigger)
            {
                if (clingState.target == null)
                {
                    clingState.target = playerTrigger.Sockets.GetSpiderBotAnchor();
                }

                if (clingState.target != null)
                {
                    RequestState(GroundEnemyState.CLING);
                }
            }
        }
    }

    public override void OnMeleeHit()
    {
        base.OnMeleeHit();
        if (!damageable.defeated)
        {
            RequestState(GroundEnemyState.KNOCKBACK);
            damageable.OnBatonHit();
            
            // Checked again because OnBatonHit can defeat the spider, and a defeated spider skips
            // the hit reaction.
            if (!damageable.defeated)
            {
                animator.SetTrigger("hitreact01");
            }

            meleeHitTimer.Set(0.2f);
        }
    }

    protected override void OnDefeated(Damageable dam)
    {
        base.OnDefeated(dam);
        if (setAsCombatant)
        {
            MusicManager.RemoveCombatant(this);
            setAsCombatant = false;
        }
        animator.SetTrigger("shocked");
        // Made non-kinematic so the defeated body falls while the finish timer runs.
        body.isKinematic = false;
        
        finishExplodeTimer.Set(finishExplodeTime);

        if (aliveLoopResult != null) 
        { 
            aliveLoopResult.ActingVariation.Stop(false, false, true);
            aliveLoopResult = null;
        }
    }

    void IExplosionTarget.OnExplosionHit(ExploderBase exploder)
    {
        // A blinding explosion only blinds; any other exploder defeats an undefeated spider
        // outright.
        if (exploder is ExploderBlind)
        {
            Blind((exploder as ExploderBlind).BlindTime);
        } 
        else if (!damageable.defeated)
        {
            damageable.Defeat();
            body.isKinematic = false;
        }
    }

    void IWhipTarget.DoImpact(PlayerToolWhip whip)
    {
        // The spider is immobilized before the early returns, so during a linkup or while held by
        // the bird it stays immobilized until IWhipTarget.Release.
        damageable.Immobilize(whipImmobilizer);

        if (stateMachine.state == GroundEnemyState.BIRDLINKUP)
        {
            return;
        }
        else if (FlyingPetBrain.pet.IsHolding(GetComponent<BirdPickupableObject>()))
        {
            return;
        }

        if (!damageable.defeated)
        {
            animator.SetTrigger("whipped");
        }
    }

    void IWhipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction)
    {
        immuneToCollision = false;

        if (stateMachine.state == GroundEnemyState.BIRDLINKUP)
        {
            return;
        }
        else if (FlyingPetBrain.pet.IsHolding(GetComponent<BirdPickupableObject>()))
        {
            return;
        }

        if (directionType == PlayerToolWhip.WhipPullDirection.Down)
        {
            // A downward pull is replaced by the direction from the player's head to the spider,
            // passed through Flatten(0) and normalized, so the spider is pushed away from the
            // player.
            direction = (transform.position - VRModeManager.instance.ActiveConfig.head.position).Flatten(0).normalized;
        }

        // Immobilization is released before the stun and the two impulses, so the body can move.
        damageable.ReleaseImmobilization(whipImmobilizer);
        damageable.Stun(whipStunDuration);
        body.AddForce(direction * whipImpulse, ForceMode.Impulse);
        body.AddForce(Vector3.up * whipUpImpulse, ForceMode.Impulse);
        if (!damageable.defeated)
        {
            animator.SetTrigger("pulled");
        }
    }

    void IWhipTarget.Release()
    {
        damageable.ReleaseImmobilization(whipImmobilizer);
    }

    public override bool BirdCanAttack()
    {
        // Also false while the object is inactive, for example while it sits in the pool.
        return !damageable.defeated && gameObject.activeInHierarchy;
    }

    public override void HandlePetAttack(KeyValuePair<Vector3, Vector3> impulse, FlyToTarget landTarget)
    {
        base.HandlePetAttack(impulse, landTarget);
        
        BirdPickupableObject pob = GetComponent<BirdPickupableObject>();
        // Only a peckable spider enters the linkup; linkupTarget is stored so the linkup tick can
        // compare it with where the bird has landed.
        if (pob && pob.CanPeck)
        {
            RequestState(GroundEnemyState.BIRDLINKUP);
            FlyingPetBrain.pet.ForceLandImmediate(landTarget, "spiderbotlinkup", 0f, false, false, false);
            animator.SetTrigger("spiderbotlinkup");

            linkupTarget = landTarget;
        }
    }

    void IDropNotify.OnDrop()
    {
        animator.SetTrigger("dropped");
    }

    void IOnExplode.OnExploded()
    {
        OnBombExploded();
    }

    public void OnBombExploded()
    {
        // A bomb explosion ends the spider through DestroyCleanup right away and does not go
        // through the finish timer or item spawn.
        MasterAudio.PlaySound3DAtVector3AndForget(bombExplodeSound, transform.position);

        if (bombExplodeEffect != null)
        {
            PooledPrefab expl = PrefabPools.instance.GetInstance(bombExplodeEffect);
            expl.transform.position = this.transform.position;
            expl.transform.rotation = this.transform.rotation;
        }

        DestroyCleanup();
    }

    public override void DefeatSilently()
    {
        // The flag is set before DefeatNoDestruction, so the later finish explosion plays no
        // sound.
        silentDefeat = true;
        damageable.DefeatNoDestruction();
    }

    protected override void Update()
    {
        base.Update();

        if (stateMachine.state != GroundEnemyState.KNOCKBACK)
        {
            immuneToCollision = false;
        }
    
        // Fires once: the timer is cleared before Destroy, so items and effects do not repeat.
        if (finishExplodeTimer.SetAndFinished)
        {
            if (explodeItems != null)
            {
                explodeItems.SpawnItems();
            }

            if (!silentDefeat)
            {
                MasterAudio.PlaySound3DAtVector3AndForget(finishExplodeSound, transform.position);
            }
            
            if (finishExplodeEffect != null)
            {
                PooledPrefab expl = PrefabPools.instance.GetInstance(finishExplodeEffect);
                expl.transform.position = this.transform.position;
                expl.transform.rotation = this.transform.rotation;
            }
            finishExplodeTimer.Clear();
            Destroy();
        }

        bool raiseMusicLevel = false;
        if (!damageable.defeated && gameObject.activeInHierarchy)
        {
            Vector3 vrHead = VRModeManager.instance.ActiveConfig.head.position;

            // Hysteresis: the spider joins within 16 units (256 squared) and leaves beyond 18 (324
            // squared); at 17 units, a combatant stays in and a non-combatant stays out.
            if ((vrHead - transform.position).sqrMagnitude < (setAsCombatant ? inCombatRangeSqLeave : inCombatRangeSq))
            {
                raiseMusicLevel = true;
            }
        }

        if (raiseMusicLevel && !setAsCombatant)
        {
            MusicManager.AddCombatant(this);
            setAsCombatant = true;
        }
        else if (!raiseMusicLevel && setAsCombatant)
        {
            MusicManager.RemoveCombatant(this);
            setAsCombatant = false;
        }

        // A pending despawn waits until the spider is out of combat range.
        if (!damageable.defeated && wantsToDespawn && !raiseMusicLevel)
        {
            Destroy();
        }

        // In an explore save, an undefeated spider never keeps approaching and is turned to WAIT.
        if (!damageable.defeated && GameSave.IsExploreSave && stateMachine.state == GroundEnemyState.APPROACH)
        {
            RequestState(GroundEnemyState.WAIT);
        }
    }

    protected override void OnTakeFromPool()
    {
        base.OnTakeFromPool();

        stateMachine.SetState(GroundEnemyState.APPROACH);
        PlayerToolWhip.AddWhipTarget(this);
        // Clears a timer that may be left over from a previous use of this pooled object.
        finishExplodeTimer.Clear();

        aliveLoopResult = MasterAudio.PlaySound3DFollowTransform(aliveLoop, transform, followChildren:false);
    }

    protected override void OnReturnToPool()
    {
        base.OnReturnToPool();

        PlayerToolWhip.RemoveWhipTarget(this);
        finishExplodeTimer.Clear();
        // Restores the layer, which a cling or bird pickup may have changed.
        gameObject.layer = leaveClingLayer;

        if (aliveLoopResult != null) 
        { 
            aliveLoopResult.ActingVariation.Stop(false, false, true);
            aliveLoopResult = null;
        }

        // Disarms the carried bomb so a returned spider cannot explode from the pool.
        bombBase.Disarm();

        clingState.OnDestroy();
    }

    PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection
    {
        get 
        {
            // Automatic whip pulls always pull the spider back.
            return PlayerToolWhip.WhipPullDirection.Back;
        }
    } 

    protected override void Destroy()
    {
        if (setAsCombatant)
        {
            MusicManager.RemoveCombatant(this);
            setAsCombatant = false;
        }
        silentDefeat = false;
        // Leaves CLING for WAIT first, so the cling state exits before the base destruction runs.
        if (stateMachine.state == GroundEnemyState.CLING)
        {
            stateMachine.SetState(GroundEnemyState.WAIT);
        }
        base.Destroy();
    }

    private const float inCombatRangeSq = 256f;
    private const float inCombatRangeSqLeave = 324f;

    /// <summary>
    /// Tracks whether MusicManager currently counts this spider; every path that removes it also
    /// resets the flag.
    /// </summary>
    private bool setAsCombatant = false;

    /// <summary>
    /// Handle to the looping alive sound; stopped and cleared on defeat and on return to the pool.
    /// </summary>
    private PlaySoundResult aliveLoopResult;
}
