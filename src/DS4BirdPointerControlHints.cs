/*
 * Shows gamepad hints for the pointer whistle: point, aim at a target, release on it. If the pet
 * is already flying to a pickup or ground-attack target that carries a WhistleTargetBase, it
 * stores that target and calls OnWhistleBlow after 0.1 seconds, which clears the hint and shuts it
 * down. Otherwise it listens for whistle blows and toggles between OnWhistleAim and
 * OnWhistleAimStop. Each of these subscribes the other and unsubscribes itself, so only one of the
 * two is registered at a time.
 */
using UnityEngine;
using UnityEngine.UI;

public class DS4BirdPointerControlHints : DS4ControlHintsBase, HintManager.IHintDisplay
{
    [SerializeField] private ControllerControlHintsDS4.HintInfo point;
    [SerializeField] private ControllerControlHintsDS4.HintInfo aimAtTarget;
    [SerializeField] private ControllerControlHintsDS4.HintInfo releaseOnTarget;

    /// <summary>
    /// The whistle target under aim, or null. OnWhistleBlow acts only when it is set.
    /// </summary>
    private WhistleTargetBase _currentTarget;
    HintManager.Hints HintManager.IHintDisplay.hint => HintManager.Hints.BIRDPOINTER;

    bool HintManager.IHintDisplay.ShowHint()
    {
        if (!VRModeManager.instance.GamepadMode)
            return false;

        if (!PlayerInventory.instance.IsUnlocked(PlayerInventory.PlayerUnlocks.POINTERWHISTLE))
            return false;

        _initialized = true;

        if (FlyingPetBrain.pet != null && FlyingPetBrain.pet.flyTo.target != null && FlyingPetBrain.pet.flyTo.target != null)
        {
            FlyToTarget ftt = FlyingPetBrain.pet.flyTo.target;
            // Only pickup and ground-attack targets take the early path; any other target falls
            // through to the normal aiming hints.
            if (ftt.GetComponent<BirdPickupableObject>() != null || ftt.GetComponent<PetAttackGroundTarget>() != null)
            {
                WhistleTargetBase wtb = ftt.GetComponent<WhistleTargetBase>();
                if (wtb != null)
                {
                    _currentTarget = wtb;
                    TimerManager.AddTimer(0.1f, OnWhistleBlow);
                    return true;
                }
            }
        }

        PlayerWhistle.OnWhistleBlow += OnWhistleBlow;

        if (PlayerWhistle.IsAiming)
        {
            OnWhistleAim();
        }
        else
        {
            OnWhistleAimStop();
        }
        return true;
    }

    private void OnWhistleAim()
    {
        ShowControlHint(aimAtTarget);
        PlayerWhistle.OnWhistleAim -= OnWhistleAim;
        PlayerWhistle.OnWhistleAimStop += OnWhistleAimStop;
        PlayerWhistle.OnWhistleTarget += OnWhistleTarget;
        // Cleared at the start of aiming, so a target from an earlier aim cannot end the hint on
        // the next blow.
        _currentTarget = null;
    }
    private void OnWhistleAimStop()
    {
        ShowControlHint(point);
        PlayerWhistle.OnWhistleAim += OnWhistleAim;
        PlayerWhistle.OnWhistleAimStop -= OnWhistleAimStop;
        PlayerWhistle.OnWhistleTarget -= OnWhistleTarget;
    }
    /// <summary>
    /// A null target means the aim moved off every target, so the aim hint returns in place of the
    /// release hint.
    /// </summary>
    private void OnWhistleTarget(WhistleTargetBase target)
    {
        _currentTarget = target;
        if (target != null)
        {
            ShowControlHint(releaseOnTarget);
        }
        else
        {
            ShowControlHint(aimAtTarget);
        }
    }
    /// <summary>
    /// Uses Unity's bool conversion, so a destroyed target counts as none and a blow with no target
    /// leaves the hint running.
    /// </summary>
    private void OnWhistleBlow()
    {
        if(_currentTarget)
        {
            // clear this hint immediately, the whistle press will trigger a new hint cycle, which will show the "point" hint
            hintManager.ClearHint(((HintManager.IHintDisplay)this).hint);
            Shutdown();
        }
    }
    /// <summary>
    /// Only the first call after ShowHint runs; it removes all four whistle subscriptions whichever
    /// of them are active.
    /// </summary>
    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            DS4HintManager.HideControlHint();
            HintManager.StopHint(((HintManager.IHintDisplay)this).hint);
            PlayerWhistle.OnWhistleAim -= OnWhistleAim;
            PlayerWhistle.OnWhistleAimStop -= OnWhistleAimStop;
            PlayerWhistle.OnWhistleTarget -= OnWhistleTarget;
            PlayerWhistle.OnWhistleBlow -= OnWhistleBlow;
        }
    }
}
