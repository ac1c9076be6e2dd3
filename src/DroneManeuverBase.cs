/*
 * Flies a physics drone toward a goal point each fixed step by adding torque and force to its
 * Rigidbody. FixedUpdate first damps spin and levels the drone, then, when nearly upright and not
 * stunned, yaws it toward the facing goal. Both turns go through Reorient, and the yaw pass starts
 * from the angular velocity the leveling pass predicts. Movement goes through PhysicsTranslateTo,
 * which cancels gravity and caps acceleration. Obstacle checks are split across steps: four rays
 * are queued with DroneRaycastManager and read back on a following step, while Damageable stun
 * events switch the drone to a wait-then-hover mode.
 */
using ExtensionMethods;
using UnityEngine;

public class DroneManeuverBase : MonoBehaviour
{
    [SerializeField] protected float maxHorizontalAccelMag;
    [SerializeField] protected float maxUpwardAccelMag;
    [SerializeField] protected float maxAngularAccelMag;
    [SerializeField] protected float maxDesiredYawSpeed;
    [SerializeField] protected float maxYawAccel;
    [SerializeField] protected float minUprightYawAngle;
    [SerializeField] protected Rigidbody body;
    [SerializeField] protected float maxDesiredSpeed;
    [SerializeField] protected float maxDesiredAngSpeed;
    [SerializeField] protected float damping;

    [SerializeField] protected float maxStunnedAngularAccelMag;
    [SerializeField] protected float stunHoverHeight;
    [SerializeField] protected float stunCrashWait;
    [SerializeField] protected float stunCrashMaxSpeed;

    [SerializeField] protected float raycastAxisDistance;
    [SerializeField] protected LayerMask raycastLayers;

    private Damageable damageable;
    protected Vector3 facingGoal { get; private set; }
    protected Vector3 goal { get; private set; }
    /// <summary>
    /// When nonzero, the drone aims at a point this far from goal horizontally, on its own side of
    /// it (see CalcActualGoalPoint).
    /// </summary>
    protected float goalRadius { get; private set; }
    public Rigidbody Body { get { return body; } }

    /// <summary>
    /// Time since level load until which a stunned drone keeps falling before it hovers.
    /// </summary>
    private float stoppedAfterStunTime;
    /// <summary>
    /// An x of float.MaxValue marks that no hover point has been chosen yet; FixedUpdate fills it
    /// in the first time the stun wait has ended.
    /// </summary>
    private Vector3 stunHoverPos;
    public bool stoppedAfterStun { get { return Time.timeSinceLevelLoad < stoppedAfterStunTime; } }

    /// <summary>
    /// Index of the first of this drone's four queued rays in DroneRaycastManager, or -1 when none
    /// are pending.
    /// </summary>
    private int raycastJobIndex = -1;
    private bool RaycastsScheduled { get { return raycastJobIndex != -1; } }
    /// <summary>
    /// Keeps its value until a batch of results is read, so the drone keeps climbing until a clear
    /// batch comes back.
    /// </summary>
    private bool hasObstacle;

    /// <summary>
    /// Subscribes to the stun, defeat and end-of-stun events only when a Damageable sits on the
    /// same object.
    /// </summary>
    protected void Awake()
    {
        damageable = GetComponent<Damageable>();
        if (damageable)
        {
            damageable.OnStunned += Dam_OnStunned;
            damageable.OnDefeated += Dam_OnDefeated;
            damageable.OnEndStunned += Dam_OnEndStunned;
        }
    }

