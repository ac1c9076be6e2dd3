/*
 * Gives the player a configured set of items and currency, then switches off a saved object so its
 * inactive state is saved.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class LootGroup : MonoBehaviour
{
    [SerializeField]
    protected InventoryItem[] invItems;
    [SerializeField]
    protected int[] counts;
    [SerializeField]
    protected int currency;
    [SerializeField]
    protected SaveObjectActivator saveInactive;

    private UnityGuidWrapper inactiveGuid;

    protected void Awake()
    {
        if (saveInactive != null)
        {
            inactiveGuid = saveInactive.MyGuid;
        }
    }

    public void GiveLoot()
    {
        for (int i = 0; i < invItems.Length; ++i)
        {
            // Counts pair with items by index, and items beyond the end of counts get one each;
            // with three items and two counts, the third gets 1.
            if (i >= counts.Length)
            {
                PlayerInventory.instance.AddItem(invItems[i], 1, true);
            }
            else
            {
                PlayerInventory.instance.AddItem(invItems[i], counts[i], true);
            }
        }
        // The reward sound plays only when there is currency to give.
        if (currency > 0)
        {
            MasterAudio.PlaySound3DAtVector3AndForget("ui_pickup_reward", transform.position);
            PlayerInventory.instance.AddCurrency(currency);
        }

        // The guid is taken in Awake; with no saveInactive set, nothing is deactivated.
        if (inactiveGuid != null)
        {
            SaveObjectActivator.SetActive(inactiveGuid, false);
        }
    }
}
