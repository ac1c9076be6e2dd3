/*
 * Places the player rig at the current spawn point. While enabled, Update asks SpawnPointManager
 * for a point each frame. Once an active point is returned, SpawnAt moves the rig, applies the
 * point's immobilize, reset-position and body-visibility settings, runs its respawn events and
 * disables itself. A respawn re-enables the component to repeat this, and teleports reach every
 * subscribed instance through the static OnTeleport event.
 */
using System;
using UnityEngine;

public class PlayerSpawning : MonoBehaviour
{
    [SerializeField]
    private Vector3 extraOffset;
    [SerializeField]
    private PlayerSpawning[] linked;

    private static SimpleTimer spawnOkTimer;

    private bool subscribed;

    public static bool SpawnSucceeded => spawnOkTimer.SetAndFinished;

    public static event Action<Vector3, Quaternion> OnTeleport;
    public static event Action OnDidRespawn;

    protected void Update()
    {
        InternalUpdate();
        // Runs in the same Update where the first successful spawn disables the component,
        // subscribing once to teleports and respawns.
        if (!enabled && !subscribed)
        {
            subscribed = true;
            OnTeleport += OnTeleportImpl;
            PlayerDamageable.instance.OnRespawn += OnRespawn;
        }
    }
    protected void OnDestroy()
    {
        OnTeleport -= OnTeleportImpl;
    }

    private void OnRespawn()
    {
        enabled = true;
    }

    private void InternalUpdate()
    {
        PlayerSpawnPoint point = SpawnPointManager.instance.GetSpawnPoint();
        if (point != null && point.gameObject != null)
        {
            if (point.isActiveAndEnabled)
                SpawnAt(point);
        }
    }

    private void SpawnAt(PlayerSpawnPoint spawnPoint)
    {
        transform.position = spawnPoint.transform.position + extraOffset;
        transform.rotation = spawnPoint.transform.rotation;
        // Linked instances are updated directly so they spawn in the same frame, each with its own
        // offset.
        for (int i = 0; i < linked.Length; i++)
        {
            linked[i].Update();
        }
        if (spawnPoint.BirdActivatePoint != null)
        {
            FlyingPetBrain.pet.ActivateBird(spawnPoint.BirdActivatePoint, spawnPoint.BirdActivateLandTarget);
        }
        enabled = false;
        // Restarted on every spawn; SpawnSucceeded reads this timer's SetAndFinished.
        spawnOkTimer.Set(0.5f);
        if (!VRModeManager.instance.isVR && Camera.main != null)
            Camera.main.transform.localRotation = Quaternion.identity;

        // Immobilization is cleared first, then re-added by kind. Fully immobilized and
        // immobilized points both pin the reset position at the spawn, and a point with neither
        // flag clears it.
        PlayerTeleport.RemoveImmobilizingObject(SpawnPointManager.instance);
        if (spawnPoint.FullyImmobilizedSpawn)
        {
            PlayerTeleport.AddFullyImmobilizingObject(SpawnPointManager.instance);
            VRModeManager.instance.SetFixedResetPosition(spawnPoint.transform.position + extraOffset,
                spawnPoint.transform.rotation);
        }
        if (spawnPoint.ImmobilizedSpawn)
        {
            PlayerTeleport.AddSpawnImmobilizingObject(SpawnPointManager.instance);
            VRModeManager.instance.SetFixedResetPosition(spawnPoint.transform.position + extraOffset,
                spawnPoint.transform.rotation);
        }
        else if (!spawnPoint.FullyImmobilizedSpawn)
        {
            PlayerTeleport.RemoveImmobilizingObject(SpawnPointManager.instance);
            VRModeManager.instance.ClearFixedResetPosition();
        }

        // An invisible spawn unlocks HIDE_BODY; any other spawn locks it.
        if (spawnPoint.InvisibleSpawn)
        {
            PlayerInventory.instance.Unlock(PlayerInventory.PlayerUnlocks.HIDE_BODY);
        }
        else
        {
            PlayerInventory.instance.Lock(PlayerInventory.PlayerUnlocks.HIDE_BODY);
        }

        spawnPoint.OnSpawnHere();

        OnDidRespawn?.Invoke();

        if (PreStartup.instance != null)
        {
            PreStartup.instance.OnSpawn();
        }
    }


    public static void TeleportTo(Vector3 pos, Quaternion rot)
    {
        OnTeleport?.Invoke(pos, rot);
    }

    private void OnTeleportImpl(Vector3 targetPos, Quaternion targetRot)
    {
        // Inactive rigs ignore the teleport, and the linked instances follow with their own
        // offsets.
        if (gameObject.activeInHierarchy)
        {
            transform.position = targetPos + extraOffset;
            transform.rotation = targetRot;
            for (int i = 0; i < linked.Length; i++)
            {
                linked[i].OnTeleportImpl(targetPos, targetRot);
            }
        }
    }

    public void TeleportSpawnAt(PlayerSpawnPoint spawnPoint)
    {
        SpawnAt(spawnPoint);
    }
}
