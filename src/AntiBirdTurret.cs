/*
 * Turret that finds the flying pet on a timer, then shoots it on a separate repeating timer while
 * it stays visible. OnCheckTarget reschedules itself every interval and sets enabled to the
 * visibility result, so Update only aims the barrel while a target is valid. OnFire reschedules
 * itself while its conditions hold and clears the firing flag once they fail, which lets the next
 * visible target restart the chain. Defeat through the Damageable, from explosions or from weak
 * points, runs DeactivateTurret, which saves a deactivated flag; Awake reads it back and keeps the
 * turret off on reload.
 */
using System;
using DarkTonic.MasterAudio;
using ExtensionMethods;
using UnityEngine;

public class AntiBirdTurret : MonoBehaviour, IExplosionTarget, GlobalReference.IGlobalReference, GameSave.IGameSaveMainObjectAuto, IWeakPoint, GameSave.IGameSaveMainObjectBase
{
	[SerializeField]
	protected Transform rotateTransform;

	[SerializeField]
	protected Transform aimTransform;

	[SerializeField]
	protected float targetCheckInterval;

	[SerializeField]
	protected float fireInterval;

	[SerializeField]
	protected float maxRange;

	[SerializeField]
	protected Transform aimPoint;

	[SerializeField]
	protected LayerMask layerMask;

	[SerializeField]
	protected float damagePerShot;

	[SerializeField]
	protected float impulsePerShot;

	[SerializeField]
	protected string hitBirdTrigger;

	[SerializeField]
	protected float maxUpAngle;

	[SerializeField]
	protected Damageable damageable;

	[SerializeField]
	protected GetPooledPrefabBase defeatedEffect;

	[SerializeField]
	protected EmissiveAnimator emissiveAnimator;

	[SerializeField]
	protected Transform muzzleFlashTransform;

	[SerializeField]
	protected PooledPrefab muzzleFlashPrefab;

	[SerializeField]
	protected WhistleTargetBase whistleTarget;

	[SerializeField]
	[UGW(true)]
	protected UnityGuidWrapper guid;

	[SerializeField]
	[MasterAudioProperty]
	protected string fireSound;

	[SerializeField]
	[MasterAudioProperty]
	protected string ambLoop;

	private bool targetValid;

	private bool firing;

	[SaveElement]
	private bool deactivated;

	private Action CheckTargetAction;

	private Action FireAction;

	private PlaySoundResult ambLoopResult;

	private bool _combatant;

	private SimpleTimer combatTimer;

	private PooledPrefab muzzleFlash;

	/// <summary>
	/// Registers with MusicManager only on a false-to-true change and unregisters only on
	/// true-to-false, so repeated assignments of the same value add or remove nothing.
	/// </summary>
	private bool Combatant
	{
		get
		{
			return _combatant;
		}
		set
		{
			if (value && !_combatant)
			{
				_combatant = value;
				MusicManager.AddCombatant(this);
			}
			else if (!value && _combatant)
			{
				_combatant = value;
				MusicManager.RemoveCombatant(this);
			}
		}
	}

	System.Guid GlobalReference.IGlobalReference.guid
	{
		get
		{
			return guid.GUID;
		}
	}

	UnityEngine.Object GlobalReference.IGlobalReference.Object
	{
		get
		{
			return this;
		}
	}

	byte[] GameSave.IGameSaveMainObjectAuto.guidBytes
	{
		get
		{
			return guid._GUIDBytes;
		}
	}

	string GameSave.IGameSaveMainObjectAuto.guidBase64
	{
		get
		{
			return guid.base64cache;
		}
		set
		{
			guid.base64cache = value;
		}
	}

	protected void Awake()
	{
		GlobalReference.ReferenceExtensions.Init(this);
		CheckTargetAction = OnCheckTarget;
		FireAction = OnFire;
		GameSave.AddClassType(typeof(AntiBirdTurret));
		GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
		// A turret loaded as deactivated is disabled and defeated here, before Start subscribes
		// DeactivateTurret to OnDefeated.
		if (deactivated)
		{
			base.enabled = false;
			damageable.Defeat();
			if (whistleTarget != null)
			{
				whistleTarget.enabled = false;
			}
		}
	}

