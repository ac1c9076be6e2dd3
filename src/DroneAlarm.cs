/*
 * Controls an alarm drone through a six-state machine built in Awake and started in PATROL, where
 * a separate patrol component flies the drone and this component disables itself.
 * OnPlayerDetected, OnPlayerLeft, Blind and the Damageable stun and defeat events are the outside
 * inputs that move it between states. Detection raises the alarm, and the drone flies to the
 * nearest unclaimed alarm target, triggers it, and moves on until none remain. It then chases the
 * player to attack or hold them, or searches where they were last seen before returning to patrol.
 * The alarmSet and combatantSet flags keep alarm-source registration and music combat registration
 * paired with their removal on exit, deactivation and destruction.
 */
using System;
using UnityEngine;
using ExtensionMethods;
using GlobalReference;
using DarkTonic.MasterAudio;

public class DroneAlarm : MonoBehaviour, IDeactivateNotify
{
	private enum AlarmDroneStates
	{
		PATROL,
		ACTIVATEALARM,
		CHASING,
		LOSTTARGET,
		STUN,
		DEAD
	}

	/// <summary>
	/// Handing control back to patrol also undoes everything the alert states set up: combat music
	/// registration, the alarm sound and the alarm-source registrations.
	/// </summary>
	private class PatrolState : OLBehaviorState<AlarmDroneStates, DroneAlarm>
	{
		public PatrolState(AlarmDroneStates myStateEnumVal, DroneAlarm myBehavior)
			: base(myStateEnumVal, myBehavior)
		{
		}

		public override void OnStateEnter()
		{
			base.OnStateEnter();
			if (myBehavior.combatantSet)
			{
				MusicManager.RemoveCombatant(myBehavior);
				myBehavior.combatantSet = false;
			}
			// This check must come before UnsetAlarm below, which clears alarmSet, or the
			// lose-target sound would never play.
			if (myBehavior.alarmSet)
			{
				MasterAudio.PlaySound3DAtTransformAndForget("drone_lose_target", myBehavior.transform);
			}
			// Disabling this component stops Update and the state ticks while the patrol component
			// takes over; detection calls re-enable it through the other states, or directly while
			// blinded so that the end of the blindness is checked.
			myBehavior.enabled = false;
			myBehavior.patrol.enabled = true;
			myBehavior.UnsetAlarm();
		}

		public override void OnStateExit(AlarmDroneStates nextState)
		{
			base.OnStateExit(nextState);
		}
	}

	/// <summary>
	/// Flies the drone to alarm targets one at a time; the target being approached is claimed
	/// through its EnemyComing field so that other drones choose different targets.
	/// </summary>
	private class ActivateAlarmState : OLBehaviorState<AlarmDroneStates, DroneAlarm>
	{
		private AlarmTargetBase currentTarget;

		public ActivateAlarmState(AlarmDroneStates myStateEnumVal, DroneAlarm myBehavior)
			: base(myStateEnumVal, myBehavior)
		{
		}

		public override void OnStateEnter()
		{
			base.OnStateEnter();
			myBehavior.enabled = true;
			myBehavior.patrol.enabled = false;
			if (myBehavior.anim != null)
			{
				myBehavior.anim.SetBool("chasing_bool", true);
			}
			SetAlarmTarget();
		}

		public override void OnStateExit(AlarmDroneStates nextState)
		{
			base.OnStateExit(nextState);
			if (myBehavior.anim != null)
			{
				myBehavior.anim.SetBool("chasing_bool", false);
			}
			UnsetAlarmTarget();
		}

