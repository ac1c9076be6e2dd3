/*
 * Turns every object in objs on when a collider enters the trigger and off when one leaves.
 */
using UnityEngine;

public class BasicActivationTrigger : MonoBehaviour
{
	protected void OnTriggerEnter(Collider other)
	{
		for (int i = 0; i < this.objs.Length; i++)
		{
			this.objs[i].SetActive(true);
		}
	}

	protected void OnTriggerExit(Collider other)
	{
		for (int i = 0; i < this.objs.Length; i++)
		{
			this.objs[i].SetActive(false);
		}
	}

	[SerializeField]
	protected GameObject[] objs;
}
