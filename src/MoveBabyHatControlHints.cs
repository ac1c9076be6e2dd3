/*
 * In motion-control VR mode, shows a right-hand hint, switches it after 15 seconds to a hint to
 * open the inventory, and ends the hint either 8 seconds after that or as soon as the inventory
 * root opens.
 */
using UnityEngine;


public class MoveBabyHatControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsMove.MoveHint babyHat;
	[SerializeField]
	private ControllerControlHintsMove.MoveHint openInventory;

	HintManager.Hints HintManager.IHintDisplay.hint
	{
		get { return HintManager.Hints.BABYHAT; }
	}


	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode) 
			return false;

		// Set before the timers and the event are registered, so that Shutdown tears them down
		// only once even when both the 8-second timer and the open event fire.
		_initialized = true;
		ShowControlHintRight(babyHat);
		TimerManager.AddTimer(15f, SuggestOpenInventory);
		PlayerInventoryUI.instance.myRoot.OnRootOpened += OnInventoryOpen;
		return true;
	}


	private void SuggestOpenInventory()
	{
		ShowControlHintRight(openInventory);
		TimerManager.AddTimer(8f, OnInventoryOpen);
	}


	private void OnInventoryOpen()
	{
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
	}


	protected override void Shutdown() //Cannot be called externally or the hint manager will assume that this is the end of the hint and will not show others
	{
		if (_initialized)
		{
			_initialized = false;
			HideLastShowObjects();
			moveHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			PlayerInventoryUI.instance.myRoot.OnRootOpened -= OnInventoryOpen;
			TimerManager.RemoveTimer(SuggestOpenInventory);
			TimerManager.RemoveTimer(OnInventoryOpen);
		}
	}
}
