/// <summary>
/// Fly-to target used for the bird's attack, with dive and range tuning.
/// </summary>
public class PetAttackFlyTo : FlyToTarget
{
    #region Variables

    // The flying angle at which the bird will switch from flying horizontally to Diving to Dive attack
    public float minDiveAngle;

    // If the bird will abort a dive action along its current trajectory based on flying angle
    public float abortDiveAngle;

    // How far away the bird must be to attempt to sharply lift up to a dive attack trajectory
    public float minDiveDist;

    // How close the bird must physically be to hit enemy, correlated with attack animation settings
    public float hitDist;

    // Within this distance, bird will always attack directly instead of swooping in from above
    public float alwaysDirectRange;

    // References
    public PetAttackTarget attackTarget;

    // How close to the target the bird can be when it tries plays the attack animation
    public float attackAnimDist;

    #endregion

    public float extraDefeatedCircleHeight
        ;

    /// <summary>
    /// After the target is defeated, the bird circles above it, raised by
    /// extraDefeatedCircleHeight.
    /// </summary>
    protected void OnDefeated()
    {
        circle = true;
        extraTargetHeight = extraDefeatedCircleHeight;
    }
} // PetAttackFlyTo
