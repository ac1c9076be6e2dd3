/*
 * Persists the chosen spawn point as a GUID through GameSave and resolves it back to a
 * PlayerSpawnPoint. Initialize registers the type and this object, loads the saved GUID and adds a
 * reload. SetSpawnPoint and SetSpawnPointGuid overwrite the stored value, which savedGuid exposes
 * to the save system as bytes.
 */
using System;

using UnityEngine;

public class SpawnPointManager : GameSave.IGameSaveMainObjectAuto, GameSave.IGameSaveReload
{
    public static readonly SpawnPointManager instance = new SpawnPointManager();

    private string guidbase64;
    private byte[] guid = new System.Guid("0b6f7797-20af-4066-8b41-758674efff3b").ToByteArray();
    /// <summary>
    /// The SaveElement is this property, so loading writes straight into savedSpawnPointGuid
    /// through SetGuid.
    /// </summary>
    [SaveElement] protected byte[] savedGuid
    {
        get { return savedSpawnPointGuid._GUIDBytes; }
        set { savedSpawnPointGuid.SetGuid(value); }
    }

    private UnityGuidWrapper savedSpawnPointGuid;

    private SpawnPointManager()
    {
        savedSpawnPointGuid = new UnityGuidWrapper();
    }

    byte[] GameSave.IGameSaveMainObjectAuto.guidBytes => guid;
    string GameSave.IGameSaveMainObjectAuto.guidBase64 { get => guidbase64; set => guidbase64 = value; }

    public void Initialize()
    {
        GameSave.AddClassType(typeof(SpawnPointManager));
        GameSave.AddSaveObject(this);
        GameSave.Load(guid, this, guidbase64);

        // Add a reload for this object.
        GameSave.AddReload(this);
    }

    void GameSave.IGameSaveReload.Reload()
    {
        GameSave.Load(guid, this, guidbase64);
    }

    public PlayerSpawnPoint GetSpawnPoint()
    {
        // Don't return spawn point while were changing scene
        if (OLSceneManager.instance.IsTryingToLoadAnything ||
            GameObjectAwakeManager.instance.HasObjects)
        {
            // Returning null makes PlayerSpawning retry on its next Update instead of spawning
            // while a scene is still loading.
            return null;
        }
        // Resolution order is the saved GUID via GlobalReferences, then the static
        // PlayerSpawnPoint.instance, then a scene search. The last two steps log, and the search
        // may still return null.
        if (savedSpawnPointGuid.GUID != Guid.Empty)
        {
            PlayerSpawnPoint sp = GlobalReference.GlobalReferences.Get<PlayerSpawnPoint>(savedSpawnPointGuid.GUID);
            if (sp != null)
                return sp;
        }

        if (PlayerSpawnPoint.instance != null)
        {
            Debug.Log("Falling back to default PlayerSpawnPoint", PlayerSpawnPoint.instance);
            return PlayerSpawnPoint.instance;
        }

        // Attempt to find it the non-optimal way...
        Debug.LogError("No spawn point detected by normal means.  Attempting recovery.");

        PlayerSpawnPoint sp2 = GameObject.FindObjectOfType<PlayerSpawnPoint>();
        if (sp2 == null)
            Debug.LogError("No active spawn points found");

        return sp2;
    }


    public void SetSpawnPoint(UnityGuidWrapper spawnGuid)
    {
        this.savedSpawnPointGuid.SetGuid(spawnGuid._GUIDBytes);
    }

    public void SetSpawnPointGuid(byte[] bytes)
    {
        this.savedSpawnPointGuid.SetGuid(bytes);
    }
}
