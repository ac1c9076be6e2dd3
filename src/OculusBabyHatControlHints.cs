/*
 * Guides a motion-mode player through a two-step right-hand hint. The hat hint comes first, then
 * after 15 seconds an open-inventory hint that stays for 8 seconds. Opening the inventory, or that
 * second timer running out, clears the hint and shuts down.
 */
using UnityEngine;

public class OculusBabyHatControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	OculusControlHintManager.HintInfo babyHat;
	[SerializeField]
	OculusControlHintManager.HintInfo openInventory;

	HintManager.Hints HintManager.IHintDisplay.hint
	{
		get
		{
			return HintManager.Hints.BABYHAT;
		}
	}

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode)
		{
			return false;
		}

		_initialized = true;

		ShowControlHintRight(babyHat);
		// Shutdown removes this timer, so opening the inventory early cancels the follow-up hint.
		TimerManager.AddTimer(15f, SuggestOpenInventory);
		PlayerInventoryUI.instance.myRoot.OnRootOpened += OnInventoryOpen;
		return true;
	}

	void SuggestOpenInventory()
	{
		ShowControlHintRight(openInventory);
		TimerManager.AddTimer(8f, OnInventoryOpen);
	}

	void OnInventoryOpen()
	{
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
	}

	protected override void Shutdown()
	{
		// The _initialized guard turns a second call into a no-op, so both the inventory event and
		// the 8-second timer can reach this point without repeating the teardown.
		if (_initialized)
		{
			_initialized = false;
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			PlayerInventoryUI.instance.myRoot.OnRootOpened -= OnInventoryOpen;
			TimerManager.RemoveTimer(SuggestOpenInventory);
			TimerManager.RemoveTimer(OnInventoryOpen);
		}
	}
}
