/*
 * Describes a place the pet can be sent to, with flags and distances that the flight and landing
 * code read from it. Its position methods add extraOffset and, for navigation, extraTargetHeight,
 * and subclasses override them to move the aim point. Requests go through the static
 * FlyingPetBrain.pet from the context menu, IExec.Execute or ForceLandHere, and Reached can chain
 * the pet on to another target.
 */
using UnityEngine;

public class FlyToTarget : MonoBehaviour, IPetTarget, GlobalReference.IGlobalReference, IExec
{
    public bool circle = false;
    public float circleRadius;
    public bool stallAt = false;
    public bool isStationary;

    public float reachTolerance = 0.5f;
    public float landingRange = 0.7f;
    public float landedLeashDist = 10;
    public float flightLeashDist = 10;
    public bool landAt;
    public bool noNav = false;

    [Tooltip("Keep bird position locked to land point")]
    public bool bindToLand = true;

    [Tooltip("Don't allow landed behavior to turn bird")]
    public bool lockLandedRotation = false;

    [Tooltip("Movement of land target does not launch bird into air")]
    public bool noHandLaunch = false;

    public string landTrigger;
    public Transform turnToFaceOnLanding;
    public float extraTargetHeight = 0;
    public Vector3 extraOffset;

    public bool landedIgnoreAcceleration;

    public bool leash = false;
    public float boredomTime = 0;

    public FlyToTarget flyToAfterReach;
    public int suppressDisruptFrames = 0;

    public bool reachOnCollision = false;
    public bool slowToReach = false;
    public bool skipTakeoff = false;
    public bool skipTakeoffOnce = false;
    public bool validWhenExhausted = false;
    public bool reorientDuringTakeoff = false;
    public float forceLandLockout;
    public bool lockoutIgnoresAll = false;

    [EnumMask]
    public BirdDroppableObject.DropTargetType dropTarget;

    /// <summary>
    /// Circle targets are kept after being reached; all others are cleared.
    /// </summary>
    public bool clearOnReached
    {
        get
        {
            return !circle;
        }
    }

    [SerializeField]
    private UnityGuidWrapper guid;
    Object GlobalReference.IGlobalReference.Object
    {
        get
        {
            return this;
        }
    }
    System.Guid GlobalReference.IGlobalReference.guid
    {
        get
        {
            // Guid.Empty when no wrapper is assigned.
            return guid == null ? System.Guid.Empty : guid.GUID;
        }
    }
    /// <summary>
    /// Every instance reports command priority and, below, infinite notice and ignore ranges.
    /// </summary>
    public FlyingPetBrain.Priorities Priority
    {
        get
        {
            return global::FlyingPetBrain.Priorities.command;
        }
    }

    public float noticeRange
    {
        get
        {
            return float.PositiveInfinity;
        }
    }

    public float ignoreRange
    {
        get
        {
            return float.PositiveInfinity;
        }
    }

    bool IPetTarget.AllowImmediateFixedTurn
    {
        get
        {
            return true;
        }
    }

    bool IPetTarget.AllowTurn
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// skipTakeoffOnce stays set until TakeOff clears it.
    /// </summary>
    public bool SkipTakeoff
    {
        get
        {
            bool result = skipTakeoff || skipTakeoffOnce;
            return result;
        }
    }

    public virtual Vector3 GetActualTargetPosition(Rigidbody body)
    {
        return transform.position + extraOffset;
    }

    /// <summary>
    /// Navigation aims extraTargetHeight above the actual target position.
    /// </summary>
    public virtual Vector3 GetTargetNavPosition(Rigidbody body)
    {
        return transform.position + extraOffset + extraTargetHeight * Vector3.up;
    }

    void IExec.Execute()
    {
        RequestFlyTo();
    }

    protected void Awake()
    {
        GlobalReference.ReferenceExtensions.Init(this);
    }

    [ContextMenu("Fly to this (hand)")]
    void DebugFlyToThis()
    {
        FlyingPetBrain.pet.RequestFlyToHand(this);
    }

    public void ForceLandHere(string animTrigger)
    {
        FlyingPetBrain.pet.ForceLandImmediate(this, animTrigger, forceLandLockout, false, true, lockoutIgnoresAll);
    }

    [ContextMenu("Fly to this")]
    public void RequestFlyTo()
    {
        FlyingPetBrain.pet.RequestFlyToTarget(this, false);
    }

    public virtual void Reached()
    {
        if (flyToAfterReach != null)
        {
            // With suppressDisruptFrames 0 this stays 0, and the Max below leaves the current
            // suppression unchanged. Example: at frame 100 with 30 frames the value is 130, but an
            // existing 150 is kept, so chaining never shortens suppression.
            int suppressUntilFrame = 0;
            if (suppressDisruptFrames > 0)
            {
                suppressUntilFrame = Time.frameCount + suppressDisruptFrames;
            }

            FlyingPetBrain.pet.flyTo.suppressDisruptUntil = Mathf.Max(FlyingPetBrain.pet.flyTo.suppressDisruptUntil, suppressUntilFrame);

            // Hand targets go through RequestFlyToHand instead of the general request.
            if (flyToAfterReach is FlyToTargetHand)
            {
                FlyingPetBrain.pet.RequestFlyToHand(flyToAfterReach);
            }
            else {
                FlyingPetBrain.pet.RequestFlyToTarget(flyToAfterReach, false);
            }
        }
    }

    public void TakeOff()
    {
        skipTakeoffOnce = false;
    }

    /// <summary>
    /// Position used for acceleration tracking; subclasses may report a different transform.
    /// </summary>
    public virtual Vector3 OverrideAccelTrackingPosition()
    {
        return transform.position;
    }

    Transform IPetTarget.transform
    {
        get
        {
            return this.transform;
        }
    }
}