    /// <summary>
    /// Adds torque that turns the body from startingRotation toward desiredOrientation, then
    /// returns the angular velocity expected after this step. The remaining rotation is taken as
    /// angle and axis, flipped to the short way, and optionally reduced to its part about
    /// projectAxis. A target turn speed is derived from how long the remaining angle would take.
    /// The torque is the change from the estimated spin to that target, limited to maxAccel.
    /// </summary>
    private Vector3 Reorient(Quaternion desiredOrientation, Quaternion startingRotation, float maxAccel, float maxSpeed, Vector3 projectAxis, Vector3 estimatedAngVel, bool debugLines = false)
    {
        float angle;
        Vector3 axis;

        desiredOrientation.ToAngleAxis(out angle, out axis);

        if (projectAxis != Vector3.zero)
        {
            axis = Vector3.Dot(axis * angle, projectAxis) * projectAxis;
            angle = axis.magnitude;
            axis = axis / angle;
        }

        (desiredOrientation * Quaternion.Inverse(startingRotation)).ToAngleAxis(out angle, out axis);

        // ToAngleAxis gives 0 to 360 degrees; anything past 185 becomes the shorter opposite turn,
        // e.g. 300 becomes 60 about the negated axis.
        if (angle > 185f)
        {
            angle = 360f - angle;
            axis *= -1;
        }

        // With no rotation left the axis is undefined, so the current spin direction is used; it
        // is zero when the body is not turning.
        if (angle == 0)
            axis = body.angularVelocity.normalized;

        angle *= Mathf.Deg2Rad;

        // Keeps only the part of the turn about projectAxis. The sign of the dot product ends up
        // in the axis direction, while angle is its size.
        if (projectAxis != Vector3.zero)
        {
            if (angle == 0)
            {
                // With nothing to turn, projectAxis itself serves as a unit axis for the steps
                // below.
                axis = projectAxis;
            }
            else
            {
                axis = Vector3.Dot(axis * angle, projectAxis) * projectAxis;
                angle = axis.magnitude;
                axis = axis / angle;
            }
        }

        float estimatedMag = estimatedAngVel.magnitude;
        // Time to cover the remaining angle at the larger of the current spin and maxSpeed, e.g. 1
        // rad at maxSpeed 2 gives 0.5 s. Times maxAccel this yields a target speed that shrinks
        // near the target, so the turn slows instead of overshooting.
        float totalTime = angle / (estimatedMag > maxSpeed ? estimatedMag : maxSpeed);
        float nextMag = Mathf.Min(totalTime * maxAccel, maxSpeed);
        Vector3 angularVel = estimatedAngVel;
        if (projectAxis != Vector3.zero)
        {
            // The current spin is projected the same way so it is compared with the target on the
            // same axis.
            angularVel = Vector3.Dot(angularVel, projectAxis) * projectAxis;
        }

        (Quaternion.Inverse(Quaternion.AngleAxis(angularVel.magnitude, angularVel.normalized)) * Quaternion.AngleAxis(nextMag, axis)).ToAngleAxis(out angle, out axis);

        angle *= Mathf.Deg2Rad;

        if (projectAxis != Vector3.zero)
        {
            if (angle == 0)
            {
                axis = projectAxis;
            }
            else
            {
                axis = Vector3.Dot(axis * angle, projectAxis) * projectAxis;
                angle = axis.magnitude;
                axis = axis / angle;
            }
        }

        // Converts the per-step change into a rate, so that Acceleration applied over one fixed
        // step yields it.
        angle /= Time.fixedDeltaTime;

        // Limits the correction to maxAccel, so a large change is spread over several steps.
        angle = Mathf.Min(angle, maxAccel);

        if (angle != 0)
            body.AddTorque(axis * angle, ForceMode.Acceleration);

        // Predicted spin after this step's torque. FixedUpdate passes it to the yaw pass so the
        // two torques in one step are not both correcting the same spin.
        Vector3 angVel = estimatedAngVel + axis * angle * Time.fixedDeltaTime;
        return angVel;
    }

    /// <summary>
    /// Key is the impulse and Value the world point it is applied at, so an off-center hit also
    /// spins the drone.
    /// </summary>
    private void OnPetAttack(System.Collections.Generic.KeyValuePair<Vector3, Vector3> impulse)
    {
        body.AddForceAtPosition(impulse.Key, impulse.Value, ForceMode.Impulse);
    }

