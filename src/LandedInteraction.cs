/*
 * A do-nothing base for reactions to the pet landing on or leaving a spot.
 */
using UnityEngine;

public class LandedInteraction : MonoBehaviour
{
    public virtual void OnPetLanded(LandedInteractionMessenger lim) {}
    public virtual void OnPetTakeoff(LandedInteractionMessenger lim) {}
}
