/*
 * Shows a gamepad swing prompt for the hammer, or for the baton when the hammer is locked, and
 * ends it on the first melee hit. Swings are counted, and after the fifth the prompt switches to a
 * miss hint. That hint stays for 5f before being cleared as if a hit had landed.
 */
using UnityEngine;

public class RewiredMeleeControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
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
		// The hammer wins when both tools are unlocked, here and in the miss prompt.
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
		// The check is strictly greater than 4: swings one to four change nothing, the fifth
		// switches prompts, and unsubscribing stops further counting.
		if (_wiffCount > 4)
		{
			if (PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER))
			{
				ShowControlHint(hammerWiff);
			}
			else
			{
				ShowControlHint(batonWiff);
			}
			PlayerToolMelee.OnMeleeSwing -= OnMeleeSwing;
			// OnMeleeHit keeps its event subscription, so a real hit before this timer fires
			// clears the hint early, and Shutdown then removes the timer.
			TimerManager.AddTimer(5f, OnMeleeHit);
		}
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
			controlHintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			PlayerToolMelee.OnMeleeSwing -= OnMeleeSwing;
			PlayerToolMelee.OnMeleeHit -= OnMeleeHit;
			TimerManager.RemoveTimer(OnMeleeHit);
		}
	}

	[SerializeField]
	private RewiredControlHintManager.HintInfo hammerSwing;

	[SerializeField]
	private RewiredControlHintManager.HintInfo hammerWiff;

	[SerializeField]
	private RewiredControlHintManager.HintInfo batonSwing;

	[SerializeField]
	private RewiredControlHintManager.HintInfo batonWiff;

	private int _wiffCount;
}
