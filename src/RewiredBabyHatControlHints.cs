/*
 * Shows gamepad prompts for the baby hat. The hat prompt comes first, and an open-inventory prompt
 * follows after 15 seconds. The hint ends when the inventory root opens or 8 seconds after that
 * second prompt, whichever comes first. Shutdown is guarded by _initialized and removes the
 * inventory subscription and both timers.
 */
using System;

using UnityEngine;

public class RewiredBabyHatControlHints : RewiredControlHintsBase, HintManager.IHintDisplay {
	[SerializeField]
	private RewiredControlHintManager.HintInfo babyHat;

	[SerializeField]
	private RewiredControlHintManager.HintInfo openInventory;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.BABYHAT;

	private System.Action SuggestOpenInventoryAction;

	private System.Action OnInventoryOpenAction;

	bool HintManager.IHintDisplay.ShowHint() {
		if (!VRModeManager.instance.GamepadMode)
			return false;

		_initialized = true;

		ShowControlHint(babyHat);

		TimerManager.AddTimer(15.0f, SuggestOpenInventoryAction);

		PlayerInventoryUI.instance.myRoot.OnRootOpened += OnInventoryOpen;

		return true;
	}

	/// <summary>
	/// The timer callbacks are cached once, so AddTimer and RemoveTimer receive the same delegate
	/// objects.
	/// </summary>
	private void Awake() {
		SuggestOpenInventoryAction = SuggestOpenInventory;
		OnInventoryOpenAction = OnInventoryOpen;
	}

	private void SuggestOpenInventory() {
		ShowControlHint(openInventory);
		TimerManager.AddTimer(8.0f, OnInventoryOpenAction);
	}

	private void OnInventoryOpen() {
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
	}

	protected override void Shutdown() {
		if (_initialized) {
			_initialized = false;

			controlHintManager.HideControlHint();

			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

			PlayerInventoryUI.instance.myRoot.OnRootOpened -= OnInventoryOpen;

			TimerManager.RemoveTimer(SuggestOpenInventoryAction);
			TimerManager.RemoveTimer(OnInventoryOpenAction);
		}
	}
}
