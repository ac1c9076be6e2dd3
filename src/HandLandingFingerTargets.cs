using UnityEngine;

/// <summary>
/// Picks the highest fingertip as the pet's landing spot and keeps the hand fly target parented to
/// it while the pet flies toward the hand.
/// </summary>
public class HandLandingFingerTargets : MonoBehaviour
{
    public Transform currentTarget { get; private set; }

    [SerializeField] protected Transform[] targets;
    [SerializeField] protected float extraHeightForCurrent;

    private FlyToTargetHand hand;

    public static HandLandingFingerTargets instance { get; private set; }

    protected void Awake()
    {
        instance = this;
        FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
        // Stays off until OnFlyTargetChanged latches a hand fly target.
        enabled = false;
    }

    protected void OnDestroy()
    {
        FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
    }

    public bool UpdateTarget(bool landed = true)
    {
        var targetChanged = false;
        var target = currentTarget;
        var heightSoFar = float.MinValue;
        //If there's an existing target, don't switch off of it unless something else gets higher
        if (target != null)
        {
            // The bonus applies only when landed, so a perched pet does not jitter between tips.
            // With the current tip at 1.0, extraHeightForCurrent 0.05 and another tip at 1.03, the
            // current tip is kept.
            heightSoFar = target.position.y + (landed ? extraHeightForCurrent : 0f);
        }
        //Compare to the list of targets to find the highest one (higher tip of the hand)
        for (var i = 0; i < targets.Length; i++)
        {
            // Strict comparison, so on a tie the earlier entry in targets wins.
            if (targets[i].position.y > heightSoFar)
            {
                currentTarget = targets[i];
                heightSoFar = currentTarget.position.y;
                targetChanged = true;
            }
        }
        return targetChanged;
    }

    protected void Update()
    {
        // Stops tracking once landed or outside motion mode. Clearing hand when not landed keeps a
        // later frame from moving a stale target; a landed hand is kept for a later target switch.
        if (FlyingPetBrain.pet.LandedOnHand || !VRModeManager.instance.MotionMode)
        {
            enabled = false;
            if (!FlyingPetBrain.pet.LandedOnHand) hand = null;
            return;
        }
        //If the target is changed, force the hand to the new current transform
        if (UpdateTarget(false))
        {
            hand.transform.SetParent(currentTarget);
            hand.transform.localPosition = Vector3.zero;
            hand.transform.localRotation = Quaternion.identity;
        }
    }

    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        if (!VRModeManager.instance.MotionMode) return;
        //When the target changes...
        if (hand != null)
        {
            //If the target returns to this hand (typical when starting flying from a landed state,
            //FlyToPerch was teleporting the hand back to the original position since it was the current target)
            //then reset the parent and enable this component again.
            if (ftt == hand)
            {
                enabled = true;
                return;
            }
            //And if we switch to any other target, disable to hand placement tracking
            //(except if landing, so the hand isn't reset)
            if (!FlyingPetBrain.pet.LandedOnHand)
            {
                hand.ResetParent();
                currentTarget = null;
            }
            hand = null;
            enabled = false;
        }

        // While landed, no new hand is latched, so the landing spot is not moved.
        if (FlyingPetBrain.pet.LandedOnHand) return;
        // Latch onto any new hand target, but make sure it's not directly teleporting back
        var flyToTargetHand = ftt as FlyToTargetHand;
        if (flyToTargetHand == null) return;
        if (!FlyingPetBrain.pet.landedBehaviour.UsesFingerLandings)
        {
            flyToTargetHand.ResetParent();
            return;
        }
        hand = flyToTargetHand;
        // Detaching first lets Update place the hand under the chosen fingertip at zero local
        // offset.
        hand.transform.SetParent(null, false);
        // Clearing the target makes UpdateTarget report a change, so the hand is reparented right
        // away.
        currentTarget = null;
        // Places the hand in this frame instead of waiting for the next one.
        Update();
    }
}
