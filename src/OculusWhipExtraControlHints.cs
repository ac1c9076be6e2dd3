/*
 * Shows the extra whip information on the right controller in VR motion mode, when the whip is
 * unlocked and PlayerToolMelee.instance exists, and shuts it down after a 2f timer. The shutdown
 * delegate is cached in Awake so the same instance is added and removed, and Shutdown is guarded
 * by _initialized.
 */
using UnityEngine;

public class OculusWhipExtraControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
	[SerializeField]
	private OculusControlHintManager.HintInfo extraInfo;

	private System.Action shutdownAction;

	private PlayerToolMelee melee => PlayerToolMelee.instance;

	private void Awake()
	{
		shutdownAction = Shutdown;
	}

	HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.WHIPEXTRA;

	bool HintManager.IHintDisplay.ShowHint()
	{
		if (!VRModeManager.instance.MotionMode)
		{
			return false;
		}
		if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP))
		{
			return false;
		}
		if (melee == null)
		{
			return false;
		}
		_initialized = true;
		WhipExtraHints();
		return true;
	}

	private void WhipExtraHints()
	{
		ShowControlHintRight(extraInfo);
		TimerManager.AddTimer(2f, shutdownAction);
	}

	protected override void Shutdown()
	{
		if (_initialized)
		{
			_initialized = false;
			controlHintManagerRight.HideControlHint();
			HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
			TimerManager.RemoveTimer(shutdownAction);
		}
	}
}
