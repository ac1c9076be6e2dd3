/*
 * Tracks fractional damage, stun and immobilization on a game object, plus a saved defeated flag.
 * Baton, bird and melee hits add damage. Each hit flashes a highlight, plays a pooled particle
 * effect and updates the damage renderers. When damage reaches 1 or more, a hit awards a trophy
 * and defeats the object. Defeat happens once: it disables the component, plays a sound, raises
 * OnDefeated, deactivates listed objects and notifies IOnDefeat targets. The component stays
 * disabled except while a stun enables it, so Update only watches for stun expiry; Load must
 * follow Awake.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using GlobalReference;

public class Damageable : MonoBehaviour, GlobalReference.IGlobalReference, GameSave.IGameSaveMainObjectAuto, IOnDefeat, ITakeMeleeDamage
{
	public bool stunned { get; private set; }

	/// <summary>
	/// Stun uses this whenever it is passed a duration of zero or less.
	/// </summary>
	[SerializeField]
	private float defaultStunDuration;

	[SerializeField]
	[UGW(true)]
	protected UnityGuidWrapper guid;

	[SaveElement]
	public bool defeated { get; protected set; }

	[SerializeField]
	private float destructionValue;

	[SerializeField]
	[MasterAudioProperty()]
	protected string defeatSound;

	[SerializeField]
	[MasterAudioProperty()]
	protected string batonHitNoDefeatSound;

	[SerializeField]
	protected float damagePercentPerBatonHit;

	[SerializeField]
	protected float damagePercentPerBirdHit;

	[SerializeField]
	protected HighlightBase damageHighlight;

	[SerializeField]
	protected DamageableRenderer[] damageableRenderers;

	[SerializeField]
	protected TrophyManager.TrophyValues defeatTrophy;

	[SerializeField]
	protected GameObject deactivateOnLoadDefeated;

	[SerializeField]
	protected GameObject[] deactivateOnDefeated;

	[SerializeField]
	[InterfaceReference(typeof(IOnDefeat))]
	protected Object[] OnDefeatInterfaces;

	[SerializeField]
	protected BoredBirdActivityAttack boredAttack;

	[SerializeField]
	private GetPooledPrefabBase OnHitEffect;

	[SerializeField]
	private GetPooledPrefabBase OnDefeatEffect;

	/// <summary>
	/// Accumulated damage, where 1 or more means defeat; Reset sets it back to 0.
	/// </summary>
	private float damage;

	/// <summary>
	/// Time.timeSinceLevelLoad value at which Update ends the stun.
	/// </summary>
	private float stunEndTime;

	public bool immobilized
	{
		get { return this.immobilizers.Count > 0; }
	}

	public event System.Action<Damageable> OnStunned;

	public event System.Action<Damageable> OnEndStunned;

	public event System.Action<Damageable> OnDefeated;

	public event System.Action OnImmobilized;

	public event System.Action OnEndImmobilized;

	/// <summary>
	/// Each Immobilize call adds an entry, duplicates included, so a source added twice must be
	/// released twice before OnEndImmobilized fires.
	/// </summary>
	private List<object> immobilizers = new List<object>();

	private readonly float damageHighlightTime = 0.07f;

	Object GlobalReference.IGlobalReference.Object
	{
		get { return this; }
	}

	System.Guid GlobalReference.IGlobalReference.guid
	{
		get { return guid.GUID; }
	}

	byte[] GameSave.IGameSaveMainObjectAuto.guidBytes
	{
		get { return guid._GUIDBytes; }
	}

	string GameSave.IGameSaveMainObjectAuto.guidBase64
	{
		get { return guid.base64cache; }
		set { guid.base64cache = value; }
	}

	protected void Awake()
	{
		// Starting disabled means Update runs only after Stun enables it.
		enabled = false;

		this.Init();
	}

	/// <summary>
	/// Call this function after awake has been called.
	/// The guid is not initialized before this.
	/// </summary>
	public void Load()
	{
		// Loads saved state for this guid into this object before defeated is checked below.
		GameSave.Load(guid._GUIDBytes, this, guid.base64cache);

		// Don't show these GameObjects if we are defeated.
		if (defeated)
		{
			enabled = false;
			if (deactivateOnLoadDefeated != null)
			{
				deactivateOnLoadDefeated.SetActive(false);
			}
		}
	}

	[ContextMenu("Stun Me")]
	protected void DebugStun()
	{
		// Zero makes Stun fall back to defaultStunDuration.
		this.Stun(0);
	}

	/// <summary>
	/// Only updates the time if this Damageable is stunned
	/// </summary>
	/// <param name="newDuration"></param>
	public void UpdateStunTime(float newDuration)
	{
		if (!this.stunned) { return; }

		this.stunEndTime = Time.timeSinceLevelLoad + newDuration;
	}

	public void Stun(float duration = 0f)
	{
		if (defeated) { return; }

		if (duration <= 0)
		{
			duration = this.defaultStunDuration;
		}

		// Max lets overlapping stuns only extend the end time: at time 5 with an end of 10,
		// Stun(2) gives max(10, 7) = 10, unchanged.
		this.stunEndTime = Mathf.Max(this.stunEndTime, Time.timeSinceLevelLoad + duration);

		// Stun started? Go ahead and enable and call the callback.
		if (!this.stunned)
		{
			this.stunned = true;
			this.enabled = true;

			if (OnStunned != null)
			{
				OnStunned(this);
			}
		}
	}

	/// <summary>
	/// Set the stun time on this object forcingly.
	/// Fires OnEndStunned if called with zero, otherwise stuns.
	/// </summary>
	/// <param name="newDuration"></param>
	public void ForceStunDuration(float newDuration)
	{
		// Clearing the end time first lets a shorter duration replace a longer stun, which Stun's
		// Max alone would keep. With zero, UnStun raises OnEndStunned whether or not a stun was
		// active.
		this.stunEndTime = 0f;
		if (newDuration == 0)
		{
			this.UnStun();
		}
		else
		{
			this.Stun(newDuration);
		}
	}

	public void UnStun()
	{
		this.stunned = false;

		if (this.OnEndStunned != null)
		{
			this.OnEndStunned(this);
		}
	}

	public void Immobilize(object source)
	{
		this.immobilizers.Add(source);
		// Only the first source raises OnImmobilized.
		if (this.immobilizers.Count == 1)
		{
			if (this.OnImmobilized != null) { this.OnImmobilized(); }
		}
	}

	public void ReleaseImmobilization(object source)
	{
		if (this.immobilizers.Count > 0)
		{
			// Remove drops one matching entry, and an unknown source changes nothing; the end
			// event fires only when the count reaches zero.
			this.immobilizers.Remove(source);
			if (this.immobilizers.Count == 0)
			{
				if (this.OnEndImmobilized != null) { this.OnEndImmobilized(); }
			}
		}
	}

	[ContextMenu("Defeat Me")]
	public void Defeat()
	{
		if (!defeated)
		{
			// The defeated guard makes destructionValue count once.
			DestructionTracking.instance.AddDestruction(destructionValue);
			DefeatNoDestruction();
		}
	}

	public void DefeatNoDestruction()
	{
		if (!defeated)
		{
			// Setting defeated before any callback makes a repeat hit or defeat from a handler
			// return early.
			enabled = false;
			defeated = true;

			if (boredAttack != null)
			{
				boredAttack.enabled = false;
			}

			if (!string.IsNullOrEmpty(defeatSound))
			{
				MasterAudio.PlaySound3DAtVector3AndForget(defeatSound, transform.position);
			}

			if (OnDefeated != null)
			{
				OnDefeated(this);
			}

			// Deactivate all GameObjects required on defeat.
			for (int i = 0; i < deactivateOnDefeated.Length; i++)
			{
				if (deactivateOnDefeated[i] != null)
				{
					deactivateOnDefeated[i].SetActive(false);
				}
			}
			for (int i = 0; i < OnDefeatInterfaces.Length; i++)
			{
				if (OnDefeatInterfaces[i] != null)
				{
					(OnDefeatInterfaces[i] as IOnDefeat).OnDefeated();
				}
			}
		}
	}
	
	protected void Update()
	{
		// No stun, no update.
		if (stunned && (this.stunEndTime <= Time.timeSinceLevelLoad))
		{
			this.stunned = false;

			if (OnEndStunned != null)
			{
				OnEndStunned(this);
			}
		}
	}

	public void Reset()
	{
		if (boredAttack != null)
		{
			boredAttack.enabled = true;
		}

		defeated = false;
		damage = 0;
		UpdateDamageRenderers();
		// OnEndStunned is raised only if a stun was active.
		if (stunned)
		{
			stunned = false;

			if (OnEndStunned != null)
			{
				OnEndStunned(this);
			}
		}
	}

	public void OnBatonHit()
	{
		AddDamage(damagePercentPerBatonHit);
		// defeated is checked after the damage lands, so the defeating hit plays only the defeat
		// sound.
		if (!defeated && !string.IsNullOrEmpty(batonHitNoDefeatSound))
		{
			MasterAudio.PlaySound3DAtVector3AndForget(batonHitNoDefeatSound, transform.position);
		}
	}

	public void OnBirdHit()
	{
		this.AddDamage(damagePercentPerBirdHit);
	}

	private void UpdateDamageRenderers()
	{
		if (damageableRenderers != null)
		{
			float d = damage;
			// Divides by the largest whole multiple of the baton step not above 1, with a floor of
			// 0.5. For a step of 0.3, floor(3.33) = 3 and 3 × 0.3 = 0.9, so damage 0.9 after three
			// hits shows as 1.0. For a step of 0.25 the divisor is 1, so damage passes through
			// unchanged.
			if (damagePercentPerBatonHit > 0) {
				// Force each renderer to jump from, e.g. a quarter chunk to half chunk
				// instead of showing any intermediate state
				d /= Mathf.Max(Mathf.Floor(1f / damagePercentPerBatonHit) * damagePercentPerBatonHit, .5f);
			}
			for (int i = 0; i < damageableRenderers.Length; ++i)
			{
				if (damageableRenderers[i] != null)
				{
					damageableRenderers[i].SetPercent(d);
				}
			}
		}
	}

	void ITakeMeleeDamage.AddDamage(float amount)
	{
		this.AddDamage(amount);
		// Same sound rule as OnBatonHit.
		if (!defeated && !string.IsNullOrEmpty(batonHitNoDefeatSound))
		{
			MasterAudio.PlaySound3DAtVector3AndForget(batonHitNoDefeatSound, transform.position);
		}
	}

	public void AddDamage(float damage)
	{
		if (defeated) { return; }
		this.damage += damage;
		if (damageHighlight != null)
		{
			damageHighlight.SetHighlight(true);
			// Removing the pending clear before adding a new one restarts the 0.07 s window, so
			// rapid hits keep the highlight on.
			TimerManager.RemoveTimer(damageHighlight.ClearHighlightAction);
			TimerManager.AddTimer(damageHighlightTime, damageHighlight.ClearHighlightAction, damageHighlight);
		}
		// The defeat effect replaces the hit effect on the hit that reaches 1. A spawned instance
		// is replayed with its return timer reset instead of taking another from the pool.
		if (this.damage >= 1f && OnDefeatEffect != null)
		{
			if (OnDefeatEffect.instance != null)
			{
				OnDefeatEffect.instance.GetComponent<ParticleSystem>().Play();
				OnDefeatEffect.instance.SetReturnTimer(OnDefeatEffect.instance.lifetime);
			}
			else
			{
				OnDefeatEffect.GetPooledPrefab();
			}
		}
		else if (OnHitEffect)
		{
			if (OnHitEffect.instance != null)
			{
				OnHitEffect.instance.GetComponent<ParticleSystem>().Play();
				OnHitEffect.instance.SetReturnTimer(OnHitEffect.instance.lifetime);
			}
			else
			{
				OnHitEffect.GetPooledPrefab();
			}
		}
		UpdateDamageRenderers();
		// With 0.4 per bird hit, damage goes 0.4, 0.8, 1.2, so the third hit awards the trophy and
		// defeats.
		if (this.damage >= 1f)
		{
			TrophyManager.AwardTrophy(defeatTrophy);
			Defeat();
		}
	}
	public void Save()
	{
		// The call's result replaces the cached base64 key kept on guid.
		guid.base64cache = GameSave.SaveField(guid._GUIDBytes, guid.base64cache, "defeated", true);
	}

	void IOnDefeat.OnDefeated()
	{
		// A defeat notification resets damage, stun and the bored attack; the enabled state and
		// deactivated objects stay as they are.
		this.Reset();
	}
}
