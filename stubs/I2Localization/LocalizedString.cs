// Stand-in for the I2 Localization library (I2.Loc): LocalizedString, Localize, TermsPopupAttribute. Plain: only what src/ calls.
using UnityEngine;

namespace I2.Loc
{
	/// <summary>A term that reads as its translation for the current language.</summary>
	[System.Serializable]
	public struct LocalizedString
	{
		public string mTerm;

		public static explicit operator string(LocalizedString s)
		{
			return s.ToString();
		}

		public override string ToString()
		{
			return LocalizationManager.GetTranslation(mTerm);
		}
	}

	/// <summary>The component that localizes its object's text; nothing is called on it.</summary>
	public class Localize : MonoBehaviour
	{
	}

	/// <summary>Marks a string field as a term, for the editor.</summary>
	public class TermsPopupAttribute : PropertyAttribute
	{
		public TermsPopupAttribute(string filter)
		{
		}
	}
}
