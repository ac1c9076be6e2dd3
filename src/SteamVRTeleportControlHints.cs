/*
 * In motion mode with teleport movement, steps the right-hand hint through start, rotate and
 * release as the player aims a teleport, and finishes when a teleport move happens. Aiming shows
 * the rotate hint and starts a five-second timer toward the release hint; ending the aim returns
 * to the start hint and cancels that timer. currentState lets a change to the hand-swap option
 * redraw the current step.
 */
using static HintManager;
using UnityEngine;

public class SteamVRTeleportControlHints : SteamVRControlHintsBase, IHintDisplay
{
    Hints IHintDisplay.hint { get { return Hints.TELEPORT; } }

    [SerializeField] private SteamVRControlHintManager.HintInfo startTeleport = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo rotateTeleport = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo releaseTeleport = null;

    private enum HintState
    {
        NONE = 0,
        START,
        ROTATE,
        RELEASE
    }

    private HintState currentState;

    bool IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode || !VRModeManager.instance.TeleportMode)
        {
            return false;
        }
        _initialized = true;
        // start teleport
        SetControlHintState(HintState.START);
        PlayerTeleport.OnTeleportAim += OnTeleportAim;
        PlayerTeleport.OnTeleportAimEnd += OnTeleportAimEnd;
        PlayerTeleport.OnTeleportMovement += OnTeleportMovement;
        Options.OnOptionChanged += OnOptionChanged;

        return true;
    }

    /// <summary>
    /// States other than NONE hide both controllers first, so only one hint shows. NONE, used by
    /// Shutdown, also hides the last shown objects.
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
            ShowControlHintRight(startTeleport);
        }
        else if (newState == HintState.ROTATE)
        {
            ShowControlHintRight(rotateTeleport);
        }
        else if (newState == HintState.RELEASE)
        {
            ShowControlHintRight(releaseTeleport);
        }
        else
        {
            HideLastShowObjects();
            controlHintManagerLeft.HideControlHint();
            controlHintManagerRight.HideControlHint();
        }
        currentState = newState;

    }
    private void OnOptionChanged(Options.AllOptions option)
    {
        if(option == Options.AllOptions.VR_SWAP_POINTER_AND_LOCOMOTION_HANDS)
        {
            SetControlHintState(currentState);
        }
    }

    private void OnTeleportAim()
    {
        SetControlHintState(HintState.ROTATE);
        // Aiming for five seconds moves the hint on to release; OnTeleportAimEnd removes this
        // timer, so a short aim never reaches that step.
        TimerManager.AddTimer(5f, OnAimTimer);
    }

    private void OnAimTimer()
    {
        SetControlHintState(HintState.RELEASE);
    }

    private void OnTeleportAimEnd()
    {
        SetControlHintState(HintState.START);
        TimerManager.RemoveTimer(OnAimTimer);
    }

    /// <summary>
    /// Only a completed teleport clears the hint id; cancelling an aim just returns to the start
    /// step.
    /// </summary>
    private void OnTeleportMovement()
    {
        hintManager.ClearHint(((IHintDisplay)this).hint);
        Shutdown();
    }

    /// <summary>
    /// Removes all four subscriptions and the aim timer, once, guarded by _initialized.
    /// </summary>
    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            SetControlHintState(HintState.NONE);
            HintManager.StopHint(((IHintDisplay)this).hint);
            PlayerTeleport.OnTeleportAim -= OnTeleportAim;
            PlayerTeleport.OnTeleportAimEnd -= OnTeleportAimEnd;
            PlayerTeleport.OnTeleportMovement -= OnTeleportMovement;
            Options.OnOptionChanged -= OnOptionChanged;
            TimerManager.RemoveTimer(OnAimTimer);
        }
    }
}
