using UnityEngine;

// This is for more complicated behaviors (ex. high speed divebomb into low altitude fly to)

public abstract class FlyManeuversBase : MonoBehaviour {	
	//state we don't attempt to be able to take off from.
	protected bool landed = false;
	/// <summary>
	/// Left null here and assigned elsewhere, such as in the inspector.
	/// </summary>
	public Animator anim = null;

    public bool isLanded
    {
        get
        {
            return landed;
        }
    }

    public string currentManeuverName;

    //For the FlyManeuverPhysics, these all mean really the same thing/can both be true
    public abstract bool IsPreTakeoff { get; }
    public abstract bool TakingOff { get; }
    //For the FlyManeuversCurve, theya re different
    public abstract bool flying { get; }

	/// <summary>
	/// When noCheat is true the maneuver must reach the target by flying rather than taking any
	/// shortcut the implementation allows.
	/// </summary>
	public abstract void ManeuverTo(FlyToTarget target, bool noCheat = false);
    public abstract void ManeuverTo(FlyToTarget target, Vector3 velocity, bool noCheat = false);
    public abstract void ForceLanding(FlyToTarget target);
    public abstract void SetHandLaunch(Vector3 handLaunch);
    public abstract void Fall();
    /// <summary>
    /// Called whenever FlyTo switches its active FlyStats so the maneuver picks up the new tuning.
    /// </summary>
    public abstract void UpdateStats(FlyTo flyto);
}