		/// <summary>
		/// Releases any earlier claim, then scans the combined list, direct targets first and
		/// dispatcher references after them, for the nearest target that exists, has an activation
		/// point, is not activated and is not claimed. For example, with eligible targets at
		/// squared distances 25 and 9, the one at 9 wins. If none qualify, the drone gives up on
		/// alarms and goes to CHASING while it still sees the player, otherwise to LOSTTARGET.
		/// </summary>
		private void SetAlarmTarget()
		{
			UnsetAlarmTarget();
			float closestSqrDist = float.MaxValue;
			AlarmTargetBase closestTarget = null;
			for (int i = 0; i < myBehavior.TotalAlarmTargets; i++)
			{
				AlarmTargetBase alarmTarget = myBehavior.GetAlarmTarget(i);
				if (alarmTarget != null && alarmTarget.ActivationPoint != null && !alarmTarget.Activated && alarmTarget.EnemyComing == null)
				{
					float sqrMagnitude = (alarmTarget.ActivationPoint.position - myBehavior.transform.position).sqrMagnitude;
					if (sqrMagnitude < closestSqrDist)
					{
						closestSqrDist = sqrMagnitude;
						closestTarget = alarmTarget;
					}
				}
			}
			if (closestTarget == null)
			{
				// currentTarget was already released at the top, so the exit handler that runs
				// during this state change has nothing left to release.
				myMachine.SetState(myBehavior.hasPlayer ? AlarmDroneStates.CHASING : AlarmDroneStates.LOSTTARGET);
			}
			else
			{
				closestTarget.EnemyComing = myBehavior.gameObject;
			}
			currentTarget = closestTarget;
		}

		private void UnsetAlarmTarget()
		{
			if (currentTarget != null)
			{
				currentTarget.EnemyComing = null;
				currentTarget = null;
			}
		}

		/// <summary>
		/// The arrival radius is GoalRadius with a floor of one unit. A GoalRadius of 0.5 gives a
		/// squared threshold of 1, and a GoalRadius of 3 gives 9.
		/// </summary>
		public override void OnTick()
		{
			base.OnTick();
			float sqrMagnitude = (myBehavior.transform.position - currentTarget.ActivationPoint.position).sqrMagnitude;
			float arrivalRadius = Mathf.Max(1f, currentTarget.GoalRadius);
			if (sqrMagnitude < arrivalRadius * arrivalRadius)
			{
				if (myBehavior.anim != null)
				{
					myBehavior.anim.SetTrigger("summonspiders");
				}
				// After triggering the target, the search runs again at once, which either claims
				// the next target or leaves this state.
				currentTarget.ActivateAlarm();
				SetAlarmTarget();
			}
			else if (Camera.main != null)
			{
				myBehavior.maneuver.SetGoal(currentTarget.ActivationPoint.position);
				// While flying to the target, the drone keeps facing the main camera, which stands
				// for the player.
				myBehavior.maneuver.SetFacingGoal(Camera.main.transform.position);
			}
		}
	}

	/// <summary>
	/// Stays on the player and runs a nested machine: NONE decides whether to start ATTACK or GRAB,
	/// and the two active sub-states run only while their range checks pass.
	/// </summary>
	private class ChasingState : OLBehaviorState<AlarmDroneStates, DroneAlarm>
	{
		protected enum ChasingSubStates
		{
			ATTACK,
			GRAB,
			NONE
		}

		/// <summary>
		/// Damages the player once per 1/attackRate seconds for as long as the parent keeps ticking
		/// it. An attackRate of 2 gives a hit every 0.5 seconds.
		/// </summary>
		private class AttackSubState : OLBehaviorState<ChasingSubStates, DroneAlarm>
		{
			private SimpleTimer attackTimer;

			public AttackSubState(DroneAlarm myBehavior)
				: base(ChasingSubStates.ATTACK, myBehavior)
			{
			}

			public override void OnStateEnter()
			{
				base.OnStateEnter();
				if (myBehavior.anim != null)
				{
					myBehavior.anim.SetBool("capturing", true);
				}
				attackTimer.Set(1f / myBehavior.attackRate);
			}

			public override void OnStateExit(ChasingSubStates nextState)
			{
				base.OnStateExit(nextState);
				if (myBehavior.anim != null)
				{
					myBehavior.anim.SetBool("capturing", false);
				}
			}

