/*
 * Makes a throwable piece of meat that the flying pet treats as a food-priority target. Throw
 * detaches it from its holder and launches it. When the pet pecks it, OnThisPecked hides it, tells
 * the pet it ate, and schedules FinishPeck 1.5 seconds later; FinishPeck drops the meat from the
 * pet's interests only if it is still hidden, so meat thrown again within that window stays a
 * target.
 */
using UnityEngine;
using static FlyingPetBrain;

public class PlayerThrowMeat : MonoBehaviour, IPetTarget
{
    [SerializeField]
    private Rigidbody body;

    [SerializeField]
    private float _interestedInMeatDist;

    private bool gettingPecked;

    public float interestedInMeatDist
    {
        get
        {
            return _interestedInMeatDist;
        }
    }
    /// <summary>
    /// Ignore range is 1.5 times the notice range. For example, 4 gives 6, so meat noticed at 4
    /// keeps the pet's interest until it is farther than 6.
    /// </summary>
    public float loseInterestDist
    {
        get
        {
            return _interestedInMeatDist * 1.5f;
        }
    }

    public Priorities Priority { get { return Priorities.food; } }

    public float noticeRange { get { return interestedInMeatDist; } }

    public float ignoreRange { get { return loseInterestDist; } }

    bool IPetTarget.AllowImmediateFixedTurn { get { return false; } }

    bool IPetTarget.AllowTurn { get { return true; } }

    /// <summary>
    /// Local pose is zeroed before unparenting so the meat starts exactly at its holder's pose,
    /// which SetParent(null) keeps in world space.
    /// </summary>
    public void Throw(Vector3 vel, Vector3 angVel)
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.SetParent(null);
        gameObject.SetActive(true);
        body.velocity = vel;
        body.angularVelocity = angVel;
    }

    public void OnThisPecked()
    {
        gameObject.SetActive(false);
        Invoke("FinishPeck", 1.5f);
        FlyingPetBrain.pet.OnEat();
    }

    protected void FinishPeck()
    {
        if (!gameObject.activeSelf)
        {
            FlyingPetBrain.pet.RemoveInterestObject(this);
        }
    }

    Transform IPetTarget.transform
    {
        get => transform;
    }
}
