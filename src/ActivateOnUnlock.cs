/*
 * Switches two lists of GameObjects according to PlayerInventory. When every flag in
 * requiredUnlocks is unlocked, activateOnAllUnlocked turns on and deactivateOnAllUnlocked off;
 * otherwise the reverse. Locked flags are not checked. It evaluates once in Awake and again on
 * each OnUnlockChange event.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Activates if all requested inventory element are unlocked.  Ignores locks
/// </summary>
public class ActivateOnUnlock : MonoBehaviour
{
    [SerializeField, EnumMask(typeof(PlayerInventory.PlayerUnlocks))]
    protected int requiredUnlocks;

    [SerializeField]
    protected List<GameObject> activateOnAllUnlocked;
    [SerializeField]
    protected List<GameObject> deactivateOnAllUnlocked;

    private enum Status : int { UNCHECKED, UNLOCKED, LOCKED }
    /// <summary>
    /// UNCHECKED matches neither branch's guard, so the first evaluation always applies; afterwards
    /// SetActive runs only when the result changes.
    /// </summary>
    private Status status = Status.UNCHECKED;

    protected void Awake()
    {
        // Called before subscribing so the lists reflect the inventory as it stands at load.
        OnUnlockChange();
        PlayerInventory.instance.OnUnlockChange += OnUnlockChange;
    }

    protected void OnDestroy()
    {
        PlayerInventory.instance.OnUnlockChange -= OnUnlockChange;
    }

    private void OnUnlockChange()
    {
        bool unlocked = PlayerInventory.instance.IsAllUnlocked(requiredUnlocks);
        if (unlocked && status != Status.UNLOCKED)
        {
            status = Status.UNLOCKED;
            for (int i = 0; i < activateOnAllUnlocked.Count; i++)
                activateOnAllUnlocked[i].SetActive(true);
            for (int i = 0; i < deactivateOnAllUnlocked.Count; i++)
                deactivateOnAllUnlocked[i].SetActive(false);
        }
        else if (!unlocked && status != Status.LOCKED)
        {
            status = Status.LOCKED;
            for (int i = 0; i < activateOnAllUnlocked.Count; i++)
                activateOnAllUnlocked[i].SetActive(false);
            for (int i = 0; i < deactivateOnAllUnlocked.Count; i++)
                deactivateOnAllUnlocked[i].SetActive(true);
        }
    }

}
