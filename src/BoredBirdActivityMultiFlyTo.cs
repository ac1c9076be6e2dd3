/*
 * Sends the pet to whichever configured target is nearest the main camera, or nearest the pet
 * itself when there is no main camera.
 */
using UnityEngine;

public class BoredBirdActivityMultiFlyTo : BoredBirdActivityBase
{
	[SerializeField]
	protected FlyToTarget[] targets;

	[SerializeField]
	protected bool silent = true;

	public override void DoActivity()
	{
		Vector3 position = ((!(Camera.main != null)) ? FlyingPetBrain.pet.transform.position : Camera.main.transform.position);
		// targets must hold at least one entry. Because the comparison is strict, the earlier
		// index wins on equal distances.
		float closestSqrDistance = (targets[0].transform.position - position).sqrMagnitude;
		int closestIndex = 0;
		for (int i = 1; i < targets.Length; i++)
		{
			float sqrMagnitude = (targets[i].transform.position - position).sqrMagnitude;
			if (sqrMagnitude < closestSqrDistance)
			{
				closestSqrDistance = sqrMagnitude;
				closestIndex = i;
			}
		}
		FlyingPetBrain.pet.RequestFlyToTarget(targets[closestIndex], silent);
	}
}