			public override void OnTick()
			{
				base.OnTick();
				if (attackTimer.finished)
				{
					attackTimer.Set(1f / myBehavior.attackRate);
					Singleton<AudioManager>.instance.PlaySound3DFollowTransformAndForget("impact_shockLayer", myBehavior.transform);
					PlayerDamageable.instance.ReduceHealth(myBehavior.attackDamage);
					FlyingPetBrain.pet.NotifyPlayerAttacked(myBehavior.GetComponent<PetAttackTarget>());
					if (myBehavior.zapper != null)
					{
						myBehavior.zapper.Zap();
					}
					// When grabbing is configured and the player is free, a hit drops back to NONE
					// so that the parent can start the immobilize countdown.
					if (myBehavior.immobilizeRange > 0f && !PlayerTeleport.isCaged)
					{
						myMachine.SetState(ChasingSubStates.NONE);
					}
				}
			}
		}

		/// <summary>
		/// Waits immobilizeDelayTime, then holds the player and drains immobilizeDPS per second.
		/// </summary>
		private class GrabSubState : OLBehaviorState<ChasingSubStates, DroneAlarm>
		{
			private SimpleTimer immobilizeTimer;

			public GrabSubState(DroneAlarm myBehavior)
				: base(ChasingSubStates.GRAB, myBehavior)
			{
			}

			public override void OnStateEnter()
			{
				base.OnStateEnter();
				if (myBehavior.anim != null)
				{
					myBehavior.anim.SetBool("capturing", true);
				}
				immobilizeTimer.Set(myBehavior.immobilizeDelayTime);
			}

			public override void OnStateExit(ChasingSubStates nextState)
			{
				base.OnStateExit(nextState);
				// Every exit releases the hold, whether or not the delay had finished, so the
				// player is never left pinned by a drone that has stopped grabbing.
				PlayerTeleport.RemoveImmobilizingObject(myBehavior);
				if (myBehavior.anim != null)
				{
					myBehavior.anim.SetBool("capturing", false);
				}
				if (myBehavior.immobilizeEffects != null)
				{
					myBehavior.immobilizeEffects.SetActive(false);
				}
			}

			public override void OnTick()
			{
				base.OnTick();
				if (immobilizeTimer.finished)
				{
					FlyingPetBrain.pet.NotifyPlayerAttacked(myBehavior.GetComponent<PetAttackTarget>());
					PlayerTeleport.AddImmobilizingObject(myBehavior, true);
					if (myBehavior.immobilizeEffects != null)
					{
						myBehavior.immobilizeEffects.SetActive(true);
					}
					// Clearing the timer makes UnsetOrFinished true, so the hold check below
					// already runs on this frame.
					immobilizeTimer.Clear();
				}
				else if (immobilizeTimer.SetAndNotFinished && PlayerTeleport.isCaged)
				{
					myMachine.SetState(ChasingSubStates.NONE);
					return;
				}
				if (immobilizeTimer.UnsetOrFinished)
				{
					// While holding, the drone lets go when PlayerTeleport.cagedCount exceeds one.
					// Otherwise it deals damage scaled by frame time, so a DPS of 10 at a frame
					// time of 0.02 seconds removes 0.2 per frame.
					if (PlayerTeleport.cagedCount > 1)
					{
						myMachine.SetState(ChasingSubStates.NONE);
					}
					else
					{
						PlayerDamageable.instance.ReduceHealth(myBehavior.immobilizeDPS * Time.deltaTime);
					}
				}
			}
		}

		/// <summary>
		/// Counts the time the player must stay in grab range before GRAB starts; this is separate
		/// from the grab sub-state's own delay.
		/// </summary>
		private SimpleTimer immobilizeTimer;

		protected OLStateMachine<ChasingSubStates> subStateMachine;

		public ChasingState(AlarmDroneStates myStateEnumVal, DroneAlarm myBehavior)
			: base(myStateEnumVal, myBehavior)
		{
			subStateMachine = new OLStateMachine<ChasingSubStates>(3);
			subStateMachine.AddState(new AttackSubState(myBehavior));
			subStateMachine.AddState(new GrabSubState(myBehavior));
			subStateMachine.AddState(new OLState<ChasingSubStates>(ChasingSubStates.NONE));
		}

		/// <summary>
		/// Starting in NONE lets the first tick choose attack or grab from the current distances.
		/// </summary>
		public override void OnStateEnter()
		{
			base.OnStateEnter();
			myBehavior.enabled = true;
			myBehavior.patrol.enabled = false;
			if (myBehavior.anim != null)
			{
				myBehavior.anim.SetBool("chasing_bool", true);
			}
			subStateMachine.SetState(ChasingSubStates.NONE);
		}

