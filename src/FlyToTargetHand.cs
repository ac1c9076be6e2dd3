/*
 * Target that lives under a hand transform. Awake remembers the original parent, ResetParent snaps
 * the target back under that parent with an identity local transform after any reparenting, and
 * acceleration tracking follows the parent instead of this object.
 */
using UnityEngine;

public class FlyToTargetHand : FlyToTarget
{
    [SerializeField]
    private PlayerToolHand hand;
    public PlayerToolHand Hand
    {
        get
        {
            return hand;
        }
    }

    private Transform handParent; 

    protected void Awake()
    {
        base.Awake();

        handParent = transform.parent;
    }

    public void ResetParent()
    {
        if (transform.parent != handParent)
        {
            transform.SetParent(handParent, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
    }

    public override Vector3 OverrideAccelTrackingPosition()
    {
        return handParent.position;
    }
}
