/*
 * A singleton registry that maps item object names to InventoryItem assets, built in Awake from
 * allItems. LookupItem returns null for unknown names and needs Awake to have run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemManager : MonoBehaviour
{
    public static ItemManager instance { get; private set; }

    [SerializeField]
    protected InventoryItem mapItemPrefab;
    public InventoryItem MapItemPrefab { get { return mapItemPrefab; } }

    [SerializeField]
    protected InventoryItem[] allItems;

    private Dictionary<string, InventoryItem> itemDict;

    private void Awake()
    {
        instance = this;

        itemDict = new Dictionary<string, InventoryItem>(allItems.Length);
        for(int i = 0; i < allItems.Length; ++i)
        {
            if(allItems[i] != null)
            {
                // Null entries are skipped; when two items share a name, the later one wins.
                itemDict[allItems[i].name] = allItems[i];
            }
        }
    }

    public static InventoryItem LookupItem(string itemName)
    {
        InventoryItem result  = null;
        instance.itemDict.TryGetValue(itemName, out result);

        return result;
    }

    [ContextMenu("Debug Add All")]
    protected void DebugAddAll()
    {
        // Adds one of every item without notification, and only in play mode.
        if (Application.isPlaying)
        {
            for (int i = 0; i < allItems.Length; ++i)
            {
                PlayerInventory.instance.AddItem(allItems[i], 1, false);
            }
        }
    }
}
