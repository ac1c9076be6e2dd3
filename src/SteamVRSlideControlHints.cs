/*
 * In motion mode with first-person movement, shows a right-hand hint to start sliding. Five
 * seconds later it switches to an aim hint, and five seconds after that it shuts down.
 * currentState records the step, so a change to the option that swaps pointer and locomotion hands
 * redraws the same hint. The hint id it reports, clears and stops is TELEPORT.
 */
using static HintManager;
using UnityEngine;

public class SteamVRSlideControlHints : SteamVRControlHintsBase, IHintDisplay
{
    Hints IHintDisplay.hint { get { return Hints.TELEPORT; } }

    [SerializeField] private SteamVRControlHintManager.HintInfo startSlide = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo aimSlide = null;

    private enum HintState
    {
        NONE = 0,
        START,
        AIM
    }

    private HintState currentState;

    bool IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode || !VRModeManager.instance.FPSMode)
        {
            return false;
        }
        _initialized = true;
        // start slide
        SetControlHintState(HintState.START);
        TimerManager.AddTimer(5f, OnSlideForward);
        Options.OnOptionChanged += OnOptionChanged;
        return true;
    }

    /// <summary>
    /// Every state other than NONE hides both controllers first, so only one hint is visible. NONE,
    /// used by Shutdown, also hides the last shown objects.
    /// </summary>
    private void SetControlHintState(HintState newState)
    {
        if (newState != HintState.NONE)
        {
            controlHintManagerLeft.HideControlHint();
            controlHintManagerRight.HideControlHint();
        }
        if (newState == HintState.START)
        {
            ShowControlHintRight(startSlide);
        }
        else if (newState == HintState.AIM)
        {
            ShowControlHintRight(aimSlide);
        }
        else
        {
            HideLastShowObjects();
            controlHintManagerLeft.HideControlHint();
            controlHintManagerRight.HideControlHint();
        }
        currentState = newState;
    }

    /// <summary>
    /// Re-applies the current state rather than a new one, so the step in the sequence stays the
    /// same.
    /// </summary>
    private void OnOptionChanged(Options.AllOptions option)
    {
        if (option == Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS)
        {
            SetControlHintState(currentState);
        }
    }

    private void OnSlideForward()
    {
        hintManager.ClearHint(((IHintDisplay)this).hint);
        SetControlHintState(HintState.AIM);
        TimerManager.AddTimer(5f, OnAimSlideEnd);
    }

    private void OnAimSlideEnd()
    {
        Shutdown();
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            SetControlHintState(HintState.NONE);
            HintManager.StopHint(((IHintDisplay)this).hint);
            Options.OnOptionChanged -= OnOptionChanged;
            TimerManager.RemoveTimer(OnSlideForward);
            TimerManager.RemoveTimer(OnAimSlideEnd);
        }
    }
}