		/// <summary>
		/// Setting NONE here runs the active sub-state's exit handler, so leaving the chase always
		/// ends any hold and capture animation.
		/// </summary>
		public override void OnStateExit(AlarmDroneStates nextState)
		{
			base.OnStateExit(nextState);
			if (myBehavior.anim != null)
			{
				myBehavior.anim.SetBool("chasing_bool", false);
			}
			immobilizeTimer.Clear();
			subStateMachine.SetState(ChasingSubStates.NONE);
		}

		public override void OnTick()
		{
			base.OnTick();
			// This rising goal stands only when there is no main camera; otherwise the call below
			// replaces it.
			myBehavior.maneuver.SetGoal(myBehavior.transform.position + Vector3.up);
			if (Camera.main != null)
			{
				// The drone hovers around the player at chaseHeight, or at immobilizeHeight while
				// grabbing, within chaseRadius.
				myBehavior.maneuver.SetGoalWithRadius(Camera.main.transform.position + Vector3.up * ((subStateMachine.state != ChasingSubStates.GRAB) ? myBehavior.chaseHeight : myBehavior.immobilizeHeight), myBehavior.chaseRadius);
				Vector3 toPlayer = Camera.main.transform.position - myBehavior.transform.position;
				if (myBehavior.maneuver.stoppedAfterStun)
				{
					subStateMachine.SetState(ChasingSubStates.NONE);
				}
				else if (subStateMachine.state == ChasingSubStates.ATTACK)
				{
					if (toPlayer.sqrMagnitude > myBehavior.attackRange * myBehavior.attackRange)
					{
						subStateMachine.SetState(ChasingSubStates.NONE);
					}
					else
					{
						subStateMachine.Tick();
					}
				}
				else if (subStateMachine.state == ChasingSubStates.GRAB)
				{
					// A grab is broken by horizontal distance beyond immobilizeRange, or by a
					// total distance beyond 10 units (squared 100).
					if (toPlayer.Flatten().sqrMagnitude > myBehavior.immobilizeRange * myBehavior.immobilizeRange || toPlayer.sqrMagnitude > 100f)
					{
						subStateMachine.SetState(ChasingSubStates.NONE);
					}
					else
					{
						subStateMachine.Tick();
					}
				}
				else if (myBehavior.immobilizeRange > 0f && !PlayerTeleport.isCaged)
				{
					if (!myBehavior.maneuver.stoppedAfterStun && toPlayer.Flatten().sqrMagnitude <= myBehavior.immobilizeRange * myBehavior.immobilizeRange * 0.9f && toPlayer.sqrMagnitude < 90f)
					{
						// The player must stay inside the start band for the whole of
						// immobilizeChasingDelayTime; leaving the band clears the countdown below.
						if (immobilizeTimer.SetAndFinished)
						{
							subStateMachine.SetState(ChasingSubStates.GRAB);
							immobilizeTimer.Clear();
						}
						else if (!immobilizeTimer.IsSet)
						{
							immobilizeTimer.Set(myBehavior.immobilizeChasingDelayTime);
						}
					}
					else
					{
						immobilizeTimer.Clear();
					}
				}
				else if (myBehavior.attackRange > 0f && !myBehavior.maneuver.stoppedAfterStun && toPlayer.sqrMagnitude <= myBehavior.attackRange * myBehavior.attackRange * 0.95f)
				{
					subStateMachine.SetState(ChasingSubStates.ATTACK);
				}
			}
		}
	}

	/// <summary>
	/// Searches for the player for loseTargetTime, then returns to patrol.
	/// </summary>
	private class LostTargetState : OLBehaviorState<AlarmDroneStates, DroneAlarm>
	{
		private SimpleTimer wanderTimer;

		private SimpleTimer giveUpTimer;

		private Vector3 goalPos;

		public LostTargetState(AlarmDroneStates myStateEnumVal, DroneAlarm myBehavior)
			: base(myStateEnumVal, myBehavior)
		{
		}

