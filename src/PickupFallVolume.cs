/*
 * A trigger volume that passes placeTarget to the OnFallVolume of any entering
 * PlayerPickupableObject.
 */
using UnityEngine;

public class PickupFallVolume : MonoBehaviour
{
	[SerializeField]
	protected Transform placeTarget;

	protected void OnTriggerEnter(Collider other)
	{
		PlayerPickupableObject playerPickupableObject = other.GetComponent<PlayerPickupableObject>();
		if (playerPickupableObject != null)
		{
			playerPickupableObject.OnFallVolume(placeTarget);
		}
	}
}
