using UnityEngine;

//add this component to a trigger collider and objects that enter with a FlyTo component will force navigation to this volume when routing between target navigation sites
public class ForceNavArea : MonoBehaviour
{
    public Collider coll { get; private set; }

    /// <summary>
    /// Expects a Collider on the same object; the coll property stays null without one.
    /// </summary>
    protected void Awake()
    {
        coll = GetComponent<Collider>();

    }

    public void OnTriggerEnter(Collider other)
    {
        FlyTo testComponent = other.GetComponent<FlyTo>();

        if (testComponent != null)
        {
            // A FlyTo on the entering collider's own object is required; collisions from its child
            // colliders do nothing.
            testComponent.EnteredForceNavArea(this);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        FlyTo testComponent = other.GetComponent<FlyTo>();

        if (testComponent != null)
        {
            testComponent.LeftForceNavArea(this);
        }
    }
}
