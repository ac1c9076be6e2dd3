/*
 * Row that opens another layout group as a subscreen of the owning panel, triggered by a gamepad
 * select press (not under mouse controls) while selected or through IExec.Execute. Its label is
 * the translated term given to InitSubscreen and is re-translated on a language refresh; the
 * option-based Init does nothing.
 */
using UnityEngine;
using TMPro;

public class OptionElementSubscreen : OptionElementBase, IExec {
	private OptionsUIPanel panel;
	private OptionLayoutGroup group;
	private string locStr;

	public override void Init(Options.AllOptions option) {

	}

	/// <summary>
	/// Limited support for localization switching
	/// </summary>
	public void InitSubscreen(OptionsUIPanel panel, OptionLayoutGroup layoutGroup, string locStr) {
		string res = I2.Loc.LocalizationManager.GetTranslation(locStr);
		this.panel = panel;
		group = layoutGroup;
		this.locStr = locStr;
		this.Init(res);
	}


	public override void OnUpdateSelected() {
		base.OnUpdateSelected();
		if(VRModeManager.instance.GamepadMode && !PlayerToolHand.rightHand.handHandler.IsMouseControls
			&& PlayerToolHand.rightHand.handHandler.MenuSelectDown
			) {
			ExecuteButton();
		}
	}

	public override void Refresh(bool language) {
		base.Refresh(false);
		if(language) {
			string res = I2.Loc.LocalizationManager.GetTranslation(locStr);
			this.Init(res);
		}
	}

	protected void ExecuteButton() {
		panel.SetSubscreen(group);
	}

	void IExec.Execute() {
		ExecuteButton();
	}
}
