/*
 * Counts the wolves in a group. When the last one is defeated, it hides a linked object, plays one
 * music transition and schedules another, and schedules a respawn if respawnTime is positive. The
 * respawn reactivates the object and respawns every direct child wolf.
 */
using UnityEngine;

public class SandWolfGroup : MonoBehaviour, TimerManager.ITimerAction
{
    [SerializeField] protected MusicTransition defeatAllTransition;
    [SerializeField] protected MusicTransition afterDefeatTransition;
    [SerializeField] protected float afterDefeatTransitionWaitTime;
    [SerializeField] protected GameObject deactivateOnDefeatAll;
    [SerializeField] protected float respawnTime;
    [SerializeField] protected float respawnRange;

    private int wolfCount;

    public void AddWolf()
    {
        ++wolfCount;
    }

    public void DefeatWolf()
    {
        --wolfCount;

        // Fires only on the step from one to zero, so each wolf must call AddWolf before any
        // defeats.
        if ( wolfCount == 0 )
        {
            if ( respawnTime > 0 )
            {
                TimerManager.AddTimer( respawnTime, this, this );
            }

            if ( deactivateOnDefeatAll != null )
            {
                deactivateOnDefeatAll.SetActive( false );
            }

            if ( defeatAllTransition != null )
            {
                defeatAllTransition.DoTransition();
            }

            if ( afterDefeatTransition != null )
            {
                TimerManager.AddTimer( afterDefeatTransitionWaitTime, afterDefeatTransition, afterDefeatTransition );
            }
        }
    }

    void TimerManager.ITimerAction.OnTimer()
    {
        if ( respawnRange > 0 )
        {
            // Squared comparison: with range 10, any camera distance under 10 (squared 100) delays
            // the respawn by another respawnTime and checks again.
            if ( ( VRModeManager.instance.ActiveConfig.camera.transform.position - transform.position ).sqrMagnitude
                < respawnRange * respawnRange )
            {
                TimerManager.AddTimer( respawnTime, this, this );
                return;
            }
        }

        deactivateOnDefeatAll.SetActive( true );

        for ( int ii = 0; ii < transform.childCount; ++ii )
        {
            Transform child = transform.GetChild(ii);
            GroundEnemyWolf wolf = child.GetComponent<GroundEnemyWolf>();

            if ( wolf != null )
            {
                wolf.RespawnWolf();
            }
        }
    }
} // SandWolfGroup
