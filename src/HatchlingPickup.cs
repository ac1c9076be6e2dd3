/*
 * Turns a pickup into a timed player death. The first pickup runs the OnPickup executables,
 * subscribes to PlayerDamageable.OnRespawn and starts a waitTime timer; the timer's callback kills
 * the player with killTime and runs the OnStartKill executables. On respawn it lets go of the
 * PlayerPickupableObject on this GameObject, fires OnRespawnEvent, unsubscribes and clears
 * pickedup so it can be picked up again.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class HatchlingPickup : MonoBehaviour, PlayerPickupableObject.IPickup
{
    [SerializeField]
    protected UnityEvent OnRespawnEvent;

    [SerializeField]
    protected float waitTime;
    [SerializeField]
    protected float killTime;

    [SerializeField, InterfaceReference(typeof(IExec))]
    protected UnityEngine.Object[] OnPickup;
    [SerializeField, InterfaceReference(typeof(IExec))]
    protected UnityEngine.Object[] OnStartKill;

    private bool pickedup;

    protected void OnDestroy()
    {
        if (PlayerDamageable.instance != null)
        {
            PlayerDamageable.instance.OnRespawn -= OnRespawn;
        }
    }

    void PlayerPickupableObject.IPickup.OnPickup(PlayerPickupableObject ppo)
    {
        PickedUp();
    }

    public void PickedUp()
    {
        // Repeated pickups before the respawn are ignored, so the timer and subscription are added
        // only once per cycle.
        if (pickedup)
            return;

        for (int i = 0; i < OnPickup.Length; i++)
        {
            if (OnPickup[i] != null)
            {
                (OnPickup[i] as IExec).Execute();
            }
        }

        pickedup = true;
        PlayerDamageable.instance.OnRespawn += OnRespawn;

        TimerManager.AddTimer(waitTime, OnPickupTimer, this);
    }

    protected void OnPickupTimer()
    {
        PlayerDamageable.instance.KillPlayer(killTime, true, false);
        for (int i = 0; i < OnStartKill.Length; i++)
        {
            if (OnStartKill[i] != null)
            {
                (OnStartKill[i] as IExec).Execute();
            }
        }

    }

    protected void OnRespawn()
    {
        if (pickedup)
        {
            PlayerDamageable.instance.OnRespawn -= OnRespawn;
            GetComponent<PlayerPickupableObject>().LetGo();
            OnRespawnEvent?.Invoke();
            pickedup = false;
        }
    }
}
