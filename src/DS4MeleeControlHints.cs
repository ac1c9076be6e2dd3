/*
 * Teaches melee on a gamepad once the baton or hammer is unlocked, with hammer hints taking
 * priority over baton hints. A swing hint is shown first and swings are counted. After five swings
 * without a hit, a miss hint is shown and the hint is ended 5 seconds later. Any melee hit clears
 * the hint at once. Shutdown removes both event subscriptions and the pending timer, whichever
 * path ends the hint.
 */
using UnityEngine;

public class DS4MeleeControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsDS4.HintInfo hammerSwing;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo hammerWiff;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo batonSwing;

	[SerializeField]
	private ControllerControlHintsDS4.HintInfo batonWiff;

	/// <summary>
	/// Swings counted since OnMeleeBegin; reset to 0 there each time the hint starts.
	/// </summary>
	private int _wiffCount;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.HITSTUFF;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode)
		{
			return false;
		}
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON) && !PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
		{
			return false;
		}
		_initialized = true;
		OnMeleeBegin();
		PlayerToolMelee.OnMeleeHit += OnMeleeHit;
		return true;
	}

	private void OnMeleeBegin()
	{
		_wiffCount = 0;
		if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
		{
			ShowControlHint(hammerSwing);
		}
		else
		{
			ShowControlHint(batonSwing);
		}
		PlayerToolMelee.OnMeleeSwing += OnMeleeSwing;
	}

	private void OnMeleeSwing()
	{
		_wiffCount++;
		// Swings 1 to 4 return here; the fifth swing (count 5) falls through and shows the miss
		// hint.
		if (_wiffCount <= 4)
		{
			return;
		}
		if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
		{
			ShowControlHint(hammerWiff);
		}
		else
		{
			ShowControlHint(batonWiff);
		}
		// Unsubscribing means the miss hint is shown only once. The timer reuses OnMeleeHit, so
		// the same clear-and-shutdown path ends the hint 5 seconds later.
		PlayerToolMelee.OnMeleeSwing -= OnMeleeSwing;
		TimerManager.AddTimer(5f, OnMeleeHit);
	}

	private void OnMeleeHit()
	{
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			DS4HintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			PlayerToolMelee.OnMeleeSwing -= OnMeleeSwing;
			PlayerToolMelee.OnMeleeHit -= OnMeleeHit;
			// Needed when a hit or disable ends the hint before the 5-second timer fires.
			TimerManager.RemoveTimer(OnMeleeHit);
		}
	}
}
