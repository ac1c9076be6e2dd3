/*
 * Plays an animation trigger on the pet after it lands. It enables itself so Update polls until
 * the pet faces its default angle within one degree, then fires the trigger once and disables
 * itself. A positive duration then blocks fixed turning for that long. DoAnimation replays this
 * while the pet is still landed here, and ignoreLanding skips the automatic run.
 */
using UnityEngine;

public class LandedInteractionAnimate : LandedInteraction
{
    [SerializeField] protected string animTrigger;
    [SerializeField] protected float duration;
    [SerializeField] protected bool ignoreLanding;

    protected void Awake()
    {
        // It starts disabled so Update cannot fire the trigger before a landing or a DoAnimation
        // call.
        this.enabled = false;
    }

    public override void OnPetLanded(LandedInteractionMessenger lim)
    {
        if (!this.ignoreLanding)
        {
            FlyingPetBrain.pet.landedBehaviour.ForceQuickTurnToDefault();
            this.enabled = true;
        }
    }
    public override void OnPetTakeoff(LandedInteractionMessenger lim)
    {
        this.enabled = false;
    }

    public void DoAnimation()
    {
        if (FlyingPetBrain.pet.LandedAt == this.transform)
        {
            FlyingPetBrain.pet.landedBehaviour.ForceQuickTurnToDefault();
            this.enabled = true;
        }
    }
    public void SetIgnoreLanding(bool ignore)
    {
        this.ignoreLanding = ignore;
    }

    protected void Update()
    {
        // For example, an angle of -0.5 fires now, while 2 waits for later frames as the forced
        // quick turn continues.
        if (Mathf.Abs(FlyingPetBrain.pet.landedBehaviour.CalculateDefaultAngle()) < 1f)
        {
            this.enabled = false;
            FlyingPetBrain.pet.Anim.SetTrigger(this.animTrigger);
            if (this.duration > 0f)
                FlyingPetBrain.pet.landedBehaviour.BlockFixedTurn(this.duration);
        }
    }
}
