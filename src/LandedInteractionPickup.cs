/*
 * Makes the pet pick up this object on landing. On takeoff it removes itself from the messenger
 * once the pet holds the object, or, with force set, completes the pickup first.
 */
using UnityEngine;

public class LandedInteractionPickup : LandedInteraction
{
    [SerializeField] protected bool force;

    public override void OnPetLanded(LandedInteractionMessenger lim)
    {
        FlyingPetBrain.pet.Pickup(this.GetComponent<BirdPickupableObject>());
    }
    public override void OnPetTakeoff(LandedInteractionMessenger lim)
    {
        // Removing here does not disturb the takeoff loop, which iterates over a copy of the list.
        if (FlyingPetBrain.pet.IsHolding(this.GetComponent<BirdPickupableObject>()))
            lim.RemoveInteraction(this);
        else if (this.force)
        {
            FlyingPetBrain.pet.FinishPickup(this.GetComponent<BirdPickupableObject>(), true);
            lim.RemoveInteraction(this);
        }
    }
}
