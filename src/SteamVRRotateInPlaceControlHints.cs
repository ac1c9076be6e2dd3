/*
 * Shows a rotate-in-place hint on the right controller in motion mode and ends it after the player
 * turns in place, either five seconds after the first turn or at the fifth turn, whichever comes
 * first. Shutdown removes the hint, the subscription and the timer, guarded by _initialized.
 */
using static HintManager;
using UnityEngine;

public class SteamVRRotateInPlaceControlHints : SteamVRControlHintsBase, IHintDisplay
{
    Hints IHintDisplay.hint { get { return Hints.ROTATEINPLACE; } }

    [SerializeField] private SteamVRControlHintManager.HintInfo rotateInPlace = null;

    private uint _turnCount;

    bool IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }
        _initialized = true;
        ShowControlHintRight(rotateInPlace);
        PlayerTeleport.OnTeleportRotateInPlace += OnTeleportRotateInPlace;
        _turnCount = 0;
        return true;
    }

    private void OnTeleportRotateInPlace()
    {
        // Only the first turn starts the timer, so later turns don't push the deadline back.
        if (_turnCount == 0)
        {
            TimerManager.AddTimer(5f, Shutdown);
        }
        _turnCount++;
        if (_turnCount >= 5)
        {
            Shutdown();
        }
    }

    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            controlHintManagerRight.HideControlHint();
            HintManager.StopHint(((IHintDisplay)this).hint);
            hintManager.ClearHint(((IHintDisplay)this).hint);
            PlayerTeleport.OnTeleportRotateInPlace -= OnTeleportRotateInPlace;
            TimerManager.RemoveTimer(Shutdown);
        }
    }
}
