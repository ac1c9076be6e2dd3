/*
 * Toggles two lists of GameObjects according to the player's inventory state. When every flag in
 * requiredLocks is locked and every flag in requiredUnlocks is unlocked, the activate list is
 * switched on and the deactivate list off; otherwise the reverse. The check runs once in Awake and
 * again on each PlayerInventory.OnUnlockChange event.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Activates if all requested inventory locks to be locked.  
/// </summary>
public class ActivateOnLock : MonoBehaviour
{
    [SerializeField, EnumMask(typeof(PlayerInventory.PlayerUnlocks))]
    protected int requiredLocks;
    [SerializeField, EnumMask(typeof(PlayerInventory.PlayerUnlocks))]
    protected int requiredUnlocks;

    [SerializeField]
    protected List<GameObject> activateOnAllLocked;
    [SerializeField]
    protected List<GameObject> deactivateOnAllLocked;

    private enum Status : int { UNCHECKED, UNLOCKED, LOCKED }
    /// <summary>
    /// Starting at UNCHECKED matches neither branch's guard, so the first evaluation always applies
    /// one branch; after that, SetActive runs only when the result flips.
    /// </summary>
    private Status status = Status.UNCHECKED;

    protected void Awake()
    {
        // Evaluated before subscribing so the objects match the current inventory from the start.
        OnUnlockChange();
        PlayerInventory.instance.OnUnlockChange += OnUnlockChange;
    }

    protected void OnDestroy()
    {
        PlayerInventory.instance.OnUnlockChange -= OnUnlockChange;
    }

    private void OnUnlockChange()
    {
        bool locked = PlayerInventory.instance.IsAllLocked(requiredLocks) && PlayerInventory.instance.IsAllUnlocked(requiredUnlocks);
        if (locked && status != Status.LOCKED)
        {
            status = Status.LOCKED;
            for (int i = 0; i < activateOnAllLocked.Count; i++)
                activateOnAllLocked[i].SetActive(true);
            for (int i = 0; i < deactivateOnAllLocked.Count; i++)
                deactivateOnAllLocked[i].SetActive(false);
        }
        else if(!locked && status != Status.UNLOCKED)
        {
            status = Status.UNLOCKED;
            for (int i = 0; i < activateOnAllLocked.Count; i++)
                activateOnAllLocked[i].SetActive(false);
            for (int i = 0; i < deactivateOnAllLocked.Count; i++)
                deactivateOnAllLocked[i].SetActive(true);
        }
    }

}
