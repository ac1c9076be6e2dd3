/*
 * Shows one gamepad hint for the JABSWITCH hint slot, once the baton is unlocked. The component
 * registers itself with HintManager while enabled. HintManager then calls ShowHint, which shows
 * the hint and adds this object to WeakPointBase.OnWeakPointFinish. When a weak point finishes,
 * the hint is cleared and Shutdown undoes that setup. Disabling the component also runs Shutdown.
 */
using ExtensionMethods;
using UnityEngine;

public class DS4JabSwitchControlHints : JabSwitchControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private ControllerControlHintsDS4.HintInfo pressAndHoldToEngage;

	/// <summary>
	/// Set only by a successful ShowHint and cleared by Shutdown, so Shutdown does its work once
	/// per shown hint and does nothing on repeat calls.
	/// </summary>
	private bool _initialized;

	private ControllerControlHintsDS4 DS4HintManager => ControllerControlHintsBase.instance;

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
		WeakPointBase.OnWeakPointFinish.Add(this);
		return true;
	}

	void HintManager.IHintDisplay.StopHint()
	{
		Shutdown();
	}

	protected void ShowControlHint(ControllerControlHintsDS4.HintInfo hint)
	{
		if (DS4HintManager)
		{
			// A hint with no localisation term logs an error and falls back to its raw text, so it
			// still appears.
			if (!string.IsNullOrEmpty(hint.locString.mTerm))
			{
				DS4HintManager.ShowControlHint(hint.locString.ToString(), null, 0);
				return;
			}
			Debug.LogError(base.gameObject.name + " is using a hint with out a loc string! " + hint.text, this);
			DS4HintManager.ShowControlHint(hint.text, null, 0);
		}
	}

	private void OnEnable()
	{
		HintManager.AddDisplay(this);
	}

	private void OnDisable()
	{
		HintManager.RemoveDisplay(this);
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
			DS4HintManager.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			// Undoes the Add made in ShowHint, so later weak-point finishes no longer reach this
			// object.
			WeakPointBase.OnWeakPointFinish.RemoveSwap<JabSwitchControlHintsBase>(this);
		}
	}
}
