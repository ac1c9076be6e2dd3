/*
 * Asset listing an options screen's rows in order: a header term, an option, or, when
 * subscreenGroup is set, a link to another screen.
 */
using UnityEngine;
using I2.Loc;
using System;

[CreateAssetMenu(fileName = "Option Layout Group")]
public class OptionLayoutGroup : ScriptableObject {
	[Serializable]
	public class GroupElement
	{
		public bool isHeader;
		public Options.AllOptions option;
		[TermsPopup("")]
		public string headerString;
		public OptionLayoutGroup subscreenGroup;
		public bool isSubscreen {
			get {
				return subscreenGroup != null;
			}
		}
	}

	[SerializeField]
	public GroupElement[] layout;
}
