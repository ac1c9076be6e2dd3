using DarkTonic.MasterAudio;
using UnityEngine;
using ExtensionMethods;

/// <summary>
/// Mine that immobilises the player once they come close inside its trigger, then kills them after
/// detonationTime.
/// </summary>
public class LandMine : MonoBehaviour
{
    #region Fields set in Inspector
    // Time between the mine being triggered and the explosion
    [SerializeField] protected float detonationTime;
    #endregion

    #region Sounds
    [SerializeField, MasterAudioProperty]
    protected string proximitySound;
    [SerializeField, MasterAudioProperty]
    protected string triggerSound;
    [SerializeField, MasterAudioProperty]
    protected string explosionSound;
    #endregion

    [SerializeField] protected PooledPrefab explosionParticlePrefab;
    
    PlaySoundResult proxSoundResult;
    PlaySoundResult trigSoundResult;

    // Set to true once the mine has been triggered, so it does not trigger again until the player leaves the area
    bool detonated;

    // Whether the player is within the trigger
    private bool inTrigger;

    // Whether the mine is counting down to its explosion
    private bool exploding;

    // Reference to the player's trigger collider
    private Collider playerTrigger;

    // Timer used for the detonation time
    private SimpleTimer detonationTimer;

    // Square distance used for explosion
    private const float explodeDistSq = 3.24f; //1.8*1.8

    // When player is within the trigger
    protected void OnTriggerEnter( Collider other )
    {
        // Only the first collider to enter is kept as the player while inside.
        if (!inTrigger)
        {
            playerTrigger = other;
            inTrigger = true;
            // Update, which runs the distance check and the countdown, only runs while enabled.
            this.enabled = true; // Enables Update
            OnEntered();
        }
    }

    protected void OnTriggerExit(Collider other)
    {
        if ( inTrigger)
        {
            inTrigger = false;
            OnLeft();
        }
    }

    /// <summary>
    /// Called once when player enters Trigger
    /// </summary>
    protected void OnEntered()
    {
        // Starts the lowest sound level
        if (proxSoundResult == null)
        {
            proxSoundResult = MasterAudio.PlaySound3DAtVector3(proximitySound, transform.position);
        }
    }

    /// <summary>
    /// Called once when player exits Trigger, before exploding
    /// </summary>
    protected void OnLeft()
    {
        // Clearing detonated here is what lets the mine arm again on the next entry.
        inTrigger = false;

        // A countdown already running still finishes after the player walks out; Update then lifts
        // the immobilisation.
        if (!exploding)
        {
            this.enabled = false; // Disables Update

            StopSounds();

            // Removes the player immobilized state
            PlayerTeleport.RemoveImmobilizingObject( this );
        }

        // Allows this sound to be played again for future triggers
        detonated = false;
    }

    /// <summary>
    /// Stops all of the sounds playing from the detonator, used when the
    /// sounds need to stop abruptly, like deactivation or onleft before explode
    /// </summary>
    private void StopSounds()
    {
        // Stops sounds from playing
        if ( proxSoundResult != null && proxSoundResult.ActingVariation != null )
        {
            proxSoundResult.ActingVariation.Stop();
        }

        if ( trigSoundResult != null && trigSoundResult.ActingVariation != null )
        {
            trigSoundResult.ActingVariation.Stop();
        }

        // Resets the sounds to null after they are stopped prematurely
        proxSoundResult = null;
        trigSoundResult = null;
    }

    /// <summary>
    /// Allows the detonator to be deactivated
    /// </summary>
    public void Deactivate()
    {
        // Disabling the object stops Update, so an armed countdown never reaches the explosion.
        gameObject.SetActive( false );

        if ( inTrigger || exploding )
        {
            // Immediately stops trigger sounds if going off
            StopSounds();

            // Removes the player immobilized state
            PlayerTeleport.RemoveImmobilizingObject( this );
        }
    }

    protected void Update()
    {
        // Countdown to explosion 
        if ( exploding )
        {
            
            if ( detonationTimer.finished )
            {
                // BOOM
                PooledPrefab explosionParticleInstance = PrefabPools.instance.GetInstance( explosionParticlePrefab, transform.root, true, false );
                if ( explosionParticleInstance != null )
                {
                    explosionParticleInstance.transform.SetPositionAndRotation( transform.position, transform.rotation );
                }

                MasterAudio.PlaySound3DAtVector3AndForget( explosionSound, transform.position );
                StopSounds();
                exploding = false;
                
                // Kills the player however far they are when the timer ends.
                PlayerDamageable.instance.KillPlayer( 0.75f );

                // Check that the player is not inside of the trigger collider anymore
                if ( !inTrigger )
                {
                    // Removes the player immobilized state
                    PlayerTeleport.RemoveImmobilizingObject( this );
                    detonated = false;
                }
            }
        }
        // Checks distance from player
        else if ( ( playerTrigger.transform.position - transform.position ).Flatten( 0f ).sqrMagnitude < explodeDistSq && !detonated )
        {
            exploding = true;
            detonationTimer.Set( detonationTime );

            // Immobilizes the player
            PlayerTeleport.AddImmobilizingObject( this );

            if (trigSoundResult == null)
            {
                trigSoundResult = MasterAudio.PlaySound3DAtVector3(triggerSound, transform.position);
            }

            // Stops prox sound. Extra checks because this is the only place where player-exit-trigger sounds are stopped
            // following the player-enter-trigger sounds.
            if (proxSoundResult != null && proxSoundResult.ActingVariation != null)
            {
                proxSoundResult.ActingVariation.Stop();
            } 
            proxSoundResult = null;

            detonated = true;
        }
    }
} // LandMine
