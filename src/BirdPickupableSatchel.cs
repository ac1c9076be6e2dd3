/*
 * A bird-pickupable that swaps visuals when pecked: it shows one object, hides another and spawns
 * an effect. Taking the pooled instance from the pool reverses that swap, so reused satchels start
 * in their unpicked look. Its hint prefers the grab hint and falls back to the drop hint when grab
 * is disabled.
 */
using UnityEngine;

public class BirdPickupableSatchel : BirdPickupableObject
{
    [SerializeField] protected GameObject activateOnPickup;
    [SerializeField] protected GameObject deactivateOnPickup;
    [SerializeField] protected GetPooledPrefabBase onPickupEffect;

    protected override void Awake()
    {
        base.Awake();
        if (this.pooledPrefab)
            this.pooledPrefab.OnTakeFromPool += OnTakeFromPool;
    }

    public override void OnPeck(bool instant)
    {
        base.OnPeck(instant);
        if (activateOnPickup)
            activateOnPickup.SetActive(true);
        if (deactivateOnPickup)
        {
            // The effect spawns only if the hidden object is still visible, so a repeat peck does
            // not spawn it again.
            if (deactivateOnPickup && deactivateOnPickup.activeSelf && onPickupEffect != null)
                onPickupEffect.GetPooledPrefab();
            deactivateOnPickup.SetActive(false);
        }
    }
    public override void OnPeckHint(bool forced = false)
    {
        if (!FlyingPetBrain.pet.LandedOnHand)
        {
            if (HintManager.instance.IsEnabled(HintManager.Hints.BIRDITEMGRAB))
                HintManager.RequestHint(HintManager.Hints.BIRDITEMGRAB, forced);
            else
                HintManager.RequestHint(HintManager.Hints.BIRDITEMDROP, forced);
        }
    }

    private void OnTakeFromPool()
    {
        if (activateOnPickup)
            activateOnPickup.SetActive(false);
        if (deactivateOnPickup)
            deactivateOnPickup.SetActive(true);
    }
}
