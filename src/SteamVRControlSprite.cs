/*
 * Writes the SteamVR action's short name in brackets into a TextMeshPro text on every enable; with
 * no action assigned, Awake disables the component, which keeps OnEnable from running.
 */
using UnityEngine;
using TMPro;
using Valve.VR;
using Rewired;

public class SteamVRControlSprite : MonoBehaviour
{
	[SerializeField]
	protected TMP_Text text;

	[SerializeField]
	protected SteamVR_Action action;

	[SerializeField]
	protected SteamVR_Action altAction;

	[SerializeField]
	protected bool overlay;

	void Awake()
	{
		if (action == null)
		{
			enabled = false; //discontinue update
			return;
		}
	}

	void OnEnable()
	{
		SetGlyph();
	}

	void OnDisable()
	{
	}

	void SetGlyph()
	{
		text.SetText("[" + action.GetShortName() + "]");
	}
}
