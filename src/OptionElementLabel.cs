/// <summary>
/// Header row whose text is the translation of a stored localization term; only a language refresh
/// re-translates it, and the option-based Init does nothing.
/// </summary>
public class OptionElementLabel : OptionElementBase {
	private string locStr;

	public override void Init(Options.AllOptions option) {

	}

	/// <summary>
	/// Limited support for localization switching
	/// </summary>
	public void InitLabel(string locStr) {
		this.locStr = locStr;

		string res = I2.Loc.LocalizationManager.GetTranslation(locStr);
		this.Init(res);
	}

	public override void Refresh(bool language) {
		base.Refresh(false);
		if(language) {
			InitLabel(locStr);
		}
	}
}
