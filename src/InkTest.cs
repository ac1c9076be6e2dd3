/*
 * Plays an Ink story from a text asset in a coroutine, showing each line in the TextMesh or
 * logging it if none is set, and waiting 2 seconds per line. At a choice it always takes index 0,
 * and the outer loop never ends.
 */
using System.Collections;
using UnityEngine;
using System;

public class InkTest : MonoBehaviour
{
	private Ink.Runtime.Story story;

	[SerializeField]
	private TextAsset storyAsset;

	[SerializeField]
	private TextMesh textMesh;

	private System.Collections.IEnumerator Start()
	{
		WaitForSeconds wfs = new WaitForSeconds(2f);
		story = new Ink.Runtime.Story(storyAsset.text);
		yield return null;
		while (true)
		{
			while (story.canContinue)
			{
				if (textMesh != null)
				{
					textMesh.text = story.Continue();
				}
				else
				{
					Debug.Log(story.Continue());
				}
				yield return wfs;
			}
			if (story.currentChoices != null && 0 < story.currentChoices.Count)
			{
				story.ChooseChoiceIndex(0);
			}
			yield return wfs;
		}
	}
}
