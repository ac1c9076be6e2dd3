/*
 * Teaches calling the pet in motion mode with the whistle unlocked. It shows a whistle hint on the
 * left controller and switches to a hold-hand-out hint when the pet heads for the hand. When the
 * pet lands, it clears the hint id and shuts down. If the pet is already on the hand, ShowHint
 * finishes at once.
 */
using static HintManager;
using UnityEngine;

public class SteamVRWhistleControlHints : SteamVRControlHintsBase, IHintDisplay
{
    Hints IHintDisplay.hint { get { return Hints.WHISTLE; } }

    [SerializeField] private SteamVRControlHintManager.HintInfo blowWhistleToCall = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo holdHandOut = null;

    bool IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.MotionMode)
        {
            return false;
        }
        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.WHISTLE))
        {
            return false;
        }
        _initialized = true;
        if (FlyingPetBrain.pet.LandedOnHand)
        {
            OnLandedEvent(null);
            TimerManager.AddTimer(5f, Finish);
            return true;
        }
        FlyToTarget ftt = FlyingPetBrain.pet.GetComponent<FlyTo>().target;
        FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
        if (ftt != null)
        {
            OnFlyTargetChanged(ftt);
        }
        else
        {
            ShowControlHintLeft(blowWhistleToCall);
        }
        return true;
    }

    /// <summary>
    /// Removing before adding keeps OnLandedEvent subscribed once even when hand targets repeat; a
    /// non-hand or null target drops the landing wait and asks for the whistle again.
    /// </summary>
    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        if (ftt != null)
        {
            if (ftt is FlyToTargetHand || ftt.GetComponent<HandPrelandTarget>() != null)
            {
                ShowControlHintLeft(holdHandOut);
                FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
                FlyingPetBrain.OnLandedEvent += OnLandedEvent;
                return;
            }
        }
        ShowControlHintLeft(blowWhistleToCall);
        FlyingPetBrain.OnLandedEvent -= OnLandedEvent;

    }

    private void OnLandedEvent(Transform target)
    {
        FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
        Finish();
    }

    private void Finish()
    {
        hintManager.ClearHint(((IHintDisplay)this).hint);
        Shutdown();
    }

    /// <summary>
    /// Guarded by _initialized, so the Finish paths can reach it more than once while the teardown
    /// runs only once.
    /// </summary>
    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            HideLastShowObjects();
            controlHintManagerLeft.HideControlHint();
            HintManager.StopHint(((IHintDisplay)this).hint);
            FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
            TimerManager.RemoveTimer(Finish);
        }
    }
}
