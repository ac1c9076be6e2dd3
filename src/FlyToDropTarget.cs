/*
 * Aims the bird at a drop point above a linked target and leads it for the fall of the dropped
 * object. The nav position and the actual position are the same computed point, which depends on
 * the horizontal distance remembered from the previous call, the linked target's velocity provider
 * and the bird's own horizontal velocity. AdjustVelocityToHit applies the same fall-time
 * prediction to correct a released object's velocity.
 */
using UnityEngine;
using ExtensionMethods;

public class FlyToDropTarget : FlyToTarget
{
    [SerializeField]
    protected float dropApproachRange;
    [SerializeField]
    protected float maxThrowSpeed;
    [SerializeField]
    protected FlyToTarget linkedTarget;

    public FlyToTarget LinkedTarget
    {
        get
        {
            return linkedTarget;
        }
    }

    [SerializeField]
    public float MinDropHeight;
    /// <summary>
    /// Velocity source for lead prediction: it comes from the linked target if there is one,
    /// otherwise from this object, and is looked up again whenever the linked target changes.
    /// </summary>
    protected IVelocityProvider ivp;

    protected void Awake()
    {
        base.Awake();

        SetIVP();
    }

    void SetIVP()
    {
        if(linkedTarget)
        {
            ivp = linkedTarget.GetComponent<IVelocityProvider>();
        }
        else
        {
            ivp = GetComponent<IVelocityProvider>();
        }
    }

    public void SetLinkedTarget(FlyToTarget linkedTarget)
    {
        this.linkedTarget = linkedTarget;

        SetIVP();
    }

    public override Vector3 GetTargetNavPosition(Rigidbody body)
    {
        return GetActualTargetPosition(body);
    }

    public override Vector3 GetActualTargetPosition(Rigidbody body)
    {
        // Without a linked target this behaves as a plain point target, with no height and no
        // lead.
        if (linkedTarget == null)
        {
            return transform.position;
        }

        Vector3 target = linkedTarget.transform.position + linkedTarget.extraOffset;
        float targetHeight = Mathf.Max(MinDropHeight, linkedTarget.extraTargetHeight);

        // lastDistanceSq starts at 0, so the first call takes the near branches. Farther than
        // dropApproachRange, or while below the drop height, the aim point is lifted by
        // targetHeight; otherwise the bird holds its own altitude.
        if (lastDistanceSq > dropApproachRange * dropApproachRange)
        {
            target += targetHeight * Vector3.up;
        }
        else if (body.position.y < target.y + targetHeight)
        {
            target += targetHeight * Vector3.up;
        }
        else if (target.y + linkedTarget.extraTargetHeight > body.position.y)
        {
            target.y = body.position.y + reachTolerance / 2;
        }
        else
        {
            target.y = body.position.y;
        }

        Vector3 velocity = Vector3.zero;
        if (ivp != null)
        {
            velocity = ivp.Velocity;
        }

        // Fall time from the bird's height down to the linked target's height, using the velocity
        // provider's vertical speed.
        float time = GetTimeToTargetY(body.position, linkedTarget.transform.position, velocity.y);
        
        // Predict future velocity
        if (ivp != null && time > 0)
        {
            // Leads the aim point to where the linked target will be after that fall time.
            Vector3 ivpadjust = ivp.Velocity * time;
            target += ivpadjust;
        }

        if (time > 0)
        {
            // Subtracts the bird's horizontal travel over the fall time, since the dropped object
            // keeps that motion after release.
            Vector3 myadjust = body.velocity.Flatten(0) * time;
            target -= myadjust;
        }

        // Horizontal distance kept for choosing the height branch on the next call.
        lastDistanceSq = (target - body.position).Flatten(0).sqrMagnitude;

        return target;
    }

    /// <summary>
    /// Solves yDist = -yvel*t + g*t^2/2 for t, taking the positive root and yvel as positive
    /// upward. A start below the target counts as zero drop, and no positive root gives 0.
    /// </summary>
    private float GetTimeToTargetY(Vector3 objectPos, Vector3 targetPos, float yvel)
    {
        // Example: starting 4.9 m above with yvel 0 and gravity 9.81 gives a root of 9.8 and time1
        // of about 1.0 s; starting level with yvel 2 upward gives about 0.41 s, the time to rise
        // and fall back.
        float yDist = objectPos.y - targetPos.y;

        if (yDist < 0)
        {
            yDist = 0;
        }

        float gravity = Mathf.Abs(Physics.gravity.y); //assuming this is always a positive number
        float root = Mathf.Sqrt((yvel * yvel) + (2 * gravity * yDist));

        float time1 = (yvel + root) / (gravity);
        float time2 = (yvel - root) / (gravity);

        float time = 0;

        if (time2 > 0)
        {
            time = time2;
        }
        else if (time1 > 0)
        {
            time = time1;
        }

        return time;
    }

    private float lastDistanceSq;

    // Adjusts velocity to hit target, at target height for the velocity provider
    public Vector3 AdjustVelocityToHit(Vector3 dropObjectPosition, Vector3 currentVelocity)
    {
        float time = GetTimeToTargetY(dropObjectPosition, linkedTarget.transform.position, currentVelocity.y);
        // A fall time near zero leaves no time to correct, so the velocity is returned unchanged.
        if (time <= 0.00001f)
        {
            return currentVelocity;
        }

        Vector3 dropObjectVelocity = currentVelocity.Flatten(0); //our frame drop object velocity (ignoring y drop)
        Vector3 targetVelocity = Vector3.zero;
        if (ivp != null)
        {
            if (time > 0)
            {
                targetVelocity = ivp.Velocity.Flatten(0);
            }
        }

        
        // Horizontal miss after the fall: where the linked target will be, minus where the object
        // would land on its current horizontal velocity.
        Vector3 deltaPosition = ((targetVelocity * time) + linkedTarget.transform.position) - (dropObjectPosition + (dropObjectVelocity * time));
        deltaPosition = deltaPosition.Flatten(0);
        Vector3 springVelocity = deltaPosition / time;

        float springVelocityMag = springVelocity.magnitude;
        // Example: a 3 m miss with a 1 s fall asks for 3 m/s; with maxThrowSpeed 2 the correction
        // is cut to 2 m/s in the same direction before it is added.
        if (springVelocityMag > maxThrowSpeed)
        {
            springVelocity = springVelocity.normalized * maxThrowSpeed;
        }

        return springVelocity + currentVelocity;
    }
}
