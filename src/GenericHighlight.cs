/*
 * Marks a highlight by switching two lists of objects. Highlighting activates the toggleOn entries
 * and deactivates the toggleOff ones, and unhighlighting does the reverse. Null entries are
 * skipped.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Rewired;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using TMPro;
using DarkTonic.MasterAudio;

public class GenericHighlight : HighlightBase
{
	[SerializeField]
	List<GameObject> toggleOn = new List<GameObject>();
	[SerializeField]
	List<GameObject> toggleOff = new List<GameObject>();

	// Use this for initialization
	void Awake()
	{
		// Start in the unhighlighted state, the same as SetHighlight(false).
		foreach (var gameObj in toggleOn)
		{
			if (gameObj != null)
				gameObj.SetActive(false);
		}
		foreach (var gameObj in toggleOff)
		{
			if (gameObj != null)
				gameObj.SetActive(true);
		}
	}
	
	public override void SetHighlight(bool highlight)
	{
		foreach (var gameObj in toggleOn)
		{
			if (gameObj != null)
				gameObj.SetActive(highlight);
		}
		foreach (var gameObj in toggleOff)
		{
			if (gameObj != null)
				gameObj.SetActive(!highlight);
		}
	}
}
