/*
 * Fires the set Animator trigger when any collider enters or leaves this trigger volume; an empty
 * trigger name skips that event.
 */
using UnityEngine;

public class TriggerSetAnimTriggers : MonoBehaviour
{
	[SerializeField]
	protected Animator anim;

	[SerializeField]
	protected string enterTrigger;

	[SerializeField]
	protected string exitTrigger;

	protected void OnTriggerEnter(Collider other)
	{
		if (!string.IsNullOrEmpty(enterTrigger))
		{
			anim.SetTrigger(enterTrigger);
		}
	}

	protected void OnTriggerExit(Collider other)
	{
		if (!string.IsNullOrEmpty(exitTrigger))
		{
			anim.SetTrigger(exitTrigger);
		}
	}
}
