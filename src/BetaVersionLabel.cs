/*
 * On Awake, shows the serialized version string on a TextMeshPro label, appending the static
 * warning text when it is non-null. Awake also stores the newest instance in a static field.
 */
using UnityEngine;
using TMPro;

public class BetaVersionLabel : MonoBehaviour
{
	static BetaVersionLabel instance;
	
	[SerializeField]
	protected TextMeshPro textMeshPro;

	[SerializeField]
	protected string versionString;

	static string betaWarning; // null for no warning

	private void Awake()
	{
		instance = this;
		SetText();
	}

	void SetText()
	{
		if (betaWarning == null)
		{
			textMeshPro.text = versionString;
		}
		else
		{
			textMeshPro.text = versionString + betaWarning;
		}
	}

	public static void ClearBetaWarning(string str)
	{
	}

	public static void SetBetaWarning(string str)
	{
	}
}
