/*
 * A heavier sentry enemy built on the ground sentry, with a shield, two whip-able hand targets and
 * a deployable cannon. SetupStateMachine wires patrol, approach, recover, stun, knockback,
 * exposed, whipped and repel-bird states around HeavySentryDeploy. HeavySentryDeploy is the
 * GROUNDATTACK state and runs its own sub-state machine: deploy, search for the player, charge a
 * ring of targeting lasers, fire a pooled projectile, punch at close range, then undeploy back to
 * patrol. The shield starts up. A non-blinding explosion lowers it, or two successful pulls on the
 * hand targets do, recorded as bits in punchSelfCounts. Only after that do whip pulls and whip
 * impacts take effect. The exposed and repel-bird states share linkupWasDeployed, so that a pet
 * linkup during deployment returns the sentry to GROUNDATTACK rather than to patrol.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using Rewired;

public class GroundEnemyHeavySentry : GroundEnemySentry {

    /// <summary>
    /// Durations handed to the SimpleTimer of each deploy sub-state: deploy animation, search
    /// window, laser charge-up, post-shot wait and undeploy animation.
    /// </summary>
    [SerializeField] protected float deployTime;
    /// <summary>
    /// How long SearchingState waits for a player raycast hit before it switches to UNDEPLOYING.
    /// </summary>
    [SerializeField] protected float maxDeploySearchTime;
    [SerializeField] protected float chargeUpTime;
    [SerializeField] protected float fireTime;
    [SerializeField] protected float undeployTime;

    [SerializeField] protected Transform projectileSpawn;
    [SerializeField] protected PooledPrefab projectilePrefab;
    /// <summary>
    /// Parallel to targetingLaserImpacts and indexed the same way. Entry 0 is the central laser
    /// aimed at the player, and the rest form a rotating cone around it, so the impacts array needs
    /// at least as many entries as this one.
    /// </summary>
    [SerializeField] protected LineRenderer[] targetingLasers;
    [SerializeField] protected GameObject[] targetingLaserImpacts;
    [SerializeField] protected SpiderSpawnerSentryCannon spiderSpawner;

    [SerializeField] protected Transform lookForwardBone;
    [SerializeField] protected EyeContact eyeContact;
    [SerializeField] protected Transform linkupRoot;
    /// <summary>
    /// Linkup name passed to the pet when it force-lands on a stunned sentry in HandlePetAttack.
    /// </summary>
    [SerializeField] protected string undeployedLinkup;
    [SerializeField, MasterAudioProperty] protected string chargeUpSound;
    [SerializeField] protected ParticleSystem[] chargeUpEffects;

    /// <summary>
    /// Hand targets whose successful pulls are recorded in punchSelfCounts. Entry 0 sets bit 1 and
    /// any other entry sets bit 2, matching the 1 &lt;&lt; i test in AllowWhipHands only for two
    /// entries.
    /// </summary>
    [SerializeField] protected WhipTargetHeavySentry[] whipTargets;
    [SerializeField] protected PooledPrefab punchEffectPrefab;
    [SerializeField] protected Transform leftPunchEffectTransform;
    [SerializeField] protected Transform rightPunchEffectTransform;
    /// <summary>
    /// Used both for the stun after a whip pull on an exposed sentry and for the self-punch stun
    /// once the shield drops.
    /// </summary>
    [SerializeField] protected float punchStunDuration;
    [SerializeField] protected float meleePlayerRange;
    [SerializeField] protected float meleeDuration;
    /// <summary>
    /// Player health removed per second while the player's camera is within meleePlayerRange during
    /// MeleeState.
    /// </summary>
    [SerializeField] protected float meleeDPS;

    /// <summary>
    /// Consecutive failed hand pulls. It is reset by a success, or after reaching 2, when the extra
    /// whip hint is requested.
    /// </summary>
    private int whipFailCount;
    /// <summary>
    /// Bitmask of hands that have punched the sentry, with bit 1 and bit 2. Reaching 3 lowers the
    /// shield; PunchSelfStun clears it.
    /// </summary>
    private int punchSelfCounts;

    /// <summary>
    /// Set by the first non-blind explosion or by both hands punching; nothing in this class sets
    /// it back to false.
    /// </summary>
    private bool shieldsDown = false;
    /// <summary>
    /// True only between ChargingState's enter and exit.
    /// </summary>
    private bool charging = false;
    /// <summary>
    /// Whether the current linkup or repel sequence interrupted GROUNDATTACK, so the state that
    /// ends the sequence can resume deployment.
    /// </summary>
    private bool linkupWasDeployed = false;

    /// <summary>
    /// A blinded sentry ignores the player entirely.
    /// </summary>
    protected override bool ShouldIgnorePlayer {
        get {
            return IsBlind;
        }
    }

    /// <summary>
    /// Always false here; whipping this sentry goes through the hand targets and the
    /// DoWhipPull/DoImpact overrides below.
    /// </summary>
    protected override bool whippableSentry {
        get {
            return false;
        }
    }

    /// <summary>
    /// Uses the animated head bone's forward, so the facing direction follows the animation rather
    /// than the root transform.
    /// </summary>
    protected override Vector3 lookingDirectionVec {
        get {
            return lookForwardBone.forward;
        }
    }

    /// <summary>
    /// Lasers and their impact markers start hidden; ChargingState shows them and hides them on
    /// exit.
    /// </summary>
    protected void Awake() {
        base.Awake();
        if (targetingLasers != null)
            foreach (LineRenderer lr in targetingLasers)
                lr.gameObject.SetActive(false);
        if (targetingLaserImpacts != null)
            foreach(GameObject go in targetingLaserImpacts)
                go.SetActive(false);
    }

    /// <summary>
    /// Eye contact is switched off at setup and later driven from Update through facingMode. The
    /// machine starts in SENTRY_PATROL, and the patrol state is also kept in myPatrolState for the
    /// approach state and OnMeleeHit.
    /// </summary>
    protected override void SetupStateMachine() {

        eyeContact.enabled = false;

        stateMachine = new OLStateMachine<GroundEnemyState>(20);

        stateMachine.AddState(new WaitState());

        myPatrolState = new SentryPatrol(this);

        ApproachState approachState = new SentryApproach(this, attackRange, myPatrolState, OnFinishApproach);
        stateMachine.AddState(approachState);
        stateMachine.AddState(new HeavySentryDeploy(this));
        stateMachine.AddState(new SentryRecoverState(this, AttackPlayer));
        stateMachine.AddState(new SentryStunState(this, true));
        stateMachine.AddState(new SentryKnockbackState(this, true));
        stateMachine.AddState(myPatrolState);
        stateMachine.AddState(new HeavySentryExposed(this));
        stateMachine.AddState(new SentryWhipped(this));
        stateMachine.AddState(new HeavySentryRepelBird(this));

        stateMachine.Startup(GroundEnemyState.SENTRY_PATROL);
    }

    /// <summary>
    /// Runs the shared update first, then maps facingMode onto eye contact. FORWARD turns it off,
    /// NOCHANGE holds the current aim, and ATPOINT aims at facingPoint.
    /// </summary>
    protected override void Update() {
        UpdateImpl();

        switch (facingMode) {
            case FacingMode.FORWARD:
                eyeContact.Deactivate();
                break;
            case FacingMode.NOCHANGE:
                eyeContact.Activate();
                eyeContact.Freeze();
                break;
            case FacingMode.ATPOINT:
                eyeContact.Activate();
                eyeContact.OverrideTarget(facingPoint);
                break;
        }
    }

    /// <summary>
    /// With the shield up, a non-blinding explosion deals no damage. It only drops the shield,
    /// exposes both faces, plays a hit reaction and disables both hand targets. A blinding
    /// explosion, or any explosion once the shield is down, goes to the base handling.
    /// </summary>
    public override void OnExplosionHit(ExploderBase exploder) {
        if (shieldsDown || exploder is  ExploderBlind) {
            base.OnExplosionHit(exploder);
        }
        else {
            shieldsDown = true;
            animator.SetBool("LeftFaceExposed", true);
            animator.SetBool("RightFaceExposed", true);
            animator.SetTrigger("hitreact01");
            for (int i = 0; i < whipTargets.Length; i++) {
                whipTargets[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Runs base defeat handling, then defeats any spawned spiders and disables the hand targets,
    /// whose AllowWhipHands check also sees the defeated flag.
    /// </summary>
    protected override void OnDefeated(Damageable dam) {
        base.OnDefeated(dam);
        if (spiderSpawner != null) {
            spiderSpawner.DefeatSpiders();
        }
        AllowWhipHands(false);
    }

    /// <summary>
    /// Raises detection to 0.95 without lowering a higher value, and records the player's head as
    /// the last seen position. A detection of 0.4, for example, becomes 0.95, while 0.98 is left
    /// alone.
    /// </summary>
    public override void OnMeleeHit() {
        if (myPatrolState != null && myPatrolState.detectionAmount < 0.95f) {
            myPatrolState.detectionAmount = 0.95f;
            lastPlayerSeenPosition = VRModeManager.instance.ActiveConfig.head.position;
        }
    }

    /// <summary>
    /// While deployed (GROUNDATTACK) a stun only sets the animator flag and skips the base
    /// handling, so the deploy state stays active. HeavySentryDeploy.OnTick then pauses the
    /// sub-states or sends them back to SEARCHING.
    /// </summary>
    protected override void Damageable_OnStunned(Damageable obj) {
        if (stateMachine.state != GroundEnemyState.GROUNDATTACK)
            base.Damageable_OnStunned(obj);
        else {
            animator.SetBool("stunned_bool", true);
        }
    }

    /// <summary>
    /// The animator flag is always cleared, but the base end-of-stun handling runs only outside
    /// GROUNDATTACK, mirroring Damageable_OnStunned.
    /// </summary>
    protected override void Damageable_OnEndStunned(Damageable obj) {
        animator.SetBool("stunned_bool", false);
        if (stateMachine.state != GroundEnemyState.GROUNDATTACK) {
            base.Damageable_OnEndStunned(obj);
        }
    }

    /// <summary>
    /// Ignored while the shield is up. Afterwards each pull plays the pulled animation and starts a
    /// punchStunDuration stun, unless the sentry is defeated or already stunned.
    /// </summary>
    public override void DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction) {
        if (!shieldsDown)
            return;
        if (!damageable.defeated) {
            animator.SetTrigger("whippulled");
            if (!damageable.stunned) {
                damageable.Stun(punchStunDuration);
            }
        }
    }

    /// <summary>
    /// A stunned sentry lets the pet land with the undeployed linkup, extends the stun by
    /// petLinkupStunDuration and goes to SENTRY_EXPOSED. An active sentry goes to REPEL_BIRD
    /// instead. Either way linkupTarget records the landing target, and a defeated sentry ignores
    /// the attack.
    /// </summary>
    public override void HandlePetAttack(KeyValuePair<Vector3, Vector3> impulse, FlyToTarget landTarget) {
        if (damageable.defeated)
            return;

        if (damageable.stunned) {
            linkupTarget = landTarget;
            FlyingPetBrain.pet.ForceLandImmediate(landTarget, undeployedLinkup);
            damageable.Stun(petLinkupStunDuration);
            RequestState(GroundEnemyState.SENTRY_EXPOSED);
        } else {
            linkupTarget = landTarget;
            RequestState(GroundEnemyState.REPEL_BIRD);
        }
    }

    /// <summary>
    /// Clears the punch bits and starts the self-punch stun. It is only called once shieldsDown is
    /// true, so AllowWhipHands keeps the hands disabled afterwards.
    /// </summary>
    private void PunchSelfStun() {
        punchSelfCounts = 0;
        damageable.Stun(punchStunDuration);
    }

    public void OnAttachHandWhip(WhipTargetHeavySentry whipTarget) {
    }

    /// <summary>
    /// The shield breaks the whip on impact; once it is down, the impact goes to the base handling.
    /// </summary>
    public override void DoImpact(PlayerToolWhip whip) {
        if (!shieldsDown) {
            whip.BreakWhip();
        }
        else
            base.DoImpact(whip);
    }

    /// <summary>
    /// Every pull, won or lost, disables the pulled hand, stops the charge effects and requests
    /// RECOVER. A success sets that hand's bit, spawns the punch effect on the matching side and
    /// exposes that face. For example, target 0 succeeding gives mask 1 with no stun, and the other
    /// target then gives mask 3, which lowers the shield and stuns.
    /// </summary>
    public void OnPullHandWhip(WhipTargetHeavySentry whipTarget, bool success, bool failFront) {

        whipTarget.enabled = false;
        for (int i = 0; i < chargeUpEffects.Length; i++) {
            chargeUpEffects[i].Stop();
        }

        RequestState(GroundEnemyState.RECOVER);

        if (success) {
            if (whipTarget == whipTargets[0])
                punchSelfCounts |= 1;
            else
                punchSelfCounts |= 2;
            
            if (punchEffectPrefab != null) {
                PooledPrefab pfx = PrefabPools.instance.GetInstance(punchEffectPrefab, null, true, false);
                if (pfx != null) {
                    Transform t = whipTarget.IsLeft ? leftPunchEffectTransform : rightPunchEffectTransform;
                    pfx.transform.SetPositionAndRotation(t.position, t.rotation);
                }
            }
            
            if (whipTarget.IsLeft) {
                animator.SetTrigger("whipattachleftpunch");
                animator.SetBool("LeftFaceExposed", true);
            }
            else {
                animator.SetTrigger("whipattachrightpunch");
                animator.SetBool("RightFaceExposed", true);
            }
            // Also stuns on any later successful punch once the shield is already down.
            if (punchSelfCounts == (1 | 2) || shieldsDown) {
                shieldsDown = true;
                PunchSelfStun();
            }
            HintManager.StopHint(HintManager.Hints.WHIP);
            whipFailCount = 0;
        }
        else {
            if (whipTarget.IsLeft)
                animator.SetTrigger(failFront ? "whipattachleftfailfront" : "whipattachleftfailside");
            else
                animator.SetTrigger(failFront ? "whipattachrightfailfront" : "whipattachrightfailside");
            // Every second consecutive failure requests the extra whip hint and restarts the
            // count, so failures 2, 4 and 6 each request it.
            whipFailCount++;
            if (whipFailCount == 2) {
                HintManager.RequestHint(HintManager.Hints.WHIPEXTRA, true);
                whipFailCount = 0;
            }
        }
    }
  
    /// <summary>
    /// A hand is enabled only when allowed, the sentry is not stunned or defeated, the shield is up
    /// and that hand's bit is clear. For example, with mask 1 only whipTargets[1] can be enabled.
    /// </summary>
    protected void AllowWhipHands(bool allow) {
        for (int i = 0; i < whipTargets.Length; i++) {

            whipTargets[i].enabled = allow && !stunned && !damageable.defeated && !shieldsDown && ((punchSelfCounts & (1 << i)) == 0);
        }
    }

    /// <summary>
    /// Exposed state that remembers whether the linkup interrupted GROUNDATTACK. On takeoff it
    /// returns there with a brief forced stun of 0.2 instead of the base takeoff.
    /// </summary>
    protected class HeavySentryExposed : SentryExposed {
        public HeavySentryExposed(GroundEnemyHeavySentry behavior) : base(behavior) {
        }

        public override void OnStateEnter() {
            (myBehavior as GroundEnemyHeavySentry).linkupWasDeployed = myMachine.previousState == GroundEnemyState.GROUNDATTACK;
            base.OnStateEnter();

            GroundEnemyHeavySentry ghs = myBehavior as GroundEnemyHeavySentry;
            // Turns the linkup root to the eye contact's current yaw, so the linkup matches where
            // the head is aimed.
            ghs.linkupRoot.localRotation = Quaternion.Euler(0, ghs.eyeContact.CurrentHorizontalRotation, 0);
        }

        protected override void OnTakeoff() {
            if ((myBehavior as GroundEnemyHeavySentry).linkupWasDeployed) {
                (myBehavior as GroundEnemyHeavySentry).damageable.ForceStunDuration(0.2f);
                myMachine.SetState(GroundEnemyState.GROUNDATTACK);
            }
            else
                base.OnTakeoff();
        }
    }

    /// <summary>
    /// Repel-bird state for an unstunned sentry, using the counter linkup animation. When its timer
    /// ends it resumes deployment or patrol, depending on linkupWasDeployed.
    /// </summary>
    protected class HeavySentryRepelBird : SentryRepelBird {
        public HeavySentryRepelBird(GroundEnemyHeavySentry gehs) : base(gehs) {
        }

        protected override string LinkupString {
            get {
                return "hvysentrycounter";
            }
        }

        /// <summary>
        /// The deployed flag carries through a chain such as GROUNDATTACK → SENTRY_EXPOSED →
        /// REPEL_BIRD, which is why the exposed case keeps the existing value rather than
        /// recomputing it.
        /// </summary>
        public override void OnStateEnter() {
            (myBehavior as GroundEnemyHeavySentry).linkupWasDeployed = 
                myMachine.previousState == GroundEnemyState.GROUNDATTACK || 
                (myMachine.previousState == GroundEnemyState.SENTRY_EXPOSED && (myBehavior as GroundEnemyHeavySentry).linkupWasDeployed);
            base.OnStateEnter();
        }

        protected override void TimerFinished() {
            if ((myBehavior as GroundEnemyHeavySentry).linkupWasDeployed) {
                myMachine.SetState(GroundEnemyState.GROUNDATTACK);
            }
            else {
                myMachine.SetState(GroundEnemyState.SENTRY_PATROL);
            }
        }
    }

    /// <summary>
    /// GROUNDATTACK state. It starts and stops the spider spawner and ticks its own sub-state
    /// machine. isDeployed outlives the state: DeployState sets it and UndeployingState clears it,
    /// so re-entering while deployed skips the deploy animation.
    /// </summary>
    protected class HeavySentryDeploy : OLBehaviorState<GroundEnemyState, GroundEnemyHeavySentry> {
          
        protected OLStateMachine<DeploySubStates> subStateMachine;

        private bool isDeployed;

        public HeavySentryDeploy(GroundEnemyHeavySentry behavior) : base(GroundEnemyState.GROUNDATTACK, behavior) {

            subStateMachine = new OLStateMachine<DeploySubStates>(6);
            subStateMachine.AddState(new DeployState(myBehavior, this));
            subStateMachine.AddState(new SearchingState(myBehavior));
            subStateMachine.AddState(new ChargingState(myBehavior));
            subStateMachine.AddState(new FiringState(myBehavior));
            subStateMachine.AddState(new MeleeState(myBehavior));
            subStateMachine.AddState(new UndeployingState(myBehavior, this));
            // Idle sub-state; switching to it on exit runs the active sub-state's exit logic.
            subStateMachine.AddState(new OLState<DeploySubStates>(DeploySubStates.NONE));
        }

        public override void OnStateEnter() {
            
            base.OnStateEnter();

            // A first entry plays the deploy animation. Re-entry after a stun, linkup or repel
            // goes straight to SEARCHING.
            if (!isDeployed) {
                subStateMachine.SetState(DeploySubStates.DEPLOYING);
            }
            else {
                subStateMachine.SetState(DeploySubStates.SEARCHING);
            }

            myBehavior.spiderSpawner.StartFiring();
        }

        public override void OnTick() {
            
            base.OnTick();

            // While stunned, the sub-machine is not ticked. By enum order CHARGING (2) and FIRING
            // (3) fall between SEARCHING (1) and UNDEPLOYING (4), so they are reset to SEARCHING.
            // DEPLOYING, SEARCHING, UNDEPLOYING and MELEE (5) are only paused.
            if (myBehavior.stunned) {
                if (subStateMachine.state > DeploySubStates.SEARCHING && subStateMachine.state < DeploySubStates.UNDEPLOYING) {
                    subStateMachine.SetState(DeploySubStates.SEARCHING);
                }
            }
            else
                subStateMachine.Tick();
        }

        public override void OnStateExit(GroundEnemyState nextState) {
            base.OnStateExit(nextState);

            myBehavior.spiderSpawner.StopFiring();

            // Switching to NONE runs the current sub-state's exit, which turns off the lasers and
            // charge effects. The whip hands are disabled here as well.
            subStateMachine.SetState(DeploySubStates.NONE);
            myBehavior.AllowWhipHands(false);

            myBehavior.LookForward();
        }

        /// <summary>
        /// Plays the deploy animation while turning toward the camera. isDeployed is set on entry,
        /// so an interruption partway through still counts as deployed.
        /// </summary>
        protected class DeployState: OLBehaviorState<DeploySubStates, GroundEnemyHeavySentry> {

            private SimpleTimer deployTimer;
            private HeavySentryDeploy parentState;

            public DeployState(GroundEnemyHeavySentry behavior, HeavySentryDeploy parentState) : base(DeploySubStates.DEPLOYING, behavior) {
                this.parentState = parentState;
            }

            public override void OnStateEnter() {
                base.OnStateEnter();

                deployTimer.Set(myBehavior.deployTime);
                myBehavior.animator.SetTrigger("deploystart");
                parentState.isDeployed = true;
            }

            public override void OnTick() {
                base.OnTick();

                if (Camera.main != null) {
                    myBehavior.LookAtPoint(Camera.main.transform.position);
                }
                if (deployTimer.finished) {
                    if (Camera.main != null) {
                        // Compares squared distances. With meleePlayerRange 3, for example, a
                        // camera 2 units away (4 < 9) goes to MELEE.
                        if ((Camera.main.transform.position - myBehavior.transform.position).sqrMagnitude < myBehavior.meleePlayerRange * myBehavior.meleePlayerRange) {
                            myMachine.SetState(DeploySubStates.MELEE);
                            return;
                        }
                    }
                    myMachine.SetState(DeploySubStates.SEARCHING);
                }
            }

            public override void OnStateExit(DeploySubStates nextState) {
                base.OnStateExit(nextState);
                // Hands are disabled when leaving deploy; SearchingState is the only sub-state
                // that re-enables them.
                myBehavior.AllowWhipHands(false);
            }
        }

        protected class SearchingState: OLBehaviorState<DeploySubStates, GroundEnemyHeavySentry> {

            private SimpleTimer maxSearchTimer;

            public SearchingState(GroundEnemyHeavySentry behavior) : base(DeploySubStates.SEARCHING, behavior) {
            }

            /// <summary>
            /// Clearing the raycast flag makes CHARGING wait for a fresh hit rather than a stale
            /// one, and the search window restarts on each entry.
            /// </summary>
            public override void OnStateEnter() {
                base.OnStateEnter();

                maxSearchTimer.Set(myBehavior.maxDeploySearchTime);
                myBehavior.lastPlayerRaycastHit = false;
                myBehavior.AllowWhipHands(true);
            }

            public override void OnTick() {
                base.OnTick();

                if (myBehavior.stunned) {
                    maxSearchTimer.Set(myBehavior.maxDeploySearchTime);
                    return;
                }

                // A fresh hit moves to CHARGING. With no hit before maxDeploySearchTime runs out,
                // the sentry undeploys.
                myBehavior.UpdatePlayerRaycast();
                if (myBehavior.lastPlayerRaycastHit) {
                    myMachine.SetState(DeploySubStates.CHARGING);
                }
                else if (maxSearchTimer.finished){
                    myMachine.SetState(DeploySubStates.UNDEPLOYING);
                }
            }
        }

        protected class ChargingState : OLBehaviorState<DeploySubStates, GroundEnemyHeavySentry> {

            private SimpleTimer chargeTimer;

            private float startPhi;

            public ChargingState(GroundEnemyHeavySentry behavior) : base(DeploySubStates.CHARGING, behavior) {
            }

            /// <summary>
            /// Effects, sound and lasers appear only outside explore saves; the timer still runs
            /// there. Toggling each particle object off and on restarts its effect before Play.
            /// </summary>
            public override void OnStateEnter() {
                base.OnStateEnter();

                chargeTimer.Set(myBehavior.chargeUpTime);

                myBehavior.charging = true;

                if (!GameSave.IsExploreSave) {
                    MasterAudio.PlaySound3DAtTransform(myBehavior.chargeUpSound, myBehavior.projectileSpawn, 1f);
                    for (int i = 0; i < myBehavior.chargeUpEffects.Length; i++) {
                        myBehavior.chargeUpEffects[i].gameObject.SetActive(false);
                        myBehavior.chargeUpEffects[i].gameObject.SetActive(true);
                        myBehavior.chargeUpEffects[i].Play();
                    }
                    foreach (LineRenderer lr in myBehavior.targetingLasers)
                        lr.gameObject.SetActive(true);
                }
            }

            /// <summary>
            /// Lasers are always hidden on exit. Sound and particles keep running only when going
            /// to FIRING, so the charge carries into the shot; any other exit, such as a stun
            /// reset, stops them.
            /// </summary>
            public override void OnStateExit(DeploySubStates nextState) {
                base.OnStateExit(nextState);

                myBehavior.charging = false;

                foreach (LineRenderer lr in myBehavior.targetingLasers)
                    lr.gameObject.SetActive(false);

                if (nextState != DeploySubStates.FIRING) {
                    MasterAudio.StopSoundGroupOfTransform(myBehavior.projectileSpawn, myBehavior.chargeUpSound);
                    for (int i = 0; i < myBehavior.chargeUpEffects.Length; i++) {
                        myBehavior.chargeUpEffects[i].Stop();
                    }
                }
            }

            public override void OnTick() {
                base.OnTick();

                // Aims at the camera while it is visible, otherwise at the last seen position.
                // Without a main camera, it uses the VR head position.
                myBehavior.UpdatePlayerRaycast();
                Vector3 lookPoint;
                if (Camera.main != null) {
                    if (myBehavior.lastPlayerRaycastHit) {
                        lookPoint = Camera.main.transform.position;
                    }
                    else {
                        lookPoint = myBehavior.lastPlayerSeenPosition;
                    }
                }
                else {
                    lookPoint = VRModeManager.instance.ActiveConfig.head.position;
                }
                myBehavior.LookAtPoint(lookPoint);

                if (myBehavior.targetingLasers != null && myBehavior.targetingLasers.Length > 0) {

                    // Laser 0 aims 0.25 below the look point and is cast up to 100 units. Its end
                    // colour fades from white toward clear with hit distance; a hit at 25 units
                    // gives alpha 0.75, and a miss is fully clear.
                    Vector3 hover = new Vector3(0, -0.25f, 0);
                    Vector3 target = lookPoint + hover;
                    Vector3 from = myBehavior.targetingLasers[0].transform.position;
                    Color col = Color.clear;
                    Vector3 dir = (target - from).normalized;
                    Ray r = new Ray(from, dir);
                    RaycastHit hit;
                    if (Physics.Raycast(r, out hit, 100f, myBehavior.raycastLayers)) {
                        target = hit.point;
                        myBehavior.targetingLaserImpacts[0].transform.position = target;
                        myBehavior.targetingLaserImpacts[0].SetActive(true);
                        col = Color.Lerp(Color.white, col, hit.distance / 100f);
                    }
                    else {
                        myBehavior.targetingLaserImpacts[0].SetActive(false);
                        target = from + dir * 100f;
                    }
                    myBehavior.targetingLasers[0].SetPosition(1, myBehavior.targetingLasers[0].transform.InverseTransformPoint(target));
                    myBehavior.targetingLasers[0].endColor = col;

                    Vector3 lookDir = target - from;
                    Quaternion lookRot = Quaternion.LookRotation(lookDir);
                    int numLasers = myBehavior.targetingLasers.Length;
                    float phiInc = 0;
                    // The other numLasers - 1 lasers are spread evenly around the central beam.
                    // With 5 lasers, the 4 ring beams sit 90° apart. With 2 lasers, phiInc stays 0
                    // and the single ring beam sits at startPhi.
                    if (numLasers > 2) {
                        phiInc = Mathf.PI * 2f / (numLasers - 1);
                    }

                    // The cone half-angle shrinks quadratically as Percent goes from 0 to 1: π/4
                    // (45°) at the start, π/16 at the halfway point and 0 at the end, when all
                    // beams meet on the central laser.
                    float delta = Mathf.Pow(1f - chargeTimer.Percent(myBehavior.chargeUpTime), 2);
                    float theta = (Mathf.PI / 4f) * delta;
                    float sinTheta = Mathf.Sin(theta);
                    float cosTheta = Mathf.Cos(theta);
                    // Spin speed rises as the cone narrows. At 45°, sin·1.4142 is 1, so the ring
                    // turns at 1 rad/s, and the 0.1 floor caps it at 10 rad/s near the end.
                    startPhi += Time.deltaTime / Mathf.Max(Mathf.Sqrt(Mathf.Abs(sinTheta) * 1.4142f), 0.1f);
                    startPhi = startPhi % (Mathf.PI * 2f);
                    for (int i = 1; i < numLasers; i++) {
                        float phi = startPhi + phiInc * i;
                        float sinPhi = Mathf.Sin(phi);
                        float cosPhi = Mathf.Cos(phi);
                        // Point on a cone around local +Z, then rotated into the central laser's
                        // direction by lookRot.
                        Vector3 laserDir = new Vector3(sinPhi * sinTheta, cosPhi * sinTheta, cosTheta);
                        laserDir = lookRot * laserDir;
                        col = Color.clear;
                        Ray ri = new Ray(from, laserDir);
                        RaycastHit hiti;
                        if (Physics.Raycast(ri, out hiti, 100f, myBehavior.raycastLayers)) {
                            target = hiti.point;
                            myBehavior.targetingLaserImpacts[i].transform.position = target;
                            myBehavior.targetingLaserImpacts[i].SetActive(true);
                            col = Color.Lerp(Color.white, col, hiti.distance / 100f);
                        }
                        else {
                            myBehavior.targetingLaserImpacts[i].SetActive(false);
                            target = from + laserDir * 100f;
                        }
                        myBehavior.targetingLasers[i].SetPosition(1, myBehavior.targetingLasers[i].transform.InverseTransformPoint(target));
                        myBehavior.targetingLasers[i].endColor = col;
                    }
                }

                if (chargeTimer.finished) {
                    myMachine.SetState(DeploySubStates.FIRING);
                }
            }
        }

        protected class FiringState : OLBehaviorState<DeploySubStates, GroundEnemyHeavySentry> {

            private SimpleTimer fireTimer;

            public FiringState(GroundEnemyHeavySentry behavior) : base(DeploySubStates.FIRING, behavior) {

            }

            /// <summary>
            /// In explore saves no projectile is fired, but the timer still runs. The shot aims
            /// 0.25 below lastPlayerSeenPosition, falls back to 1 unit above the root when
            /// projectileSpawn is unset, and passes the sentry's own collider to Fire.
            /// </summary>
            public override void OnStateEnter() {
                base.OnStateEnter();

                fireTimer.Set(myBehavior.fireTime);

                if (GameSave.IsExploreSave)
                    return;

                PooledPrefab projectile = PrefabPools.instance.GetInstance(myBehavior.projectilePrefab, null, false, false);
                if (projectile != null) {
                    Vector3 firePoint = myBehavior.projectileSpawn != null ? myBehavior.projectileSpawn.position : myBehavior.transform.position + Vector3.up;
                    Vector3 hover = new Vector3(0, -0.25f, 0);
                    Vector3 target = myBehavior.lastPlayerSeenPosition + hover;
                    projectile.GetComponent<HeavySentryProjectile>().Fire(firePoint, (target - firePoint).normalized, myBehavior.GetComponent<Collider>());
                }
            }

            public override void OnTick() {
                base.OnTick();

                // After the shot, a camera within melee range goes to MELEE; otherwise the
                // sequence loops back through SEARCHING, so the sentry keeps charging and firing
                // while it still sees the player. Range here is measured from 0.5 above the root.
                if (fireTimer.finished) {
                    if (Camera.main != null && !GameSave.IsExploreSave) {
                        if ((Camera.main.transform.position - (new Vector3(0, 0.5f, 0) + myBehavior.transform.position)).sqrMagnitude < myBehavior.meleePlayerRange * myBehavior.meleePlayerRange) {
                            myMachine.SetState(DeploySubStates.MELEE);
                            return;
                        }
                    }
                    myMachine.SetState(DeploySubStates.SEARCHING);
                }
            }
        }

        protected class MeleeState : OLBehaviorState<DeploySubStates, GroundEnemyHeavySentry> {

            private SimpleTimer meleeTime;

            public MeleeState(GroundEnemyHeavySentry behavior) : base(DeploySubStates.MELEE, behavior) {

            }

            /// <summary>
            /// Plays the attack animation and disables the hands; explore saves skip both, though
            /// the timer still runs.
            /// </summary>
            public override void OnStateEnter() {
                base.OnStateEnter();

                meleeTime.Set(myBehavior.meleeDuration);

                if (GameSave.IsExploreSave)
                    return;

                myBehavior.animator.SetTrigger("attack01");
                myBehavior.AllowWhipHands(false);
            }

            public override void OnTick() {
                base.OnTick();

                // If the player is still in range when the timer ends, OnStateEnter is called
                // directly. That restarts the timer and animation without a state change or exit.
                if (meleeTime.finished) {
                    if (Camera.main != null && !GameSave.IsExploreSave) {
                        if ((Camera.main.transform.position - (new Vector3(0, 0.5f, 0) + myBehavior.transform.position)).sqrMagnitude < myBehavior.meleePlayerRange * myBehavior.meleePlayerRange) {
                            OnStateEnter();
                            return;
                        }
                    }
                    myMachine.SetState(DeploySubStates.SEARCHING);
                    return;
                }

                // Damage is applied every tick while the player is in range and is scaled by frame
                // time. With meleeDPS 20 at 60 fps, that is about 0.33 per frame.
                if (!GameSave.IsExploreSave && (Camera.main.transform.position - (new Vector3(0, 0.5f, 0) + myBehavior.transform.position)).sqrMagnitude < myBehavior.meleePlayerRange * myBehavior.meleePlayerRange) {
                    PlayerDamageable.instance.ReduceHealth(myBehavior.meleeDPS * Time.deltaTime, false);
                }
            }
        }

        protected class UndeployingState : OLBehaviorState<DeploySubStates, GroundEnemyHeavySentry> {

            private SimpleTimer undeployTimer;
            private HeavySentryDeploy parentState;

            public UndeployingState(GroundEnemyHeavySentry behavior, HeavySentryDeploy parentState) : base(DeploySubStates.UNDEPLOYING, behavior) {
                this.parentState = parentState;
            }

            /// <summary>
            /// Clearing isDeployed makes the next GROUNDATTACK entry replay the deploy animation.
            /// </summary>
            public override void OnStateEnter() {
                base.OnStateEnter();

                undeployTimer.Set(myBehavior.undeployTime);
                myBehavior.animator.SetTrigger("deployend");
                parentState.isDeployed = false;

                myBehavior.AllowWhipHands(false);
            }

            public override void OnTick() {
                base.OnTick();

                if (undeployTimer.finished) {

                    // Leaves GROUNDATTACK on the outer machine, whose exit stops the spider
                    // spawner and switches this sub-machine to NONE.
                    myBehavior.RequestState(GroundEnemyState.SENTRY_PATROL);
                }
            }
        }

        /// <summary>
        /// Order is significant: HeavySentryDeploy.OnTick compares values, treating only the states
        /// strictly between SEARCHING and UNDEPLOYING as resettable on stun.
        /// </summary>
        protected enum DeploySubStates
        {
            DEPLOYING,
            SEARCHING,
            CHARGING,
            FIRING,
            UNDEPLOYING,
            MELEE,
            NONE
        }
    }
}
