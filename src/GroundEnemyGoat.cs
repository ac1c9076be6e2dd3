/*
 * A ground enemy that wanders as prey until provoked, then approaches and performs a timed ground
 * attack that hurts the player if a sphere check finds the player detection trigger.
 * SetupStateMachine registers the states and starts in PREY_WANDER; finishing the approach
 * requests GROUNDATTACK, while a failed approach returns to wandering. Pet attacks either defeat a
 * stunned goat or send it into REPEL_BIRD, and melee hits stun it. When a stun ends while still in
 * STUN, navigation resumes and the approach restarts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroundEnemyGoat : GroundEnemyPrey
{
	protected override void SetupStateMachine()
	{
		this.stateMachine = new OLStateMachine<GroundEnemyBase.GroundEnemyState>(20);
		this.stateMachine.AddState(new GroundEnemyBase.WaitState());
		this.stateMachine.AddState(new GroundEnemyPrey.PreyWander(this, GroundEnemyBase.GroundEnemyState.APPROACH));
		this.stateMachine.AddState(new GroundEnemyPrey.PreyFlee(this, null));
		this.stateMachine.AddState(new GroundEnemyPrey.PreyBirdLinkup(this));
		this.stateMachine.AddState(new GroundEnemyBase.StunState(this, true));
		this.stateMachine.AddState(new GroundEnemyBase.ApproachState(this, this.approachRange, new Action[]
		{
			new Action(this.OnFinishApproach)
		}));
		this.stateMachine.AddState(new GroundEnemyBase.PounceState(this));
		this.stateMachine.AddState(new GroundEnemyGoat.GroundAttackStateGoat(this, this.groundAttackDuration));
		this.stateMachine.AddState(new GroundEnemyBase.RecoverState(this, new Action[]
		{
			new Action(this.AttackPlayer)
		}));
		this.stateMachine.AddState(new GroundEnemyBase.KnockbackState(this, true));
		this.stateMachine.AddState(new GroundEnemyBase.RepelBird(this));
		this.stateMachine.Startup(GroundEnemyBase.GroundEnemyState.PREY_WANDER);
	}

	protected override void OnCantApproach()
	{
		base.RequestState(GroundEnemyBase.GroundEnemyState.PREY_WANDER);
	}

	private void OnFinishApproach()
	{
		base.RequestState(GroundEnemyBase.GroundEnemyState.GROUNDATTACK);
	}

	public override void HandlePetAttack(KeyValuePair<Vector3, Vector3> impulse, FlyToTarget landTarget)
	{
		if (this.damageable.defeated)
		{
			return;
		}
		// Only a stunned goat can be defeated by the pet; linkupTarget is cleared before the base
		// handler runs, so that handler sees no link-up target.
		if (this.damageable.stunned)
		{
			this.damageable.Defeat();
			this.linkupTarget = null;
			base.HandlePetAttack(impulse, landTarget);
			return;
		}
		// An unstunned goat is not hurt: the landing target is stored in linkupTarget and the goat
		// switches to REPEL_BIRD.
		this.linkupTarget = landTarget;
		base.RequestState(GroundEnemyBase.GroundEnemyState.REPEL_BIRD);
	}

	public override void OnMeleeHit()
	{
		if (!this.damageable.stunned)
		{
			this.damageable.Stun(0f);
		}
	}

	protected override void Damageable_OnEndStunned(Damageable obj)
	{
		// If another state replaced STUN during the stun, the end of the stun changes nothing.
		if (this.stateMachine.state == GroundEnemyBase.GroundEnemyState.STUN)
		{
			this.navAgent.isStopped = false;
			base.RequestState(GroundEnemyBase.GroundEnemyState.APPROACH);
		}
	}

	public override void DoImpact(PlayerToolWhip whip)
	{
		whip.BreakWhip();
		if (this.whipImpactEffectPrefab != null)
		{
			PooledPrefab instance = PrefabPools.instance.GetInstance(this.whipImpactEffectPrefab, null, true, false);
			instance.transform.position = base.transform.position;
			instance.transform.rotation = base.transform.rotation;
		}
		// With whipImpactStuns set, the stun replaces both reactions below.
		if (this.whipImpactStuns)
		{
			this.damageable.Stun(0f);
			return;
		}
		// A whip hit turns a wandering goat aggressive. The "whipped" trigger is then set unless
		// the goat is defeated or is in the ground attack.
		if (this.stateMachine.state == GroundEnemyBase.GroundEnemyState.PREY_WANDER)
		{
			this.stateMachine.SetState(GroundEnemyBase.GroundEnemyState.APPROACH);
		}
		if (!this.damageable.defeated && this.stateMachine.state != GroundEnemyBase.GroundEnemyState.GROUNDATTACK)
		{
			this.animator.SetTrigger("whipped");
		}
	}

	[SerializeField]
	protected Transform groundEnemyAttackCheckCenter;

	[SerializeField]
	protected float groundEnemyAttackCheckRadius;

	[SerializeField]
	protected AudioSource hitSound;

	[SerializeField]
	protected AudioSource stunSound;

	[SerializeField]
	protected float groundAttackDuration;

	[SerializeField]
	protected float attachCheckTime;

	[SerializeField]
	protected float approachRange;

	protected class GroundAttackStateGoat : GroundEnemyBase.GroundAttackState
	{
		public GroundAttackStateGoat(GroundEnemyGoat behavior, float attackDuration) : base(behavior, attackDuration)
		{
			// -2 marks the shared mask as not yet computed, so it is built only once for all
			// instances. For example, if the layer index were 9, the mask would be 1 << 9 = 512.
			if (GroundEnemyGoat.GroundAttackStateGoat.layerMask == -2)
			{
				GroundEnemyGoat.GroundAttackStateGoat.layerMask = 1 << LayerMask.NameToLayer("PlayerDetectionTrigger");
			}
		}

		public override void OnStateEnter()
		{
			base.OnStateEnter();
			this.attackTimer.Set((this.myBehavior as GroundEnemyGoat).attachCheckTime);
		}

		public override void OnTick()
		{
			base.OnTick();
			// The timer is set to attachCheckTime on entry. Clearing it here limits each state
			// entry to one check and at most one dps hit.
			if (this.attackTimer.SetAndFinished)
			{
				this.attackTimer.Clear();
				Vector3 position = (this.myBehavior as GroundEnemyGoat).groundEnemyAttackCheckCenter.position;
				float groundEnemyAttackCheckRadius = (this.myBehavior as GroundEnemyGoat).groundEnemyAttackCheckRadius;
				int value = GroundEnemyGoat.GroundAttackStateGoat.layerMask;
				if (Physics.CheckSphere(position, groundEnemyAttackCheckRadius, value, QueryTriggerInteraction.Collide))
				{
					PlayerDamageable.instance.ReduceHealth((this.myBehavior as GroundEnemyGoat).dps, false);
				}
			}
		}

		private SimpleTimer attackTimer;

		private static int layerMask = -2;
	}
}
