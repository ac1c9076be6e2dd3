/*
 * Runs a spider spawner that spawns on a timer while it has at least one alarm source and its
 * alarm has been activated, and that is destroyed by a completed weak point, an explosion or a
 * spawn cap. After Awake, SetEnable is where the component's enabled flag is derived from
 * destroyed, weakPointEngaged, the alarm source list and Activated, and it keeps the animator,
 * alarm object and emissive state in step. Destruction is written to GameSave through the guid,
 * and when respawnTimeSeconds is positive a TimerManager timer later calls OnTimer, which runs
 * Respawn. Awake loads the saved state first, then either clears an expired destruction or
 * schedules the remaining respawn delay.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpiderSpawnerAlarmTarget : AlarmTargetBase, IExplosionTarget, GlobalReference.IGlobalReference, GameSave.IGameSaveMainObjectAuto, IWeakPoint, TimerManager.ITimerAction
{
    [SerializeField]
    protected SpiderSpawnerBase spawner;

    [SerializeField]
    protected float spawnInterval;

    [SerializeField]
    protected GameObject[] deactivateOnDestroyWithdraw;

    [SerializeField]
    protected float destructionValue;

    [SerializeField]
    protected GetPooledPrefabBase defeatedEffect;

    [SerializeField]
    protected float initialSpawnDelay;

    [SerializeField]
    protected Vector3 spawnVelocity;

    [SerializeField]
    protected Animator animator;

    [SerializeField]
    protected GameObject activateWhenAlarm;

    [SerializeField]
    protected WhistleTargetFlyTo whistleTarget;

    [SerializeField]
    protected float respawnTimeSeconds;

    [SerializeField, UGW(true)]
    protected UnityGuidWrapper guid;

    [SerializeField]
    protected GameObject[] reactivateDestroyedObjects;

    /// <summary>
    /// Zero or less turns the cap off; with 3, the third successful spawn since the last reset
    /// calls FinishDestroy.
    /// </summary>
    [SerializeField]
    protected int destroyAfterSpawningSpiders;

    [SerializeField]
    protected EmissiveAnimator emissiveAnimator;

    /// <summary>
    /// Distinct objects currently holding the alarm; spawning can only run while this list is
    /// non-empty.
    /// </summary>
    List<Object> alarmSources;
    /// <summary>
    /// Set to initialSpawnDelay in OnEnable, then reset to spawnInterval each time it finishes.
    /// </summary>
    SimpleTimer spawnTimer;

    [SaveElement]
    bool destroyed;

    /// <summary>
    /// Stored only when respawnTimeSeconds is positive, so Awake can work out how much respawn
    /// delay is left.
    /// </summary>
    [SaveElement]
    protected TimeManager.SaveableGlobalTime destroyedTime;

    bool weakPointEngaged;

    /// <summary>
    /// Counts successful spawns only; it is not saved and goes back to zero in FinishDestroy.
    /// </summary>
    int numSpidersSpawnedSinceReset = 0;

    protected void Awake()
    {
        alarmSources = new List<Object>();
        GlobalReference.ReferenceExtensions.Init(this);
        // Starting disabled keeps Update and OnEnable from running until SetEnable finds every
        // condition met.
        enabled = false;
        GameSave.AddClassType(typeof(SpiderSpawnerAlarmTarget));
        // Load must run before destroyed is read, because it fills the SaveElement fields.
        GameSave.Load(guid._GUIDBytes, this, guid.base64cache);

        if (destroyed)
        {
            if (respawnTimeSeconds > 0)
            {
                ulong globalTime = TimeManager.instance.GetGlobalTimeMilliseconds();
                // Elapsed milliseconds against the respawn window: with respawnTimeSeconds 30 and
                // 10,000 ms elapsed, 10,000 < 30,000, so the else branch sets a 30 - 10 = 20 s
                // timer; with 40,000 ms elapsed, destroyed is cleared at once.
                if (globalTime - destroyedTime.GlobalTime > (ulong)(respawnTimeSeconds * 1000))
                {
                    destroyed = false;
                }
                else
                {
                    float delay = respawnTimeSeconds - ((float)(globalTime - destroyedTime.GlobalTime)) / 1000.0f;
                    TimerManager.AddTimer(delay, this, this);
                }
            }

            // Checked again because the expiry branch may have cleared it; this applies the
            // destroyed look without FinishDestroy, so no effect is spawned and nothing is saved
            // again.
            if (destroyed)
            {
                for (int i = 0; i < deactivateOnDestroyWithdraw.Length; i++)
                {
                    deactivateOnDestroyWithdraw[i].SetActive(false);
                }

                if (whistleTarget != null)
                    whistleTarget.enabled = false;

                animator.SetBool("lowered", true);
            }
        }
        else if (emissiveAnimator != null)
        {
            emissiveAnimator.Play("Idle");
        }
    }

    protected void OnEnable()
    {
        // OnEnable runs each time SetEnable switches enabled on, so every activation waits
        // initialSpawnDelay again.
        spawnTimer.Set(initialSpawnDelay);

        animator.SetTrigger("open");
    }

    protected void Update()
    {
        if (spawnTimer.finished)
        {
            spawnTimer.Set(spawnInterval);
            SpawnSpider();
        }
    }

    [ContextMenu("SpawnSpider")]
    public void SpawnSpider()
    {
        // The spawner returns false when it is at maxSpiders or the pool gives nothing, and a
        // failed spawn does not count toward the cap.
        if (spawner.SpawnSpider(spawnVelocity))
        {
            numSpidersSpawnedSinceReset++;
            if (destroyAfterSpawningSpiders > 0 && numSpidersSpawnedSinceReset >= destroyAfterSpawningSpiders) {
                FinishDestroy();
            }
        }
    }

    public bool IsDestroyed
    {
        get
        {
            return destroyed;
        }
    }

    System.Guid GlobalReference.IGlobalReference.guid
    {
        get
        {
            return guid.GUID;
        }
    }

    Object GlobalReference.IGlobalReference.Object
    {
        get
        {
            return this;
        }
    }

    byte[] GameSave.IGameSaveMainObjectAuto.guidBytes
    {
        get
        {
            return guid._GUIDBytes;
        }
    }

    string GameSave.IGameSaveMainObjectAuto.guidBase64
    {
        get
        {
            return guid.base64cache;
        }
        set
        {
            guid.base64cache = value;
        }
    }

    public override void AddAlarmSource(Object alarmSource)
    {
        if (destroyed) return;

        // Guards calls that arrive before Awake has created the list.
        if (alarmSources == null) {
            WriteConsole.LogError("AddAlarmSource on uninitialized spider spawner", this);
            return;
        }
        if (alarmSources.Contains(alarmSource))
            return;

        alarmSources.Add(alarmSource);

        SetEnable();
    }

    public override void RemoveAlarmSource(Object alarmSource)
    {
        alarmSources.Remove(alarmSource);

        // The enable state only needs recomputing once the list empties, since SetEnable requires
        // Count > 0.
        if (alarmSources.Count == 0)
        {
            SetEnable();
        }
    }

    public override void ActivateAlarm()
    {
        Activated = true;
        SetEnable();
    }

    public void OnWeakPointEngaged()
    {
        weakPointEngaged = true;
        SetEnable();
    }

    public void OnWeakPointUnengaged()
    {
        weakPointEngaged = false;
        SetEnable();
    }

    public void OnWeakPointComplete()
    {
        // The destroyed guard means destructionValue is added at most once per destruction.
        if (!destroyed)
        {
            weakPointEngaged = false;
            DestructionTracking.instance.AddDestruction(destructionValue);
            FinishDestroy();
        }
    }

    public void OnExplosionHit(ExploderBase exploder)
    {
        if (!destroyed)
        {
            // Awards the trophy only when the exploder carries GroundEnemySpider, then takes the
            // weak-point path, so the destruction value is counted here as well.
            if (exploder != null && exploder.GetComponent<GroundEnemySpider>() != null)
            {
                TrophyManager.AwardTrophy(TrophyManager.TrophyValues.DESTROYSPIDERSPAWNERWITHSPIDER);
            }

            OnWeakPointComplete();
        }
    }

    void SetEnable()
    {
        bool wasEnabled = enabled;
        // All four must hold: for example, one source, Activated true, not destroyed and not
        // engaged gives true, and engaging the weak point then turns it false.
        enabled = !destroyed && !weakPointEngaged && alarmSources.Count > 0 && Activated;

        
        // The close trigger fires only on a true-to-false change, while lowered is set on every
        // call.
        if (!enabled && wasEnabled)
        {
            animator.SetTrigger("close");
        }
        animator.SetBool("lowered", !enabled);

        if (activateWhenAlarm != null)
        {
            activateWhenAlarm.SetActive(enabled);
        }

        // Emissive state priority: Alarm while spawning, otherwise Dead, then Stunned, then Idle.
        if (emissiveAnimator != null)
        {
            if (enabled)
            {
                emissiveAnimator.Play("Alarm");
            } else
            {
                if (destroyed)
                {
                    emissiveAnimator.Play("Dead");
                } else if (weakPointEngaged)
                {
                    emissiveAnimator.Play("Stunned");
                } else
                {
                    emissiveAnimator.Play("Idle");
                }
            }
        }
    }

    public void DestroySpiders()
    {
        spawner.DestroySpiders();
    }

    public void DefeatSpiders()
    {
        spawner.DefeatSpiders();
    }


    public void DestroySelfAndSpiders()
    {
        spawner.DefeatSpiders();
        FinishDestroy();
    }

    public void DestroySelfAndSpidersSilent() {
        spawner.DefeatSpidersSilent();
        FinishDestroy();
    }

    public void DefeatSpidersSilent() {
        spawner.DefeatSpidersSilent();
    }

    /// <summary>
    /// FinishDestroy adds no destruction value; only OnWeakPointComplete does that before calling
    /// here.
    /// </summary>
    void FinishDestroy()
    {
        if (!destroyed)
        {
            destroyed = true;

            animator.SetBool("lowered", true);

            // Runs after destroyed is set, so enabled becomes false, close fires if it was
            // spawning, and the emissive shows Dead.
            SetEnable();

            for (int i = 0; i < deactivateOnDestroyWithdraw.Length; i++)
            {
                deactivateOnDestroyWithdraw[i].SetActive(false);
            }

            if (defeatedEffect != null)
            {
                defeatedEffect.GetPooledPrefab();
            }

            if (whistleTarget != null)
                whistleTarget.enabled = false;

            if (respawnTimeSeconds > 0)
            {
                destroyedTime = new TimeManager.SaveableGlobalTime(TimeManager.instance.GetGlobalTimeMilliseconds());
                guid.base64cache = GameSave.SaveField(guid._GUIDBytes, guid.base64cache, "destroyedTime", destroyedTime);

                TimerManager.AddTimer(respawnTimeSeconds, this, this);
            }

            numSpidersSpawnedSinceReset = 0;

            // Each SaveField call returns the updated base64cache, which must be stored before the
            // next save.
            guid.base64cache = GameSave.SaveField(guid._GUIDBytes, guid.base64cache, "destroyed", destroyed);
        }
    }

    /// <summary>
    /// destroyed = false is not saved here; SetEnable re-enables spawning only if alarm sources and
    /// Activated still hold. Only reactivateDestroyedObjects are turned back on.
    /// </summary>
    void Respawn()
    {
        destroyed = false;
        for (int i = 0; i < reactivateDestroyedObjects.Length; i++) {
            reactivateDestroyedObjects[i].SetActive(true);
        }
        SetEnable();

        if (whistleTarget != null)
            whistleTarget.enabled = true;
    }

    /// <summary>
    /// Reached from the timer set in FinishDestroy or the remaining-delay timer set in Awake.
    /// </summary>
    void TimerManager.ITimerAction.OnTimer()
    {
        Respawn();
    }
}
