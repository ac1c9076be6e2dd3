using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tuning values for the wolf enemy, shared as an asset so every wolf using it reads the same
/// numbers. The properties only read the serialized fields; nothing here checks that min values are
/// below their max partners.
/// </summary>
[CreateAssetMenu( menuName = "Enemy/Wolf Stats" )]
public class GroundEnemyWolfStats : ScriptableObject
{
    /// <summary>
    /// Distance within which the wolf picks up a target.
    /// </summary>
    [ SerializeField ] protected float acquireTargetRange;

    public float AcquireTargetRange
    {
        get
        {
            return acquireTargetRange;
        }
    }

    // -- Attacking --

    // Range at which the wolf will automatically attack
    [ SerializeField ] protected float pounceRange;

    public float PounceRange
    {
        get
        {
            return pounceRange;
        }
    }

    // Whether the wolf will pounce when attacking (only has an effect if spider is within pouncing range)
    [ SerializeField ] protected bool attackWithPounce;

    public bool AttackWithPounce
    {
        get
        {
            return attackWithPounce;
        }
    }

    // Range at which the wolf will do a ground attack (only has an effect if taking player still does damage)
    [ SerializeField ] protected float groundAttackRange;

    public float GroundAttackRange
    {
        get
        {
            return groundAttackRange;
        }
    }

    // Length, in seconds, of clip between the very beginning and when the wolf can launch into the pounce
    // (first try, at least)
    [ SerializeField ] protected float groundAttackDuration;

    /// <summary>
    /// Seconds, measured from the start of the ground attack clip.
    /// </summary>
    public float GroundAttackDuration {
        get {
            return groundAttackDuration;
        }
    }

    // List of times for spider check whether it's in range of the player to hurt them after a ground attack
    [ SerializeField ] public float[] groundEnemyAttackCheckTimes;

    // Range in which the wolf is considered to have hit the player with their ground attack
    [ SerializeField ] protected float groundEnemyAttackCheckRadius;

    public float GroundEnemyAttackCheckRadius {
        get {
            return groundEnemyAttackCheckRadius;
        }
    }

    /// <summary>
    /// Smallest gap between two bird attacks on this wolf, in seconds.
    /// </summary>
    [ SerializeField ] protected float minBirdAttackInterval;
    public float MinBirdAttackInterval {
        get {
            return minBirdAttackInterval;
        }
    }

    // Length in seconds of the burrow entry animation
    [ SerializeField ] protected float burrowEntryTime;

    public float BurrowEntryTime
    {
        get {
            return burrowEntryTime;
        }
    }

    // Length in seconds of the burrow exit animation
    [ SerializeField ] protected float burrowExitTime;

    public float BurrowExitTime
    {
        get {
            return burrowExitTime;
        }
    }

    // Minimum time the wolf spends roaming underground
    [ SerializeField ] protected float burrowMinRoamDuration;

    /// <summary>
    /// The min and max roam durations and distances below form ranges, so the min should not exceed
    /// the max.
    /// </summary>
    public float BurrowMinRoamDuration
    {
        get {
            return burrowMinRoamDuration;
        }
    }


    // Maximum time the wolf spends roaming underground
    [ SerializeField ] protected float burrowMaxRoamDuration;

    public float BurrowMaxRoamDuration
    {
        get {
            return burrowMaxRoamDuration;
        }
    }

    // Minimum distance the wolf travels underground when roaming
    [ SerializeField ] protected float burrowMinRoamDist;

    public float BurrowMinRoamDist
    {
        get {
            return burrowMinRoamDist;
        }
    }

    // Maximum distance the wolf travels underground when roaming
    [ SerializeField ] protected float burrowMaxRoamDist;
    
    public float BurrowMaxRoamDist
    {
        get {
            return burrowMaxRoamDist;
        }
    }


    // Average speed the wolf moves at while burrowed
    [ SerializeField ] protected float burrowSpeed;

    public float BurrowSpeed
    {
        get {
            return burrowSpeed;
        }
    }


    // Maximum time the wolf will spend approaching the player
    [ SerializeField ] protected float burrowApproachMaxTime;

    public float BurrowApproachMaxTime
    {
        get {
            return burrowApproachMaxTime;
        }
    }

    // Minimum distance wolf will aim to approach player to
    [ SerializeField ] protected float burrowApproachMinDist;

    public float BurrowApproachMinDist
    {
        get {
            return burrowApproachMinDist;
        }
    }

    // Maximum distance wolf will aim to approach player to
    [ SerializeField ] protected float burrowApproachMaxDist;

    public float BurrowApproachMaxDist
    {
        get {
            return burrowApproachMaxDist;
        }
    }



    // Horizontal distance the wolf dodges
    [ SerializeField ] protected float dodgeDistance;

    public float DodgeDistance
    {
        get {
            return dodgeDistance;
        }
    }

    // Speed the wolf dodges at initially
    [ SerializeField ] protected float dodgeSpeed;

    public float DodgeSpeed
    {
        get {
            return dodgeSpeed;
        }
    }

    // Horizontal distance the wolf "dodges back" 
    [ SerializeField ] protected float dodgeBackDistance;

    public float DodgeBackDistance
    {
        get {
            return dodgeBackDistance;
        }
    }

    // Speed the wolf "dodges back" at initially
    [ SerializeField ] protected float dodgeBackSpeed;

    public float DodgeBackSpeed
    {
        get {
            return dodgeBackSpeed;
        }
    }


    // Time during the dodge animation that the wolf becomes invulnerable
    [ SerializeField ] protected float dodgeIFrameStartTime;

    /// <summary>
    /// Seconds into the dodge animation; invulnerability then lasts DodgeIFrameDuration, so start
    /// 0.2 and duration 0.3 covers 0.2 to 0.5.
    /// </summary>
    public float DodgeIFrameStartTime
    {
        get {
            return dodgeIFrameStartTime;
        }
    }

    // Duration of the wolf's dodge invulnerability
    [ SerializeField ] protected float dodgeIFrameDuration;

    public float DodgeIFrameDuration
    {
        get {
            return dodgeIFrameDuration;
        }
    }
} // GroundEnemyWolfStats