    /// <summary>
    /// With a radius, the target is the point on the horizontal circle around goal nearest the
    /// drone, at goal's height. For example, goal at origin, radius 3 and drone at (10, 5, 0) give
    /// (3, 0, 0). A drone directly above goal flattens to zero, which normalizes to zero and gives
    /// goal itself.
    /// </summary>
    private Vector3 CalcActualGoalPoint()
    {
        Vector3 actualGoal;
        if (goalRadius == 0)
        {
            actualGoal = goal;
        }
        else
        {
            actualGoal = goal + VectorUtility.Flatten(transform.position - goal).normalized * goalRadius;
        }

        return actualGoal;
    }

    /// <summary>
    /// Reads the four results queued by ScheduleRaycasts, and one hit is enough to count as an
    /// obstacle. Clearing raycastJobIndex lets a new set be queued.
    /// </summary>
    private void CheckRaycastResults()
    {
        if (!RaycastsScheduled)
        {
            return;
        }

        hasObstacle = false;
        for (int i = raycastJobIndex; i < raycastJobIndex + 4; i++)
        {
            if (DroneRaycastManager.instance.HasHit(i))
            {
                hasObstacle = true;
                break;
            }
        }
        raycastJobIndex = -1;
    }

    /// <summary>
    /// Casts four parallel rays toward the goal from points offset diagonally up or down and left
    /// or right of the drone, so the probe covers a box around it. The offsets use world left and
    /// right, not the drone's own.
    /// </summary>
    private void ScheduleRaycasts(Vector3 goalPoint)
    {
        if (RaycastsScheduled)
        {
            return;
        }

        Vector3 dirUpLeft = transform.position + raycastAxisDistance * (Vector3.up + Vector3.left);
        Vector3 dirDownLeft = transform.position + raycastAxisDistance * (Vector3.down + Vector3.left);
        Vector3 dirUpRight = transform.position + raycastAxisDistance * (Vector3.up + Vector3.right);
        Vector3 dirDownRight = transform.position + raycastAxisDistance * (Vector3.down + Vector3.right);

        Vector3 fwdDir = goalPoint - transform.position;
        float fwdDist = fwdDir.magnitude;

        // Within 1 unit of the goal no rays are cast and any obstacle is cleared, so the last
        // approach is never diverted.
        if (fwdDist < 1f)
        {
            raycastJobIndex = -1;
            hasObstacle = false;
            return;
        }
        fwdDir /= fwdDist;

        // Rays reach at most 8 units, so only nearby blockers trigger the climb.
        if (fwdDist > 8f)
            fwdDist = 8f;

        RaycastCommand cmd = new RaycastCommand(dirUpLeft, fwdDir, fwdDist, (int)raycastLayers);
        // Only the first index is stored, and CheckRaycastResults reads it and the next three; a
        // -1 from the manager leaves nothing scheduled.
        raycastJobIndex = DroneRaycastManager.AddRaycast(cmd);
        cmd.from = dirDownLeft;
        DroneRaycastManager.AddRaycast(cmd);
        cmd.from = dirUpRight;
        DroneRaycastManager.AddRaycast(cmd);
        cmd.from = dirDownRight;
        DroneRaycastManager.AddRaycast(cmd);
    }

