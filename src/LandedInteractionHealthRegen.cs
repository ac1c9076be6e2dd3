/*
 * Heals the pet over time while it is landed here. It registers HealthUpdate with the shared
 * Updater on landing and removes it on takeoff, on destroy, or when the pet is found landed
 * elsewhere. The handle's validity prevents registering twice.
 */
using UnityEngine;

public class LandedInteractionHealthRegen : LandedInteraction
{
    [SerializeField] protected float maxHealth;
    [SerializeField] protected float healthPerSec;

    private Updater.UpdateHandle updateHandle;
    private System.Action updateAction;

    protected void OnDestroy()
    {
        if (updateHandle.IsValid && Updater.instance!=null)
        {
            Updater.instance.RemoveUpdate(updateHandle);
            updateHandle.Invalidate();
        }
    }

    public override void OnPetLanded(LandedInteractionMessenger lim)
    {
        if (updateHandle.IsValid)
            return;
        if (updateAction == null)
            updateAction = this.HealthUpdate;
        updateHandle = Updater.instance.AddUpdate(updateAction);
    }
    public override void OnPetTakeoff(LandedInteractionMessenger lim)
    {
        if (!updateHandle.IsValid)
            return;
        Updater.instance.RemoveUpdate(updateHandle);
        updateHandle.Invalidate();
    }

    private void HealthUpdate()
    {
        if (FlyingPetBrain.pet.LandedAt == this.transform)
        {
            // For example, damageTaken 0.6 means health 0.4. With maxHealth 0.75 it heals
            // healthPerSec times the frame time, and from 0.75 up it stays registered but stops
            // healing.
            if (1f - FlyingPetBrain.pet.damageable.damageTaken < maxHealth)
                FlyingPetBrain.pet.damageable.HealDamage(healthPerSec * Time.deltaTime);
        }
        else
        {
            // The update removes itself from inside its own callback once the pet is no longer
            // here.
            Updater.instance.RemoveCurrentUpdate();
            updateHandle.Invalidate();
        }
    }
}
