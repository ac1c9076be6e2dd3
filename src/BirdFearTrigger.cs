/*
 * Sends the pet to a fixed fly target whenever a collider carrying FlyingPetBrain enters this
 * trigger.
 */
using UnityEngine;

public class BirdFearTrigger : MonoBehaviour
{
	[SerializeField]
	protected FlyToTarget fearFlyTarget;

	protected void OnTriggerEnter( Collider other )
	{
		if ( other.GetComponent<FlyingPetBrain>() )
		{
			FlyingPetBrain.pet.RequestFlyToTarget( fearFlyTarget, false );
		}
	}
}
