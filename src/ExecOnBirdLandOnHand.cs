/*
 * Calls Execute every frame while the pet is landed on the hand.
 */
using UnityEngine;

public class ExecOnBirdLandOnHand : GenericExecDispatcher
{
	protected void Update()
	{
		if ( FlyingPetBrain.pet.LandedOnHand )
		{
			Execute();
		}
	}
}
