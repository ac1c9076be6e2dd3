using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives the landing and takeoff messages and forwards them, in list order, to each non-null
/// interaction.
/// </summary>
public class LandedInteractionMessenger : MonoBehaviour
{
    public List<LandedInteraction> interactions;

    protected void OnPetLandedMessage()
    {
        for (int i = 0; i < this.interactions.Count; i++)
        {
            if (this.interactions[i] != null)
                this.interactions[i].OnPetLanded(this);
        }
    }
    protected void OnPetTakeoffMessage()
    {
        List<LandedInteraction> current = new List<LandedInteraction>(this.interactions);
        for (int i = 0; i < current.Count; i++)
        {
            if (current[i] != null)
                current[i].OnPetTakeoff(this);
        }
    }

    /// <summary>
    /// Called by interactions during the loops above, which shifts later entries. During landing,
    /// the entry right after a removed one is skipped for that message.
    /// </summary>
    public void RemoveInteraction(LandedInteraction interaction)
    {
        this.interactions.Remove(interaction);
    }
}