		public override void OnStateEnter()
		{
			base.OnStateEnter();
			myBehavior.enabled = true;
			myBehavior.patrol.enabled = false;
			if (myBehavior.anim != null)
			{
				myBehavior.anim.SetBool("chasing_bool", true);
			}
			giveUpTimer.Set(myBehavior.loseTargetTime);
			PickWander(true);
		}

		/// <summary>
		/// Each leg lasts a random time between the min and max settings. The offset lies on a
		/// sphere of radius loseTargetWanderDist with its height forced non-negative. The first leg
		/// goes to the player's last head position raised by that height, and later legs wander
		/// from the drone's current position.
		/// </summary>
		private void PickWander(bool towardsPlayer)
		{
			wanderTimer.Set(UnityEngine.Random.Range(myBehavior.loseTargetWanderTimeMin, myBehavior.loseTargetWanderTimeMax));
			Vector3 offset = UnityEngine.Random.onUnitSphere * myBehavior.loseTargetWanderDist;
			offset.y = Mathf.Abs(offset.y);
			if (towardsPlayer)
			{
				goalPos = myBehavior.lastPlayerPos;
				goalPos.y += offset.y;
				myBehavior.maneuver.SetGoal(goalPos);
			}
			else
			{
				goalPos = myBehavior.transform.position + offset;
				myBehavior.maneuver.SetGoal(goalPos);
			}
		}

		public override void OnStateExit(AlarmDroneStates nextState)
		{
			base.OnStateExit(nextState);
			if (myBehavior.anim != null)
			{
				myBehavior.anim.SetBool("chasing_bool", false);
			}
		}

		public override void OnTick()
		{
			base.OnTick();
			if (giveUpTimer.finished)
			{
				myMachine.SetState(AlarmDroneStates.PATROL);
			}
			else if (wanderTimer.finished && (goalPos - myBehavior.transform.position).sqrMagnitude < 100f)
			{
				PickWander(false);
			}
		}
	}

	/// <summary>
	/// Only switches this component off; Damageable_OnEndStunned chooses the state that follows.
	/// </summary>
	private class StunState : OLBehaviorState<AlarmDroneStates, DroneAlarm>
	{
		public StunState(AlarmDroneStates myStateEnumVal, DroneAlarm myBehavior)
			: base(myStateEnumVal, myBehavior)
		{
		}

		public override void OnStateEnter()
		{
			base.OnStateEnter();
			myBehavior.enabled = false;
		}
	}

	private class DeadState : OLBehaviorState<AlarmDroneStates, DroneAlarm>
	{
		public DeadState(AlarmDroneStates myStateEnumVal, DroneAlarm myBehavior)
			: base(myStateEnumVal, myBehavior)
		{
		}

		public override void OnStateEnter()
		{
			base.OnStateEnter();
			// Because damageable.defeated is set at this point, UnsetAlarm does not start the
			// searching sound.
			myBehavior.enabled = false;
			myBehavior.UnsetAlarm();
		}
	}

	[SerializeField]
	protected DroneManeuverBase maneuver;

	[SerializeField]
	protected Damageable damageable;

	[SerializeField]
	protected DronePatrolPoints patrol;

	[SerializeField]
	protected float chaseHeight;

	[SerializeField]
	protected float immobilizeHeight;

	[SerializeField]
	protected float chaseRadius;

	[SerializeField]
	protected Animator anim;

	[SerializeField]
	protected AlarmTargetBase[] alarmTargets;

	[SerializeField]
	protected float loseTargetTime;

	[SerializeField]
	protected float loseTargetWanderTimeMin;

	[SerializeField]
	protected float loseTargetWanderTimeMax;

	[SerializeField]
	protected float loseTargetWanderDist;

	[MasterAudioProperty(new Type[] { })]
	[SerializeField]
	protected string alarmSound;

	[MasterAudioProperty(new Type[] { })]
	[SerializeField]
	protected string searchingSound;

	[SerializeField]
	protected GameObject alarmEffect;

