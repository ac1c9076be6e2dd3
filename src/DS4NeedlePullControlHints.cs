/*
 * Walks the player through helping a hurt pet once the whistle is unlocked. The steps are: whistle
 * to call it, hold a hand out when it heads for the hand, pull needles once it has landed, then
 * heal hints. Flight-target changes and landing events drive the early steps. After landing, a
 * per-frame update polls the needle count. When no needles remain, the events are dropped and a
 * chain of 5-second timers shows the stroke and/or food hints and finally calls Shutdown.
 */
using UnityEngine;

public class DS4NeedlePullControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsDS4.HintInfo birdIsHurtWhistle;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo holdHandOut;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo pullNeedles;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo healWithStroke;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo healWithFood;

	private Updater.UpdateHandle updateHandle;

	/// <summary>
	/// Created once in Awake so one delegate instance is handed to Updater.
	/// </summary>
	private System.Action updateNeedleStateAction;

	/// <summary>
	/// Keeps the pull-needles hint from being re-sent every frame while needles remain; reset
	/// whenever the flight target changes.
	/// </summary>
	private bool _showingNeedleHint;

	private void Awake()
	{
		updateNeedleStateAction = UpdateNeedleState;
	}

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.NEEDLEPULL;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode)
		{
			return false;
		}
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE))
		{
			return false;
		}
		_initialized = true;
		FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
		_showingNeedleHint = false;
		// The first step depends on the pet's current state. If it is already on the hand, polling
		// starts at once. If it is flying to a target, that target is handled as a target change.
		// Otherwise the whistle hint is shown.
		FlyToTarget target = FlyingPetBrain.pet.GetComponent<FlyTo>().target;
		if (FlyingPetBrain.pet.LandedOnHand)
		{
			OnLandedEvent(null);
		}
		else if (target)
		{
			OnFlyTargetChanged(target);
		}
		else
		{
			ShowControlHint(birdIsHurtWhistle);
		}
		return true;
	}

	private void OnFlyTargetChanged(FlyToTarget ftt)
	{
		// A new flight target stops any needle polling, since the pet has left the hand.
		ClearUpdater();
		_showingNeedleHint = false;
		if (ftt && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>()))
		{
			ShowControlHint(holdHandOut);
			// Removing before adding keeps a single landing subscription across repeated target
			// changes.
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			FlyingPetBrain.OnLandedEvent += OnLandedEvent;
		}
		else
		{
			ShowControlHint(birdIsHurtWhistle);
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		}
	}

	private void OnLandedEvent(Transform target)
	{
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		// The IsValid check prevents a second per-frame update being registered if landing is
		// reported again.
		if (!updateHandle.IsValid)
		{
			updateHandle = Updater.instance.AddUpdate(updateNeedleStateAction);
			UpdateNeedleState();
		}
	}

	private void UpdateNeedleState()
	{
		if (FlyingPetBrain.pet.damageable.needleCount > 0)
		{
			// While needles remain, nothing changes until the pet is on the hand, and the hint is
			// shown only once per landing.
			if (!FlyingPetBrain.pet.LandedOnHand || _showingNeedleHint)
			{
				return;
			}
			_showingNeedleHint = true;
			ShowControlHint(pullNeedles);
			return;
		}
		_showingNeedleHint = false;
		FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
		FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
		ClearUpdater();
		// At or below 0.51 damage the stroke step is skipped and the food hint shows for 5 seconds
		// before Shutdown. Above it, e.g. 0.8, stroke shows 5 s, then food 5 s, ending about 10 s
		// later.
		if (FlyingPetBrain.pet.damageable.damageTaken <= 0.51f)
		{
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			FoodHint();
		}
		else
		{
			StrokeHint();
		}
	}

	private void StrokeHint()
	{
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		ShowControlHint(healWithStroke);
		TimerManager.AddTimer(5f, FoodHint);
	}

	private void FoodHint()
	{
		ShowControlHint(healWithFood);
		TimerManager.AddTimer(5f, Shutdown);
	}

	private void ClearUpdater()
	{
		if (updateHandle.IsValid)
		{
			Updater.instance.RemoveUpdate(updateHandle);
			updateHandle.Invalidate();
		}
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			DS4HintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			ClearUpdater();
			FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
			FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
			// Cancels whichever heal-chain timer is still pending when Shutdown comes early, such
			// as from a disable.
			TimerManager.RemoveTimer(FoodHint);
			TimerManager.RemoveTimer(Shutdown);
		}
	}
}
