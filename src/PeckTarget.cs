/*
 * Base pet target that subclasses adjust by overriding virtual properties for ranges, priority,
 * turning and whether pecking is allowed, and by overriding OnPeck. By default it can be pecked
 * only while active in the hierarchy, and gamepad pecking follows the same rule. When destroyed,
 * it removes itself from the pet's interest objects if a pet exists.
 */
using UnityEngine;

public class PeckTarget : MonoBehaviour, IPetTarget
{
    public enum PeckAnimTypes
    {
        GENERIC = 0,
        EAT = 1,
        MAX = 2
    }

    [SerializeField]
    private float _peckRange;
    [SerializeField]
    private string _animTrigger;

    [SerializeField]
    protected float peckTime;

    [SerializeField]
    protected string gamepadGiveToBirdTrigger;
    /// <summary>
    /// Fixed at 0.25 for every instance, unlike the serialized peckTime.
    /// </summary>
    public readonly float GamepadGiveToBirdTime = 0.25f;

    public virtual PeckAnimTypes PeckAnimType { get { return PeckAnimTypes.GENERIC; } }
    public virtual float ignoreRange { get { return 2f; } }
    public virtual bool AllowImmediateFixedTurn { get { return false; } }
    public virtual bool AllowTurn { get { return true; } }
    public virtual float noticeRange { get { return 1f; } }
    public virtual FlyingPetBrain.Priorities Priority { get { return FlyingPetBrain.Priorities.interest; } }
    public virtual bool CanPeck { get { return gameObject.activeInHierarchy; } }
    public virtual bool CanPeckGamepad { get { return CanPeck; } }
    public virtual float PeckRange { get { return _peckRange; } }
    public string AnimTrigger { get { return _animTrigger; } }
    public float PeckTime { get { return peckTime; } }
    public string GamepadGiveToBirdTrigger { get { return gamepadGiveToBirdTrigger; } }

    /// <summary>
    /// Explicit interface member that satisfies IPetTarget by returning the component's own
    /// transform.
    /// </summary>
    Transform IPetTarget.transform { get { return transform; } }

    protected void OnDestroy()
    {
        if (FlyingPetBrain.pet != null)
        {
            FlyingPetBrain.pet.RemoveInterestObject(this);
        }
    }
    public virtual void OnPeck(bool instant = false) { }
}
