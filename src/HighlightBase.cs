/*
 * Base for highlight components; subclasses implement SetHighlight, and clearing calls
 * SetHighlight(false).
 */
using System;
using UnityEngine;

public abstract class HighlightBase : MonoBehaviour
{
	private Action _clearHighlight;

	public void ClearHighlight()
	{
		SetHighlight(false);
	}

	public Action ClearHighlightAction
	{
		get
		{
			// Built once and reused, so every read returns the same delegate.
			if (_clearHighlight == null)
			{
				_clearHighlight = new Action(ClearHighlight);
			}
			return _clearHighlight;
		}
	}

	public abstract void SetHighlight(bool highlight);
}
