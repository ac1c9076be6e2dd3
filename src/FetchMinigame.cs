/*
 * Runs a timed collection game that starts when the linked conversation leaves its Ink status at
 * START. Starting shows the spawn root, and a per-frame update counts the collected items in the
 * player's inventory. The game ends on timeout or on reaching perfectCount, writing GOOD, BAD or
 * QUIT to the Ink variable. Finishing and aborting both run Cleanup, which plays a puff at each
 * spawned item, hides the spawners and removes every collected item.
 */
using UnityEngine;

public class FetchMinigame : MinigameBase
{
    [SerializeField]
    protected InkConversation linkedConversation;

    [SerializeField]
    protected InventoryItem collectItemPrefab;

    [SerializeField]
    protected GameObject collectItemSpawnRoot;

    [SerializeField]
    protected float maxTime;

    [SerializeField]
    protected float goalCount;

    [SerializeField]
    protected float perfectCount;

    [SerializeField]
    protected PooledPrefab puffEffectPrefab;

    private GetPooledPrefabOnEnable[] spawners;
    private System.Action OnUpdateAction;
    private SimpleTimer timer;
    private Updater.UpdateHandle updateHandle;

    private const string inkStatusString = "FetchMinigameStatus";

    protected void Awake()
    {
        linkedConversation.OnLeaveConversation += OnLeaveConversation;
        OnUpdateAction = OnUpdate;

        if (puffEffectPrefab != null)
        {
            // Spawners are only looked up when a puff effect is set, since DoPuffEffects needs
            // both.
            spawners = collectItemSpawnRoot.GetComponentsInChildren<GetPooledPrefabOnEnable>();
        }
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

        collectItemSpawnRoot.SetActive(true);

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

    private void DoPuffEffects()
    {
        if (puffEffectPrefab != null && spawners != null)
        {
            PooledPrefab inst = PrefabPools.instance.GetInstance(puffEffectPrefab, transform.root);
            if (inst == null)
            {
                return;
            }

            ParticleSystem ps = inst.transform.GetChild(0).GetComponent<ParticleSystem>();
            if (ps == null)
            {
                return;
            }

            // A pooled instance may be reused, so leftover particles are cleared before emitting.
            ps.Clear();

            var emitParams = new ParticleSystem.EmitParams();
            // Applies the particle system's emission shape around each given position.
            emitParams.applyShapeToPosition = true;

            // Emits three particles at each spawner that still has an instance, all from the one
            // particle system.
            for (int i = 0; i < spawners.Length; ++i)
            {
                if (spawners[i].instance != null)
                {
                    emitParams.position = spawners[i].instance.transform.position;
                    ps.Emit(emitParams, 3);
                }
            }
        }
    }

    private void Cleanup()
    {
        // Runs first, while the spawn root and its spawned items are still active.
        DoPuffEffects();

        collectItemSpawnRoot.SetActive(false);
        int numLeftover = PlayerInventory.instance.GetItemCount(collectItemPrefab);
        // Removes the whole count, not only the items gained during this game.
        PlayerInventory.instance.RemoveItem(collectItemPrefab, numLeftover);

        Updater.instance.RemoveUpdate(updateHandle);
        updateHandle.Invalidate();
        HudTimer.instance.Hide();
    }

    private void OnUpdate()
    {
        //Check how many items we have to count towards our end goals
        int currCount = PlayerInventory.instance.GetItemCount(collectItemPrefab);

        // Example: goalCount 5 and perfectCount 10. Reaching 10 ends the game at once with GOOD
        // and a trophy; at timeout, 7 gives BAD and 3 gives QUIT.
        if (timer.finished || currCount >= perfectCount)
        {
            if (currCount >= perfectCount)
            {
                //Perfect amount
                InkManager.instance.SetInkInt(inkStatusString, (int)MinigameStatus.GOOD);
                TrophyManager.AwardTrophy(TrophyManager.TrophyValues.FETCHMINIGAME);
            }
            else if (currCount >= goalCount)
            {
                InkManager.instance.SetInkInt(inkStatusString, (int)MinigameStatus.BAD);
            }
            else
            {
                InkManager.instance.SetInkInt(inkStatusString, (int)MinigameStatus.QUIT);
            }

            FinishGame();
        }
        else
        {
            //Update the display
            int remainingTargets = Mathf.FloorToInt(timer.Remaining);
            HudTimer.instance.SetTime(remainingTargets);
        }
    }
}
