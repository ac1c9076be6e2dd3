/*
 * Shows a motion-controller player a baby-hat hint on the right hand and ends when the inventory
 * is opened. If the inventory is not opened within 15 seconds, the hint changes to one for opening
 * it, and 8 seconds after that the run ends anyway.
 */
using UnityEngine;

public class SteamVRBabyHatControlHints : SteamVRControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField] SteamVRControlHintManager.HintInfo babyHat;
	[SerializeField] SteamVRControlHintManager.HintInfo openInventory;

	#region HintManager.IHintDisplay

	HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.BABYHAT; } }

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode) return false;

		_initialized = true;
		ShowControlHintRight(babyHat);

		TimerManager.AddTimer(15f, SuggestOpenInventory);
		PlayerInventoryUI.instance.myRoot.OnRootOpened += OnInventoryOpen;

		return true;
	}

	#endregion

	void SuggestOpenInventory()
	{
		ShowControlHintRight(openInventory);
		// Reuses the inventory-open handler as the timeout, so both paths clear the hint and shut
		// down the same way.
		TimerManager.AddTimer(8f, OnInventoryOpen);
	}

	void OnInventoryOpen()
	{
		hintManager.ClearHint((this as HintManager.IHintDisplay).hint);
		Shutdown();
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint((this as HintManager.IHintDisplay).hint);
			PlayerInventoryUI.instance.myRoot.OnRootOpened -= OnInventoryOpen;
			TimerManager.RemoveTimer(SuggestOpenInventory);
			TimerManager.RemoveTimer(OnInventoryOpen);
		}
	}
}
