/*
 * An item that carries a bitmask of player unlocks and a flag for not adding it to the inventory.
 * Running it through IExec adds one copy silently.
 */
using UnityEngine;

public class InventoryItemUnlock : InventoryItem, IExec
{
    [SerializeField]
    [EnumMask(typeof(PlayerInventory.PlayerUnlocks), false)]
    protected int unlocks;

    [SerializeField]
    protected bool dontAddToInventory = false;

    public int Unlocks
    {
        get
        {
            return unlocks;
        }
    }

    public bool DontAddToInventory { get { return dontAddToInventory; } }

    void IExec.Execute()
    {
        AddToInventorySilent();
    }
}