	/// <summary>
	/// These are resolved on demand and may not exist yet. SetAlarm listens for their creation so
	/// that late dispatchers still receive this alarm source.
	/// </summary>
	[GlobalReferenceFieldType(typeof(AlarmTargetBase), false)]
	[SerializeField]
	protected GlobalReferenceField[] alarmDispatchers;

	[SerializeField]
	protected float tetherDistance;

	[SerializeField]
	protected Transform tetherPositionTransform;

	[SerializeField]
	protected bool ignoreExploreMode;

	[SerializeField]
	protected float attackRange;

	[SerializeField]
	protected float attackDamage;

	[SerializeField]
	protected float attackRate;

	[SerializeField]
	protected Zapper zapper;

	[SerializeField]
	protected float immobilizeRange;

	[SerializeField]
	protected float immobilizeChasingDelayTime = 1.5f;

	[SerializeField]
	protected float immobilizeDelayTime = 0.5f;

	[SerializeField]
	protected float immobilizeDPS;

	[SerializeField]
	protected GameObject immobilizeEffects;

	private PlaySoundResult alarmSoundResult;

	private PlaySoundResult searchingSoundResult;

	/// <summary>
	/// The horizontal anchor for the tether check, with its height flattened to zero. It is set in
	/// Awake only when tetherDistance is positive.
	/// </summary>
	private Vector3 tetherPosition;

	/// <summary>
	/// The player's head position when they were last lost, used as the first search goal.
	/// </summary>
	private Vector3 lastPlayerPos;

	/// <summary>
	/// While this timer runs, detections do not raise the alarm. Update re-runs detection when it
	/// finishes.
	/// </summary>
	private SimpleTimer blindTimer;

	private OLStateMachine<AlarmDroneStates> stateMachine;

	private int TotalAlarmTargets
	{
		get
		{
			return alarmTargets.Length + alarmDispatchers.Length;
		}
	}

	private bool hasPlayer { get; set; }

	private bool alarmSet { get; set; }

	private bool combatantSet { get; set; }

	/// <summary>
	/// Indexes direct targets first and then dispatchers. With 2 direct targets and 3 dispatchers,
	/// index 3 resolves dispatcher 1.
	/// </summary>
	private AlarmTargetBase GetAlarmTarget(int index)
	{
		if (index < alarmTargets.Length)
		{
			return alarmTargets[index];
		}
		return alarmDispatchers[index - alarmTargets.Length].Get<AlarmTargetBase>();
	}

	protected void Awake()
	{
		// Stun and defeat events arrive through these handlers even while the component is
		// disabled.
		damageable.OnStunned += Damageable_OnStunned;
		damageable.OnDefeated += Damageable_OnDefeated;
		damageable.OnEndStunned += Damageable_OnEndStunned;
		stateMachine = new OLStateMachine<AlarmDroneStates>(6);
		stateMachine.AddState(new PatrolState(AlarmDroneStates.PATROL, this));
		stateMachine.AddState(new ActivateAlarmState(AlarmDroneStates.ACTIVATEALARM, this));
		stateMachine.AddState(new ChasingState(AlarmDroneStates.CHASING, this));
		stateMachine.AddState(new StunState(AlarmDroneStates.STUN, this));
		stateMachine.AddState(new DeadState(AlarmDroneStates.DEAD, this));
		stateMachine.AddState(new LostTargetState(AlarmDroneStates.LOSTTARGET, this));
		// Starting in PATROL disables this component and enables the patrol component straight
		// away.
		stateMachine.Startup(AlarmDroneStates.PATROL);
		if (alarmEffect != null)
		{
			alarmEffect.SetActive(false);
		}
		if (tetherDistance > 0f)
		{
			if (tetherPositionTransform == null)
			{
				tetherPosition = base.transform.position.Flatten(0f);
			}
			else
			{
				tetherPosition = tetherPositionTransform.position.Flatten(0f);
			}
		}
	}

	protected void OnDestroy()
	{
		if (combatantSet)
		{
			MusicManager.RemoveCombatant(this);
		}
		UnsetAlarm();
	}

