/*
 * Runs a sand-wolf ground enemy as a state machine of nested state classes: it hides in LURK until
 * the player's head comes within range, burrows and roams underground around the player on a
 * NavMeshAgent, surfaces near the player and then hands over to the shared approach, pounce or
 * ground-attack states. Melee hits strip armor parts one at a time before stunning, and pet
 * attacks either make the wolf repel the bird or, with no armor left, defeat it. Most states share
 * SetBurrowColliders to switch hittability, whip targeting and the map icon on underground and
 * back on at the surface, and the five static burrow trigger hashes are always fired together.
 * Leaving the wolf area sets burrowReturnToLurk, which the burrow substates read to walk the wolf
 * back to initialLurkPos and re-enter LURK.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Experimental.AI;
using System;
using GlobalReference;
using ExtensionMethods;

using System.Collections.Generic;

public class GroundEnemyWolf : GroundEnemyBase, GlobalReference.IGlobalReference, IWhipTarget, IExec {
    /// <summary>
    /// Animator trigger hashes shared by every wolf and filled by the first Awake; all five start
    /// triggers (or all five end triggers) are set together to play the burrow start or end
    /// animation.
    /// </summary>
    private static int[] burrowStarts = new int[numBurrowTriggers];
    private static int[] burrowEnds = new int[numBurrowTriggers];

    /// <summary>
    /// Hidden idle state: the wolf is taken out of combat music and polls each tick for the
    /// player's head coming within AcquireTargetRange, then asks for BURROW.
    /// </summary>
    protected class LurkState : OLBehaviorState<GroundEnemyState, GroundEnemyWolf> {
        /// <summary>
        /// Delays switching the colliders off until BurrowEntryTime has passed, so the burrow-start
        /// animation plays while the wolf can still be hit; it is cleared once it fires.
        /// </summary>
        SimpleTimer burrowDisableColliderTimer;

        public LurkState(GroundEnemyWolf behavior) : base(GroundEnemyState.LURK, behavior) {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();

            // Set on every entry, including entries from BURROW where the wolf is already
            // underground, so colliders are always turned off BurrowEntryTime after entering.
            burrowDisableColliderTimer.Set(myBehavior.stats.BurrowEntryTime);

            // If we get tagged with the whip, we might not need to do the burrow start anim
            if(myMachine.previousState != GroundEnemyState.BURROW)
            {
                // Fires all five start triggers, so the burrow-start animation plays for entries
                // other than from BURROW.
                for(int i = 0; i < numBurrowTriggers; ++i)
                {
                    myBehavior.animator.SetTrigger(burrowStarts[i]);
                }

            }

            MusicManager.RemoveCombatant(myBehavior);
        }

        public override void OnTick()
        {
            base.OnTick();

            // Squared distances avoid a square root: with AcquireTargetRange 10 the threshold is
            // 100, so a head 8 m away (64) requests BURROW and one 12 m away (144) does not.
            float distSq = ((VRModeManager.instance.ActiveConfig.head.position - myBehavior.transform.position)).sqrMagnitude;
            if (myBehavior.stats.AcquireTargetRange * myBehavior.stats.AcquireTargetRange > distSq)
            {
                myBehavior.RequestState(GroundEnemyState.BURROW);
            }

            // This is a bit gross. Wait a bit before disabling the burrow colliders
            if(burrowDisableColliderTimer.finished)
            {
                // Turns off hittability, whip targeting, pet targeting and the map icon while
                // hidden.
                myBehavior.SetBurrowColliders(false);
                burrowDisableColliderTimer.Clear(); // Don't bother repeating this step
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);

            // BURROW and GOTOSPOT both keep the wolf underground, so only other next states turn
            // the colliders back on and play the surfacing animation.
            if(nextState != GroundEnemyState.BURROW && nextState != GroundEnemyState.GOTOSPOT)
            {
                myBehavior.SetBurrowColliders(true);
                // The delay timer is cleared once the colliders have gone off, so the end burst
                // plays when the wolf had been hidden long enough; leaving sooner surfaces it
                // without the burst.
                if(burrowDisableColliderTimer.UnsetOrFinished)
                {
                    // Do the burst,#2 here, but only if we came here directly from REPEL_BIRD or whatever
                    myBehavior.PlayBurrowEndFX();
                }

                // Don't reset burrow if this wolf is disabled
                if(myBehavior.enabled)
                {
                    for(int i = 0; i < numBurrowTriggers; ++i)
                    {
                        myBehavior.animator.SetTrigger(burrowEnds[i]);
                    }
                }
            }
            // The renderer is turned back on for every next state, undoing the hiding that
            // OnEnable does for a wolf in LURK.
            myBehavior.SetRenderer(true);

            // WAIT does not count as combat; every other next state adds the wolf back to the
            // music combatants taken out on entry.
            if (nextState != GroundEnemyState.WAIT)
                MusicManager.AddCombatant(myBehavior);
        }
    }

    /// <summary>
    /// Repel-bird state: while it runs, the wolf's collider and the pet's collider ignore each
    /// other, and on exit the collision is restored and noBirdAttackTimer starts.
    /// </summary>
    protected class WolfRepelBird : RepelBird {
        GroundEnemyWolf wolfBehavior;
        public WolfRepelBird(GroundEnemyWolf behavior) : base(behavior) {
            wolfBehavior = behavior;
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            // Assumes both the wolf and FlyingPetBrain.pet carry a Collider component.
            Physics.IgnoreCollision(myBehavior.GetComponent<Collider>(), FlyingPetBrain.pet.GetComponent<Collider>(), true);
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);

            // Until MinBirdAttackInterval has passed, BirdCanAttack returns false, so the pet
            // cannot start another linkup right away.
            wolfBehavior.noBirdAttackTimer.Set(wolfBehavior.stats.MinBirdAttackInterval);
            Physics.IgnoreCollision(myBehavior.GetComponent<Collider>(), FlyingPetBrain.pet.GetComponent<Collider>(), false);
        }
    }

    /// <summary>
    /// Ground attack that checks a damage sphere at the times listed in
    /// groundEnemyAttackCheckTimes, measured from state entry; each check that overlaps the player
    /// detection layer deals dps to the player.
    /// </summary>
    protected class GroundAttackStateWolf : GroundAttackState {
        GroundEnemyWolf wolfBehavior;
        SimpleTimer attackCheckTimer;
        int attackTimeIndex;

        /// <summary>
        /// -2 marks the mask as not yet resolved; the first constructor resolves it and every
        /// instance then shares the result.
        /// </summary>
        private static int layerMask = -2;

        public GroundAttackStateWolf(GroundEnemyWolf behavior, float duration) : base(behavior, duration)
        {
            if (layerMask == -2)
                layerMask = 1 << LayerMask.NameToLayer("PlayerDetectionTrigger");

            wolfBehavior = behavior;
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
            // The index restarts on each entry, so every attack runs through the full list of
            // check times.
            attackTimeIndex = 0;

            // With an empty list the timer is never set, so SetAndFinished stays false and the
            // attack never damages the player.
            if(wolfBehavior.stats.groundEnemyAttackCheckTimes.Length > 0)
            {
                attackCheckTimer.Set(wolfBehavior.stats.groundEnemyAttackCheckTimes[attackTimeIndex]);
            }
        }

        public override void OnTick()
        {
            base.OnTick();

            if(attackCheckTimer.SetAndFinished)
            {
                // Cleared before the check so that, after the last time in the list, no further
                // check fires during this attack.
                attackCheckTimer.Clear();
                // QueryTriggerInteraction.Collide is needed because the player detection target is
                // matched through a trigger collider layer.
                bool didHit = Physics.CheckSphere(wolfBehavior.groundEnemyAttackCheckCenter.position,
                    wolfBehavior.stats.GroundEnemyAttackCheckRadius,
                    layerMask,
                    QueryTriggerInteraction.Collide);

                if(didHit)
                {
                    PlayerDamageable.instance.ReduceHealth(wolfBehavior.dps, false);
                }

                attackTimeIndex++;
                if(attackTimeIndex < wolfBehavior.stats.groundEnemyAttackCheckTimes.Length)
                {
                    // The listed times are offsets from entry, so each new delay is the gap to the
                    // previous time: times {0.3, 0.8, 1.1} give delays 0.3, 0.5 and 0.3.
                    attackCheckTimer.Set(wolfBehavior.stats.groundEnemyAttackCheckTimes[attackTimeIndex] - wolfBehavior.stats.groundEnemyAttackCheckTimes[attackTimeIndex - 1]);
                }
            }
        }
    }

    /// <summary>
    /// Dodge state: picks a random starting direction among left, right and back, tries each in
    /// turn until a NavMesh point is found at the dodge offset, slides the transform there with an
    /// invulnerability window, and then switches to exitDodgeState.
    /// </summary>
    protected class WolfDodge : OLBehaviorState<GroundEnemyState, GroundEnemyWolf> {
        
        enum Directions {
            LEFT,
            RIGHT,
            BACK,
            NUMDIRECTIONS,
        }

        Vector3 targetPosition;
        bool valid;
        float dodgeSpeed;
        SimpleTimer iframeTimer;
        bool iframeMode;

        public WolfDodge(GroundEnemyWolf behavior) : base(GroundEnemyState.DODGE, behavior) {
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();

            valid = false;
            Directions checkDirection = Directions.LEFT;

            int randomDirection = UnityEngine.Random.Range(0, (int)Directions.NUMDIRECTIONS);
            // Because LEFT is 0, this yields the random roll itself: a roll of 2 starts at BACK,
            // and the loop then tries BACK, LEFT, RIGHT.
            checkDirection = (Directions)(((int)checkDirection + randomDirection) % (int)Directions.NUMDIRECTIONS);
            

            Directions first = checkDirection;

            // Return after NUM rotations
            do
            {
                Vector3 direction = Vector3.forward;
                float distance = 0.0f;

                switch(checkDirection)
                {
                    case Directions.LEFT:
                        direction = -myBehavior.transform.right;
                        distance = myBehavior.stats.DodgeDistance;
                        break;
                    case Directions.RIGHT:
                        direction = myBehavior.transform.right;
                        distance = myBehavior.stats.DodgeDistance;
                        break;
                    case Directions.BACK:
                        direction = -myBehavior.transform.forward;
                        distance = myBehavior.stats.DodgeBackDistance;
                        break;
                    default:
                        // Shouldn't happen
                        break;
                }


                // The small extents only accept a NavMesh point almost directly under or over the
                // target offset, within about 0.3 vertically.
                NavMeshLocation nml = GlobalNavQueries.MapLocation(myBehavior.transform.position + direction * distance,
                    new Vector3(0.05f, 0.3f, 0.05f),
                    myBehavior.navAgent.agentTypeID,
                    myBehavior.navAgent.areaMask);

                if(GlobalNavQueries.IsValid(nml))
                {
                    targetPosition = nml.position;
                    valid = true;
                    // Breaking here leaves checkDirection naming the direction that succeeded,
                    // which the switch below uses to pick the speed and animation.
                    break;
                }


                
                checkDirection = (Directions)(((int)checkDirection + 1) % (int)Directions.NUMDIRECTIONS);
            }
            while(checkDirection != first);


            if(valid)
            {
                iframeTimer.Set(myBehavior.stats.DodgeIFrameStartTime);
                switch(checkDirection)
                {
                    case Directions.LEFT:
                        dodgeSpeed = myBehavior.stats.DodgeSpeed;
                        myBehavior.animator.SetTrigger("dodgeL");
                        break;
                    case Directions.RIGHT:
                        dodgeSpeed = myBehavior.stats.DodgeSpeed;
                        myBehavior.animator.SetTrigger("dodgeR");
                        break;
                    case Directions.BACK:
                        dodgeSpeed = myBehavior.stats.DodgeBackSpeed;
                        myBehavior.animator.SetTrigger("dodgeB");
                        break;
                    default:
                        // Shouldn't happen
                        break;
                }
            }
        }

        public override void OnTick()
        {
            base.OnTick();

            if(!valid)
            {
                myMachine.SetState(myBehavior.exitDodgeState);
                return;
            }

            Vector3 startPos = myBehavior.transform.position;
            // MoveTowards never overshoots, and getting within about 0.14 m of the target (squared
            // distance 0.02) ends the dodge.
            Vector3 myPos = Vector3.MoveTowards(startPos, targetPosition, dodgeSpeed * Time.deltaTime);
            myBehavior.transform.position = myPos;

            if((myPos - targetPosition).sqrMagnitude < 0.02f)
            {
                myMachine.SetState(myBehavior.exitDodgeState);
            }

            // The invulnerability window has two phases: after DodgeIFrameStartTime the colliders
            // go off, and after a further DodgeIFrameDuration they come back on.
            if(!iframeMode && iframeTimer.SetAndFinished)
            {
                iframeMode = true;
                iframeTimer.Set(myBehavior.stats.DodgeIFrameDuration);
                myBehavior.SetBurrowColliders(false);
            }
            else if(iframeMode && iframeTimer.SetAndFinished)
            {
                iframeTimer.Clear();
                iframeMode = false;
                myBehavior.SetBurrowColliders(true);
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            // If the dodge ends during the window, the colliders are restored here so the wolf
            // does not stay unhittable.
            if(iframeMode)
            {
                myBehavior.SetBurrowColliders(true);
                iframeMode = false;
            }
        }
    }

    /// <summary>
    /// Underground phase run by its own submachine: ENTRY, ROAM and APPROACH lead to EXIT, which
    /// either waits in PAUSE or moves straight to NONE, and then the outer machine switches to
    /// APPROACH.
    /// </summary>
    protected class WolfBurrow : OLBehaviorState<GroundEnemyState, GroundEnemyWolf> {
        /// <summary>
        /// Shared by the substates; each one sets it again on entry, so only the current substate's
        /// duration counts.
        /// </summary>
        SimpleTimer timer;

        enum SubStates
        {
            ENTRY,
            ROAM,
            APPROACH,
            EXIT,
            PAUSE,
            NONE,
        }

        /// <summary>
        /// Base for the substates, giving each one the owning burrow state's timer and outer
        /// machine.
        /// </summary>
        class SubState : OLBehaviorState<SubStates, GroundEnemyWolf> {
            protected WolfBurrow burrowState;
            public SubState(SubStates stateVal, GroundEnemyWolf behavior, WolfBurrow burrowState) : base(stateVal, behavior) {
                this.burrowState = burrowState;
            }
        }

        class EntryState : SubState {
            public EntryState(GroundEnemyWolf behavior, WolfBurrow burrowState) : base(SubStates.ENTRY, behavior, burrowState) {
            }

            public override void OnStateEnter()
            {
                base.OnStateEnter();

                for(int i = 0; i < numBurrowTriggers; ++i)
                {
                    myBehavior.animator.SetTrigger(burrowStarts[i]);
                }
                // ENTRY lasts BurrowEntryTime, then hands over to ROAM.
                burrowState.timer.Set(myBehavior.stats.BurrowEntryTime);
                myBehavior.PlayBurrowFX();
            }

            public override void OnTick()
            {
                base.OnTick();
                if(burrowState.timer.finished)
                {
                    myMachine.SetState(SubStates.ROAM);
                }
            }
        }

        /// <summary>
        /// Roams around the player underground by repeatedly picking random points at a random
        /// distance from the player's teleport root, until the roam time runs out; it also handles
        /// the return-to-lurk trip.
        /// </summary>
        class RoamState : SubState {
            bool searching;
            bool lurkSet;

            public RoamState(GroundEnemyWolf behavior, WolfBurrow burrowState) : base(SubStates.ROAM, behavior, burrowState) {
            }

            public override void OnStateEnter()
            {
                base.OnStateEnter();
                lurkSet = false;
                // Roam duration is rolled once per entry between the min and max in stats.
                burrowState.timer.Set(UnityEngine.Random.Range(myBehavior.stats.BurrowMinRoamDuration, myBehavior.stats.BurrowMaxRoamDuration));

                myBehavior.navAgent.enabled = true;
                myBehavior.navAgent.speed = myBehavior.stats.BurrowSpeed;
                myBehavior.PlayBurrowMovementFX();

                // The wolf is not hittable while roaming underground.
                myBehavior.SetBurrowColliders(false);

                searching = true;
            }

            public override void OnTick()
            {
                base.OnTick();
                // On return-to-lurk, the first tick sets the destination to initialLurkPos, and
                // later ticks switch the outer machine to LURK once the path is invalid or less
                // than 0.5 m remains.
                if(myBehavior.burrowReturnToLurk)
                {
                    // This is a bit weird, but let the navagent set up its new destination
                    if (!lurkSet)
                    {
                        myBehavior.navAgent.SetDestination(myBehavior.initialLurkPos);
                        lurkSet = true;
                    }
                    else
                    {
                        // remainingDistance is not reliable until the path has been computed, so
                        // the checks wait for it.
                        if(myBehavior.navAgent.pathPending)
                        {
                            return;
                        }

                        if(myBehavior.navAgent.pathStatus == NavMeshPathStatus.PathInvalid)
                        {
                            myBehavior.stateMachine.SetState(GroundEnemyState.LURK);
                        }

                        if(myBehavior.navAgent.remainingDistance < 0.5f)
                        {
                            myBehavior.stateMachine.SetState(GroundEnemyState.LURK);
                        }
                    }

                    return;
                }

                if(burrowState.timer.finished)
                {
                    myMachine.SetState(SubStates.APPROACH);
                    return;
                }

                if(searching)
                {
                    Vector3 playerPos = VRModeManager.instance.ActiveConfig.teleportRoot.position;

                    float roamDist = UnityEngine.Random.Range(myBehavior.stats.BurrowMinRoamDist, myBehavior.stats.BurrowMaxRoamDist);

                    myBehavior.navAgent.ResetPath();
                    Vector3 forward = Vector3.forward;
                    // A random yaw turns forward into a random horizontal direction: roamDist 5
                    // with yaw 90 gives a target 5 m along +X from the player.
                    forward = Quaternion.Euler(0, UnityEngine.Random.Range(0.0f, 360.0f), 0) * forward;
                    myBehavior.navAgent.SetDestination(playerPos + roamDist * forward);
                    searching = false;
                }
                else
                {
                    if(myBehavior.navAgent.pathPending)
                    {
                        return;
                    }

                    if(myBehavior.navAgent.pathStatus == NavMeshPathStatus.PathInvalid)
                    {
                        // An unreachable point simply triggers a new random pick on the next tick.
                        searching = true;
                        return;
                    }

                    if(myBehavior.navAgent.remainingDistance < 0.5f)
                    {
                        searching = true;
                        return;
                    }
                }
            }

            public override void OnStateExit(SubStates nextState)
            {
                base.OnStateExit(nextState);
                // Going on to APPROACH keeps the agent on at burrow speed with the movement FX
                // running; ApproachState stops the FX when it exits.
                if (nextState != SubStates.APPROACH)
                {
                    myBehavior.StopBurrowMovementFX();
                    myBehavior.navAgent.enabled = false;
                    myBehavior.navAgent.speed = myBehavior.baseSpeed;
                }
            }
        }

        /// <summary>
        /// Moves underground toward the main camera until within a random horizontal radius or
        /// until BurrowApproachMaxTime runs out, then surfaces through EXIT.
        /// </summary>
        class ApproachState : SubState {
            float approachToRangeSq;

            public ApproachState(GroundEnemyWolf behavior, WolfBurrow burrowState) : base(SubStates.APPROACH, behavior, burrowState) {
            }

            public override void OnStateEnter()
            {
                base.OnStateEnter();
                burrowState.timer.Set(myBehavior.stats.BurrowApproachMaxTime);
                myBehavior.navAgent.enabled = true;
                myBehavior.navAgent.speed = myBehavior.stats.BurrowSpeed;
                approachToRangeSq = UnityEngine.Random.Range(myBehavior.stats.BurrowApproachMinDist, myBehavior.stats.BurrowApproachMaxDist);
                // Kept squared for comparison with the squared flattened distance: a roll of 3 m
                // stores 9.
                approachToRangeSq *= approachToRangeSq;
            }

            public override void OnStateExit(SubStates nextState)
            {
                base.OnStateExit(nextState);
                myBehavior.StopBurrowMovementFX();
            }

            public override void OnTick()
            {
                base.OnTick();
                if(myBehavior.burrowReturnToLurk)
                {
                    // Return-to-lurk is routed through ROAM, which drives the agent back to
                    // initialLurkPos.
                    myMachine.SetState(SubStates.ROAM);
                    return;
                }

                if(burrowState.timer.finished)
                {
                    myMachine.SetState(SubStates.EXIT);
                    return;
                }

                Camera playerEyes = Camera.main;

                if (playerEyes != null)
                {
                    // Uses the flattened positions of the camera and the wolf, so the surfacing
                    // distance is measured horizontally rather than through height.
                    float distSq = (playerEyes.transform.position.Flatten(0) - myBehavior.transform.position.Flatten(0)).sqrMagnitude;
                    if  (  distSq < approachToRangeSq)
                    {
                        myMachine.SetState(SubStates.EXIT);
                    }
                    else
                    {
                        // If we're in the APPROACH state we are attempting to move, so we shouldn't be immobilized at this point.
                        // EDIT: Actually player can teleport so we may be immobilized at this point, check that first.
                        if (!myBehavior.damageable.immobilized)
                            myBehavior.navAgent.destination = playerEyes.transform.position;
                    }
                }
            }
        }

        /// <summary>
        /// Surfacing: stops the agent, restores base speed, swaps the movement FX for the end FX,
        /// plays the end triggers, turns to face the player and waits BurrowExitTime.
        /// </summary>
        class ExitState : SubState {
            public ExitState(GroundEnemyWolf behavior, WolfBurrow burrowState) : base(SubStates.EXIT, behavior, burrowState) {
            }

            public override void OnStateEnter()
            {
                base.OnStateEnter();
                myBehavior.navAgent.enabled = false;
                myBehavior.navAgent.speed = myBehavior.baseSpeed;
                myBehavior.StopBurrowMovementFX();
                myBehavior.PlayBurrowEndFX();
                for(int i = 0; i < numBurrowTriggers; ++i)
                {
                    myBehavior.animator.SetTrigger(burrowEnds[i]);
                }
                burrowState.timer.Set(myBehavior.stats.BurrowExitTime);

                if(Camera.main != null)
                {
                    Vector3 lookAt = Camera.main.transform.position;
                    // Matching the wolf's own height makes LookAt turn it only around the vertical
                    // axis.
                    lookAt.y = myBehavior.transform.position.y;
                    myBehavior.transform.LookAt(lookAt, Vector3.up);
                }
            }

            public override void OnTick()
            {
                base.OnTick();
                if(burrowState.timer.finished)
                {
                    if(myBehavior.burrowReturnToLurk)
                    {
                        // Being called back to lurk after surfacing sends the wolf back under
                        // through ENTRY, then ROAM walks it home.
                        myMachine.SetState(SubStates.ENTRY);
                        return;
                    }
                    // Allow the sandwolf to exit burrow without attacking if another NPC is available in this quest
                    if(myBehavior.ShouldIgnorePlayer)
                    {
                        myMachine.SetState(SubStates.PAUSE);

                    }
                    else
                    {
                        // Switching to NONE before the outer change lets WolfBurrow.OnStateExit
                        // see NONE and skip firing the end triggers a second time.
                        myMachine.SetState(SubStates.NONE);
                        burrowState.myMachine.SetState(GroundEnemyState.APPROACH);
                    }
                }
            }
        }

        /// <summary>
        /// Idle placeholder with no behaviour; the submachine rests here whenever the wolf is not
        /// burrowing.
        /// </summary>
        class NoneState : OLState<SubStates> {
            public NoneState() : base(SubStates.NONE) {
            }
        }

        class PauseState : SubState {
            /// <summary>
            /// Its own timer, separate from the shared burrow timer, running for the fixed
            /// exploreBurrowPauseTimer of 1.5 s.
            /// </summary>
            SimpleTimer timer;
            public PauseState(GroundEnemyWolf behavior, WolfBurrow burrowState) : base(SubStates.PAUSE, behavior, burrowState) {
            }

            public override void OnStateEnter()
            {
                base.OnStateEnter();
                timer.Set(GroundEnemyWolf.exploreBurrowPauseTimer);
                // The wolf has surfaced, so it becomes hittable again while it pauses.
                myBehavior.SetBurrowColliders(true);
                myBehavior.StopBurrowMovementFX();
            }

            public override void OnTick()
            {
                base.OnTick();
                // If lurk is set, we lured the wolf away before it attacked
                if (myBehavior.burrowReturnToLurk)
                {
                    myMachine.SetState(SubStates.ENTRY);
                    return;
                }
                if (timer.finished)
                {
                    timer.Clear();
                    // Switches to NONE first for the same reason as in ExitState, so the burrow
                    // exit does not replay the end triggers.
                    myMachine.SetState(SubStates.NONE);
                    burrowState.myMachine.SetState(GroundEnemyState.APPROACH);
                }
            }
        }

        OLStateMachine<SubStates> subMachine;

        public WolfBurrow(GroundEnemyWolf behavior) : base(GroundEnemyState.BURROW, behavior) {
            subMachine = new OLStateMachine<SubStates>(5);
            subMachine.AddState(new EntryState(behavior, this));
            subMachine.AddState(new RoamState(behavior, this));
            subMachine.AddState(new ApproachState(behavior, this));
            subMachine.AddState(new ExitState(behavior, this));
            subMachine.AddState(new NoneState());
            subMachine.AddState(new PauseState(behavior, this));

            // Starts idle; the outer OnStateEnter picks the real first substate.
            subMachine.SetState(SubStates.NONE);
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();

            // Coming from lurk or goto, the wolf is already underground, so skip the entry
            if(myMachine.previousState != GroundEnemyState.LURK && myMachine.previousState != GroundEnemyState.GOTOSPOT)
            {
                subMachine.SetState(SubStates.ENTRY);
            }
            else
            {
                // The wolf is already hidden, so entry and roaming are skipped and it heads
                // straight for the player.
                subMachine.SetState(SubStates.APPROACH);
            }
        }

        public override void OnTick()
        {
            base.OnTick();

            subMachine.Tick();
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);
            // Cleared on every exit, so the next burrow roams and attacks normally.
            myBehavior.burrowReturnToLurk = false;
            // Reset the wolves animation
            if(subMachine.state != SubStates.EXIT && subMachine.state != SubStates.NONE && subMachine.state != SubStates.PAUSE && myBehavior.enabled && nextState != GroundEnemyState.LURK)
            {
                for(int i = 0; i < numBurrowTriggers; ++i)
                {
                    myBehavior.animator.SetTrigger(burrowEnds[i]);
                }
            }

            if(nextState != GroundEnemyState.LURK)
            {
                // Turn the collider back on
                myBehavior.SetBurrowColliders(true);

                // Stop the burrow FX
                if(subMachine.state == SubStates.ENTRY)
                {
                    // ENTRY is the only substate that plays burrowFX; the others run the movement
                    // FX.
                    myBehavior.StopBurrowFX();
                }
                else
                {
                    myBehavior.StopBurrowMovementFX();
                }
            }

            // Reset to NONE so the next entry starts cleanly from the outer OnStateEnter.
            subMachine.SetState(SubStates.NONE);
        }
    }

    /// <summary>
    /// Go-to-spot for the wolf: if it is not already underground, it first plays the burrow entry
    /// and waits BurrowEntryTime before the base movement starts, and it surfaces on exit unless it
    /// stays under.
    /// </summary>
    private class WolfGotoState : GotoSpotState {
        GroundEnemyWolf myWolf;
        SimpleTimer burrowTimer;

        public WolfGotoState(GroundEnemyWolf behavior, Vector3 defaultDest, GroundEnemyState autoNextState) : base(behavior, defaultDest, autoNextState)
        {
            myWolf = behavior;
        }

        public override void OnStateEnter()
        {
            // If we just left an attack and we got lured away, do the burrow
            if (myMachine.previousState != GroundEnemyState.BURROW && myMachine.previousState != GroundEnemyState.LURK)
            {
                myWolf.SetBurrowColliders(false);
                burrowTimer.Set(myWolf.stats.BurrowEntryTime);
                for (int i = 0; i < numBurrowTriggers; ++i)
                {
                    myWolf.animator.SetTrigger(burrowStarts[i]);
                }
                myWolf.PlayBurrowFX();
            }
            else
            {
                // Coming from BURROW or LURK the wolf is already hidden, so movement starts at
                // once.
                base.OnStateEnter();
            }
        }

        public override void OnTick()
        {
            base.OnTick();

            if(burrowTimer.SetAndFinished)
            {
                myWolf.PlayBurrowMovementFX();
                burrowTimer.Clear();
                // The base entry, and with it the movement to the spot, is delayed until the
                // burrow animation has had BurrowEntryTime to play.
                base.OnStateEnter();
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            // LURK and BURROW keep the wolf underground, so only other next states surface it.
            if (nextState != GroundEnemyState.LURK && nextState != GroundEnemyState.BURROW)
            {
                myWolf.SetBurrowColliders(true);
                myWolf.PlayBurrowEndFX();
                // Don't reset burrow if this wolf is disabled
                if (myBehavior.enabled)
                {
                    for (int i = 0; i < numBurrowTriggers; ++i)
                    {
                        myWolf.animator.SetTrigger(burrowEnds[i]);
                    }
                }
            }
            base.OnStateExit(nextState);
        }

    }

    /// <summary>
    /// Approach that can break off into up to two dodges when the wolf is in front of the player
    /// within a random range, and comes back to APPROACH after each one.
    /// </summary>
    private class WolfApproachState : ApproachState
    {
        protected int dodgeCount;
        protected float dodgeRange;

        public WolfApproachState(GroundEnemyWolf behavior, float approachToRange, params Action[] OnFinish) : base(behavior, approachToRange, OnFinish)
        {
            ResetDodges();
        }

        public void ResetDodges()
        {
            // The int Range excludes its maximum, giving 0, 1 or 2 dodges; the range is squared
            // later, so a roll of -1 acts like 1 m.
            dodgeCount = UnityEngine.Random.Range(0, 3);
            dodgeRange = UnityEngine.Random.Range(-1.0f, 4.0f);
        }

        public override void OnStateEnter()
        {
            base.OnStateEnter();
        }

        public override void OnTick()
        {
            base.OnTick();

            if(dodgeCount > 0)
            {
                Transform targetTransform;
                if(Camera.main != null)
                {
                    targetTransform = Camera.main.transform;
                }
                else // probably only happens for pet AI
                {
                    targetTransform = VRModeManager.instance.ActiveConfig.head;
                }

                Vector3 toMe = myBehavior.transform.position - targetTransform.position;
                toMe.y = 0.0f;

                // The wolf must be less than 110 degrees from the player's flattened view
                // direction and closer than dodgeRange: with dodgeRange 2, that means within 2 m
                // horizontally.
                if (Vector3.Angle(toMe, targetTransform.forward.Flatten(0)) < 110.0f && toMe.sqrMagnitude < dodgeRange * dodgeRange)
                {
                    dodgeCount--;
                    // Later dodges in the same approach roll from a smaller range of -1 to 3.
                    dodgeRange = UnityEngine.Random.Range(-1.0f, 3.0f);
                    ((GroundEnemyWolf)myBehavior).exitDodgeState = GroundEnemyState.APPROACH;
                    ((GroundEnemyWolf)myBehavior).RequestState(GroundEnemyState.DODGE);
                }
            }
        }

        public override void OnStateExit(GroundEnemyState nextState)
        {
            base.OnStateExit(nextState);

            // If we left for any other reason, reset all our dodge stuff
            if(nextState != GroundEnemyState.DODGE)
            {
                ResetDodges();
            }
        }
    }

    // Some internal static variables to avoid searching strings
    private const int numBurrowTriggers = 5;
    /// <summary>
    /// -1 marks the layers as unresolved; StaticInit resolves both once for all wolves.
    /// </summary>
    private static int permeableEnemyLayer = -1;
    private static int enemyLayer = -1;
    /// <summary>
    /// Duration of PauseState in seconds.
    /// </summary>
    private static readonly float exploreBurrowPauseTimer = 1.5f;

    // public for external scripts to use, not being allocated 4 bytes just for this
    public AudioSource stunSound;
    public AudioSource hitSound;

    [SerializeField]
    protected float recoverBurrowChance = 0.5F;
    [SerializeField]
    protected Transform groundEnemyAttackCheckCenter;
    [SerializeField]
    private UnityGuidWrapper guid;

    [SerializeField]
    protected EnemyHitFragment[] armorParts;
    [SerializeField]
    protected Collider[] burrowDisableColliders;
    [SerializeField]
    protected SoundPlayer burrowSound;
    [SerializeField]
    protected SoundPlayer burrowMovementSound;
    [SerializeField]
    protected SoundPlayer burrowEndSound;
    [SerializeField]
    protected GetPooledPrefabOnEnable burrowFX;
    [SerializeField]
    protected GetPooledPrefabOnEnable burrowMovementFX;
    [SerializeField]
    protected GetPooledPrefabOnEnable burrowEndFX;
    [SerializeField]
    protected GroundEnemyWolfStats stats;
    /// <summary>
    /// Kept in step with the wolf's life: AddWolf in Awake and RespawnWolf, DefeatWolf in
    /// OnDefeated.
    /// </summary>
    [SerializeField]
    protected SandWolfGroup wolfGroup;
    [SerializeField]
    protected Renderer sandwolfRenderer;

    /// <summary>
    /// Index of the next armor part to strip; a value equal to armorParts.Length means no armor is
    /// left.
    /// </summary>
    int armorPartIndex;
    SimpleTimer noBirdAttackTimer;
    /// <summary>
    /// State the dodge switches to when it finishes; set by whoever requests the dodge.
    /// </summary>
    GroundEnemyState exitDodgeState;
    /// <summary>
    /// Lets OnEnable tell a re-enable after OnDisable apart from the first enable.
    /// </summary>
    bool wasDisabled;
    /// <summary>
    /// Set by OnLeaveWolfArea, read by the burrow substates, and cleared when BURROW exits.
    /// </summary>
    bool burrowReturnToLurk;

    /// <summary>
    /// Position recorded when the state machine is set up; it is the target of the return-to-lurk
    /// path and the respawn spot.
    /// </summary>
    Vector3 initialLurkPos;

    protected PetAttackTarget petAttackTarget;

    /// <summary>
    /// The -1 check makes layer lookup run once, whichever wolf calls it first.
    /// </summary>
    public static void StaticInit()
    {
        if(permeableEnemyLayer == -1)
        {
            permeableEnemyLayer = LayerMask.NameToLayer("PermeableEnemy");
            enemyLayer = LayerMask.NameToLayer("Enemy");
        }
    }

    UnityEngine.Object GlobalReference.IGlobalReference.Object
    {
        get { return this; }
    }

    Guid GlobalReference.IGlobalReference.guid
    {
        get { return guid.GUID; }
    }

    protected void Awake()
    {
        // An unfilled hash array still holds 0 in its first slot, so only the first wolf to awake
        // fills the shared hashes.
        if(burrowStarts[0] == 0)
        {
            StaticInit();

            burrowStarts[0] = Animator.StringToHash("burrowstart");
            burrowStarts[1] = Animator.StringToHash("burrowstart1");
            burrowStarts[2] = Animator.StringToHash("burrowstart2");
            burrowStarts[3] = Animator.StringToHash("burrowstart3");
            burrowStarts[4] = Animator.StringToHash("burrowstart4");

            burrowEnds[0] = Animator.StringToHash("burrowend");
            burrowEnds[1] = Animator.StringToHash("burrowend1");
            burrowEnds[2] = Animator.StringToHash("burrowend2");
            burrowEnds[3] = Animator.StringToHash("burrowend3");
            burrowEnds[4] = Animator.StringToHash("burrowend4");
        }

        base.Awake();
        this.Init();
        armorPartIndex = 0;

        // Registers this wolf with its group, if it has one, so the group can count living wolves.
        if(wolfGroup != null)
            wolfGroup.AddWolf();

        petAttackTarget = GetComponent<PetAttackTarget>();
    }

    protected void OnEnable()
    {
        // After a disable, a living wolf is hidden and put back into LURK, while a defeated one is
        // restored to the dead pose and parked in WAIT.
        if (wasDisabled)
        {
            if (!damageable.defeated)
            {
                SetRenderer(false);
                if (stateMachine.state == GroundEnemyState.LURK || stateMachine.state == GroundEnemyState.BURROW)
                {
                    for (int i = 0; i < numBurrowTriggers; ++i)
                    {
                        animator.SetTrigger(burrowStarts[i]);
                    }
                }
                stateMachine.SetState(GroundEnemyState.LURK);
            }
            else
            {
                animator.SetBool("dead", true);
                stateMachine.SetState(GroundEnemyState.WAIT);
            }
        }
        // The first time OnEnable gets called is before Awake, when no state machine exists
        else if (stateMachine != null)
        {
            // A wolf that is enabled while lurking is hidden from view.
            if(stateMachine.state == GroundEnemyState.LURK)
            {
                SetRenderer(false);
            }
        }

        wasDisabled = false;


    }

    protected void OnDisable()
    {
        if(!damageable.defeated)
        {
            // A lurking wolf was already taken out of the combat music on entering LURK, so only
            // other states remove it here before parking the wolf in WAIT.
            if (stateMachine.state != GroundEnemyState.LURK)
                MusicManager.RemoveCombatant(this);
            stateMachine.SetState(GroundEnemyState.WAIT);
        }
        wasDisabled = true;
        EnableWhipTarget(false);
    }

    protected void OnDestroy()
    {
        if(stateMachine != null)
        {
            // Switching out of REPEL_BIRD runs its exit, which restores collision between the wolf
            // and the pet.
            if (stateMachine.state == GroundEnemyState.REPEL_BIRD)
                stateMachine.SetState(GroundEnemyState.WAIT);

            MusicManager.RemoveCombatant(this);
        }

        EnableWhipTarget(false);
    }

    protected override void SetupStateMachine()
    {
        // The argument 20 is passed to the state machine's constructor.
        stateMachine = new OLStateMachine<GroundEnemyState>(20);

        stateMachine.AddState(new WaitState());

        stateMachine.AddState(new LurkState(this));
        // The approach stop range matches the attack that OnFinishApproach will request: pounce
        // range or ground attack range.
        ApproachState approach = new WolfApproachState(this, stats.AttackWithPounce ? stats.PounceRange : stats.GroundAttackRange, new Action(OnFinishApproach));
        stateMachine.AddState(approach);
        stateMachine.AddState(new PounceState(this));
        stateMachine.AddState(new GroundAttackStateWolf(this, stats.GroundAttackDuration));

        stateMachine.AddState(new RecoverState(this, new Action(AttackPlayer)));
        stateMachine.AddState(new StunState(this, true));
        stateMachine.AddState(new KnockbackState(this, !stats.AttackWithPounce));
        stateMachine.AddState(new WolfRepelBird(this));
        stateMachine.AddState(new WolfBurrow(this));

        stateMachine.AddState(new WolfDodge(this));

        stateMachine.Startup(GroundEnemyState.LURK);
        // Recorded after Startup, while the wolf is still at its placed position.
        initialLurkPos = transform.position;
    }

    // For wolves, we want them to handle the burrow state during recovery, so 50% of the time turn into a burrow
    protected override void RequestState(GroundEnemyState newState)
    {
        // With recoverBurrowChance 0.5, a RECOVER request becomes BURROW about half the time;
        // raising the value makes BURROW more likely.
        if(newState == GroundEnemyState.RECOVER && UnityEngine.Random.value < recoverBurrowChance)
        {
            newState = GroundEnemyState.BURROW;
        }

        // Passes on the original request, or BURROW when the chance roll replaced a RECOVER
        // request.
        base.RequestState(newState);
    }

    /// <summary>
    /// Shows or hides the body and every armor part at once, skipping empty slots in armorParts.
    /// </summary>
    void SetRenderer(bool enable)
    {
        sandwolfRenderer.enabled = enable;

        for (int i = 0; i < armorParts.Length; ++i)
        {
            if(armorParts[i] != null)
                armorParts[i].gameObject.SetActive(enable);
        }
    }


    protected void EnableWhipTarget(bool enable)
    {
        // The guard keeps registration with PlayerToolWhip balanced, and isWhipTarget mirrors
        // whether the wolf is currently registered.
        if(isWhipTarget != enable)
        {
            if(enable)
                PlayerToolWhip.AddWhipTarget(this);
            else
                PlayerToolWhip.RemoveWhipTarget(this);

            isWhipTarget = enable;
        }
    }
    private bool isWhipTarget;

    public virtual void DoImpact(PlayerToolWhip whip)
    {
        // The whip impact is always passed to the base; only wolves outside BURROW react by
        // dodging.
        base.DoImpact(whip);

        // For burrowing state, do nothing
        if (stateMachine.state != GroundEnemyState.BURROW)
        {
            RequestState(GroundEnemyState.DODGE);
        }
    }

    public virtual void DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction)
    {
        // A whip pull always requests DODGE, whatever state the wolf is in.
        RequestState(GroundEnemyState.DODGE);
    }

    PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection { get { return PlayerToolWhip.WhipPullDirection.Back; } }

    void IExec.Execute()
    {
        OnLeaveWolfArea();
    }

    public void OnLeaveWolfArea()
    {
        // Defeated wolves ignore this; any other state apart from LURK switches to BURROW with the
        // return flag set, which the substates turn into a trip back to initialLurkPos and then
        // LURK.
        if(!damageable.defeated)
        {
            // Only return to lurk if this wolf enters BURROW state
            if(stateMachine.state != GroundEnemyState.LURK && stateMachine != null)
            {
                burrowReturnToLurk = true;
                stateMachine.SetState(GroundEnemyState.BURROW);
            }
        }
    }

    public void RespawnWolf()
    {
        // Only defeated wolves respawn: group count, health, a solid collider, the map icon, LURK,
        // the alive animation and every armor part are all restored.
        if(damageable.defeated)
        {
            // This is odd, but it avoids the weird NavMesh queries later
            transform.position = initialLurkPos;

            wolfGroup.AddWolf();
            damageable.Reset();
            coll.isTrigger = false;
            if(mapIcon != null)
                mapIcon.SetActive(true);
            stateMachine.SetState(GroundEnemyState.LURK);
            animator.SetBool("dead", false);
            for(int i = 0; i < armorParts.Length; ++i)
            {
                armorParts[i].UnHit();
            }
            armorPartIndex = 0;
        }
    }

    protected override void Update()
    {
        base.Update();
    }

    void SetBurrowColliders(bool enable)
    {
        if (enable)
        {
            // Check to see if we're close to the camera. If so, allow 
            float distanceSq = (gameObject.transform.position - VRModeManager.instance.ActiveConfig.camera.transform.position).Flatten(0).sqrMagnitude;
            // Within a horizontal radius of 1.6 m from the camera the wolf goes on the permeable
            // layer: 1.2 m away gives 1.44, which is less than 2.56.
            if(distanceSq < 1.6f * 1.6f)
            {
                gameObject.layer = permeableEnemyLayer;
            }
            else
            {
                gameObject.layer = enemyLayer;
            }
        }
        else
        {
            // Just make sure
            gameObject.layer = enemyLayer;
        }

        EnableWhipTarget(enable);

        // Every burrow collider, the whip target, the pet attack target and the map icon follow
        // the same flag.
        for(int i = 0; i < burrowDisableColliders.Length; ++i)
        {
            burrowDisableColliders[i].enabled = enable;
        }

        if(petAttackTarget != null)
            petAttackTarget.enabled = enable;

        if (mapIcon != null)
            mapIcon.SetActive(enable);
    }

    protected void PlayBurrowFX()
    {
        if(burrowSound != null)
        {
            burrowSound.Play();
        }

        if(burrowFX != null)
        {
            // Pooled object isn't instantiated yet
            burrowFX.gameObject.SetActive(true);
            // Turning the object on and straight off again runs its enable-time work once and
            // leaves it inactive, so the next call can do the same again.
            burrowFX.gameObject.SetActive(false);
        }
    }

    protected void StopBurrowFX()
    {
        // Only an existing instance that carries a ParticleSystem is stopped.
        if (burrowFX != null && burrowFX.instance != null)
        {
            var ps = burrowFX.instance.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Stop();
            }
        }
    }

    protected void PlayBurrowEndFX()
    {
        if(burrowEndSound != null)
        {
            burrowEndSound.Play();
        }

        if(burrowEndFX != null)
        {
            // Pooled object isn't instantiated yet
            burrowEndFX.gameObject.SetActive(true);
            burrowEndFX.gameObject.SetActive(false);
        }
    }

    protected void PlayBurrowMovementFX()
    {
        if (burrowMovementSound != null)
        {
            // PlayIfNotPlaying keeps repeated calls, such as on every ROAM entry, from restarting
            // the loop.
            burrowMovementSound.PlayIfNotPlaying();
        }

        if(burrowMovementFX != null)
        {
            // The movement FX is only respawned when no instance exists, so repeated calls do not
            // stack copies.
            if(burrowMovementFX.instance == null)
            {
                burrowMovementFX.gameObject.SetActive(false);
                burrowMovementFX.gameObject.SetActive(true);
                burrowMovementFX.enabled = true;
            }
        }
    }

    protected void StopBurrowMovementFX()
    {
        if (burrowMovementSound != null)
        {
            burrowMovementSound.Stop();
        }

        if(burrowMovementFX != null)
        {
            if(burrowMovementFX.instance != null)
            {
                // Stops the particles of the current instance and then deactivates the spawner.
                burrowMovementFX.instance.GetComponent<ParticleSystem>().Stop();
                burrowMovementFX.gameObject.SetActive(false);
            }
        }
    }

    public override void OnMeleeHit()
    {
        // Can't hit the wolf if it's already dead.
        if(damageable.defeated)
        {
            return;
        }

        // Each melee hit strips the next armor part; once all parts are gone, hits outside BURROW
        // stun the wolf instead.
        if(armorPartIndex < armorParts.Length)
        {
            // This should happen when you hit the wolf with the sword, not the wolf attacks you.
            armorParts[armorPartIndex].HandleHit(transform.up + (armorParts[armorPartIndex].transform.position - transform.position).normalized);
            armorPartIndex++;
        }
        else if (stateMachine.state != GroundEnemyState.BURROW)
        {
            damageable.Stun(0.0f);
        }

        // A 10% roll or a stunned wolf is knocked back with a hit reaction; otherwise it dodges
        // and then goes to KNOCKBACK 30% of the time and BURROW the rest.
        if (UnityEngine.Random.value < 0.1f || damageable.stunned)
        {
            // Have the wolf be knocked back
            RequestState(GroundEnemyState.KNOCKBACK);
            
            animator.SetTrigger("hitreact01");
        }
        else
        {
            // Have the wolf dodge
            RequestState(GroundEnemyState.DODGE);
            if (UnityEngine.Random.value < 0.3f)
            {
                // Set after the request because WolfDodge only reads exitDodgeState from OnTick,
                // when the dodge ends.
                exitDodgeState = GroundEnemyState.KNOCKBACK;
            }
            else
            {
                exitDodgeState = GroundEnemyState.BURROW;
            }
        }

        hitSound.Play();
    }
    
    protected override void OnDefeated(Damageable dam)
    {
        base.OnDefeated(dam);
        animator.SetTrigger("wolflinkupkill");
        animator.ResetTrigger("hitreact01");
        // Reset animator if dead
        for (int i=0; i<numBurrowTriggers; ++i)
        {
            // Clears any pending burrow triggers so the dead wolf does not play a burrow
            // animation.
            animator.ResetTrigger(burrowStarts[i]);
            animator.ResetTrigger(burrowEnds[i]);
        }    
        animator.SetBool("stunned_bool", false);
        animator.SetBool("dead", true);
            
        if (wolfGroup != null)
            wolfGroup.DefeatWolf();

        // Turn off collisions so the wolf doesn't get in th way of pet.
        coll.isTrigger = true;
        MusicManager.RemoveCombatant(this);

        // Setting an attack target to null in OnDefeat will remove the player gun reticle, which is bad
    }

    protected override void Damageable_OnEndStunned(Damageable obj)
    {
        // If the pet has landed on the linkup target when the stun ends, the wolf repels the bird
        // instead of recovering as usual.
        if(linkupTarget != null && FlyingPetBrain.pet.LandedAt == linkupTarget.transform)
        {
            RequestState(GroundEnemyState.REPEL_BIRD);
        }
        else
        {
            base.Damageable_OnEndStunned(obj);
        }
    }

    public override bool BirdCanAttack()
    {
        // Don't repel birds if we're gettin' jumped!
        return (!damageable.defeated && noBirdAttackTimer.UnsetOrFinished && stateMachine.state != GroundEnemyState.BURROW);
    }

    protected void OnFinishApproach()
    {
        // Go to pounce if we're using pounce, otherwise attack
        if(stats.AttackWithPounce)
            RequestState(GroundEnemyState.POUNCE);
        else
            RequestState(GroundEnemyState.GROUNDATTACK);
    }

    public override void HandlePetAttack(KeyValuePair<Vector3, Vector3> impulse, FlyToTarget landTarget)
    {
        base.HandlePetAttack(impulse, landTarget);
        // This could happen if the player can kill a wolf faster than the bird can attack
        if (damageable.defeated)
            return;

        // With no armor left, the pet lands with the kill animation, the wolf is defeated and a
        // trophy is awarded; otherwise the wolf records the linkup target and repels the bird.
        if(armorPartIndex >= armorParts.Length)
        {
            // prevent wolf death from being super high, vertigo feels bad when player is above the pet and it falls
            landTarget.skipTakeoff = false;

            // Set the pet to flying immediately, since the wolf spawns an object right away. We're doing if when the linkup attack triggers for now
            FlyingPetBrain.pet.ForceLandImmediate(landTarget, "wolflinkupkill", 0.0f, false, true, false);
            // Defeat, we're out of armor
            damageable.Defeat();

            TrophyManager.AwardTrophy(TrophyManager.TrophyValues.DEFEATSANDWOLF);
        }
        else
        {
            // Record that we would like to have the pet land at the bird
            landTarget.skipTakeoff = true;

            // Set the wolf to repel the bird
            linkupTarget = landTarget;
            RequestState(GroundEnemyState.REPEL_BIRD);
        }
    }

    public override PlayerToolMelee.MeleeHitSound GetMeleeHitSound()
    {
        // The wolf always reports an organic melee hit sound.
        return PlayerToolMelee.MeleeHitSound.ORGANIC;
    }
}
