/*
 * Aligns this text against a parent text once per request. UpdateAlignment enables the component,
 * and the next Update sets this text's right margin from the parent's left text bound, rebuilds
 * the mesh and fits the BoxCollider's x center and size to the new text bounds. It then disables
 * itself again.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class MainMenuNewGameAlignmentHelper : MonoBehaviour
{
	[SerializeField] private TMP_Text parentText;
	[SerializeField] private float leftOffset = 0.1f;


	private Localize loc;
	private BoxCollider col;
	private TMP_Text txt;
	private RectTransform rct;
	#region Mono Methods
	private void Awake()
	{
		loc = GetComponent<Localize>();
		col = GetComponent<BoxCollider>();
		txt = GetComponent<TMP_Text>();
		rct = GetComponent<RectTransform>();
	}

	#endregion

	#region Public Methods
	public void UpdateAlignment()
	{
		enabled = true;
	}
    #endregion
    #region Private Methods
	private void Update () {
		// Without either text there is nothing to align, so it stops.
		if (txt == null || parentText == null)
		{
			enabled = false;
			return;
		}
		var bds = parentText.textBounds;
		var m = txt.margin;
		var pos = txt.transform.localPosition;
		// Example: min.x -1, pos.x 0.5, xMax 1, leftOffset 0.1 give a right margin of 2.4.
		m.z = -(bds.min.x - pos.x - rct.rect.xMax + leftOffset);
		txt.margin = m;
		// Rebuilding now makes textBounds reflect the new margin in this same frame.
		txt.ForceMeshUpdate();
		var myBds = txt.textBounds;
		if (col != null)
		{
			var tmpCenter = col.center;
			tmpCenter.x = myBds.center.x;
			col.center = tmpCenter;
			var tmpSize = col.size;
			tmpSize.x = myBds.size.x;
			col.size = tmpSize;
		}
		// Runs once per request; UpdateAlignment re-enables it for another pass.
		enabled = false;
	}
	#endregion
}
