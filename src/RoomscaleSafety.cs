/*
 * On Start, activates the allowed GameObjects if ObjectiveManager reports the required objective
 * complete, otherwise the disallowed ones. It only activates objects and decides once, so later
 * completion has no effect.
 */
using UnityEngine;

public class RoomscaleSafety : MonoBehaviour
{
	[SerializeField]
	protected GameObject[] activateOnProgressionDisallowed;

	[SerializeField]
	protected GameObject[] activateOnProgressionAllowed;

	[SerializeField]
	[Tooltip("Only evaluated in Start.  Don't use for something completed locally")]
	protected ObjectiveDefinition requiredObjectiveComplete;

	private void Start()
	{
		if (!ObjectiveManager.instance.IsObjectiveComplete(requiredObjectiveComplete))
		{
			Disallow();
		}
		else
		{
			Allow();
		}
	}

	private void Disallow()
	{
		for (int i = 0; i < activateOnProgressionDisallowed.Length; i++)
		{
			activateOnProgressionDisallowed[i].SetActive(true);
		}
	}

	private void Allow()
	{
		for (int i = 0; i < activateOnProgressionAllowed.Length; i++)
		{
			activateOnProgressionAllowed[i].SetActive(true);
		}
	}
}