	/// <summary>
	/// With no player in sight, the drone goes back to patrol. Otherwise it shows the alarm effect
	/// and returns to flying to alarm targets.
	/// </summary>
	private void Damageable_OnEndStunned(Damageable obj)
	{
		if (!hasPlayer)
		{
			stateMachine.SetState(AlarmDroneStates.PATROL);
			return;
		}
		if (alarmEffect != null)
		{
			alarmEffect.SetActive(true);
		}
		stateMachine.SetState(AlarmDroneStates.ACTIVATEALARM);
	}

	private void Damageable_OnDefeated(Damageable obj)
	{
		stateMachine.SetState(AlarmDroneStates.DEAD);
		if (combatantSet)
		{
			MusicManager.RemoveCombatant(this);
			combatantSet = false;
		}
		// The looping sounds are stopped here directly, because the later UnsetAlarm call only
		// handles the alarm loop.
		if (alarmSoundResult != null)
		{
			alarmSoundResult.ActingVariation.Stop();
			alarmSoundResult = null;
		}
		if (searchingSoundResult != null)
		{
			searchingSoundResult.ActingVariation.Stop();
			searchingSoundResult = null;
		}
	}

	/// <summary>
	/// The looping sounds are stopped so they do not play through the stun. alarmSet is left
	/// unchanged, so target registrations stay in place.
	/// </summary>
	private void Damageable_OnStunned(Damageable obj)
	{
		stateMachine.SetState(AlarmDroneStates.STUN);
		if (alarmEffect != null)
		{
			alarmEffect.SetActive(false);
		}
		if (alarmSoundResult != null)
		{
			alarmSoundResult.ActingVariation.Stop();
			alarmSoundResult = null;
		}
		if (searchingSoundResult != null)
		{
			searchingSoundResult.ActingVariation.Stop();
			searchingSoundResult = null;
		}
	}

	/// <summary>
	/// Does nothing once the alarm is set. On first call it plays a detect one-shot, swaps the
	/// searching loop for the alarm loop and registers this drone with every target. Dispatchers
	/// that cannot be resolved yet get a creation listener instead.
	/// </summary>
	private void SetAlarm()
	{
		if (!alarmSet)
		{
			MasterAudio.PlaySound3DAtTransformAndForget("drone_detect", base.transform);
			if (alarmSoundResult == null)
			{
				alarmSoundResult = MasterAudio.PlaySound3DFollowTransform(alarmSound, base.transform);
			}
			if (searchingSoundResult != null)
			{
				searchingSoundResult.ActingVariation.Stop();
				searchingSoundResult = null;
			}
			if (alarmEffect != null)
			{
				alarmEffect.SetActive(true);
			}
			alarmSet = true;
			for (int i = 0; i < alarmTargets.Length; i++)
			{
				alarmTargets[i].AddAlarmSource(this);
			}
			for (int j = 0; j < alarmDispatchers.Length; j++)
			{
				AlarmDispatcher alarmDispatcher = alarmDispatchers[j].Get<AlarmDispatcher>();
				if (alarmDispatcher)
				{
					alarmDispatcher.AddAlarmSource(this);
				}
				else
				{
					alarmDispatchers[j].AddCreationListener(OnDispatcherCreated);
				}
			}
		}
	}

	/// <summary>
	/// A dispatcher created after the alarm was cleared is ignored, and the listener stays until
	/// UnsetAlarm removes it.
	/// </summary>
	private void OnDispatcherCreated(GlobalReferenceField dispatcherRef)
	{
		if (alarmSet)
		{
			dispatcherRef.Get<AlarmDispatcher>().AddAlarmSource(this);
			dispatcherRef.RemoveCreationListener(OnDispatcherCreated);
		}
	}