	protected void Start()
	{
		if (!GameSave.IsExploreSave)
		{
			TimerManager.AddTimer(targetCheckInterval, CheckTargetAction, this);
		}
		// Disabled until OnCheckTarget finds a visible target, so Update does not aim while idle.
		base.enabled = false;
		damageable.OnDefeated += DeactivateTurret;
		damageable.OnStunned += Damageable_OnStunned;
		if (!damageable.defeated)
		{
			ambLoopResult = MasterAudio.PlaySound3DAtVector3(ambLoop, base.transform.position);
		}
	}

	/// <summary>
	/// Leaves combat music and stops the ambient loop so neither outlives the turret.
	/// </summary>
	protected void OnDestroy()
	{
		Combatant = false;
		if (ambLoopResult != null)
		{
			if (ambLoopResult.ActingVariation != null)
			{
				ambLoopResult.ActingVariation.Stop(false, false, true);
			}
			ambLoopResult = null;
		}
	}

	/// <summary>
	/// Stunning stops aiming; the check timer keeps running and only re-enables once
	/// damageable.stunned is false.
	/// </summary>
	private void Damageable_OnStunned(Damageable obj)
	{
		base.enabled = false;
		if (emissiveAnimator != null)
		{
			emissiveAnimator.Play("Stunned");
		}
	}

	protected void OnCheckTarget()
	{
		if (deactivated)
		{
			return;
		}
		// Stunned or in an explore save: keep polling at the normal interval but do nothing else.
		if (damageable.stunned || GameSave.IsExploreSave)
		{
			TimerManager.AddTimer(targetCheckInterval, CheckTargetAction, this);
			base.enabled = false;
			return;
		}
		if (!base.gameObject.activeSelf)
		{
			// An inactive object polls four times less often, e.g. a 0.5 s interval becomes 2 s.
			TimerManager.AddTimer(targetCheckInterval * 4f, CheckTargetAction, this);
			return;
		}
		Vector3 toBird = FlyingPetBrain.pet.transform.position - aimPoint.position;
		// Angle from straight up, so level with the aim point is 90°; a maxUpAngle of 100 accepts
		// everything above and up to 10° below horizontal.
		float upAngle = Vector3.Angle(Vector3.up, toBird);
		float magnitude = toBird.magnitude;
		// Stealth scales the detection distance: a bird 20 units away with Stealth 0.5 counts as
		// 10, inside a maxRange of 15.
		float stealthDistance = magnitude * FlyingPetBrain.pet.Stealth;
		bool canSeeBird = false;
		if (stealthDistance < maxRange && !FlyingPetBrain.pet.LandedOnHand)
		{
			if (!combatTimer.IsSet && emissiveAnimator != null)
			{
				emissiveAnimator.Play("Alarm");
			}
			Combatant = true;
			// The ray runs the true distance along the unit direction, so stealth does not shorten
			// the occlusion test.
			if (upAngle < maxUpAngle && !Physics.Raycast(aimPoint.position, toBird / magnitude, magnitude, layerMask, QueryTriggerInteraction.Ignore))
			{
				canSeeBird = true;
			}
			// Each detection restarts a 5 s window; combat state and the Idle glow return only
			// after that window finishes with no detection.
			combatTimer.Set(5f);
		}
		else if (combatTimer.SetAndFinished)
		{
			if (emissiveAnimator != null)
			{
				emissiveAnimator.Play("Idle");
			}
			combatTimer.Clear();
			Combatant = false;
		}
		// The fire chain starts only on a change to visible while not already firing, so at most
		// one OnFire timer is pending.
		if (canSeeBird != targetValid)
		{
			targetValid = canSeeBird;
			if (targetValid && !firing)
			{
				firing = true;
				TimerManager.AddTimer(fireInterval, FireAction, this);
			}
		}
		TimerManager.AddTimer(targetCheckInterval, CheckTargetAction, this);
		base.enabled = targetValid;
	}

	protected void OnEnable()
	{
		if (!deactivated && emissiveAnimator != null)
		{
			if (combatTimer.IsSet)
			{
				emissiveAnimator.Play("Alarm");
			}
			else if (damageable.stunned)
			{
				emissiveAnimator.Play("Stunned");
			}
			else
			{
				emissiveAnimator.Play("Idle");
			}
		}
	}

