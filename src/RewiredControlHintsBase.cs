/*
 * Base for Rewired hint displays: registers with HintManager while enabled, forwards hint text to
 * the shared RewiredControlHintManager, and runs the virtual Shutdown on StopHint or disable. By
 * default it reports TELEPORT and declines ShowHint.
 */
using UnityEngine;

public class RewiredControlHintsBase : MonoBehaviour, HintManager.IHintDisplay
{
	protected bool _initialized;

	protected RewiredControlHintManager controlHintManager
	{
		get
		{
			return RewiredControlHintManager.instance;
		}
	}

	protected HintManager hintManager { get { return HintManager.instance; } }
	HintManager.Hints HintManager.IHintDisplay.hint { get { return HintManager.Hints.TELEPORT; } }

	bool HintManager.IHintDisplay.ShowHint()
	{
		return false;
	}

	void HintManager.IHintDisplay.StopHint()
	{
		Shutdown();
	}

	protected void ShowControlHint(RewiredControlHintManager.HintInfo hintInfo)
	{
		// Skipped silently when no manager is enabled to claim the instance.
		if (controlHintManager != null)
			controlHintManager.ShowControlHint(hintInfo);
	}

	protected void OnEnable()
	{
		HintManager.AddDisplay(this);
	}

	protected void OnDisable()
	{
		HintManager.RemoveDisplay(this);
		Shutdown();
	}

	protected virtual void Shutdown() { }
}
