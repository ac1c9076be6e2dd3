/*
 * Runs a timed bomb-throwing game that a dialogue starts: when the linked conversation ends with
 * its Ink status at START, the game sets the player's bomb count to numBombs, activates every
 * target and registers a per-frame update. Targets report hits through NotifyHit, and OnUpdate
 * weighs the hit count against elapsed time to write GOOD, BAD or QUIT back to the same Ink
 * variable before finishing. Finishing and aborting both go through Cleanup, which deactivates the
 * targets, destroys bombs still held and restores the bomb count saved at start.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;

public class BombMinigame : MinigameBase
{
    [SerializeField]
    protected InkConversation linkedConversation;

    [SerializeField]
    protected int numBombs;

    [SerializeField]
    protected InventoryItem bombPrefab;

    [SerializeField]
    protected float maxTime;

    [SerializeField]
    protected BombMinigameTarget[] targets;

    [SerializeField]
    protected float goodTime;

    /// <summary>
    /// Bomb count the player had before StartGame changed it; Cleanup brings the inventory back to
    /// this number.
    /// </summary>
    private int initialBombCount;
    private SimpleTimer timer;
    /// <summary>
    /// Set to 30 by StartGame; if it finishes before any target is hit, OnUpdate forces the bomb
    /// hint once.
    /// </summary>
    private SimpleTimer forcedHintTimer;

    private Updater.UpdateHandle updateHandle;
    private System.Action OnUpdateAction;
    private int targetsHit;

    private const string inkStatusString = "LastTestMinigameStatus";

    protected void Awake()
    {
        linkedConversation.OnLeaveConversation += OnLeaveConversation;
        // Converting the method group once here means every AddUpdate call is handed the same
        // delegate instance.
        OnUpdateAction = OnUpdate;
    }

    protected void OnDestroy()
    {
        //Extra failsafe to make sure game is ended before quitting
        if (updateHandle.IsValid)
        {
            Updater.instance.RemoveUpdate(updateHandle);
            updateHandle.Invalidate();
        }
    }

    protected void OnLeaveConversation()
    {
        // Only a status of START starts the game; any other value leaves it idle.
        if (InkManager.instance.TryGetInkInt(inkStatusString, out int status) && status == (int)MinigameStatus.START)
        {
            StartGame();
        }
    }

    protected override void StartGame()
    {
        if (IsRunning)
        {
            return;
        }

        HintManager.RequestHint(HintManager.Hints.BIRDBOMB);
        forcedHintTimer.Set(30);

        targetsHit = 0;
        for (int i = 0; i < targets.Length; ++i)
        {
            targets[i].Activate();
        }

        initialBombCount = PlayerInventory.instance.GetItemCount(bombPrefab);
        // Forces the inventory to exactly numBombs. Example: with numBombs 3 and 5 bombs held, 2
        // are removed.
        if (initialBombCount > numBombs)
        {
            PlayerInventory.instance.RemoveItem(bombPrefab, initialBombCount - numBombs);
        }
        else if (initialBombCount < numBombs)
        {
            PlayerInventory.instance.AddItem(bombPrefab, numBombs - initialBombCount);
        }

        timer.Set(maxTime);
        HudTimer.instance.SetTime((int)Mathf.Floor(maxTime));
        HudTimer.instance.Show();

        //Kick off our update for this minigame
        updateHandle = Updater.instance.AddUpdate(OnUpdateAction);

        base.StartGame();
    }

    public override void AbortMinigame()
    {
        base.AbortMinigame();

        //Set status as abort
        InkManager.instance.SetInkInt(inkStatusString, (int)MinigameStatus.QUIT);

        Cleanup();
    }

    protected override void FinishGame()
    {
        base.FinishGame();

        Cleanup();
    }

    private void Cleanup()
    {
        HintManager.StopHint(HintManager.Hints.BIRDBOMB);

        for (int i = 0; i < targets.Length; ++i)
        {
            targets[i].Deactivate();
        }

        // Bombs still in either hand or carried by the pet are destroyed so none outlive the game.
        CleanupHand(PlayerToolHand.leftHand);
        CleanupHand(PlayerToolHand.rightHand);
        if (FlyingPetBrain.pet.HeldObject != null)
        {
            //We're holding something, see if its a bomb we need to destroy
            PlayerPickupableObject heldItem = FlyingPetBrain.pet.HeldObject.GetComponent<PlayerPickupableObject>();
            if (heldItem != null && heldItem.InventoryItemPrefab == bombPrefab)
            {
                FlyingPetBrain.pet.ReleaseHeldObject();
                heldItem.Destroy();
            }
        }
        
        //Cleanup our spawning bombs
        int numNow = PlayerInventory.instance.GetItemCount(bombPrefab);
        // Restores initialBombCount however many bombs were used. Example: the player started with
        // 5, the game set 3, and 1 is left now, so 4 are added back.
        if (numNow > initialBombCount)
        {
            PlayerInventory.instance.RemoveItem(bombPrefab, numNow - initialBombCount);
        }
        else if (numNow < initialBombCount)
        {
            PlayerInventory.instance.AddItem(bombPrefab, initialBombCount - numNow);
        }

        Updater.instance.RemoveUpdate(updateHandle);
        updateHandle.Invalidate();
        HudTimer.instance.Hide();
    }

    private void CleanupHand(PlayerToolHand hand)
    {
        if (hand.CurrentTool is PlayerGrabObject)
        {
            PlayerGrabObject grabObject = hand.CurrentTool as PlayerGrabObject;
            if (grabObject.HeldObject != null && grabObject.HeldObject.InventoryItemPrefab == bombPrefab)
            {
                grabObject.HeldObject.Destroy();
            }
        }
    }

    private void OnUpdate()
    {
        if (forcedHintTimer.IsSet)
        {
            if (forcedHintTimer.finished)
            {
                HintManager.RequestHint(HintManager.Hints.BIRDBOMB, true);
                forcedHintTimer.Clear();
            }
            else if (targetsHit > 0)
            {
                // A hit before the timer runs out cancels the forced hint.
                forcedHintTimer.Clear();
            }
        }

        // Running out of time writes QUIT and finishes the game once.
        if (timer.finished)
        {
            InkManager.instance.SetInkInt(inkStatusString, (int)MinigameStatus.QUIT);
            FinishGame();
        }
        else if (targetsHit == targets.Length)
        {
            // Elapsed time is maxTime minus what remains. Example: maxTime 60, goodTime 40 and 25
            // seconds left give 35 elapsed, under 40, so GOOD and a trophy; 15 left gives 45 and
            // BAD. Timeout is tested first, so a frame where both happen counts as QUIT.
            if (maxTime - timer.Remaining < goodTime)
            {
                //PASSED THIS GAME
                InkManager.instance.SetInkInt(inkStatusString, (int)MinigameStatus.GOOD);

                TrophyManager.AwardTrophy(TrophyManager.TrophyValues.BOMBMINIGAME);
            }
            else
            {
                //Finished but not in time
                InkManager.instance.SetInkInt(inkStatusString, (int)MinigameStatus.BAD);
            }
            
            FinishGame();
        }

        //Update the display
        int remainingTargets = Mathf.FloorToInt(timer.Remaining);
        HudTimer.instance.SetTime(remainingTargets);
    }

    public void NotifyHit(BombMinigameTarget target)
    {
        // The target argument is not used; each target deactivates itself after a hit, so one
        // activation adds at most one to the count.
        ++targetsHit;
    }
}