	protected void Update()
	{
		Vector3 toBird = FlyingPetBrain.pet.transform.position - aimPoint.position;
		// Yaw comes from the flattened direction, leaving pitch to aimTransform.
		rotateTransform.rotation = Quaternion.LookRotation(toBird.Flatten(0f).normalized, Vector3.up);
		Vector3 aimDir = toBird.normalized;
		// Building the up vector from the rotor's right keeps the barrel's pitch in the rotor's
		// vertical plane.
		Vector3 aimUp = Vector3.Cross(aimDir, rotateTransform.right).normalized;
		aimTransform.rotation = Quaternion.LookRotation(aimDir, aimUp);
	}

	protected void OnFire()
	{
		if (targetValid && firing && base.gameObject.activeSelf && !deactivated && !damageable.stunned)
		{
			FlyingPetBrain.pet.damageable.TakeDamage(damagePerShot, true);
			// Knockback starts from a base of 1 and is scaled by the pet's damage-resistance
			// buffs.
			float knockbackScale = FlyingPetBrain.pet.buffable.Calculate(1f, BuffDefinition.BuffCategory.DAMAGERESISTANCE);
			FlyingPetBrain.pet.body.AddForce((FlyingPetBrain.pet.transform.position - aimPoint.position).normalized * impulsePerShot * knockbackScale, ForceMode.Impulse);
			FlyingPetBrain.pet.Anim.SetTrigger(hitBirdTrigger);
			TimerManager.AddTimer(fireInterval, FireAction, this);
			if (muzzleFlashPrefab != null)
			{
				// The previous flash is reused if it is still out of the pool; otherwise a new
				// pooled instance is fetched.
				if (muzzleFlash == null || muzzleFlash.IsInPool)
				{
					muzzleFlash = PrefabPools.instance.GetInstance(muzzleFlashPrefab, base.transform, false, false);
					if (muzzleFlash)
					{
						muzzleFlash.transform.SetPositionAndRotation(muzzleFlashTransform.position, muzzleFlashTransform.rotation);
					}
				}
				else
				{
					muzzleFlash.transform.SetPositionAndRotation(muzzleFlashTransform.position, muzzleFlashTransform.rotation);
					muzzleFlash.SetReturnTimer(muzzleFlash.lifetime);
					muzzleFlash.GetComponent<ParticleSystem>().Play();
				}
			}
			MasterAudio.PlaySound3DAtVector3AndForget(fireSound, rotateTransform.position);
		}
		else
		{
			// Clearing firing here is what lets OnCheckTarget start a new chain later.
			firing = false;
		}
	}

	protected void DeactivateTurret(Damageable dam)
	{
		if (!deactivated)
		{
			if (whistleTarget != null)
			{
				whistleTarget.enabled = false;
			}
			if (defeatedEffect != null)
			{
				defeatedEffect.enabled = true;
			}
			if (emissiveAnimator != null)
			{
				emissiveAnimator.Play("Dead");
			}
			Combatant = false;
			deactivated = true;
			base.enabled = false;
			// Persists the flag so Awake restores the defeated state on load; the returned value
			// replaces the cached base64 key.
			guid.base64cache = GameSave.SaveField(guid._GUIDBytes, guid.base64cache, "deactivated", deactivated);
		}
		// The ambient loop is stopped even when the turret was already deactivated.
		if (ambLoopResult != null)
		{
			if (ambLoopResult.ActingVariation != null)
			{
				ambLoopResult.ActingVariation.Stop(false, false, true);
			}
			ambLoopResult = null;
		}
	}

	void IExplosionTarget.OnExplosionHit(ExploderBase exploder)
	{
		if (!damageable.defeated)
		{
			// Blinding explosions stun for their BlindTime; any other explosion defeats the
			// turret, and a defeated turret ignores both.
			if (exploder is ExploderBlind)
			{
				damageable.Stun((exploder as ExploderBlind).BlindTime);
			}
			else
			{
				damageable.Defeat();
			}
		}
	}

	void IWeakPoint.OnWeakPointEngaged()
	{
		// Engaging the weak point stuns for 5 s, completing it defeats the turret, and disengaging
		// does nothing.
		damageable.Stun(5f);
	}

	void IWeakPoint.OnWeakPointComplete()
	{
		damageable.Defeat();
	}

	void IWeakPoint.OnWeakPointUnengaged()
	{
	}
}