	/// <summary>
	/// Mirrors SetAlarm: it unregisters from every target, drops any pending creation listeners and
	/// swaps the alarm loop for the searching loop, except on a defeated drone.
	/// </summary>
	private void UnsetAlarm()
	{
		if (!alarmSet)
		{
			return;
		}
		if (alarmSoundResult != null)
		{
			alarmSoundResult.ActingVariation.Stop();
			alarmSoundResult = null;
		}
		if (searchingSoundResult == null && !damageable.defeated)
		{
			searchingSoundResult = MasterAudio.PlaySound3DFollowTransform(searchingSound, base.transform);
		}
		if (alarmEffect != null)
		{
			alarmEffect.SetActive(false);
		}
		alarmSet = false;
		for (int i = 0; i < alarmTargets.Length; i++)
		{
			if (alarmTargets[i] != null)
			{
				alarmTargets[i].RemoveAlarmSource(this);
			}
		}
		for (int j = 0; j < alarmDispatchers.Length; j++)
		{
			AlarmDispatcher alarmDispatcher = alarmDispatchers[j].Get<AlarmDispatcher>();
			alarmDispatchers[j].RemoveCreationListener(OnDispatcherCreated);
			if (alarmDispatcher != null)
			{
				alarmDispatcher.RemoveAlarmSource(this);
			}
		}
	}

	/// <summary>
	/// Compares horizontal distances only. With tetherDistance 20, a player 25 units away
	/// horizontally gives 625 &gt; 400, so the result is out of range. It returns false when there
	/// is no tether or no main camera.
	/// </summary>
	private bool OutOfTetherRange()
	{
		if (tetherDistance <= 0f)
		{
			return false;
		}
		Camera cam = Camera.main;
		if (cam != null)
		{
			Vector3 playerPos = cam.transform.position.Flatten(0f);
			if ((playerPos - tetherPosition).sqrMagnitude > tetherDistance * tetherDistance)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Detections are ignored in explore saves unless ignoreExploreMode is set, and also beyond the
	/// tether. Combat music registration happens once per engagement, even when the drone is
	/// blinded.
	/// </summary>
	public void OnPlayerDetected()
	{
		if (ignoreExploreMode || !GameSave.IsExploreSave)
		{
			if (!OutOfTetherRange())
			{
				if (!combatantSet)
				{
					MusicManager.AddCombatant(this);
					combatantSet = true;
				}
				hasPlayer = true;
				if (!blindTimer.SetAndNotFinished && !damageable.stunned && !damageable.defeated)
				{
					SetAlarm();
					// Each accepted detection re-enters ACTIVATEALARM, which searches again for
					// the nearest unclaimed target.
					stateMachine.SetState(AlarmDroneStates.ACTIVATEALARM);
				}
				else if (blindTimer.SetAndNotFinished && !damageable.stunned && !damageable.defeated)
				{
					enabled = true;
				}
			}
		}
	}

	/// <summary>
	/// Only a chasing drone switches to searching. A drone that is still flying to targets falls
	/// into LOSTTARGET through its target search once none remain, because hasPlayer is now false.
	/// </summary>
	public void OnPlayerLeft()
	{
		hasPlayer = false;
		lastPlayerPos = VRModeManager.instance.ActiveConfig.head.position;
		if (!damageable.stunned && !damageable.defeated && stateMachine.state == AlarmDroneStates.CHASING)
		{
			stateMachine.SetState(AlarmDroneStates.LOSTTARGET);
		}
	}

	protected void Update()
	{
		stateMachine.Tick();
		// Running this in every enabled frame makes a player who walks past the tether count as
		// lost, even while they are still seen.
		if (hasPlayer && OutOfTetherRange())
		{
			OnPlayerLeft();
		}
		// When blindness ends while the player is still seen, detection is replayed so the alarm
		// goes off then.
		if (blindTimer.SetAndFinished)
		{
			blindTimer.Clear();
			if (hasPlayer)
			{
				OnPlayerDetected();
			}
		}
	}

	/// <summary>
	/// Blindness takes effect on the next detection; a drone already chasing is not stopped by it.
	/// </summary>
	public void Blind(float time)
	{
		if (!damageable.defeated)
		{
			blindTimer.Set(time);
		}
	}

	/// <summary>
	/// When the object is deactivated, the drone releases the player, music registration and alarm
	/// registrations, just as on destruction.
	/// </summary>
	void IDeactivateNotify.OnGameObjectDeactivated(GameObject go)
	{
		if (hasPlayer)
		{
			OnPlayerLeft();
		}
		if (combatantSet)
		{
			MusicManager.RemoveCombatant(this);
			combatantSet = false;
		}
		UnsetAlarm();
	}
}
