/*
 * Shows motion-controller prompts that guide the player through calling the flying pet with the
 * whistle until it lands on the hand. ShowHint picks the first prompt from the pet's current fly
 * target and subscribes to target changes. OnFlyTargetChanged swaps between the whistle and
 * hold-hand-out prompts, and it listens for landing only while the target is the hand. Landing
 * calls Finish, which clears the hint in the manager and runs Shutdown; Shutdown removes the
 * handlers and timer only while _initialized is set.
 */
using UnityEngine;

public class OculusWhistleControlHints : OculusControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private OculusControlHintManager.HintInfo blowWhistleToCall;

    [SerializeField]
    private OculusControlHintManager.HintInfo holdHandOut;

    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.WHISTLE;

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode) return false;
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE)) return false;

        _initialized = true;

        // If the pet is already on the hand, OnLandedEvent runs Finish at once instead of waiting
        // for a landing event.
        if (FlyingPetBrain.pet.LandedOnHand)
        {
            OnLandedEvent(null);

            TimerManager.AddTimer(5.0f, Finish);

            return true;
        }

        var currentTargetType = FlyingPetBrain.pet.GetComponent<FlyTo>().target;

        FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;

        if (currentTargetType != null)
            OnFlyTargetChanged(currentTargetType);
        else
            ShowControlHintLeft(blowWhistleToCall);

        return true;
    }

    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        if (ftt != null && (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null))
        {
            ShowControlHintLeft(holdHandOut);
            // Removing before adding keeps a single subscription when the target changes to a hand
            // target more than once.
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
            FlyingPetBrain.OnLandedEvent += OnLandedEvent;
        }
        else
        {
            ShowControlHintLeft(blowWhistleToCall);
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
        }
    }

    private void OnLandedEvent(Transform target)
    {
        FlyingPetBrain.OnLandedEvent -= OnLandedEvent;

        Finish();
    }

    private void Finish()
    {
        hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
        Shutdown();
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;

            HideLastShowObjects();

            controlHintManagerLeft.HideControlHint();

            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);

            FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;

            TimerManager.RemoveTimer(Finish);
        }
    }
}
