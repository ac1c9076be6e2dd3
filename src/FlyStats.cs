using UnityEngine;

public class FlyStats : MonoBehaviour
{
    [SerializeField]
    protected BuffableLocalTimers buffable;

    //percent of max speed where bird should always have max acceleration
    public float lowSpeedAccelPercent;

    [SerializeField]
    protected float maxSpeed;
    //1.02 * speed at lowSpeedAccelPercent


    //turn rate
    [SerializeField]
    protected float maxLowSpeedTurnRate;
    [SerializeField]
    protected float maxHighSpeedTurnRate;
    [SerializeField]
    protected float lowSpeedTurnMaxPercent;

    public float maxCruiseClimb;
    public float maxLowSpeedClimbRate;
    //height(in meters) that the bird can hold when cruising
    //vertical speed at low speed

    //acceleration curve
    [SerializeField]
    protected AnimationCurve accelCurve;
    //velocity at lowSpeedAccelPercent is maxlowloScruise
    //lower acceleration linearly increaseing with speed until it hits acceleration at lowSpeedAccelPercent

    //this is the speed that stops landed timer
    //should be equal to minSpeedFlyAngle
    public float landingSpeedPercent;

    public float recoveryDelay;

    public float animBankRange;
    public float animBankSpeed;

    public float circleLeashDistance;

    public float maxCruiseClimbAccel;
    public float maxLowSpeedClimbAccel;

    //This is used when physics based
    public float maxPhysicsAccel;
    public float minPhysicsAccel;
    public float minPhysicsAccelLanding;
    public float physicsDecelIntoClimbExtraUpAccel;
    public float minDesiredVerticalRate;
    public float physicsLandHoverRange;

    //This is used when the bird has to avoid static objects in an area
    public float obstacleCastVerticalOffset;
    public float obstacleCastRadius;
    public float obstacleCastTime;
    public float obstacleAvoidanceDistance;
    public float obstacleAscentAmount;
    public LayerMask obstacleLayers;
    public LayerMask triggerObstacleLayers;

    //height a bird starts to glide if its horizontal speed is inadequate for its altitude
    public float jumpSpeed;

    public float maxDiveSpeed;
    public float maxDiveCorrectionAccel;
    public float maxDiveRotationRate;

    public float minObstacleDist;


    public float vtolAngle;
    public float vtolRadius;
    public float vtolMaxHeight;


    //Speed at or faster than which the pet can fly at an agnle
    public float maxFullSpeedFlyAngle;
    //Speed when the pet can't fly at any angle
    public float minSpeedFlyAngle;
    //speed at or below which the pet can't land from cansellanding
    public float minLandingSpeed;

    //time before reach, when starting approach to landing
    public float beginLandingTimeToTarget;
    //time before reach, when stopping early and starting pitch up for a landing
    public float prelandAngle;
    //time before reach, when canceling landing
    public float cancelLandingTime;

    //There's no assurance the bird is within the minSpeedFlyAngle as initiaing the takeoff
    //Takeoff lasts at least this long to get away from things that cause the bird to land
    public float takeOffTime;

    //These parameters are about modifying idle/landed maneuvers (wobbling)
    //The bird throttles down vertical wobble/movements as it approaches its target point (so it doesn't wobble up through platforms it's standing on)
    public float WobbleChangeTime;
    public float MaxWobbleVerticalSpeed;
    public float MaxWobbleHorizontalSpeed;
    public float MaxWobbleHorizontal;
    public float MaxWobbleVertical;
    public float MinWobbleReduceDistance;
    public float MaxWobbleReduceDistance;

    // Bird boost when triggering attacks
    public float attackSpeedBoost;
    public float dropItemAttackPauseTime;

    public float maxClimbRateBelowSpeed
    {
        get {
            // Sits just above the low-speed acceleration threshold, e.g. maxSpeedBuffed 10 and
            // lowSpeedAccelPercent 0.3 give 10 * 0.3 * 1.02 = 3.06.
            return maxSpeedBuffed * lowSpeedAccelPercent * 1.02f;
        }
    }

    public float maxSpeedBuffed
    {
        get
        {
            // Every speed-derived value reads this, so speed buffs also scale climb rate, cruise
            // speed and turn rate.
            return buffable.Calculate(maxSpeed, BuffDefinition.BuffCategory.SPEED);
        }
    }

	/// <summary>
	/// Below lowSpeedAccelPercent the rate is the low-speed value, above lowSpeedTurnMaxPercent the
	/// high-speed value, and linear between. Example: thresholds 0.3 and 0.7 with input 0.5 sit
	/// halfway, giving the mean of both rates.
	/// </summary>
	public float GetMaxTurn(float currentSpeedAccelPercent)
	{
        float baseMax = maxLowSpeedTurnRate;

		if (currentSpeedAccelPercent > lowSpeedTurnMaxPercent)
		{
			baseMax = maxHighSpeedTurnRate;
		}
		else if (currentSpeedAccelPercent > lowSpeedAccelPercent)
		{
			// Divides by the gap between the thresholds, so lowSpeedTurnMaxPercent must exceed
			// lowSpeedAccelPercent or this branch yields a non-finite blend.
			baseMax = Mathf.Lerp(maxLowSpeedTurnRate, maxHighSpeedTurnRate, (currentSpeedAccelPercent - lowSpeedAccelPercent) / (lowSpeedTurnMaxPercent - lowSpeedAccelPercent));
		}

		// The turn rate is buffed by the speed category too, so speed buffs also sharpen turning.
		return buffable.Calculate(baseMax, BuffDefinition.BuffCategory.SPEED);
	}

    public float MinCruiseSpeed
    {
        get
        {
            // The curve maps a speed fraction to a fraction of max speed; the result scales with
            // speed buffs.
            return accelCurve.Evaluate(lowSpeedAccelPercent) * maxSpeedBuffed;
        }
    }
}
