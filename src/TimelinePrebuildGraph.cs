/*
 * Builds the director's playable graph at Awake, then disables itself.
 */
using UnityEngine;
using UnityEngine.Playables;

public class TimelinePrebuildGraph : MonoBehaviour
{
	[SerializeField]
	protected PlayableDirector director;

	private void Awake()
	{
		director.RebuildGraph();
		enabled = false;
	}
}
