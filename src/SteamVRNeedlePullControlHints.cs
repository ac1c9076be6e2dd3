/*
 * Walks the player through treating an injured flying pet in motion mode. It starts with a
 * left-hand hint to whistle or to hold a hand out, shows a right-hand hint to pull needles while
 * the pet sits on the hand, then shows stroke and food hints on five-second timers. ShowHint
 * subscribes to fly-target changes and picks the starting step from where the pet is. Once the pet
 * lands, a per-frame update polls the needle count. Shutdown tears down the _initialized flag, the
 * update handle, the timers and the event subscriptions.
 */
using static HintManager;
using System;
using UnityEngine;

public class SteamVRNeedlePullControlHints : SteamVRControlHintsBase, IHintDisplay
{
    Hints IHintDisplay.hint { get { return Hints.NEEDLEPULL; } }

    [SerializeField] private SteamVRControlHintManager.HintInfo birdIsHurtWhistle = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo holdHandOut = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo pullNeedles = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo healWithStroke = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo healWithFood = null;

    private Updater.UpdateHandle updateHandle;
    private Action updateNeedleStateAction;
    /// <summary>
    /// True while the pull-needles hint is up, so the per-frame poll shows it once instead of every
    /// frame; it is reset when the pet takes off again or the needles are gone.
    /// </summary>
    private bool _showingNeedleHint;

    private void Awake()
    {
        updateNeedleStateAction = new Action(UpdateNeedleState);
    }

    /// <summary>
    /// Returns false with nothing subscribed when not in motion mode or when the whistle is locked.
    /// Otherwise a pet already on the hand goes straight to the needle poll, a pet flying toward a
    /// target goes through the target check, and a pet with no target gets the whistle hint.
    /// </summary>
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
        FlyingPetBrain.onFlyTargetChanged += OnFlyTargetChanged;
        FlyToTarget ftt = FlyingPetBrain.pet.GetComponent<FlyTo>().target;
        if (FlyingPetBrain.pet.LandedOnHand)
        {
            OnLandedEvent(null);
        }
        else if (ftt != null)
        {
            OnFlyTargetChanged(ftt);
        }
        else
        {
            ShowControlHintLeft(birdIsHurtWhistle);
        }
        return true;
    }

    /// <summary>
    /// A new target cancels the needle step. A hand target, or one carrying HandPrelandTarget,
    /// waits for landing, and removing before adding keeps the landing handler from being
    /// subscribed twice when targets repeat.
    /// </summary>
    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        controlHintManagerRight.HideControlHint();
        ClearUpdater();
        _showingNeedleHint = false;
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
        ShowControlHintLeft(birdIsHurtWhistle);
        FlyingPetBrain.OnLandedEvent -= OnLandedEvent;

    }

    private void OnLandedEvent(Transform target)
    {
        FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
        controlHintManagerLeft.HideControlHint();
        // The IsValid check keeps a second landing from registering a second per-frame update; the
        // direct call shows the right hint in the same frame.
        if (!updateHandle.IsValid)
        {
            updateHandle = Updater.instance.AddUpdate(updateNeedleStateAction);
            UpdateNeedleState();
        }
    }

    /// <summary>
    /// While needles remain, it waits for the pet to be on the hand and shows the pull hint once.
    /// At zero needles it drops all event and update wiring and picks the healing hint from
    /// damageTaken: 0.4 goes straight to food, while 2.0 goes to stroking, which chains to food
    /// five seconds later.
    /// </summary>
    private void UpdateNeedleState()
    {
        controlHintManagerLeft.HideControlHint();
        if (FlyingPetBrain.pet.damageable.needleCount > 0)
        {
            if (!FlyingPetBrain.pet.LandedOnHand)
            {
                return;
            }

            if (!_showingNeedleHint)
            {
                _showingNeedleHint = true;
                ShowControlHintRight(pullNeedles);
            }

            return;
        }

        _showingNeedleHint = false;

        // From here on, a take-off no longer restarts the calling steps; only the timers drive the
        // rest.
        FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
        FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
        ClearUpdater();

        if (FlyingPetBrain.pet.damageable.damageTaken <= 0.51f) //has less or 1 needle worth of damage left, is probably healed up so feed it now
        {
            hintManager.ClearHint(((IHintDisplay)this).hint);
            FoodHint();
            return;
        }
        StrokeHint();
    }

    private void StrokeHint()
    {
        hintManager.ClearHint(((IHintDisplay)this).hint);
        ShowControlHintRight(healWithStroke);
        TimerManager.AddTimer(5f, FoodHint);
    }

    private void FoodHint()
    {
        ShowControlHintRight(healWithFood);
        TimerManager.AddTimer(5f, Shutdown);
    }

    private void ClearUpdater()
    {
        if (updateHandle.IsValid)
        {
            Updater.instance.RemoveUpdate(updateHandle);
            // Invalidating the handle lets OnLandedEvent's IsValid check start a fresh poll later.
            updateHandle.Invalidate();
        }
    }

    /// <summary>
    /// Both pending timers are removed because Shutdown can arrive before FoodHint or its own timer
    /// fires.
    /// </summary>
    protected override void Shutdown()
    {
        if (_initialized)
        {
            _initialized = false;
            controlHintManagerLeft.HideControlHint();
            controlHintManagerRight.HideControlHint();
            HintManager.StopHint(((IHintDisplay)this).hint);
            ClearUpdater();
            FlyingPetBrain.onFlyTargetChanged -= OnFlyTargetChanged;
            FlyingPetBrain.OnLandedEvent -= OnLandedEvent;
            TimerManager.RemoveTimer(FoodHint);
            TimerManager.RemoveTimer(Shutdown);
        }
    }
}
