/*
 * Shows a press-and-hold prompt for jab switches on gamepad once the baton is unlocked, and ends
 * it when a weak point reports finishing. It keeps its own flag and manager shortcuts and
 * registers with HintManager while enabled. It sits in WeakPointBase.OnWeakPointFinish only while
 * the prompt is showing.
 */
using ExtensionMethods;
using UnityEngine;

public class RewiredJabSwitchControlHints : JabSwitchControlHintsBase, HintManager.IHintDisplay
{
	protected RewiredControlHintManager controlHintManager => RewiredControlHintManager.instance;

	private HintManager hintManager => HintManager.instance;

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.JABSWITCH;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.GamepadMode)
		{
			return false;
		}
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.BATON))
		{
			return false;
		}
		_initialized = true;
		ShowControlHint(pressAndHoldToEngage);
		// Adding here and removing in Shutdown keeps this in the finish list only while the prompt
		// is up.
		WeakPointBase.OnWeakPointFinish.Add(this);
		return true;
	}

	void HintManager.IHintDisplay.StopHint()
	{
		Shutdown();
	}

	protected void ShowControlHint(RewiredControlHintManager.HintInfo hintInfo)
	{
		if (controlHintManager != null)
		{
			controlHintManager.ShowControlHint(hintInfo);
		}
	}

	private void OnEnable()
	{
		HintManager.AddDisplay(this);
	}

	private void OnDisable()
	{
		HintManager.RemoveDisplay(this);
		// Disabling also ends a showing hint, so a disabled display leaves no entry in the finish
		// list.
		Shutdown();
	}

	public override bool OnWeakPointFinished()
	{
		hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
		Shutdown();
		return false;
	}

	private void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			controlHintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			WeakPointBase.OnWeakPointFinish.RemoveSwap<JabSwitchControlHintsBase>(this);
		}
	}

	[SerializeField]
	private RewiredControlHintManager.HintInfo pressAndHoldToEngage;

	private bool _initialized;
}
