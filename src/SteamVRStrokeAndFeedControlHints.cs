/*
 * Guides the player, in motion mode with the whistle unlocked, to call the pet onto a hand and
 * then stroke and feed it. Fly-target changes choose between a whistle hint and a hold-hand-out
 * hint on the left controller, and a landing starts a per-frame update. That update refreshes the
 * progress flags and shows one right-hand hint chosen from them. The guide finishes once the pet
 * has been both stroked and fed.
 */
using static HintManager;
using UnityEngine;

public class SteamVRStrokeAndFeedControlHints : SteamVRControlHintsBase, IHintDisplay
{
    Hints IHintDisplay.hint { get { return Hints.STROKEANDFEED; } }

    [SerializeField] private SteamVRControlHintManager.HintInfo blowWhistleToCall = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo holdHandOut = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo strokePet = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo pickupFood = null;
    [SerializeField] private SteamVRControlHintManager.HintInfo feedPet = null;

    /// <summary>
    /// _hasBeenFed and _hasBeenStroked latch true: once set, UpdateHasBeens stops re-evaluating
    /// them, so progress survives the pet leaving the hand.
    /// </summary>
    private bool _hasBeenFed;
    private bool _hasBeenStroked;
    private bool _hasFood;
    /// <summary>
    /// Seconds of stroking, not counting stroke-feeding, summed across frames and never reset;
    /// strokes of 1.5 s and 0.6 s add up to 2.1 s and pass the threshold.
    /// </summary>
    private float _strokeTimeAccum;

    private Updater.UpdateHandle updateHandle;

    private enum strokeFoodOrFeedEnum
    {
        NONE = 0,
        STROKE,
        FOOD,
        FEED
    }

    /// <summary>
    /// The step last shown, used to skip redrawing the same hint every frame.
    /// </summary>
    private strokeFoodOrFeedEnum _strokeFoodOrFeed;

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
            ShowControlHintLeft(blowWhistleToCall);
        }
        return true;
    }

    private void OnFlyTargetChanged(FlyToTarget ftt)
    {
        ClearUpdater();
        controlHintManagerRight.HideControlHint();
        // Resetting to NONE lets the next landing redraw the right hint even when the chosen step
        // is unchanged.
        _strokeFoodOrFeed = strokeFoodOrFeedEnum.NONE;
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
        controlHintManagerLeft.HideControlHint();
        updateHandle = Updater.instance.AddUpdate(UpdateStrokeOrFoodState);
        UpdateStrokeOrFoodState();
    }

    /// <summary>
    /// Feeding while food is held beats stroking, stroking beats fetching food, and NONE means both
    /// are done. Unstroked, unfed and empty-handed gives STROKE; picking up food switches it to
    /// FEED. A step is redrawn only when it differs from the last one, and reaching NONE from
    /// another step ends the guide through OnSoothed.
    /// </summary>
    private void UpdateStrokeOrFoodState()
    {
        UpdateHasBeens();
        strokeFoodOrFeedEnum newFTT = strokeFoodOrFeedEnum.NONE;
        if (!_hasBeenFed && _hasFood)
        {
            newFTT = strokeFoodOrFeedEnum.FEED;
        }
        else if (!_hasBeenStroked)
        {
            newFTT = strokeFoodOrFeedEnum.STROKE;
        }
        else if (!_hasBeenFed)
        {
            newFTT = strokeFoodOrFeedEnum.FOOD;
        }
        if (newFTT == _strokeFoodOrFeed)
        {
            return;
        }
        _strokeFoodOrFeed = newFTT;
        if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.FEED)
        {
            ShowControlHintRight(feedPet);
            return;
        }
        if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.STROKE)
        {
            ShowControlHintRight(strokePet);
            return;
        }
        if (_strokeFoodOrFeed == strokeFoodOrFeedEnum.FOOD)
        {
            ShowControlHintRight(pickupFood);
            return;
        }

        OnSoothed();
    }

    private void UpdateHasBeens()
    {
        if (!_hasBeenFed)
        {
            // Fed counts only if the pet ate within three seconds of level time: eating at 100.0
            // counts at 102.5 but not at 103.5. A lastEatTime of 0 never counts.
            _hasBeenFed = (FlyingPetBrain.pet.lastEatTime != 0) && ((Time.timeSinceLevelLoad - FlyingPetBrain.pet.lastEatTime) < 3);
            PlayerGrabObject pgo = null;
            // Food means the right-hand tool is a grab tool holding an object with BirdEatObject;
            // _hasFood is recomputed from false each frame until the pet is fed.
            if (PlayerToolHand.rightHand.CurrentTool != null)
            {
                pgo = PlayerToolHand.rightHand.CurrentTool as PlayerGrabObject;
            }
            _hasFood = false;
            if (pgo != null && pgo.HeldObject != null)
            {
                BirdEatObject beo = pgo.HeldObject.gameObject.GetComponent<BirdEatObject>();
                if (beo != null)
                {
                    _hasFood = true;
                }
            }

        }
        if (!_hasBeenStroked)
        {
            bool stroking = FlyingPetBrain.pet.StrokePet.stroking && !FlyingPetBrain.pet.StrokePet.strokeFeeding;
            if (stroking)
            {
                _strokeTimeAccum += Time.deltaTime;
                if (_strokeTimeAccum > 2.0f)
                {
                    _hasBeenStroked = true;
                }
            }
        }

    }

    private void OnSoothed()
    {
        hintManager.ClearHint(((IHintDisplay)this).hint);
        Shutdown();
    }

    private void ClearUpdater()
    {
        if (updateHandle.IsValid)
        {
            Updater.instance.RemoveUpdate(updateHandle);
            updateHandle.Invalidate();
        }
    }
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
        }
    }
}
