/*
 * Walks a motion-mode player through sending the pet with the pointer whistle: point, aim at a
 * target, then release on it. If the pet is already flying to a pickup or ground-attack target,
 * ShowHint only schedules a whistle-blow check 0.1 seconds later. Otherwise it subscribes to
 * PlayerWhistle and option events and shows the step that matches the current aiming state. The
 * aim and aim-stop handlers trade subscriptions, so only the event that leaves the current step is
 * listened to. Each hint appears on the left or right hand depending on the swap-hands option.
 */
using UnityEngine;

public class MoveBirdPointerControlHints : MoveControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField]
    private ControllerControlHintsMove.MoveHint point;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint aimAtTarget;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint releaseOnTarget;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint pointSwapped;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint aimAtTargetSwapped;
    [SerializeField]
    private ControllerControlHintsMove.MoveHint releaseOnTargetSwapped;

    /// <summary>
    /// Remembers the current step so an option change can redraw the same step on the other hand.
    /// </summary>
    private HintState currentState;
    /// <summary>
    /// The side the hints currently show on, compared in SetControlHintState to detect a side
    /// change.
    /// </summary>
    bool swappedHands;

    enum HintState { NONE, POINT, AIM, RELEASE }

    HintManager.Hints HintManager.IHintDisplay.hint
    {
        get { return HintManager.Hints.BIRDPOINTER; }
    }

    bool UseSwappedHands
    {
        // An option value of 1 means swapped; any other value counts as not swapped.
        get { return Options.GetOption(Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS) == 1; }
    }

    /// <summary>
    /// Target last reported while aiming. OnWhistleBlow finishes the hint only when this is set.
    /// </summary>
    WhistleTargetBase _currentTarget;

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
            return false;
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.POINTERWHISTLE))
            return false;

        _initialized = true;

        if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.flyTo.target != null && FlyingPetBrain.pet.flyTo.target != null)
        {
            FlyToTarget ftt = FlyingPetBrain.pet.flyTo.target;
            if (ftt.GetComponent<BirdPickupableObject>() != null || ftt.GetComponent<PetAttackGroundTarget>() != null)
            {
                // Setting this target lets the delayed OnWhistleBlow clear the hint at once. This
                // path returns without subscribing to any event.
                WhistleTargetBase wtb = ftt.GetComponent<WhistleTargetBase>();
                if (wtb != null)
                {
                    _currentTarget = wtb;
                    TimerManager.AddTimer(0.1f, OnWhistleBlow);
                    return true;
                }
            }
        }

        swappedHands = UseSwappedHands;

        PlayerWhistle.OnWhistleBlow += OnWhistleBlow;
        Options.OnOptionChanged += OnOptionChanged;
        // The start step comes from IsAiming, and each handler also sets up the subscriptions for
        // the next change.
        if (PlayerWhistle.IsAiming)
            OnWhistleAim();
        else
            OnWhistleAimStop();
        return true;
    }

    /// <summary>
    /// Shows newState's hint on the right hand when swapHands is true, otherwise on the left.
    /// Example: at AIM with swappedHands false, turning the option on hides both hands, then shows
    /// aimAtTargetSwapped on the right. NONE hides everything, including the last shown objects.
    /// </summary>
    void SetControlHintState(HintState newState, bool swapHands)
    {
        if (newState != HintState.NONE && swappedHands != swapHands)
        {
            moveHintManagerLeft.HideControlHint();
            moveHintManagerRight.HideControlHint();
        }

        if (newState == HintState.POINT)
        {
            if (swapHands)
                ShowControlHintRight(pointSwapped);
            else
                ShowControlHintLeft(point);
        }
        else if (newState == HintState.AIM)
        {
            if (swapHands)
                ShowControlHintRight(aimAtTargetSwapped);
            else
                ShowControlHintLeft(aimAtTarget);
        }
        else if (newState == HintState.RELEASE)
        {
            if (swapHands)
                ShowControlHintRight(releaseOnTargetSwapped);
            else
                ShowControlHintLeft(releaseOnTarget);
        }
        else
        {
            HideLastShowObjects();
            moveHintManagerLeft.HideControlHint();
            moveHintManagerRight.HideControlHint();
        }

        // Stored after showing so the side comparison at the top works on the next call.
        currentState = newState;
        swappedHands = swapHands;
    }

    void OnOptionChanged(Options.AllOptions option)
    {
        switch(option)
        {
            case Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS:
                // Only the swap option matters; the current step is redrawn on the side the option
                // now selects.
                SetControlHintState(currentState, UseSwappedHands);
                break;
        }
    }

    /// <summary>
    /// Entering AIM switches listening from aim start to aim stop and targets. Clearing the target
    /// means a blow before any target is reported does not finish the hint.
    /// </summary>
    void OnWhistleAim()
    {
        SetControlHintState(HintState.AIM, swappedHands);
        PlayerWhistle.OnWhistleAim -= OnWhistleAim;
        PlayerWhistle.OnWhistleAimStop += OnWhistleAimStop;
        PlayerWhistle.OnWhistleTarget += OnWhistleTarget;
        _currentTarget = null;
    }

    /// <summary>
    /// Back to POINT with the reverse subscriptions, so aiming again re-enters OnWhistleAim.
    /// </summary>
    void OnWhistleAimStop()
    {
        SetControlHintState(HintState.POINT, swappedHands);
        PlayerWhistle.OnWhistleAim += OnWhistleAim;
        PlayerWhistle.OnWhistleAimStop -= OnWhistleAimStop;
        PlayerWhistle.OnWhistleTarget -= OnWhistleTarget;
    }

    void OnWhistleTarget(WhistleTargetBase target)
    {
        _currentTarget = target;
        // A null target means the aim no longer rests on any target, so the AIM hint returns.
        if (target != null)
            SetControlHintState(HintState.RELEASE, swappedHands);
        else
            SetControlHintState(HintState.AIM, swappedHands);
    }

    void OnWhistleBlow()
    {
        // _currentTarget is a UnityEngine object, so this test is false both for null and for a
        // destroyed target.
        if (_currentTarget)
        {
            hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
            Shutdown();
        }
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            // NONE with false hides both hands regardless of the previous side.
            SetControlHintState(HintState.NONE, false);
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            PlayerWhistle.OnWhistleAim -= OnWhistleAim;
            PlayerWhistle.OnWhistleAimStop -= OnWhistleAimStop;
            PlayerWhistle.OnWhistleTarget -= OnWhistleTarget;
            PlayerWhistle.OnWhistleBlow -= OnWhistleBlow;
            Options.OnOptionChanged -= OnOptionChanged;
        }
    }
}
