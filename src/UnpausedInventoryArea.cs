/*
 * Each collider entering this trigger turns inventory pause mode off, and each one leaving turns
 * it back on.
 */
using UnityEngine;

public class UnpausedInventoryArea : MonoBehaviour
{
	protected void OnTriggerEnter(Collider coll)
	{
		PlayerInventoryUI.instance.SetPauseMode(false);
	}

	protected void OnTriggerExit(Collider coll)
	{
		PlayerInventoryUI.instance.SetPauseMode(true);
	}
}
