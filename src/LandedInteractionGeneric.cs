/*
 * Exposes landing and takeoff as UnityEvents, so responses can be wired in the inspector without a
 * subclass.
 */
using UnityEngine;
using UnityEngine.Events;

public class LandedInteractionGeneric : LandedInteraction
{
    public UnityEvent OnLanded;
    public UnityEvent OnTakeoff;

    public override void OnPetLanded(LandedInteractionMessenger lim)
    {
        OnLanded?.Invoke();
    }
    public override void OnPetTakeoff(LandedInteractionMessenger lim)
    {
        OnTakeoff?.Invoke();
    }
}
