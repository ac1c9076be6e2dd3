/*
 * Shows the gamepad open-map prompt once the map is unlocked, and clears it the first time the map
 * opens.
 */
using UnityEngine;

public class RewiredMapOpenControlHints : RewiredControlHintsBase, HintManager.IHintDisplay
{
    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.MAP;

    bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode)
		{
			return false;
		}
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.MAP))
		{
			return false;
		}
		PlayerToolHand playerToolHand = PlayerToolHand.rightHand;
		if ((playerToolHand.CurrentTool != null) && (playerToolHand.CurrentTool is PlayerGrabObject))
		{
			PlayerGrabObject playerGrabObject = playerToolHand.CurrentTool as PlayerGrabObject;
			// When the right hand already holds an object with a Megamap component, the hint is
			// cleared outright and ShowHint returns false without showing anything.
			if ((playerGrabObject.HeldObject != null) && (playerGrabObject.HeldObject.GetComponent<Megamap>() != null))
			{
				hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
				return false;
			}
		}
		// This is set only after the early exits, so Shutdown stays a no-op when nothing was shown
		// or subscribed.
		_initialized = true;
		ShowControlHint(openMap);
		Megamap.OnMapOpen += OnMapOpen;
		return true;
	}

	private void OnMapOpen()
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
			Megamap.OnMapOpen -= OnMapOpen;
		}
	}

	[SerializeField]
	private RewiredControlHintManager.HintInfo openMap;
}
