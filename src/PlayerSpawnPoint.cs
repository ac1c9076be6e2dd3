/*
 * Marks a place the player can spawn, identified by a serialized GUID exposed through
 * IGlobalReference so SpawnPointManager can resolve it. Start claims the static instance unless a
 * default spawn point already holds it. SetMainSpawnPoint, also reached through IExec.Execute,
 * claims the instance unconditionally and stores the GUID as the saved spawn. PlayerSpawning reads
 * the flags and bird targets when spawning and then calls OnSpawnHere.
 */
using System;
using UnityEngine;
using GlobalReference;


public class PlayerSpawnPoint : MonoBehaviour, GlobalReference.IGlobalReference, IExec
{
    [SerializeField, UGW(true)]
    protected UnityGuidWrapper guid;

    [Header("Optional bird stuff")]

    [SerializeField]
    protected Transform birdActivatePoint;
    [SerializeField]
    protected FlyToTarget birdActivateLandTarget;

    [SerializeField]
    protected bool isDefaultSpawnPoint;
    [SerializeField]
    protected bool immobilizedSpawn;
    [SerializeField]
    protected bool invisibleSpawn;
    [SerializeField]
    protected bool delayRepawnEvents;
    [SerializeField, InterfaceReference(typeof(IExec))]
    protected UnityEngine.Object[] OnRespawnHere;

    [SerializeField]
    protected bool fullyImmobilizedSpawn;


    public static PlayerSpawnPoint instance { get; private set; }
    public bool ImmobilizedSpawn => immobilizedSpawn;
    public bool FullyImmobilizedSpawn => fullyImmobilizedSpawn;
    public bool InvisibleSpawn => invisibleSpawn;
    public Transform BirdActivatePoint => birdActivatePoint;
    public FlyToTarget BirdActivateLandTarget => birdActivateLandTarget;

    UnityEngine.Object GlobalReference.IGlobalReference.Object => this;
    Guid GlobalReference.IGlobalReference.guid => guid.GUID;

    public UnityGuidWrapper MyGuid => guid;


    #region IExec implementation

    void IExec.Execute()
    {
        SetMainSpawnPoint();
    }

    #endregion

    protected void Start()
    {
        // A default point keeps the slot once it has it; a non-default holder is replaced by
        // whichever point starts later.
        if (instance == null || !instance.isDefaultSpawnPoint)
        {
            instance = this;
        }
        this.Init();
    }

    public void SetMainSpawnPoint()
    {
        instance = this;
        SpawnPointManager.instance.SetSpawnPoint(guid);
    }

    public void OnSpawnHere()
    {
        if (OnRespawnHere == null)
            return;

        // When delayed, the OnRespawnHere executables run in an Updater single update instead of
        // inside the spawn call.
        if (delayRepawnEvents)
        {
            Updater.instance.AddSingleUpdate(FinishRespawnEvents);
        }
        else
        {
            FinishRespawnEvents();
        }
    }

    private void FinishRespawnEvents()
    {
        for (int i = 0; i < OnRespawnHere.Length; i++)
        {
            if (OnRespawnHere[i] != null)
                (OnRespawnHere[i] as IExec).Execute();
        }
    }

    public void TeleportHere()
    {
        // Spawns at this point through the PlayerSpawning component on the active VR
        // configuration's teleport root.
        VRModeManager.instance.ActiveConfig.teleportRoot.GetComponent<PlayerSpawning>().TeleportSpawnAt(this);
    }
}
