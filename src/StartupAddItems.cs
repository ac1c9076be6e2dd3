/*
 * On Start, gives one of each listed item the player does not already have, filtered by save type:
 * EXPLORATION only in exploration saves, NORMAL only in other saves, and BOTH always.
 */
using UnityEngine;

public class StartupAddItems : MonoBehaviour
{
    protected enum AddType
    {
        EXPLORATION,
        NORMAL,
        BOTH
    }

    [SerializeField]
    protected AddType addType;

    [SerializeField]
    protected InventoryItem[] items;

    protected void Start()
    {
        if ((addType == AddType.EXPLORATION && !GameSave.IsExploreSave) || (addType == AddType.NORMAL && GameSave.IsExploreSave))
            return;

        for (int i = 0; i < items.Length; ++i)
        {
            // Items already owned are skipped, so repeated starts do not stack copies.
            if (PlayerInventory.instance.GetItemCount(items[i]) > 0)
                continue;

            PlayerInventory.instance.AddItem(items[i], 1, false);
        }
    }
}
