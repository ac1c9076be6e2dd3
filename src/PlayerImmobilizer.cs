/*
 * Wraps PlayerTeleport's immobilizer registration with a flag, so this object registers at most
 * once, by either the normal or the full variant. It unregisters at most once, including when
 * destroyed.
 */
using UnityEngine;

public class PlayerImmobilizer : MonoBehaviour
{
    private bool immobilizing;

    /// <summary>
    /// Keeps a destroyed object from leaving the player immobilized.
    /// </summary>
    protected void OnDestroy()
    {
        if (immobilizing)
        {
            PlayerTeleport.RemoveImmobilizingObject(this);
            immobilizing = false;
        }
    }

    // Normal immobilize function
    public void ImmobilizePlayer(bool useCage = false)
    {
        if ( !immobilizing )
        {
            PlayerTeleport.AddImmobilizingObject( this, useCage );
            immobilizing = true;
        }
    }

    // Full immobilize - player CANNOT leave area
    public void FullyImmobilizePlayer()
    {
        if ( !immobilizing )
        {
            PlayerTeleport.AddFullyImmobilizingObject( this);
            immobilizing = true;
        }
    }

    public void RemoveImmobilization()
    {
        if ( immobilizing )
        {
            immobilizing = false;
            PlayerTeleport.RemoveImmobilizingObject( this );
        }
    }
} // PlayerImmobilizer
