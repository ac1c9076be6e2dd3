/*
 * Mirrors one option onto a target's active state, with nonzero meaning on and invert flipping it.
 * It applies on Awake and again whenever that option changes.
 */
using System.Collections.Concurrent;
using UnityEngine;

public class OptionToggleActive : MonoBehaviour
{
	[SerializeField]
	protected GameObject target;

	[SerializeField]
	protected Options.AllOptions option;

	[SerializeField]
	protected bool invert;

	protected void Awake()
	{
		bool isOn = Options.GetOption(option) != 0;
		target.SetActive(isOn != invert);
		Options.OnOptionChanged += OnOptionChanged;
	}

	protected void OnDestroy()
	{
		Options.OnOptionChanged -= OnOptionChanged;
	}

	protected void OnOptionChanged(Options.AllOptions opt)
	{
		// COUNT also triggers a refresh, whichever option is watched.
		if (opt == option || opt == Options.AllOptions.COUNT)
		{
			bool isOn = Options.GetOption(option) != 0;
			target.SetActive(isOn != invert);
		}
	}
}