    private void FixedUpdate()
    {
        // Leveling keeps the current heading with world up, so only roll and pitch are corrected;
        // pointing straight up or down falls back to world forward.
        Vector3 cross = VectorUtility.Flatten(transform.forward).normalized;
        Vector3 reorientVelocity = body.angularVelocity;
        if (cross == Vector3.zero)
            cross = Vector3.forward;

        Quaternion desiredOrientation = Quaternion.LookRotation(cross, Vector3.up);

        // Leveling runs unless the drone is stunned and still in its stun wait, since
        // stunHoverPos.x stays MaxValue until a hover point is chosen.
        if (!damageable.stunned || stunHoverPos.x != float.MaxValue)
        {
            reorientVelocity += body.angularVelocity * -damping * Time.fixedDeltaTime;
            // If one step of damping would reverse the spin (damping times fixedDeltaTime above 1,
            // e.g. 60 × 0.02 = 1.2), the spin is zeroed instead, so strong damping cannot make it
            // oscillate.
            if (damping != 0 && Vector3.Dot(reorientVelocity, body.angularVelocity) < 0)
            {
                body.angularVelocity = Vector3.zero;
                reorientVelocity = Vector3.zero;
            }
            else
                body.AddTorque(body.angularVelocity * -damping, ForceMode.Acceleration);
            reorientVelocity = Reorient(desiredOrientation, transform.rotation, damageable.stunned ? maxStunnedAngularAccelMag : maxAngularAccelMag, maxDesiredAngSpeed, Vector3.zero, reorientVelocity, true);
        }

        // Yaw is corrected only while within minUprightYawAngle of upright and not stunned.
        if (Vector3.Angle(transform.up, Vector3.up) < minUprightYawAngle && !damageable.stunned)
        {
            Vector3 towardsFacingGoal = (this.facingGoal - transform.position).Flatten().normalized;
            if (towardsFacingGoal == Vector3.zero)
                towardsFacingGoal = transform.forward;
            // A facing target more than 90° away is replaced by the drone's right or left,
            // whichever side it lies on, so one step never asks for more than a quarter turn.
            if (Vector3.Angle(towardsFacingGoal, transform.forward) > 90f)
            {
                if (Vector3.Dot(towardsFacingGoal, transform.right) > 0)
                    towardsFacingGoal = transform.right;
                else
                    towardsFacingGoal = -transform.right;
            }
            if (towardsFacingGoal == Vector3.zero)
                towardsFacingGoal = Vector3.forward;
            Quaternion facingRotation = Quaternion.LookRotation(towardsFacingGoal, Vector3.up);
            // Starts from the leveled heading and uses the leveling pass's predicted spin,
            // projected on world up so only yaw is added.
            Reorient(facingRotation, desiredOrientation, maxYawAccel, maxDesiredYawSpeed, Vector3.up, reorientVelocity);
        }

        if (!damageable.stunned)
        {
            CheckRaycastResults();

            Vector3 goalPoint = CalcActualGoalPoint();

            // While an obstacle is reported, the drone aims 10 units straight up instead of at the
            // goal.
            if (hasObstacle)
            {
                PhysicsTranslateTo(transform.position + Vector3.up * 10f);
            }
            else
            {
                PhysicsTranslateTo(goalPoint);
            }

            // Queued after moving, then run by the manager and read at the start of a following
            // step.
            ScheduleRaycasts(goalPoint);
        }
        else
        {
            // During the stun wait, each step above stunCrashMaxSpeed moves the end of the wait to
            // stunCrashWait seconds from now.
            if (Time.timeSinceLevelLoad < stoppedAfterStunTime)
            {
                if (body.velocity.sqrMagnitude > stunCrashMaxSpeed * stunCrashMaxSpeed)
                {
                    stoppedAfterStunTime = Time.timeSinceLevelLoad + stunCrashWait;
                }
            }
            else
            {
                // The hover point is chosen once, stunHoverHeight above where the body is when the
                // wait ends.
                if (stunHoverPos.x == float.MaxValue)
                    stunHoverPos = body.position + Vector3.up * stunHoverHeight;
                Vector3 actualHoverPos = stunHoverPos;
                // An upside-down drone aims 0.7 units higher.
                if (Vector3.Angle(transform.up, Vector3.up) > 90f)
                {
                    actualHoverPos.y += 0.7f;
                }
                PhysicsTranslateTo(actualHoverPos);
            }
        }
    }

    public void OnWhipPull()
    {
        // Restarts the stun wait and clears the hover point, so a pulled drone falls again before
        // choosing a new hover point. FixedUpdate reads these fields only while stunned.
        stoppedAfterStunTime = Time.timeSinceLevelLoad + 0.5f; //stun >= 1f
        stunHoverPos.x = float.MaxValue;
    }

