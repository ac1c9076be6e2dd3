/*
 * Fires OnObjectInTrigger when one specific Rigidbody enters this trigger and meets the configured
 * player or pet hold requirements. If the requirements are not met yet, it registers an Updater
 * callback that rechecks every frame until they pass, the body leaves, or the body is destroyed or
 * inactive.
 */
using UnityEngine;
using UnityEngine.Events;

public class ObjectDetectionTrigger : MonoBehaviour
{
    [SerializeField]
    protected Rigidbody targetBody;
    [SerializeField]
    protected bool requirePlayerHold;
    [SerializeField]
    protected bool requirePlayerNoHold;
    [SerializeField]
    protected bool requireBirdHold;
    [SerializeField]
    protected bool requireBirdNoHold;
    [SerializeField]
    protected bool deactivateOnTrigger;

    public UnityEvent OnObjectInTrigger;

    private Updater.UpdateHandle updateHandle;
    PlayerPickupableObject ppo;
    BirdPickupableObject bpo;
    System.Action OnUpdateAction;
	
    /// <summary>
    /// Pickup components are fetched only for the requirements in use, and the update delegate is
    /// built once so the same instance is registered each time.
    /// </summary>
    protected void Awake()
    {
        if (requirePlayerHold || requirePlayerNoHold)
            ppo = targetBody.GetComponent<PlayerPickupableObject>();

        if (requireBirdHold || requireBirdNoHold)
            bpo = targetBody.GetComponent<BirdPickupableObject>();
        OnUpdateAction = new System.Action(OnUpdate);
    }

    protected void OnTriggerEnter(Collider other)
    {
        // See if the other thing that entered the trigger is the TARGET object.
        var otherBody = other.GetComponent<Rigidbody>();
        // Matches only when the collider's own GameObject carries targetBody.
        if (otherBody == targetBody)
            CheckBody(otherBody);
    }
    protected void OnTriggerExit(Collider other)
    {
        var otherBody = other.GetComponent<Rigidbody>();
        if (otherBody == targetBody)
        {
            Updater.instance.RemoveUpdate(updateHandle);
            updateHandle.Invalidate();
        }
    }

    protected void CheckBody(Rigidbody body)
    {
        // make sure players meets the requirements
        bool doTrigger = true;
        if (requirePlayerHold || requirePlayerNoHold)
        {
            // A missing component skips that requirement rather than blocking it. Setting both the
            // hold and the no-hold flag blocks the trigger whenever the component exists.
            if (ppo)
            {
                if ((!ppo.Held && requirePlayerHold) || (ppo.Held && requirePlayerNoHold))
                {
                    doTrigger = false;
                }
            }
        }
        if(requireBirdHold || requireBirdNoHold)
        {
            if(bpo)
            {
                bool hasBird = FlyingPetBrain.pet.HeldObject == bpo;
                if((!hasBird && requireBirdHold) || (hasBird && requireBirdNoHold))
                {
                    doTrigger = false;
                }
            }
        }
        if(doTrigger)
        {
            // The recheck update is removed before firing, so a satisfied check fires once; firing
            // again needs the body to re-enter.
            if(updateHandle.IsValid)
            {
                Updater.instance.RemoveUpdate(updateHandle);
                updateHandle.Invalidate();
            }
            Trigger();
        }
        else
        {
            if(updateHandle.IsValid == false)
                updateHandle = Updater.instance.AddUpdate(OnUpdateAction);
        }
    }

    protected void Trigger()
    {
        OnObjectInTrigger.Invoke();

        if (deactivateOnTrigger)
            gameObject.SetActive(false);
    }

    protected void OnUpdate()
    {
        // Stops rechecking once the body is destroyed or inactive.
        if(targetBody == null || !targetBody.gameObject.activeInHierarchy)
        {
            Updater.instance.RemoveCurrentUpdate();
            return;
        }
        CheckBody(targetBody);
    }
}
