/*
 * Sends a DroneManeuverBase through the patrol transforms in order, wrapping to the first after
 * the last. Each FixedUpdate advances once the drone is within goalRange of the current point.
 * After enabling, or after a stun ends, a raycast toward the point skips to the next point for as
 * long as the line is blocked.
 */
using UnityEngine;

public class DronePatrolPoints :MonoBehaviour
{
    [SerializeField] protected DroneManeuverBase maneuver;
    [SerializeField] protected Transform[] patrol;
    [SerializeField] protected float goalRange;

    protected int currentGoalIndex;

    private bool needsCheckTarget;

    protected void Awake()
    {
        currentGoalIndex = 0;
        Damageable dam = GetComponent<Damageable>();
        if (dam != null)
        {
            dam.OnEndStunned += Dam_OnEndStunned;
        }
    }

    protected void OnEnable()
    {
        needsCheckTarget = true;
        maneuver.SetGoal(patrol[currentGoalIndex].position);
    }

    protected void FixedUpdate()
    {
        if (needsCheckTarget)
        {
            CheckTarget();
        }
        if ((patrol[currentGoalIndex].position - transform.position).sqrMagnitude <= goalRange * goalRange)
        {
            NextGoal();
        }
    }

    protected void NextGoal()
    {
        currentGoalIndex = (currentGoalIndex + 1) % patrol.Length;
        maneuver.SetGoal(patrol[currentGoalIndex].position);
    }

    private void Dam_OnEndStunned(Damageable obj)
    {
        if (enabled)
        {
            CheckTarget();
        }
        else
        {
            needsCheckTarget = true;
        }
    }

    private void CheckTarget()
    {
        Vector3 dir = patrol[currentGoalIndex].position - transform.position;
        float dist = dir.magnitude;

        needsCheckTarget = false;
        // A collider anywhere on the line counts as blocking. needsCheckTarget stays set, so the
        // new point is tested on the next step.
        if (Physics.Raycast(transform.position, dir / dist, dist))
        {
            needsCheckTarget = true;
            NextGoal();
        }
    }
}
