/*
 * A whistle target that sends the pet to a fly-to point when blown. If it is cleared while the pet
 * is still heading to that point, it redirects the pet to circle over the point instead.
 */
using UnityEngine;
using DG.Tweening;
using Valve.VR;

public class WhistleTargetFlyTo : WhistleTargetBase
{
    public FlyToTarget flyTo;

    public override void OnWhistleBlow()
    {
        base.OnWhistleBlow();

        if(flyTo != null)
        {
            // A whistle request marks an item target as not requested in hand.
            if (flyTo is FlyToTargetItem)
            {
                (flyTo as FlyToTargetItem).requestedInHand = false;
            }
        }

        FlyingPetBrain.pet.RequestFlyToTarget(flyTo);
    }

    protected override void ClearTarget()
    {
        if (currentWhistleTarget == this && FlyingPetBrain.pet != null && FlyingPetBrain.pet.flyTo.target == flyTo)
        {
            FlyingPetBrain.pet.RequestCircleOver(flyTo.transform.position);
            currentWhistleTarget = null;
        }
        
        base.ClearTarget();
    }
}
