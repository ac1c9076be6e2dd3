/*
 * A timed dig. Landing starts the pet's dig, schedules FinishDig after digTime scaled by the pet's
 * dig speed, and plays a looping effect. Taking off before the timer ends cancels it and winds the
 * loop effect down, while taking off afterwards calls OnFinishedDigTakeoff for subclasses.
 * FinishDig sets finishedDig, may send the pet circling away, and spawns a completion effect.
 */
using System;
using UnityEngine;

public class LandedInteractionDigBase : LandedInteraction
{
    [SerializeField] protected float digTime;
    [SerializeField] protected bool autoLeave;
    [SerializeField] protected PooledPrefab digLoopEffectPrefab;
    [SerializeField] protected PooledPrefab digCompleteEffectPrefab;

    private System.Action FinishDigAction;
    private PooledPrefab digLoopEffect;

    protected bool finishedDig { get; private set; }

    public override void OnPetLanded(LandedInteractionMessenger lim)
    {
        FlyingPetBrain.pet.StartDig();
        this.finishedDig = false;
        // The delegate is cached once so that RemoveTimer on takeoff gets the same instance that
        // was scheduled.
        if (FinishDigAction == null)
            FinishDigAction = this.FinishDig;

        float time = this.digTime;
        // For example, digTime 4 with DigSpeed 2 gives 2 seconds, while a zero or negative speed
        // leaves 4.
        if (FlyingPetBrain.pet.DigSpeed > 0f)
            time /= FlyingPetBrain.pet.DigSpeed;
        TimerManager.AddTimer(time, FinishDigAction, this);

        if (this.digLoopEffectPrefab != null)
        {
            // The existing loop effect is reused and restarted unless it has already gone back to
            // the pool.
            if (this.digLoopEffect == null || this.digLoopEffect.IsInPool)
                this.digLoopEffect = PrefabPools.instance.GetInstance(this.digLoopEffectPrefab, this.transform, true, false);
            else
                this.digLoopEffect.GetComponent<ParticleSystem>().Play();
            // The return timer covers the dig plus the effect's lifetime, so the particles can
            // fade after the dig ends.
            this.digLoopEffect.SetReturnTimer(time + this.digLoopEffect.lifetime);
        }
    }
    public override void OnPetTakeoff(LandedInteractionMessenger lim)
    {
        if (finishedDig)
        {
            OnFinishedDigTakeoff();
        }
        else
        {
            if (this.digLoopEffect != null)
            {
                this.digLoopEffect.GetComponent<ParticleSystem>().Stop();
                // The particles stop emitting and the effect returns once its lifetime has passed,
                // so visible particles are not cut off.
                this.digLoopEffect.SetReturnTimer(this.digLoopEffect.lifetime);
            }
            TimerManager.RemoveTimer(FinishDigAction);
        }
    }

    protected virtual void OnFinishedDigTakeoff()
    {}

    protected virtual void FinishDig()
    {
        this.finishedDig = true;
        if (this.autoLeave)
            FlyingPetBrain.pet.RequestCircleOver(this.transform.position, false);
        if (this.digCompleteEffectPrefab != null)
        {
            PooledPrefab newParticle = PrefabPools.instance.GetInstance(this.digCompleteEffectPrefab, this.transform, true, false);
        }
    }
}
