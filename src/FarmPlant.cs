/*
 * A crop placed on a farm plot by Plant, which grows over timeToFullGrowth measured against the
 * plot's saved planting time. While it grows, Update scales the growingPlants along growCurve and
 * fades a progress meter by camera distance. When time runs out, it hides them, has the regrower
 * spawn produce, and disables itself. Taking an item from the regrower resets the plot timer and
 * resumes growth, and the remaining items drop once growth passes 10%. OnRemovePlant plays the
 * ungrow animation and returns the plant to its pool after removeDuration.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class FarmPlant : PlayerHandTrigger
{
	[SerializeField]
	protected PooledPrefab pooledPrefab;

	[SerializeField]
	protected float timeToFullGrowth;

	[SerializeField]
	protected Transform[] growingPlants;

	[SerializeField]
	protected AnimationCurve growCurve;

	[SerializeField]
	protected PrefabRegrower regrower;

	[SerializeField]
	protected bool destroyOnEmpty;

	[SerializeField]
	protected GetPooledPrefabBase growEffect;

	[SerializeField]
	protected Animator anim;

	[SerializeField]
	protected float removeDuration;

	[SerializeField]
	protected ObjectiveDefinition plantingCompletesObjective;

	[SerializeField]
	protected Renderer meter;

	protected PlayerHandTriggerFarmPlot plot;

	private bool regrowerNeedsDrop;

	private bool dropping;

	private SimpleTimer removing;

	[SerializeField]
	protected float meterMaxVisibleDistance = 5f;

	private float meterAlpha;

	private int _fracID = Shader.PropertyToID("_Frac");

	private int _alphaID = Shader.PropertyToID("_Alpha");

	private MaterialPropertyBlock _matBlock;

	public ObjectiveDefinition CompletesObjective
	{
		get
		{
			return plantingCompletesObjective;
		}
	}

	protected TimeManager.SaveableGlobalTime plantTime
	{
		get
		{
			return plot.PlantTime;
		}
	}

	public PooledPrefab prefab
	{
		get
		{
			return pooledPrefab;
		}
	}

	public override bool IsValidInteraction(HandInteraction handInteraction)
	{
		// Interaction is valid only while waiting to regrow with an empty, non-destroying
		// regrower, no uproot running, and a hand holding nothing.
		if (regrowerNeedsDrop && !destroyOnEmpty && regrower.IsEmpty() && !removing.IsSet && (!(handInteraction.ToolHand.CurrentTool is PlayerGrabObject) || !(handInteraction.ToolHand.CurrentTool as PlayerGrabObject).HeldObject))
		{
			return true;
		}
		return false;
	}

	protected void Awake()
	{
		regrower.farmPlant = this;
		// This converts seconds to milliseconds to match TimeManager's global time, so it must
		// happen only once per instance.
		timeToFullGrowth *= 1000f;
		if (pooledPrefab != null)
		{
			pooledPrefab.OnReturnToPool += OnReturnToPool;
		}
		if (meter != null)
		{
			meter.gameObject.SetActive(value: false);
		}
	}

	private void OnReturnToPool()
	{
		if (regrower != null)
		{
			regrower.ReturnAllPrefabs();
		}
	}

	public void OnRegrowerRemovedItem(bool picked)
	{
		if (picked)
		{
			TrophyManager.AwardTrophy(TrophyManager.TrophyValues.FARM);
		}
		if (!regrowerNeedsDrop)
		{
			plot.ResetPlantTime();
			regrowerNeedsDrop = true;
			base.enabled = true;
		}
		else if (!dropping && destroyOnEmpty && regrower.IsEmpty())
		{
			plot.RemovePlant();
		}
	}

	public void Plant(PlayerHandTriggerFarmPlot plot)
	{
		removing.Clear();
		this.plot = plot;
		regrowerNeedsDrop = false;
		if (growEffect != null)
		{
			growEffect.GetPooledPrefab();
		}
		for (int i = 0; i < growingPlants.Length; i++)
		{
			growingPlants[i].gameObject.SetActive(value: false);
		}
		base.enabled = true;
		if (meter != null)
		{
			if (_matBlock == null)
			{
				_matBlock = new MaterialPropertyBlock();
			}
			meterAlpha = 0f;
			_matBlock.SetFloat(_alphaID, 0f);
			_matBlock.SetFloat(_fracID, 0f);
			meter.SetPropertyBlock(_matBlock);
			meter.gameObject.SetActive(value: true);
		}
	}

	protected override void OnHandPressRelease(PlayerToolHand pth)
	{
		base.OnHandPressRelease(pth);
		plot.RemovePlant();
	}

	public void OnRemovePlant()
	{
		if (!removing.IsSet)
		{
			if (anim != null)
			{
				anim.SetTrigger("ungrow");
			}
			removing.Set(removeDuration);
			base.enabled = true;
			regrower.ReturnAllPrefabs();
			for (int i = 0; i < growingPlants.Length; i++)
			{
				growingPlants[i].gameObject.SetActive(value: false);
			}
			MasterAudio.PlaySound3DAtTransformAndForget("farm_uproot", base.transform);
		}
	}

	protected void Update()
	{
		if (removing.IsSet)
		{
			if (removing.finished)
			{
				if (growEffect != null)
				{
					growEffect.GetPooledPrefab();
					if (growEffect.instance != null)
					{
						growEffect.instance.transform.SetParent(null);
					}
				}
				removing.Clear();
				regrower.ReturnAllPrefabs();
				pooledPrefab.ReturnToPool();
			}
			return;
		}
		ulong globalTimeMilliseconds = TimeManager.instance.GetGlobalTimeMilliseconds();
		ulong elapsed = globalTimeMilliseconds - plantTime.GlobalTime;
		float remaining = timeToFullGrowth - (float)elapsed;
		if (remaining < 0f)
		{
			if (meter != null)
			{
				meter.gameObject.SetActive(value: false);
			}
			for (int i = 0; i < growingPlants.Length; i++)
			{
				growingPlants[i].gameObject.SetActive(value: false);
			}
			regrower.RespawnNow();
			base.enabled = false;
			return;
		}
		// Example: with timeToFullGrowth at 60000 ms and elapsed at 6000, remaining is 54000 and
		// growth is 0.1, so tooEarly is false.
		float growth = 1f - remaining / timeToFullGrowth;
		bool tooEarly = growth < 0.1f;
		if (meter != null)
		{
			meter.gameObject.SetActive(regrower.IsEmpty());
			float alphaDelta = Time.unscaledDeltaTime;
			float sqrMagnitude = (meter.transform.position - Camera.main.transform.position).sqrMagnitude;
			if (sqrMagnitude > meterMaxVisibleDistance * meterMaxVisibleDistance)
			{
				alphaDelta = 0f - alphaDelta;
			}
			// Alpha moves up or down by one per unscaled second depending on distance. It is then
			// pulled toward zero during the last 1000 ms of growth, so the meter fades before
			// completion.
			meterAlpha = Mathf.Clamp01(meterAlpha + alphaDelta);
			meterAlpha *= Mathf.Clamp01(remaining / 1000f);
			_matBlock.SetFloat(_alphaID, Mathf.SmoothStep(0f, 1f, meterAlpha));
			_matBlock.SetFloat(_fracID, growth);
			meter.SetPropertyBlock(_matBlock);
		}
		// The first frame past 10% growth after an item was taken drops whatever the regrower
		// still holds.
		if (regrowerNeedsDrop && !tooEarly)
		{
			dropping = true;
			regrower.DropAllPickups();
			dropping = false;
			regrowerNeedsDrop = false;
		}
		for (int j = 0; j < growingPlants.Length; j++)
		{
			if (tooEarly)
			{
				growingPlants[j].gameObject.SetActive(value: false);
				continue;
			}
			// Each later plant samples the curve 150 ms further along. With 60000 ms, plant 2 uses
			// growth + 0.005.
			float offset = (float)j * (150f / timeToFullGrowth);
			float scale = growCurve.Evaluate(growth + offset);
			growingPlants[j].gameObject.SetActive(value: true);
			growingPlants[j].localScale = new Vector3(scale, scale, scale);
		}
	}
}
