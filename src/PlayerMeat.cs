/*
 * A meat tool that the pet bird treats as a food target. While held, it keeps itself in the bird's
 * interest list each frame. When the trigger is released, it throws the separate PlayerThrowMeat,
 * clears the hand tool, and moves the bird's interest to the thrown meat. A peck instead clears
 * the tool and marks it pecked for 1.5 s, until FinishPeck.
 */
using UnityEngine;

public class PlayerMeat : PlayerHandTool, IPetTarget
{
    [SerializeField]
    private float _interestedInMeatDist;

    [SerializeField]
    private HandAnimator handAnim;

    public float interestedInMeatDist
    {
        get
        {
            return _interestedInMeatDist;
        }
    }

    public float loseInterestDist
    {
        get
        {
            // Reported to the bird as ignoreRange: 1.5 times the notice range, so a notice
            // distance of 2 gives 3.
            return _interestedInMeatDist * 1.5f;
        }
    }

    private bool gettingPecked = false;

    [SerializeField]
    private PlayerThrowMeat throwMeat;

    public FlyingPetBrain.Priorities Priority
    {
        get
        {
            return FlyingPetBrain.Priorities.food;
        }
    }
    public float noticeRange
    {
        get
        {
            return interestedInMeatDist;
        }
    }
    public float ignoreRange
    {
        get
        {
            return loseInterestDist;
        }
    }
    public override void StartTool()
    {
        // Hides the throwable copy while the meat is in hand.
        throwMeat.gameObject.SetActive(false);
        base.StartTool();
        handAnim.meat = true;
    }

    public override void StopTool()
    {
        base.StopTool();
        handAnim.meat = false;
    }

    protected void Update()
    {
        // A trigger release during a peck is ignored, because gettingPecked stays true until
        // FinishPeck.
        if (!gettingPecked && myHand.handHandler.TriggerUp)
        {
            throwMeat.transform.SetParent(transform);
            // The throw meat is put under this tool's transform before Throw receives the hand's
            // velocity and angular velocity.
            throwMeat.Throw(myHand.handHandler.velocity, myHand.handHandler.angularVelocity);
            myHand.ClearTool();
            FlyingPetBrain.pet.AddInterestObject(throwMeat);
            FlyingPetBrain.pet.RemoveInterestObject(this);
        }
        else
        {
            FlyingPetBrain.pet.AddInterestObject(this);
            FlyingPetBrain.pet.RemoveInterestObject(throwMeat);
        }
    }

    public void OnThisPecked()
    {
        gettingPecked = true;
        myHand.ClearTool();
        // Called by name after 1.5 s; the call is queued after ClearTool in the previous line.
        Invoke("FinishPeck", 1.5f);
        FlyingPetBrain.pet.OnEat();
    }

    bool IPetTarget.AllowImmediateFixedTurn => false;
    bool IPetTarget.AllowTurn => true;

    protected void FinishPeck()
    {
        gettingPecked = false;
        // Removes the interest only if the tool is inactive by then, since an inactive tool's
        // Update no longer updates the interest list.
        if(!gameObject.activeSelf)
            FlyingPetBrain.pet.RemoveInterestObject(this);
    }

    Transform IPetTarget.transform => transform;
}
