/*
 * Holds the player's health from 0 to 1 in a singleton created on first access, whose constructor
 * registers its own per-frame Update and screen fade. Init must run once to load the saved
 * container count and compute damage resistance. ReduceHealth scales hits by resistance, delays
 * regeneration and queues pain sounds; at zero it marks the player dead and starts a 4 s timer,
 * after which Update calls RespawnNow. Update also drives regeneration, timed kills, the damage
 * fade, optional music scaling and a low-health time scale.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

public class PlayerDamageable : GameSave.IGameSaveMainObjectAuto, GameSave.IGameSaveReload
{
	private string guidbase64;
	protected readonly float regenRate = 0.5f;
	protected readonly float regenWait = 2f;
	protected readonly float resistancePerContainer = 0.1f;
	protected readonly float minHealthTimescale = 0.6f;
	protected readonly float startTimescaleHealthPercent = 0.3f;
	[SaveElement]
	private int numHealthContainers = 0;
	private float currentDamageMult = 1f;
	private float currentHealth = 1f;
	private float regenTime;
	private PlayerDamageable() {
		Updater.instance.AddUpdate(Update);
		CombinedFade.AddFade(fadeData);
	}
	private static PlayerDamageable _instance;
	private bool healthDirty;
	private CombinedFade.FadeInstanceData fadeData = new CombinedFade.FadeInstanceData(float.PositiveInfinity, 0f, new Color(0,0,0,1), false, false, false);
	private readonly float maxFadePerSecond = 5f;
	private SimpleTimerReal respawnTimer;
	private float killPlayerHealthDrain;
	public event Action OnHealthEmpty;
	public event Action OnRespawn;
	byte[] GameSave.IGameSaveMainObjectAuto.guidBytes 
	{
		get
		{
			return guid;
		}
	}
	string GameSave.IGameSaveMainObjectAuto.guidBase64 
	{
		get
		{
			return guidbase64;
		}
		set
		{
			guidbase64 = value;
		}
	}

	private byte[] guid = new Guid("fe33228d-eb3d-4568-9145-80c09d286f4e").ToByteArray();

	public float CurrentHealth 
	{
		get
		{
			return currentHealth;
		}
	}

	public bool dead { get; private set; }

	public int NumHealthContainers 
	{
		get
		{
			return this.numHealthContainers;
		}
	}

	public static PlayerDamageable instance 
	{
		get
		{
			if (PlayerDamageable._instance == null)
			{
				PlayerDamageable._instance = new PlayerDamageable();
			}
			return PlayerDamageable._instance;
		}
	}
	private float lastFade;

	private bool initialized;
	private bool killingSilently;
	private bool scaleMusic;

	public void Init()
	{
		if (!initialized) 
		{
			initialized = true;
			GameSave.Load(guid, this, guidbase64);
			GameSave.AddSaveObject(this);
			GameSave.AddReload(this);
			UpdateResistance();
			DelayedPainReactionAction = DelayedPainRaction;
		}
	}

	public void RespawnNow() {
		killPlayerHealthDrain = 0;
		// dead is cleared first because SetHealth ignores calls while dead.
		dead = false;
		this.SetHealth(1f);
		if (this.OnRespawn != null)
		{
			this.OnRespawn();
		}
	}

	void GameSave.IGameSaveReload.Reload() {
		if (!GameSave.Load(guid, this, guidbase64))
		{
			// With no save data, the containers go back to zero. The resistance multiplier is
			// recomputed afterwards.
			numHealthContainers = 0;
		}
		UpdateResistance();
	}

	private bool flinch;
	private SimpleTimer exertDelay;
	private SimpleTimerReal exertBuffer;
	private SimpleTimerReal exertLowBuffer;
	private Action DelayedPainReactionAction;

	protected void Update()
	{
		if (dead)
		{
			fadeData.opacity = 1;
			if (respawnTimer.finished)
			{
				RespawnNow();
			}
		}
		else
		{
			if (killPlayerHealthDrain > 0)
			{
				// The drain is full health per given seconds and is still scaled by resistance
				// inside ReduceHealth.
				ReduceHealth(killPlayerHealthDrain * Time.deltaTime, killingSilently);
			}
			else if(regenTime < Time.timeSinceLevelLoad && currentHealth > 0 && currentHealth < 1f)
			{
				// Regeneration starts regenWait (2 s) after the last hit and restores 0.5 per
				// second, so going from 0.5 back to full takes 1 s.
				currentHealth = Mathf.Clamp01(currentHealth + regenRate * Time.deltaTime);
				healthDirty = true;
			}
			
			// The fade grows with missing health squared: health 0.5 gives 1 - 0.25 = 0.75, then
			// 0.6 after the 0.8 scale; only a full 1 at zero health skips the scale.
			float opacity = 1f - Mathf.Pow(currentHealth, 2f);
			if (opacity < 1f)
			{
				opacity *= 0.8f;
			}
						
			//base fade on damage speed after damage, then fade slowly back to low health fade after regen
			if (flinch) 
			{
				// After a hit, the fade moves toward a stronger target at 5 per second (health 0.5
				// targets 0.8125). Once it reaches that target the flinch ends, and the fade eases
				// back at a quarter of that speed.
				float flinchOpacity = Mathf.Clamp01(1f - Mathf.Pow(currentHealth, 2f) * 0.75f);
				opacity = Mathf.MoveTowards(fadeData.opacity, flinchOpacity, maxFadePerSecond * Time.deltaTime);
				if (opacity == flinchOpacity)
				{
					flinch = false;
				}
			}
			else {
				opacity = Mathf.MoveTowards(fadeData.opacity, opacity, maxFadePerSecond * Time.deltaTime * 0.25f);
			}

			fadeData.opacity = opacity;

			if (scaleMusic)
			{
				// Music volume follows the inverse of the fade until the fade reaches 0.
				AudioOptions.SetMusicExtraScale(1-opacity);
				if (opacity <= 0)
				{
					scaleMusic = false;
				}
			}

			if (healthDirty)
			{
				healthDirty = false;
				this.SetHealthTimescale();
			}
		}
	}
		
	public void KillPlayer(float seconds, bool silently = false, bool setScaleMusic = false) {
		scaleMusic = setScaleMusic;
		// A value of 0 kills at once with a large hit; any other value starts a drain in Update of
		// 1/seconds per second.
		if (seconds == 0)
			ReduceHealth(1000f, silently);
		else {
			killingSilently = silently;
			killPlayerHealthDrain = 1f/seconds;
		}
	}

	public void ReduceHealthWithMin(float amount, float min, bool silently = false) {
		if (min <= 0) {
			ReduceHealth(amount, silently);
			return;
		}
		if (currentHealth - amount < min) {
			// Shrinks the hit so health stays at or above min before resistance is applied: health
			// 0.5, amount 0.4 and min 0.2 give 0.3; a health already below min gives 0.
			amount = Mathf.Max(currentHealth - min, 0);
		}
		ReduceHealth(amount, silently);
	}

	private void DelayedPainRaction()
	{
		if (currentHealth <= 0) 
		{
			return;
		}
		MasterAudio.PlaySound("vo_ara_pain");
		// These buffers throttle the next pain sound in ReduceHealth.
		exertBuffer.Set(.4f);
		exertLowBuffer.Set(1.5f);
	}

	public void ReduceHealth(float amount, bool silently = false)
	{
		if (!silently && exertDelay.UnsetOrFinished) 
		{
			// A pain sound is queued if 1.5 s have passed since the last one, or 0.4 s for hits
			// above 0.025 before resistance; exertDelay blocks queueing again during the 0.1 s
			// delay.
			if (exertLowBuffer.UnsetOrFinished || (amount > 0.025f && exertBuffer.UnsetOrFinished))
			{
				TimerManager.AddTimer(0.1f, DelayedPainReactionAction);
				exertDelay.Set(0.1f);
				flinch = true;
			}
		}

		// The pain check runs before this point, so hits at zero health or while dead still flinch
		// but change nothing else.
		if (currentHealth == 0 || dead)
		{
			return;
		}
		amount *= this.currentDamageMult;

		healthDirty = true;
		this.currentHealth -= amount;
		this.regenTime = Time.timeSinceLevelLoad + this.regenWait;
		if (this.currentHealth <= 0f)
		{
			respawnTimer.Set(4);
			dead = true;
			this.currentHealth = 0f;
			if (!silently)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound("ui_objective_death", 1f, null, 0f, null);
			}
			killingSilently = false;
			if (this.OnHealthEmpty != null)
			{
				this.OnHealthEmpty();
			}
		}
	}

	private void SetHealthTimescale() {
		// Health 0 sets the time modifier to 0. Below 0.3 it lerps from 0.6 up to 1, so health
		// 0.15 gives 0.8. Otherwise the modifier is removed.
		if (this.currentHealth == 0f)
		{
			TimeManager.instance.UpdateMod(this, 0f);
		}
		else if (this.currentHealth < this.startTimescaleHealthPercent)
		{
			TimeManager.instance.UpdateMod(this, Mathf.Lerp(minHealthTimescale, 1f, Mathf.Clamp01(this.currentHealth / this.startTimescaleHealthPercent)));
		}
		else
		{
			TimeManager.instance.RemoveMod(this);
		}
	}

	public void SetHealth(float amount) {
		if (dead) {
			return;
		}
		amount = Mathf.Clamp01(amount);
		this.currentHealth = amount;
		this.healthDirty = true;
	}

	public void AddHealthContainer()
	{
		this.numHealthContainers++;
		this.UpdateResistance();
	}

	private void UpdateResistance()
	{
		// Each container cuts damage by 10% multiplicatively, so 3 containers give 0.9^3 = 0.729.
		this.currentDamageMult = Mathf.Pow(1f - this.resistancePerContainer, (float)this.numHealthContainers);
	}
}
