/// <summary>
/// Shows the gamepad "open map" hint once the map is unlocked, unless the right hand already holds
/// an object with a Megamap component. In that case it clears the hint and declines. While the hint
/// is shown it listens to Megamap.OnMapOpen. Opening the map clears the hint and runs Shutdown,
/// which hides the hint and unsubscribes.
/// </summary>
public class DS4MapOpenControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
	[UnityEngine.SerializeField]
	private ControllerControlHintsDS4.HintInfo openMap;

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
		PlayerToolHand rightHand = PlayerToolHand.rightHand;
		// A held Megamap means the player already has the map, so the hint is cleared and false is
		// returned before anything is subscribed.
		if (rightHand.CurrentTool != null && rightHand.CurrentTool is PlayerGrabObject playerGrabObject && playerGrabObject.HeldObject != null && playerGrabObject.HeldObject.GetComponent<Megamap>() != null)
		{
			hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
			return false;
		}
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
			DS4HintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			Megamap.OnMapOpen -= OnMapOpen;
		}
	}
}
