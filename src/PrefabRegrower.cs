/*
 * Keeps a fixed set of up to 31 spawn slots filled with pooled regrowable prefabs and refills them
 * on a timer after they are picked or stolen. Slot state lives in two int bitmasks: prefabsTaken,
 * which is saved, marks slots emptied by pickup, and emptyCheckList marks slots to retry after a
 * spawn failed or an item was stolen. One TimerManager timer per regrower serves both a full
 * respawn and an empty-slot recheck, and timerIsRecheckEmpty says which one OnTimer runs. GameSave
 * loads the mask and the absolute respawn time in Awake, so Start can either refill at once or
 * resume the pending timer.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class PrefabRegrower : MonoBehaviour, GameSave.IGameSaveMainObjectAuto, TimerManager.ITimerAction
{
    [System.Serializable]
    protected struct SpawnLocation
    {
        public Transform spawnTransform;
        public RegrowablePrefab prefab;
    }
    /// <summary>
    /// Offset shared across instances so that regrowers with equal respawnTime fire at staggered
    /// times.
    /// </summary>
    private static float extraRegrowerTimeStatic = 0;
    public FarmPlant farmPlant { get; set; }
    [SerializeField] protected SpawnLocation[] spawns;
    [SerializeField] protected float respawnTime;
    [SerializeField] protected bool noSave;
    [SerializeField] protected bool noTimer;
    [SerializeField] protected bool recheckEmpty;

    /// <summary>
    /// Bit i is set while slot i has been removed and is awaiting regrowth. Example: 0b101 means
    /// slots 0 and 2 were taken.
    /// </summary>
    [SaveElement] protected int prefabsTaken;
    /// <summary>
    /// Absolute global time in milliseconds. It is saved so that a reload resumes the countdown
    /// instead of restarting it.
    /// </summary>
    [SaveElement] protected TimeManager.SaveableGlobalTime scheduledRespawnTime;

    [MasterAudioProperty][SerializeField] protected string pickSound;

    private bool timerIsSet = false;
    /// <summary>
    /// True when the pending timer is a recheck of emptyCheckList and not a full respawn.
    /// </summary>
    private bool timerIsRecheckEmpty;
    private int emptyCheckList;
    private float myExtraRegrowerTime;
    /// <summary>
    /// Live instance per spawn slot, or null while the slot is empty. It is indexed like spawns.
    /// </summary>
    private PooledPrefab[] spawnedPrefabs;

    [SerializeField, UGW(true)]private UnityGuidWrapper guid;
    byte[] GameSave.IGameSaveMainObjectAuto.guidBytes { get { return guid._GUIDBytes; } }
    string GameSave.IGameSaveMainObjectAuto.guidBase64 { get { return guid.base64cache; } set { guid.base64cache = value; } }

    void TimerManager.ITimerAction.OnTimer()
    {
        if(timerIsRecheckEmpty)
        {
            RecheckEmpty();
        }
        else
        {
            Respawn();
        }
    }

    protected void Awake()
    {
        // Each instance takes the current offset, then advances it by 0.13 and wraps it past 1.
        // Example: the 8th instance gets 0.91, the offset becomes 1.04 and wraps to 0.04, which
        // the 9th instance gets.
        myExtraRegrowerTime += extraRegrowerTimeStatic;
        extraRegrowerTimeStatic += 0.13f;
        if(extraRegrowerTimeStatic > 1f)
        {
            extraRegrowerTimeStatic--;
        }

        // The limit keeps every slot index within one bit of the int masks.
        if(spawns.Length > 31)
        {
            throw new System.Exception("Too many spawns in PrefabRegrower " + this);
        }
        spawnedPrefabs = new PooledPrefab[spawns.Length];

        if(!noSave)
        {
            GameSave.AddClassType(typeof(PrefabRegrower));
            // Loading here, before Start, fills prefabsTaken and scheduledRespawnTime that Start
            // depends on.
            GameSave.Load(guid._GUIDBytes, this, guid.base64cache);
        }
    }

    protected void Start()
    {
        if (noTimer)
        {
            return;
        }
        ulong timer = scheduledRespawnTime.GlobalTime;
        emptyCheckList = 0;
        // If the saved respawn time has already passed, every empty slot is filled now. Otherwise
        // the timer is resumed at the saved absolute time and only slots not marked taken are
        // spawned.
        if (timer <= TimeManager.instance.GetGlobalTimeMilliseconds())
        {
            Respawn();
        }
        else if(!timerIsSet)
        {
            TimerManager.AddTimer(timer, this, this);
            timerIsSet = true;
            SpawnPartial();
            timerIsRecheckEmpty = false;
        }
        else if (timerIsRecheckEmpty)
        {
            timerIsRecheckEmpty = false;
        }
    }

    protected void OnDestroy()
    {
        if(!noSave)
        {
            GameSave.RemoveSaveObject(this);
        }
    }

    public void RespawnNow()
    {
        // This does nothing while no timer is pending, unless timers are turned off for this
        // regrower.
        if(timerIsSet || noTimer)
        {
            TimerManager.RemoveTimer(this);
            timerIsSet = false;
            timerIsRecheckEmpty = false;
            emptyCheckList = 0;
            Respawn();
        }
    }

    //------------------------------------

    protected void Respawn()
    {
        timerIsSet = false;
        // Clearing the whole mask first means SpawnPrefab only re-marks slots whose pool request
        // fails.
        prefabsTaken = 0;
        for(int i = 0; i < spawnedPrefabs.Length; ++i)
        {
            if(spawnedPrefabs[i] == null)
            {
                SpawnPrefab(i);
            }
        }
    }

    protected void SpawnPartial()
    {
        for (int i = 0; i < spawnedPrefabs.Length; ++i)
        {
            // Only slots whose taken bit is clear are spawned. Example: with prefabsTaken = 0b101,
            // only slot 1 spawns.
            if((prefabsTaken & (1 << i)) == 0)
            {
                SpawnPrefab(i);
            }
        }
    }

    protected void RecheckEmpty()
    {
        // The mask is copied and cleared before respawning because a failed SpawnPrefab sets bits
        // again and starts a new recheck timer. That timer can only start because timerIsSet is
        // already false.
        timerIsSet = false;
        int list = emptyCheckList;
        emptyCheckList = 0;
        for (int i = 0; i < spawnedPrefabs.Length; ++i)
        {
            // A slot is retried only if it was flagged for recheck and has not since been picked.
            if((list & (1 << i)) != 0 && (prefabsTaken & (1 << i)) == 0)
            {
                SpawnPrefab(i);
            }
        }
    }

    public void OnStolen(PooledPrefab pp)
    {
        // Stolen items are tracked only when recheckEmpty is set. Otherwise the slot keeps its
        // reference.
        if(!recheckEmpty)
        {
            return;
        }

        for (int i = 0; i < spawnedPrefabs.Length; ++i)
        {
            if(spawnedPrefabs[i] == pp)
            {
                //You can still call OnSteal when you weren't even taken
                spawnedPrefabs[i] = null;
                prefabsTaken &= ~(1 << i);
                // A stolen slot counts as empty, not taken, so the recheck timer refills it and it
                // does not wait for a full respawn.
                emptyCheckList |= 1 << i;
                StartRecheckTimer();
            }
        }
    }

    //------------------------------------
    protected void SpawnPrefab(int index)
    {
        PooledPrefab instance = PrefabPools.instance.GetInstance(spawns[index].prefab.pooledPrefab, spawns[index].spawnTransform, false, false);
        spawnedPrefabs[index] = instance;
        // The pool can return null. The slot then stays empty and is scheduled for a recheck or a
        // respawn timer, depending on recheckEmpty.
        if (instance == null)
        {
            prefabsTaken &= ~(1 << index);
            if(recheckEmpty)
            {
                emptyCheckList |= 1 << index;
                StartRecheckTimer();
            }
            else
            {
                StartRespawnTimer();
            }
            return;
        }

        RegrowablePrefab regrowable = instance.GetComponent<RegrowablePrefab>();
        prefabsTaken &= ~(1 << index);
        if(regrowable != null)
        {
            // This links the instance back so that its pickup, defeat or theft reports to this
            // regrower.
            regrowable.Regrow(this);
        }

        //Snap my position as it might not be right returning to the pool
        UnityEngine.Transform pribblePosition = regrowable.transform;
        pribblePosition.localPosition = Vector3.zero;
        pribblePosition.localRotation = Quaternion.identity;
    }

    public void RemoveSpawnedObject(PooledPrefab spawnedItem, bool picked = false)
    {
        for (int i = 0; i < spawnedPrefabs.Length; ++i)
        {
            if(spawnedPrefabs[i] == spawnedItem)
            {
                spawnedPrefabs[i] = null;
                // Setting the taken bit keeps SpawnPartial from refilling this slot after a reload
                // until the respawn time has passed.
                prefabsTaken |= (1 << i);

                if(picked && !string.IsNullOrEmpty(pickSound))
                {
                    MasterAudio.PlaySound3DAtTransformAndForget(pickSound, spawns[i].spawnTransform);
                }

                if(farmPlant != null)
                {
                    farmPlant.OnRegrowerRemovedItem(picked);
                }
            }            
        }

        // A pending recheck timer is replaced by a respawn timer, and a pending respawn timer is
        // left running. StartRespawnTimer itself does nothing while timerIsSet is true.
        if(!timerIsSet || timerIsRecheckEmpty)
        {
            if(timerIsRecheckEmpty && !noTimer)
            {
                TimerManager.RemoveTimer(this);
                timerIsSet = false;
            }
            StartRespawnTimer();
        }

        if (!noSave)
        {
            // The taken mask and the respawn time are saved at once after each removal.
            guid.base64cache = GameSave.Save(guid._GUIDBytes, this, guid.base64cache);
        }
    }

    public void DropAllPickups()
    {
        for (int i = 0; i < spawnedPrefabs.Length; ++i)
        {
            if(spawnedPrefabs[i] != null)
            {
                PlayerPickupableObject ppo = spawnedPrefabs[i].GetComponent<PlayerPickupableObject>();
                if(ppo)
                {
                    ppo.DropFromWorld();
                }
            }
        }
    }

    public bool IsEmpty()
    {
        for (int i = 0; i < spawnedPrefabs.Length; ++i)
        {
            if (spawnedPrefabs[i] != null)
            {
                return false;
            }
        }
        return true;
    }

    public int GetCurrentNumSpawned()
    {
        int ret = 0;
        for (int i = 0; i < spawnedPrefabs.Length; ++i)
        {
            if (spawnedPrefabs[i] != null)
            {
                ret++;
            }
        }
        return ret;
    }

    public void ReturnAllPrefabs()
    {
        // Returned slots are marked taken and any pending timer is cancelled. No new timer is
        // started, so refilling needs RespawnNow or a later StartRespawnTimer.
        for (int i = 0; i < spawnedPrefabs.Length; ++i)
        {
            if(spawnedPrefabs[i] != null)
            {
                spawnedPrefabs[i].ReturnToPool();
                prefabsTaken |= 1 << i;
                spawnedPrefabs[i] = null;
            }
        }
        if(timerIsSet)
        {
            TimerManager.RemoveTimer(this);
            timerIsSet = false;
            timerIsRecheckEmpty = false;
            emptyCheckList = 0;
        }
    }

    //Actually starts a timer
    [ContextMenu("Test start timer")]
    public void StartRespawnTimer()
    {
        if (!timerIsSet && !noTimer)
        {
            // The due time is stored as an absolute value for saving. Example: at 1,000,000 ms
            // with respawnTime 60 and an offset of 0.13, the stored time is 1,060,130 ms and the
            // timer runs for 60.13 s.
            ulong time = TimeManager.instance.GetGlobalTimeMilliseconds() + (ulong)((myExtraRegrowerTime +respawnTime) * 1000);
            scheduledRespawnTime = new TimeManager.SaveableGlobalTime(time);
            TimerManager.AddTimer(myExtraRegrowerTime +respawnTime, this, this);
            timerIsSet = true;
            timerIsRecheckEmpty = false;
            emptyCheckList = 0;
        }
    }

    public void StartRecheckTimer()
    {
        if(!timerIsSet)
        {
            // This writes no scheduledRespawnTime, so a recheck is not restored after a reload,
            // and it does not check noTimer.
            TimerManager.AddTimer(myExtraRegrowerTime +respawnTime, this, this);
            timerIsSet = true;
            timerIsRecheckEmpty = true;
        }
    }

}
