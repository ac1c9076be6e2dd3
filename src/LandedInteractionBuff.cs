/*
 * Applies a set of buffs to the pet while it is landed here and removes the same buffs on takeoff.
 * The activeBuffs flag turns repeat landings or takeoffs into no-ops, so buffs are never added or
 * removed twice.
 */
using UnityEngine;

public class LandedInteractionBuff : LandedInteraction
{
    [SerializeField, Tooltip("Time is ignored")] private CompleteBuffDefinition[] buffs;

    private bool activeBuffs;

    public override void OnPetLanded(LandedInteractionMessenger lim)
    {
        if (activeBuffs)
            return;
        this.activeBuffs = true;
        for (int i = 0; i < this.buffs.Length; i++)
            FlyingPetBrain.pet.buffable.AddBuff(this.buffs[i].category, this.buffs[i].definition);
    }
    public override void OnPetTakeoff(LandedInteractionMessenger lim)
    {
        if (!this.activeBuffs)
            return;
        this.activeBuffs = false;
        for (int i = 0; i < this.buffs.Length; i++)
            FlyingPetBrain.pet.buffable.RemoveBuff(this.buffs[i].category, this.buffs[i].definition);
    }
}
