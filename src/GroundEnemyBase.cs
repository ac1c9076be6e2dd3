/*
 * Runs a ground enemy that chases, pounces on, clings to or backs away from the main camera's
 * position, using a state machine keyed by GroundEnemyState. The nested state classes take turns
 * driving the owning component's nav agent, rigidbody, animator, sounds and physics layer, each
 * setting up on enter and undoing its changes on exit. Subclasses build the machine in
 * SetupStateMachine, which Awake calls last, after the components and speeds are cached. Update
 * and FixedUpdate forward to Tick and FixedTick. State changes go through RequestState, which
 * filters them while the Damageable reports a stun. Damageable events and relayed collision events
 * then move the machine between states, for example knockback to stun or recover.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using ExtensionMethods;

public abstract class GroundEnemyBase : MonoBehaviour, MeleeTarget, IVelocityProvider, IWhipTarget {

	protected enum GroundEnemyState {
		WAIT,
		APPROACH,
		POUNCE,
		GROUNDATTACK,
		RECOVER,
		STUN,
		KNOCKBACK,
		CLING,
		SENTRY_PATROL,
		SENTRY_EXPOSED,
		SENTRY_WHIPPED,
		BIRDLINKUP,
		PREY_WANDER,
		PREY_FLEE,
		PREY_HIDE,
		REPEL_BIRD,
		LURK,
		BURROW,
		DODGE,
		GOTOSPOT,

		/// <summary>
		/// A sentinel rather than a real state: GotoSpotState treats any autoNextState at or above
		/// this value as "no automatic transition".
		/// </summary>
		NUM_STATES
	}

	protected class WaitState : OLState<GroundEnemyState> {
		public WaitState() : base(GroundEnemyState.WAIT) { }
	}

	/// <summary>
	/// Steers the nav agent toward the camera at approachSpeed until the horizontal gap falls
	/// inside approachToRange. It never changes state itself: it raises OnFinishApproach on every
	/// tick while in range, so one of the callbacks has to request the next state.
	/// </summary>
	protected class ApproachState : OLBehaviorState<GroundEnemyState, GroundEnemyBase> {
        private float approachToRangeSq;
        
		public ApproachState(GroundEnemyBase behavior, float approachToRange, params System.Action[] OnFinish) : base(GroundEnemyState.APPROACH, behavior) {
            // Squared once so OnTick can compare against sqrMagnitude without a square root, e.g.
            // a range of 3 gives 9, and a horizontal gap of 2.5 (6.25) finishes the approach.
            approachToRangeSq = approachToRange * approachToRange;
			// With no callbacks, reaching range does nothing, and the agent keeps its last
			// destination because the else branch no longer runs.
			for (int i = 0; i < OnFinish.Length; i++) {
				this.OnFinishApproach += OnFinish[i];
			}
        }

        public event System.Action OnFinishApproach;

		/// <summary>
		/// Subclasses can override this to hold the enemy in approach even when it is in range.
		/// </summary>
		protected virtual bool CanFinishApproach { get { return true; } }

        public override void OnStateEnter() {
            base.OnStateEnter();

            // The agent starts disabled if the enemy is already immobilized. The two handlers
            // below toggle it while this state is active, and they are unsubscribed on exit so
            // they cannot affect other states.
            myBehavior.navAgent.enabled = !myBehavior.damageable.immobilized;
			myBehavior.damageable.OnImmobilized += OnImmobilized;
			myBehavior.damageable.OnEndImmobilized += OnEndImmobilized;

            myBehavior.navAgent.speed = myBehavior.approachSpeed;

			if(myBehavior.walkSoundPlayer != null) {
				myBehavior.walkSoundPlayer.PlayIfNotPlaying();
			}
        }

        public override void OnStateExit(GroundEnemyState nextState) {
            base.OnStateExit(nextState);

            myBehavior.navAgent.enabled = false;
			myBehavior.damageable.OnImmobilized -= OnImmobilized;
			myBehavior.damageable.OnEndImmobilized -= OnEndImmobilized;

            // Restores the inspector speed that Awake captured before applying the approach
            // multiplier.
            myBehavior.navAgent.speed = myBehavior.baseSpeed;

            // The walk loop keeps playing into RECOVER, which itself only plays it if it is not
            // already playing, so the sound is not restarted.
            if(nextState != GroundEnemyState.RECOVER) {
                if(myBehavior.walkSoundPlayer != null) {
                    myBehavior.walkSoundPlayer.Stop();
                }
            }
        }

		private void OnImmobilized() {
			myBehavior.navAgent.enabled = false;
		}

		private void OnEndImmobilized() {
			myBehavior.navAgent.enabled = true;
		}

        public override void OnTick() {
            base.OnTick();

            // While blind or in an explore save, the enemy backs off into RECOVER instead of
            // chasing.
            if(myBehavior.ShouldIgnorePlayer) {
                myBehavior.RequestState(GroundEnemyState.RECOVER);
                return;
            }

            var cam = Camera.main;
            if(cam != null) {
                // Only the horizontal distance counts, so a camera held high above the enemy does
                // not keep it from finishing.
                float dSq = (cam.transform.position.Flatten() - myBehavior.transform.position.Flatten()).sqrMagnitude;

                if(dSq < approachToRangeSq && CanFinishApproach) {
                    if(this.OnFinishApproach != null) {
                        this.OnFinishApproach();
                    }
                } else {
					if(!myBehavior.damageable.immobilized) {
						myBehavior.navAgent.destination = cam.transform.position;
					}
                }
            }
        }
    }

    /// <summary>
    /// Spends pounceWait turning to face the camera, then launches the non-kinematic rigidbody at
    /// it once. In flight the body turns toward its velocity; after a landing contact it waits 0.5
    /// s and requests RECOVER.
    /// </summary>
    protected class PounceState : OLBehaviorState<GroundEnemyState, GroundEnemyBase> {
        private SimpleTimer recoverTimer;
        private SimpleTimer waitTimer;

        public PounceState(GroundEnemyBase behavior) : base(GroundEnemyState.POUNCE, behavior) {
            // Both enter and stay collisions go to one handler. The subscriptions last as long as
            // this state object, so the handler checks that this is the current state.
            behavior.OnCollisionEnterEvent += Behavior_OnCollisionStayEvent;
            behavior.OnCollisionStayEvent += Behavior_OnCollisionStayEvent;
        }

        private void Behavior_OnCollisionStayEvent(Collision obj) {
            if(myMachine.currentState == this) {
                // A landing needs a body that is not rising and a finished wait phase. The
                // !recoverTimer.IsSet check makes the land trigger and the 0.5 s timer fire only
                // once per pounce.
                if(myBehavior.body.velocity.y <= 0) {
                    if(!recoverTimer.IsSet && waitTimer.finished) {
                        recoverTimer.Set(0.5f);
                        myBehavior.animator.SetTrigger("land");
                    }
                }
            }
        }

        public override void OnStateEnter() {
            base.OnStateEnter();

            // An enemy that is immobilized on entry skips the pounce and goes straight to
            // knockback.
            if(myBehavior.damageable.immobilized) {
				myBehavior.RequestState(GroundEnemyState.KNOCKBACK);
				return;
			}

			// The pounce uses its own layer; on exit the layer is set to leaveClingLayer, not back
			// to whatever it was before.
			myBehavior.gameObject.layer = myBehavior.pounceLayer;

            AudioManager.instance.PlaySound3DAtTransformAndForget(myBehavior.pounceSound, myBehavior.transform,1f);
            recoverTimer.Clear();
            waitTimer.Set(myBehavior.pounceWait);
        }

        public override void OnFixedTick() {
            base.OnFixedTick();

			if(myBehavior.damageable.immobilized) {
				myBehavior.RequestState(GroundEnemyState.KNOCKBACK);
				return;
			}

            // The wait timer is cleared at once, so this launch branch runs in only one fixed step
            // per pounce.
            if(waitTimer.SetAndFinished && Camera.main != null) {
                waitTimer.Clear();
				var cam = Camera.main;

                recoverTimer.Clear();
                // Hands the body to physics for the jump; RecoverState makes it kinematic again.
                myBehavior.body.isKinematic = false;
                Vector3 pouncePoint = cam.transform.position;
                Vector3 jumpVec = (pouncePoint - myBehavior.transform.position).normalized;
                Vector3 flatJumpVec = jumpVec.Flatten().normalized;

                Vector3 pounceVec = jumpVec;

                // Enforces a minimum launch elevation. If the camera is below the enemy, or the
                // direct line rises less than minPounceAngle, the flat direction is tilted up by
                // exactly that angle. For example, with minPounceAngle 30 and the camera level
                // with the enemy, the elevation is 0, so the pounce vector points 30° above
                // horizontal.
                if(pounceVec.y < 0 || Vector3.Angle(flatJumpVec, pounceVec) < myBehavior.minPounceAngle) {

                    pounceVec = Vector3.RotateTowards(flatJumpVec, Vector3.up, myBehavior.minPounceAngle * Mathf.Deg2Rad, 0);
                }

                myBehavior.body.MoveRotation(Quaternion.LookRotation(pounceVec));
                // VelocityChange ignores mass. With pounceSpeed 10 at 30°, the body gains about
                // 8.66 horizontally and 5 vertically.
                myBehavior.body.AddForce(pounceVec * myBehavior.pounceSpeed, ForceMode.VelocityChange);

                myBehavior.animator.SetTrigger("jump");
                AudioManager.instance.PlaySound3DAtTransformAndForget(myBehavior.attackSound, myBehavior.transform,1f);
            } else if(waitTimer.IsSet && Camera.main != null) {
                // Before launch the enemy yaws toward the camera at the nav agent's angularSpeed,
                // in degrees per second.
                myBehavior.transform.rotation = Quaternion.RotateTowards(myBehavior.transform.rotation, Quaternion.LookRotation((Camera.main.transform.position - myBehavior.transform.position).Flatten().normalized, Vector3.up), myBehavior.navAgent.angularSpeed * Time.fixedDeltaTime);
            }

            // This runs only after launch. In flight the nose follows the velocity at up to
            // 180°/s; once the landing is armed or the body is at rest, it levels back to an
            // upright heading.
            if(!waitTimer.IsSet) {
                if(myBehavior.body.velocity != Vector3.zero && !recoverTimer.IsSet)
                {
                    Quaternion bodyRot = Quaternion.LookRotation(myBehavior.body.velocity.normalized);
                    bodyRot = Quaternion.RotateTowards(myBehavior.body.rotation, bodyRot, 180f * Time.fixedDeltaTime);
                    myBehavior.body.MoveRotation(bodyRot);
                }
                else
                {
                    Quaternion bodyRot = Quaternion.LookRotation((myBehavior.transform.forward).Flatten().normalized, Vector3.up);
                    bodyRot = Quaternion.RotateTowards(myBehavior.transform.rotation, bodyRot, 180f * Time.fixedDeltaTime);
                    myBehavior.body.MoveRotation(bodyRot);
                }

                if(recoverTimer.SetAndFinished) {
                    myBehavior.RequestState(GroundEnemyState.RECOVER);
                }
            }
        }

        public override void OnStateExit(GroundEnemyState nextState) {
            base.OnStateExit(nextState);
            myBehavior.gameObject.layer = myBehavior.leaveClingLayer;
            // Clears an unconsumed jump trigger so it cannot fire in a later state.
            myBehavior.animator.ResetTrigger("jump");
        }
    }
    /// <summary>
    /// Retreats recoverDist straight away from the camera on the navmesh, kinematic, with X and Z
    /// rotation frozen. Once recoverTime has passed, it raises OnEndRecover on every tick until a
    /// callback changes state.
    /// </summary>
    protected class RecoverState : OLBehaviorState<GroundEnemyState, GroundEnemyBase> {
        private float recoverEndTime;

        public RecoverState(GroundEnemyBase behavior, params System.Action[] onEndRecover) : base(GroundEnemyState.RECOVER, behavior) {
			for (int i = 0; i < onEndRecover.Length; i++) {
				this.OnEndRecover += onEndRecover[i];
			}
        }

        private event System.Action OnEndRecover;

        private void SetDest() {
            Camera cam = Camera.main;
            if(cam != null) {
                // If the camera is directly overhead, dirVec is zero and normalizes to zero, so
                // the destination is the enemy's own position.
                Vector3 dirVec = (cam.transform.position.Flatten() - myBehavior.transform.position.Flatten());
                Vector3 dir = dirVec.normalized;
				if(!myBehavior.damageable.immobilized) {
					// Example: enemy at the origin, camera at (3, y, 4), recoverDist 5: dir is
					// (0.6, 0, 0.8), so the destination is (-3, 0, -4).
					myBehavior.navAgent.SetDestination(myBehavior.transform.position - dir * myBehavior.recoverDist);
				}
                // This sits inside the camera check. With no main camera, recoverEndTime keeps its
                // previous value, which is usually already past, so the recover ends on the first
                // tick.
                recoverEndTime = myBehavior.recoverTime + Time.timeSinceLevelLoad;
            }
        }

        public override void OnStateEnter() {
            base.OnStateEnter();
            myBehavior.body.isKinematic = true;
            myBehavior.navAgent.enabled = !myBehavior.damageable.immobilized;
            SetDest();
            // Removes the pitch and roll left over from a pounce or knockback before rotation is
            // frozen.
            myBehavior.transform.rotation = Quaternion.LookRotation((myBehavior.transform.forward).Flatten().normalized, Vector3.up);
            myBehavior.body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
			myBehavior.damageable.OnImmobilized += OnImmobilized;
			myBehavior.damageable.OnEndImmobilized += OnEndImmobilized;

			if(myBehavior.walkSoundPlayer != null) {
				myBehavior.walkSoundPlayer.PlayIfNotPlaying();
			}
        }

        public override void OnStateExit(GroundEnemyState nextState) {
            base.OnStateExit(nextState);
			myBehavior.damageable.OnImmobilized -= OnImmobilized;
			myBehavior.damageable.OnEndImmobilized -= OnEndImmobilized;
			myBehavior.navAgent.enabled = false;

            if(nextState != GroundEnemyState.APPROACH) {
                if(myBehavior.walkSoundPlayer != null) {
                    myBehavior.walkSoundPlayer.Stop();
                }
            }
        }

		private void OnImmobilized() {
			myBehavior.navAgent.enabled = false;
		}

		/// <summary>
		/// After immobilization ends, the retreat is recomputed from the camera's current position
		/// and the full recoverTime starts again.
		/// </summary>
		private void OnEndImmobilized() {
			myBehavior.navAgent.enabled = true;
			SetDest();
		}

        public override void OnTick() {
            base.OnTick();
            if(recoverEndTime <= Time.timeSinceLevelLoad) {
                if(this.OnEndRecover != null) {
                    this.OnEndRecover();
                }
            }
        }
    }

    /// <summary>
    /// Holds the stun pose, optionally with physics left active; exit always makes the body
    /// kinematic again.
    /// </summary>
    protected class StunState : OLBehaviorState<GroundEnemyState, GroundEnemyBase> {

        private bool kinematic;

        public StunState(GroundEnemyBase behavior, bool kinematicStun = true) : base(GroundEnemyState.STUN, behavior) {
			this.kinematic = kinematicStun;
        }

        public override void OnStateEnter() {
            base.OnStateEnter();
            myBehavior.animator.SetBool("stunned_bool", true);
            myBehavior.body.isKinematic = kinematic;
        }

        public override void OnStateExit(GroundEnemyState nextState) {
            base.OnStateExit(nextState);
            myBehavior.animator.SetBool("stunned_bool", false);
            myBehavior.body.isKinematic = true;
        }
    }

    /// <summary>
    /// The non-kinematic variant lets physics carry the body and ends 0.5 s after it settles on a
    /// contact. The kinematic variant just waits 1 s. Either way it moves on to STUN if the enemy
    /// is still stunned, otherwise to RECOVER.
    /// </summary>
    protected class KnockbackState : OLBehaviorState<GroundEnemyState, GroundEnemyBase> {

        private bool kinematic;
        private float recoverEndTime;

        public KnockbackState(GroundEnemyBase behavior, bool kinematicKnockback) : base(GroundEnemyState.KNOCKBACK, behavior) {
            kinematic = kinematicKnockback;
            behavior.OnCollisionStayEvent += Behavior_OnCollisionStayEvent;
        }

        private void Behavior_OnCollisionStayEvent(Collision obj) {
            if(myMachine.currentState == this) {
                if(myBehavior.body.velocity.y <= 0) {
                    if(myBehavior.body.velocity.sqrMagnitude < 0.2f) {
                        // float.MaxValue means "not landed yet". Settling requires a body that is
                        // not rising and moving slower than about 0.447 (a squared speed below
                        // 0.2), and the check fires only once.
                        if(recoverEndTime == float.MaxValue) {
                            myBehavior.animator.SetTrigger("land");
                            recoverEndTime = Time.timeSinceLevelLoad + 0.5f;
                        }
                    }
                }
            }
        }

        public override void OnStateEnter() {
            base.OnStateEnter();
            if(myBehavior.stunned) {
                myBehavior.animator.SetBool("stunned_bool", true);
            }
            if(!kinematic) {
                myBehavior.body.isKinematic = false;
                // The sentinel keeps OnTick from ending the state until the collision handler
                // records a landing.
                recoverEndTime = float.MaxValue;
            } else {
                recoverEndTime = Time.timeSinceLevelLoad + 1f;
            }
        }

        public override void OnStateExit(GroundEnemyState nextState) {
            base.OnStateExit(nextState);
            myBehavior.body.isKinematic = true;
        }

        public override void OnTick() {
            base.OnTick();
            if(recoverEndTime <= Time.timeSinceLevelLoad) {
                // STUN is one of the states RequestState lets through while stunned, so this
                // transition is not filtered out.
                if(myBehavior.stunned) {
                    myBehavior.RequestState(GroundEnemyState.STUN);
                } else {
                    myBehavior.animator.SetBool("stunned_bool", false);
                    myBehavior.RequestState(GroundEnemyState.RECOVER);
                }
            }
        }
    }

    /// <summary>
    /// Plays the attack animation and sound, stays for a fixed duration measured on
    /// timeSinceLevelLoad, then requests RECOVER.
    /// </summary>
    protected class GroundAttackState : OLBehaviorState<GroundEnemyState, GroundEnemyBase> {


        public GroundAttackState(GroundEnemyBase behavior, float duration) : base(GroundEnemyState.GROUNDATTACK, behavior) {
            this.duration = duration;
        }

        protected float duration { get; private set; }

        private float endTime;
        

        public override void OnStateEnter() {
            base.OnStateEnter();
            myBehavior.animator.SetTrigger("attack");
            AudioManager.instance.PlaySound3DAtTransformAndForget(myBehavior.attackSound, myBehavior.transform,1f);
            endTime = Time.timeSinceLevelLoad + duration;
        }

        public override void OnTick() {
            base.OnTick();
            if(Time.timeSinceLevelLoad >= endTime) {
                myBehavior.RequestState(GroundEnemyState.RECOVER);
            }
        }

        public override void OnStateExit(GroundEnemyState nextState) {
            base.OnStateExit(nextState);
            myBehavior.animator.ResetTrigger("attack");
        }

    }

    /// <summary>
    /// Pins the kinematic body to an externally set target in FixedUpdate, and snaps the animator's
    /// transform to it in a late update. target has to be assigned before entering, because both
    /// updates read it without a check.
    /// </summary>
    protected class ClingState : OLBehaviorState<GroundEnemyState, GroundEnemyBase> {


        public ClingState(GroundEnemyBase behavior) :  base(GroundEnemyState.CLING, behavior) {
            // The delegate is cached once so the same instance is added to and removed from the
            // Updater.
            lateUpdateAction = LateUpdate;
        }

        public Transform target;
        private Updater.UpdateHandle lateUpdateHandle;

        private System.Action lateUpdateAction;

        /// <summary>
        /// Hands the anchor back to PlayerSockets and clears target, so a second call does nothing.
        /// </summary>
        private void ReleaseTarget()
        {
            if (target != null)
            {
                PlayerSockets.instance.ReleaseSpiderBotAnchor(target);
                target = null;
            }
        }

        /// <summary>
        /// Being a plain class, this gets no Unity callbacks. Its owner has to call it to drop the
        /// late update and release the anchor.
        /// </summary>
        public void OnDestroy()
        {
            if (lateUpdateHandle.IsValid) {
                Updater.instance.RemoveLateUpdate(lateUpdateHandle);
                lateUpdateHandle.Invalidate();
            }
            ReleaseTarget();
        }
        
        public override void OnStateEnter() {
            base.OnStateEnter();
            myBehavior.body.isKinematic = true;
            myBehavior.animator.SetTrigger("attack");

            FlyingPetBrain.pet.NotifyPlayerAttacked(myBehavior.GetComponent<PetAttackTarget>());

            myBehavior.gameObject.layer = myBehavior.clingLayer;
			if(myBehavior.clingSoundPlayer != null) {
				myBehavior.clingSoundPlayer.PlayIfNotPlaying();
			}
			// The handle check keeps a repeated entry from registering a second late update.
			if(!lateUpdateHandle.IsValid) {
				lateUpdateHandle = Updater.instance.AddLateUpdate(lateUpdateAction);
			}
        }

        public override void OnFixedTick() {
            base.OnFixedTick();
            myBehavior.body.MovePosition(target.position);
            myBehavior.body.MoveRotation(target.rotation);
        }

        public override void OnStateExit(GroundEnemyState nextState) {
            base.OnStateExit(nextState);
            myBehavior.body.isKinematic = false;
            myBehavior.animator.ResetTrigger("attack");
            myBehavior.animator.CrossFade("run", 0.2f);
            if (myBehavior.clingSoundPlayer != null) {
                myBehavior.clingSoundPlayer.Stop();
            }
            myBehavior.gameObject.layer = myBehavior.leaveClingLayer;
			if(lateUpdateHandle.IsValid) {
				Updater.instance.RemoveLateUpdate(lateUpdateHandle);
				lateUpdateHandle.Invalidate();
			}
            // LateUpdate moved the animator child in world space, so it is returned to its local
            // origin under the enemy.
            myBehavior.animator.transform.localPosition = Vector3.zero;
            myBehavior.animator.transform.localRotation = Quaternion.identity;
            ReleaseTarget();
        }

        private void LateUpdate() {
            myBehavior.animator.transform.position = target.position;
            myBehavior.animator.transform.rotation = target.rotation;
        }
    }

    /// <summary>
    /// Walks the nav agent to destination. Within 1 unit of the path end it switches to
    /// autoNextState through myMachine.SetState directly, which bypasses RequestState's stun
    /// filter.
    /// </summary>
    protected class GotoSpotState : OLBehaviorState<GroundEnemyState, GroundEnemyBase> {
        public Vector3 destination;
        public GroundEnemyState autoNextState;

        public GotoSpotState(GroundEnemyBase behavior, Vector3 defaultDest, GroundEnemyState autoNextState) : base(GroundEnemyState.GOTOSPOT, behavior) {
            destination = defaultDest;
            this.autoNextState = autoNextState;
        }

		public override void OnStateEnter()
		{
            base.OnStateEnter();
            myBehavior.body.isKinematic = true;
            myBehavior.navAgent.enabled = !myBehavior.damageable.immobilized;
            myBehavior.navAgent.SetDestination(destination);
            myBehavior.transform.rotation = Quaternion.LookRotation((myBehavior.transform.forward).Flatten().normalized, Vector3.up);
            myBehavior.body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

			if(myBehavior.walkSoundPlayer != null) {
				myBehavior.walkSoundPlayer.PlayIfNotPlaying();
			}
		}

		public override void OnStateExit(GroundEnemyState nextState)
		{
			base.OnStateExit(nextState);
			myBehavior.navAgent.enabled = false;

            if(nextState != GroundEnemyState.APPROACH) {
                if(myBehavior.walkSoundPlayer != null) {
                    myBehavior.walkSoundPlayer.Stop();
                }
            }
		}

		public override void OnTick()
        {
            base.OnTick();
            // hasPath keeps the remainingDistance test from running when the agent has no path.
            if ((int) autoNextState < (int) GroundEnemyState.NUM_STATES 
                && myBehavior.navAgent.hasPath 
                && myBehavior.navAgent.remainingDistance < 1f
            ) {
                myMachine.SetState(autoNextState);
            }
        }
	}

    /// <summary>
    /// Fights the pet bird: it ignores collisions between the two colliders, forces the pet to land
    /// on linkupTarget for fightBirdDuration, and drains the pet's health every tick. When the
    /// timer finishes it calls TimerFinished, which defaults to APPROACH.
    /// </summary>
    protected class RepelBird : OLBehaviorState<GroundEnemyState, GroundEnemyBase> {
        protected SimpleTimer simpleTimer;
        public RepelBird(GroundEnemyBase behavior) :  base(GroundEnemyState.REPEL_BIRD, behavior) {
        }

        protected virtual string LinkupString { get { return myBehavior.repelTrigger; } }
        public override void OnStateEnter() {
            base.OnStateEnter();
            myBehavior.animator.SetTrigger(LinkupString);
            
            Physics.IgnoreCollision(myBehavior.GetComponent<Collider>(), FlyingPetBrain.pet.GetComponent<Collider>(), true);

            simpleTimer.Set(myBehavior.fightBirdDuration);
            
            FlyingPetBrain.pet.ForceLandImmediate(myBehavior.linkupTarget, LinkupString, myBehavior.fightBirdDuration, true, false, false);
            FlyingPetBrain.pet.RequestFlyToTarget(myBehavior.GetComponent<FlyToTarget>(), false);
        }

        public override void OnTick() {
            base.OnTick();
            // Converts damage per second into damage per frame, e.g. 10 DPS at 60 fps is about
            // 0.167 per tick.
            FlyingPetBrain.pet.damageable.TakeDamage(myBehavior.birdLinkupDPS * Time.deltaTime, false);
            if(simpleTimer.finished) {
                TimerFinished();
            }
        }

        protected virtual void TimerFinished() {
            myBehavior.RequestState(GroundEnemyState.APPROACH);
        }

        public override void OnStateExit(GroundEnemyState nextState) {
            base.OnStateExit(nextState);
            Physics.IgnoreCollision(myBehavior.GetComponent<Collider>(), FlyingPetBrain.pet.GetComponent<Collider>(), false);

            // The linkup is aborted only when the state is left early while the pet is still
            // landed on this enemy's target.
            if(myBehavior.linkupTarget != null && FlyingPetBrain.pet.LandedAt == myBehavior.linkupTarget.transform && !simpleTimer.finished) {
                FlyingPetBrain.pet.AbortLinkup();
            }
        }
    }

    protected UnityEngine.AI.NavMeshAgent navAgent;
    protected Rigidbody body;
	protected Collider coll;

    /// <summary>
    /// The turn angle, in degrees, at which the "turnfloat" blend reaches ±1; 0 disables turn
    /// blending.
    /// </summary>
    [SerializeField] protected float animTurnRange = 0f;
	[SerializeField] protected float animTurnMaxAccel;
    /// <summary>
    /// A value above 0 turns off the agent's own rotation, and UpdateImpl turns the transform at
    /// this many degrees per second instead.
    /// </summary>
    [SerializeField] protected float overrideNavAgentTurnSpeed = 0f;
    protected float animTurnVel = 0f;

    [SerializeField] protected Animator animator;
    [SerializeField] protected float approachSpeedMultiplier = 1f;
	/// <summary>
	/// Entered as a distance; Awake squares it in place so AttackPlayer can compare it with
	/// sqrMagnitude.
	/// </summary>
	[SerializeField] protected float maxApproachPlayerRange = float.MaxValue;
    [SerializeField] protected float recoverTime;
    [SerializeField] protected float recoverDist;
    [SerializeField] protected float minPounceAngle;
    [SerializeField] protected float pounceSpeed;
    [SerializeField] protected float pounceWait;
    [SerializeField] protected string attackSound;
    [SerializeField] protected string pounceSound;
    [Tooltip("For creatures that do single hits like the wolf, this is damage per hit")]
    [SerializeField] protected float dps;
    [SerializeField] protected GetPooledPrefabBase whistleIcon;
    [SerializeField] protected GameObject mapIcon;
    [SerializeField] protected ObjectDestroyer destroyer;

	protected PooledPrefab thisPooledPrefab;
	private float approachSpeed;
    protected float baseSpeed { get; private set; }



    [SerializeField] protected float breakLinkupAnimLength;
    [SerializeField] protected float birdLinkupDPS;
    [SerializeField] protected float fightBirdDuration;
    [SerializeField] protected string repelTrigger;

	[SerializeField] protected SoundPlayer walkSoundPlayer;
	[SerializeField] protected SoundPlayer clingSoundPlayer;
	[SerializeField] protected Transform whipTarget;
    private SimpleTimer blindTimer;
    /// <summary>
    /// True only while the blind timer is running; ShouldIgnorePlayer uses it to keep ApproachState
    /// from chasing.
    /// </summary>
    protected bool IsBlind { get { return blindTimer.SetAndNotFinished; } }

    public event System.Action<GroundEnemyBase> OnDestroyEnemy;

    protected FlyToTarget linkupTarget;

    [SerializeField] [Layer] protected int clingLayer;
    [SerializeField] [Layer] protected int leaveClingLayer;
    [SerializeField] [Layer] protected int pounceLayer;

    protected bool wantsToDespawn = false;

	protected virtual bool ShouldIgnorePlayer => IsBlind || GameSave.IsExploreSave;
	protected Damageable damageable { get; private set; }

	GameObject IWhipTarget.go => gameObject;
	/// <summary>
	/// A defeated enemy reports half weight to the whip.
	/// </summary>
	float IWhipTarget.weight => damageable.defeated ? 0.5f : 1f;
	public virtual Vector3 position => whipTarget.position;

	public bool stunned => damageable != null && damageable.stunned;
	/// <summary>
	/// A kinematic body reports the nav agent's velocity, or zero when the agent is disabled;
	/// otherwise it reports the rigidbody's velocity.
	/// </summary>
	Vector3 IVelocityProvider.Velocity => body.isKinematic ? navAgent.enabled ? navAgent.velocity : Vector3.zero : body.velocity;

	protected event System.Action<Collision> OnCollisionEnterEvent;
	protected event System.Action<Collision> OnCollisionStayEvent;
	

	protected OLStateMachine<GroundEnemyState> stateMachine;
	protected abstract void SetupStateMachine();

    protected void Awake() 
    {
        // Example: 20 becomes 400. The float.MaxValue sentinel is left unsquared.
        if (maxApproachPlayerRange != float.MaxValue)
        {
            maxApproachPlayerRange *= maxApproachPlayerRange;
        }

        // Falls back to the enemy's own transform so position always has a transform to read.
        if (whipTarget == null) {
			whipTarget = transform;
		}

		thisPooledPrefab = GetComponent<PooledPrefab>();
		if (thisPooledPrefab != null) {
			thisPooledPrefab.OnReturnToPool += OnReturnToPool;
			thisPooledPrefab.OnTakeFromPool += OnTakeFromPool;
		}

        navAgent = GetComponent<NavMeshAgent>();
        // Example: an inspector speed of 3.5 with multiplier 1.5 gives an approach speed of 5.25,
        // while 3.5 is kept for restoring.
        baseSpeed = navAgent.speed;
        approachSpeed = navAgent.speed * approachSpeedMultiplier;
        if(overrideNavAgentTurnSpeed > 0f)
            navAgent.updateRotation = false;
        damageable = GetComponent<Damageable>();
		coll = GetComponent<Collider>();
        
        body = GetComponent<Rigidbody>();
        if(damageable) {
            damageable.OnDefeated += OnDefeated;
            damageable.OnStunned += Damageable_OnStunned;
            damageable.OnEndStunned += Damageable_OnEndStunned;
			damageable.OnImmobilized += Damageable_OnImmobilized;
			damageable.OnEndImmobilized += Damageable_OnEndImmobilized;
        }

		// Runs last so subclasses building states can rely on the cached components and speeds.
		SetupStateMachine();
	}

	public virtual void OnSpawn(Vector3 spawnVelocity) {
		wantsToDespawn = false;
	}

	public virtual void DespawnWhenReady() {
		wantsToDespawn = true;
	}

    /// <summary>
    /// Ticks the state machine, then feeds the animator its "speed" and "turnfloat" parameters.
    /// </summary>
    protected void UpdateImpl()
    {
        stateMachine.Tick();

		float animTurnVelTarget = 0f;
		// While stunned the target stays 0, so the turn blend eases back to neutral. Otherwise the
		// target defaults to the current value, which holds the blend steady when there is no nav
		// velocity.
		if (!stunned) {
			animTurnVelTarget = animTurnVel;

			animator.SetFloat("speed", navAgent.desiredVelocity.magnitude);

			if (navAgent.enabled && overrideNavAgentTurnSpeed > 0f) {
				Vector3 velocity = navAgent.velocity.Flatten();
				Vector3 forward = transform.forward;
				if (velocity != Vector3.zero) {
					transform.forward = Vector3.RotateTowards(forward, velocity, (Time.deltaTime * overrideNavAgentTurnSpeed) * Mathf.Deg2Rad, 0f);
				}
			}

			if(navAgent.isOnNavMesh && animTurnRange > 0f) {
				Vector3 navVelocity = navAgent.velocity.Flatten();
				if(navVelocity.sqrMagnitude > 0f) {
					// The sign comes from which side of forward the velocity lies on, and the size
					// from the angle clamped to animTurnRange. With a range of 45, a velocity 30°
					// to the right gives 0.667, and one 90° to the left gives -1.
					animTurnVelTarget = Mathf.Sign(Vector3.Dot(navVelocity, transform.right)) * Mathf.Min(Vector3.Angle(navVelocity, transform.forward), animTurnRange) / animTurnRange;
				}
            }
		}

        if(animTurnRange > 0f) {
			// The blend changes by at most animTurnMaxAccel / animTurnRange per second. For
			// example, 90 / 45 = 2, so a full swing from -1 to 1 takes one second.
			animTurnVel = Mathf.MoveTowards(animTurnVel, animTurnVelTarget, Time.deltaTime * (animTurnMaxAccel / animTurnRange));
            animator.SetFloat("turnfloat", animTurnVel);
        }
    }

    protected virtual void Update()
    {
        UpdateImpl();
    }

    protected virtual void FixedUpdate()
    {
        stateMachine.FixedTick();
    }

    protected virtual void Destroy()
    {
        DestroyCleanup();
        destroyer.DestroyGameobject();
    }

    public virtual void DefeatSilently()
    {
        //nothing
    }

	/// <summary>
	/// Returns the whistle icon to its pool and notifies OnDestroyEnemy listeners with this enemy.
	/// </summary>
	protected void DestroyCleanup() {
		if (whistleIcon != null) {
			whistleIcon.ReturnToPool();
			whistleIcon.enabled = false;
		}
		OnDestroyEnemy?.Invoke(this);
    }

    public virtual void Despawn() {
        Destroy();
    }

    [ContextMenu("AttackPlayer")]
    protected virtual void AttackPlayer()
    {
        // A stunned enemy ignores the call. In range, it approaches and re-enables the component.
        // Out of range, OnCantApproach runs, which by default also approaches but leaves enabled
        // untouched.
        if (!stunned)
        {
            if(Camera.main != null && (Camera.main.transform.position - transform.position).sqrMagnitude < maxApproachPlayerRange) {
                RequestState(GroundEnemyState.APPROACH);
                enabled = true;
            }
            else {
                OnCantApproach();
            }
        }
    }

    protected virtual void OnCantApproach() {
        RequestState(GroundEnemyState.APPROACH);
    }

    public virtual void OnMeleeHit() {}
    public virtual void OnMeleeTouch(PlayerToolMelee meleeWeapon) {}
    public virtual void OnMeleeWithdraw() {}
    public virtual bool CanHit => true;
	bool MeleeTarget.CenterMeleeHitEffect => false;

	/// <summary>
	/// Defeat forces WAIT, which RequestState lets through even while stunned, and clears any
	/// blindness.
	/// </summary>
	protected virtual void OnDefeated(Damageable dam) {
        RequestState(GroundEnemyState.WAIT);
        blindTimer.Clear();
        
        if (mapIcon != null) {
            mapIcon.SetActive(false);
        }
    }

    protected virtual void Damageable_OnEndStunned(Damageable obj) {
        RequestState(GroundEnemyState.RECOVER);
    }

    /// <summary>
    /// Halts the agent only when it is on the navmesh, then requests knockback.
    /// </summary>
    protected virtual void Damageable_OnStunned(Damageable obj) {
        animator.SetFloat("speed", 0.0f);
        if(navAgent.isOnNavMesh) {
            navAgent.isStopped = true;
        }
        RequestState(GroundEnemyState.KNOCKBACK);
    }

	private void Damageable_OnEndImmobilized() {
		
	}

	private void Damageable_OnImmobilized() {
		
	}

    /// <summary>
    /// A defeated enemy can always be sent to WAIT. While stunned, only STUN, KNOCKBACK,
    /// SENTRY_EXPOSED and BIRDLINKUP get through; every other request is dropped, not queued.
    /// </summary>
    protected virtual void RequestState(GroundEnemyState newState) {
        if(damageable.defeated && newState == GroundEnemyState.WAIT) {
            stateMachine.SetState(newState);
            return;
        }

        //basically, try to make sure that state changes due to hits, are after the initial knockback
        if(stunned && newState != GroundEnemyState.STUN && newState != GroundEnemyState.KNOCKBACK && newState != GroundEnemyState.SENTRY_EXPOSED && newState != GroundEnemyState.BIRDLINKUP) {
            return;
        }
       

        stateMachine.SetState(newState);
    }

    /// <summary>
    /// This is a plain method, not the Unity collision-enter message, so pounce landings see enter
    /// events only when a subclass calls it. OnCollisionStay below is the Unity message.
    /// </summary>
    protected void FireCollisionEnterEvent(Collision coll) {
        OnCollisionEnterEvent?.Invoke(coll);
    }

    protected void OnCollisionStay(Collision coll) {
        OnCollisionStayEvent?.Invoke(coll);
    }


    public virtual void HandlePetAttack(KeyValuePair<Vector3, Vector3> impulse, FlyToTarget landTarget) {}
    
    public virtual bool BirdCanAttack() { return false; }



    public virtual void DoImpact(PlayerToolWhip whip)
    {
        whip.BreakWhip();
    }

    public virtual void Release() {}
    public virtual void DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction) {}

    void IWhipTarget.EnableWhipHint(bool show) { }
    PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection => PlayerToolWhip.WhipPullDirection.Down;

	protected virtual void OnTakeFromPool() {
		if (mapIcon != null) {
			mapIcon.SetActive(true);
        }
	}

	/// <summary>
	/// Resets health state and the animator so a pooled enemy is reused from a clean start.
	/// </summary>
	protected virtual void OnReturnToPool() {
		damageable.Reset();
		animator.SetTrigger("reset");
	}

    /// <summary>
    /// Blindness cannot be applied to a defeated enemy; a new call restarts the timer with the
    /// given time.
    /// </summary>
    public void Blind(float time) {
        if(!damageable.defeated) {
            blindTimer.Set(time);
        }
    }

    public virtual PlayerToolMelee.MeleeHitSound GetMeleeHitSound() {
        return PlayerToolMelee.MeleeHitSound.MECHANICAL;
    }

    public PooledPrefab GetMeleeHitEffectPrefab() {
        return null;
    }
}
