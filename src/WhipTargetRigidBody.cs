/*
 * Makes a rigidbody a target for the player's whip. It registers while enabled, exposes a priority
 * weight and its centre of mass, and reacts to impacts, pulls and releases with impulses relative
 * to the main camera. An optional interactive hint is shown only while the whip is unlocked, and
 * it follows unlock changes through a delegate subscribed on enable and removed on disable.
 */
using UnityEngine;

public class WhipTargetRigidBody : MonoBehaviour, IWhipTarget
{
    protected enum WhipWeightTypes
    {
        Cruft = 0,
        Pickup = 1,
        Enemy = 2,
    }

    [SerializeField] protected Rigidbody rigidbody;
    [SerializeField] private InteractiveHint interactiveHint;

    [SerializeField] protected WhipWeightTypes priorityWeightType = WhipWeightTypes.Pickup;
    [SerializeField] protected float whipImpactImpulse = 2;
    [SerializeField] protected float whipReleaseImpulse = 1;
    [SerializeField] protected float whipPullImpulse = 10;

    [SerializeField] protected GetPooledPrefabBase whipHint;
    protected System.Action OnUnlockChangeAction;
    
    #region IWhipTarget Shim
    GameObject IWhipTarget.go
    {
        get
        {
            return gameObject;
        }
    }

    Vector3 IWhipTarget.position
    {
        get
        {
            return rigidbody.worldCenterOfMass;
        }
    }

    float IWhipTarget.weight
    {
        get
        {
            // This maps the chosen type to a priority weight. Pickup gives 0.75, Cruft gives 0.5,
            // and Enemy or any unlisted value gives 1.
            switch (priorityWeightType)
            {
                case WhipWeightTypes.Pickup:
                    {
                        return 0.75f;
                    }
                case WhipWeightTypes.Cruft:
                    {
                        return 0.5f;
                    }
                case WhipWeightTypes.Enemy:
                default:
                    {
                        return 1f;
                    }
            }
        }
    }
    #endregion

    private void OnUnlockChange()
    {
        interactiveHint.gameObject.SetActive(PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP));
    }
    private void Awake()
    {
        if (interactiveHint != null)
        {
            // The delegate is created once so that the same instance is added in OnEnable and
            // removed in OnDisable.
            OnUnlockChangeAction = OnUnlockChange;
        }
    }
    protected void OnEnable()
    {
        if (rigidbody == null)
        {
            // Without a rigidbody the component turns itself off before registering, so the whip
            // never gets a target it cannot push.
            enabled = false;
            return;
        }
        PlayerToolWhip.AddWhipTarget(this);

        if (interactiveHint != null)
        {
            interactiveHint.gameObject.SetActive(PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP));
            PlayerInventory.instance.OnUnlockChange += OnUnlockChangeAction;
        }
    }

    protected void OnDisable()
    {
        if (interactiveHint != null)
        {
            interactiveHint.gameObject.SetActive(false);
            PlayerInventory.instance.OnUnlockChange -= OnUnlockChangeAction;
        }
        PlayerToolWhip.RemoveWhipTarget(this);
    }

    #region IWhipTarget Shim
    void IWhipTarget.DoImpact(PlayerToolWhip whip)
    {
        if (Camera.main == null)
        {
            return;
        }
        Vector3 center = rigidbody.worldCenterOfMass;
        Vector3 diff = center - Camera.main.transform.position;

        // The object is pushed away from the camera. Example: with the camera 2 units directly
        // behind it and an impulse of 2, it gets an impulse of magnitude 2 straight ahead.
        rigidbody.AddForce(diff.normalized * whipImpactImpulse, ForceMode.Impulse);

        if (interactiveHint != null)
        {
            interactiveHint.gameObject.SetActive(false);
        }
    }

    void IWhipTarget.DoWhipPull(PlayerToolWhip.WhipPullDirection directionType, Vector3 direction)
    {
        rigidbody.AddForce(direction * whipPullImpulse, ForceMode.Impulse);
    }

    void IWhipTarget.Release()
    {
        if (Camera.main == null)
        {
            return;
        }
        Vector3 center = rigidbody.worldCenterOfMass;
        Vector3 diff = center - Camera.main.transform.position;
        // The negated direction pulls the object back toward the camera, and the hint shows again.
        rigidbody.AddForce(-diff.normalized * whipReleaseImpulse, ForceMode.Impulse);

        if (interactiveHint != null)
        {
            interactiveHint.gameObject.SetActive(true);
        }
    }

    void IWhipTarget.EnableWhipHint(bool show)
    {
        if (whipHint != null)
        {
            // The hint's GameObject is only ever activated here. Hiding only disables the
            // component and leaves the GameObject active.
            if (show)
            {
                whipHint.gameObject.SetActive(show);
            }
            whipHint.enabled = show;
        }
    }

    PlayerToolWhip.WhipPullDirection IWhipTarget.AutoWhipDirection
    {
        get
        {
            return PlayerToolWhip.WhipPullDirection.Back;
        }
    }
    #endregion
}
