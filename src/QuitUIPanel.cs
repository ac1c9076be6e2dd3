using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
public class QuitUIPanel : PanelUIRoot.PanelUIBase
{
	[SerializeField]
	protected HighlightBase yesHighlight;

	[SerializeField]
	protected HighlightBase noHighlight;

	private bool selectedYes;

	protected void Awake()
	{
		base.gameObject.SetActive(value: false);
	}

	public void OnYes()
	{
		panelRoot.Close(withAnimation: false);
		QuitToMainMenu.instance.Quit();
	}

	public void OnNo()
	{
		panelRoot.OpenFromQuit();
	}

	public override void OpenFromRoot()
	{
		base.OpenFromRoot();
		selectedYes = false;
		yesHighlight.SetHighlight(highlight: false);
		// With a gamepad the safe answer "No" starts highlighted; with motion controllers neither
		// option is highlighted.
		noHighlight.SetHighlight(VRModeManager.instance.GamepadMode);
	}

	private void UpdateHighlight()
	{
		yesHighlight.SetHighlight(selectedYes);
		noHighlight.SetHighlight(!selectedYes);
	}

	public override bool OnBackMenuPressed()
	{
		OnNo();
		return false;
	}

	protected void Update()
	{
		if (!VRModeManager.instance.GamepadMode)
		{
			return;
		}
		if (PlayerToolHand.rightHand.handHandler.MenuDownDown || PlayerToolHand.rightHand.handHandler.MenuUpDown)
		{
			// With only two options, up and down both just toggle the choice.
			selectedYes = !selectedYes;
			UpdateHighlight();
		}
		if (PlayerToolHand.rightHand.handHandler.WorldInteractDown)
		{
			if (selectedYes)
			{
				OnYes();
			}
			else
			{
				OnNo();
			}
		}
	}
}