    /// <summary>
    /// Picks a velocity toward the goal and slows it near the goal. It then applies the
    /// acceleration that would reach that velocity in one step, capped horizontally and vertically.
    /// </summary>
    private void PhysicsTranslateTo(Vector3 goal)
    {
        Vector3 diff = goal - transform.position;
        float dist = diff.magnitude;
        Vector3 desiredVelocity = dist > 0 ? (diff / dist) * maxDesiredSpeed : Vector3.zero;

        // Time to close the vertical gap at the desired vertical speed, e.g. a gap of 2 at speed 4
        // gives 0.5 s.
        float yTime = desiredVelocity.y != 0 ? diff.y / desiredVelocity.y : 0f;

        float yVel;
        // Rising speed is limited to yTime times maxUpwardAccelMag. Falling uses gravity, e.g. a
        // gap of −2 at −4 gives max(−4.9, −4) = −4 with gravity −9.81.
        if (diff.y > 0)
        {
            yVel = Mathf.Min(yTime * maxUpwardAccelMag, desiredVelocity.y);
        }
        else
        {
            yVel = Mathf.Max(yTime * Physics.gravity.y, desiredVelocity.y);
        }
        
        if (desiredVelocity.y != 0 && yVel != 0)
        {
            // The whole velocity is scaled by the vertical ratio, so it still points at the goal.
            float velRatio = yVel / desiredVelocity.y;
            desiredVelocity *= velRatio;
        }

        float desiredMag = desiredVelocity.magnitude;
        float desiredTime = desiredMag > 0 ? dist / desiredMag : 0;

        // Speed is also capped at time-to-goal times maxHorizontalAccelMag, so it drops near the
        // goal, e.g. 0.5 s left with 10 gives at most 5.
        float actualMag = Mathf.Min(desiredTime * maxHorizontalAccelMag, maxDesiredSpeed);
        if (actualMag < desiredMag)
        {
            desiredVelocity = desiredVelocity.normalized * actualMag;
        }

        // Acceleration that would reach the desired velocity in a single fixed step.
        Vector3 desiredAccel = (desiredVelocity - body.velocity) / Time.fixedDeltaTime;

        Vector3 horizAccel = desiredAccel.Flatten();
        float yAccel = desiredAccel.y;

        float horizMag = horizAccel.magnitude;
        if (horizMag > maxHorizontalAccelMag)
        {
            horizAccel = desiredAccel.normalized * maxHorizontalAccelMag;
        }

        yAccel = Mathf.Clamp(yAccel, -maxUpwardAccelMag, maxUpwardAccelMag);
        desiredAccel = horizAccel;
        desiredAccel.y = yAccel;

        // Subtracting Physics.gravity adds an upward acceleration equal to gravity's size, so a
        // zero desiredAccel holds the drone against gravity.
        body.AddForce(desiredAccel - Physics.gravity, ForceMode.Acceleration);
    }

    public virtual void SetFacingGoal(Vector3 newFacingGoal)
    {
        facingGoal = newFacingGoal;
    }

    /// <summary>
    /// Also faces the goal and clears any radius; call SetFacingGoal afterwards to face elsewhere.
    /// </summary>
    public virtual void SetGoal(Vector3 newGoal)
    {
        facingGoal = newGoal;
        goal = newGoal;
        goalRadius = 0;
    }

    public virtual void SetGoalWithRadius(Vector3 newGoal, float newGoalRadius)
    {
        facingGoal = newGoal;        
        goal = newGoal;
        goalRadius = newGoalRadius;
    }

    /// <summary>
    /// Measured in 3D against the radius-adjusted point, using squared lengths to avoid a square
    /// root.
    /// </summary>
    public bool ReachedGoal(float tolerance = 0.1f)
    {
        Vector3 actualGoal = CalcActualGoalPoint();
        return (transform.position - actualGoal).sqrMagnitude < tolerance * tolerance;
    }

    private void Dam_OnEndStunned(Damageable obj)
    {
    }

    /// <summary>
    /// Disabling the component stops FixedUpdate, so this script applies no more torque or force.
    /// </summary>
    private void Dam_OnDefeated(Damageable obj)
    {
        enabled = false;
    }

    /// <summary>
    /// Starts a 1 s stun wait and clears the hover point, so FixedUpdate picks a new one when the
    /// wait ends.
    /// </summary>
    private void Dam_OnStunned(Damageable obj)
    {
        stoppedAfterStunTime = Time.timeSinceLevelLoad + 1f;
        stunHoverPos.x = float.MaxValue;
    }
}
