/*
 * Runs a shop. Trigger areas report the player entering and leaving, which toggles HasPlayer,
 * makes this vendor the static current one for shop text, and shows localized welcome and goodbye
 * lines. Item queries turn the serialized sale list into inventory entries and prices, and treat
 * an item as locked when its objective, unlock or required item is missing. When a linked
 * conversation ends with the ink integer ShouldOpenInventory equal to 1, a per-frame update waits
 * for a screen fade to go out and back before it opens the inventory UI for this vendor. Otherwise
 * the finishing music transition plays.
 */
using DG.Tweening;
using I2.Loc;
using System;
using TMPro;
using UnityEngine;

public class Vendor : MonoBehaviour
{
    [Serializable]
    public struct VendorItemData
    {
        [SerializeField]
        private InventoryItem itemPrefab;
        [SerializeField]
        private int vendorCost;
        [SerializeField]
        private PlayerInventory.PlayerUnlocks unlockRequirement;
        [SerializeField]
        private InventoryItem requiredItem;
        [SerializeField]
        private ObjectiveDefinition requiredObjective;

        public InventoryItem ItemPrefab
        {
            get
            {
                return itemPrefab;
            }
        }
        public int VendorCost
        {
            get
            {
                return vendorCost;
            }
        }
        public PlayerInventory.PlayerUnlocks UnlockRequirement
        {
            get
            {
                return unlockRequirement;
            }
        }
        public ObjectiveDefinition RequiredObjective
        {
            get
            {
                return requiredObjective;
            }
        }
        public InventoryItem RequiredItem
        {
            get
            {
                return requiredItem;
            }
        }
    }
    
    [SerializeField]
    protected VendorItemData[] itemDataForSale;
    [SerializeField]
    protected string soldToVendorText;
    [SerializeField]
    protected string welcomeText;
    [SerializeField]
    protected string goodbyeText;
    [SerializeField]
    protected TextMeshPro vendorTextMesh;
    [SerializeField]
    protected InkConversation linkedConversation;
    [SerializeField]
    protected MusicTransition finishMusicTransition;

    /// <summary>
    /// PickUpVendorItem and ReleasedVendorItem move this up and down by one.
    /// </summary>
    private int itemHoldCount = 0;

    public bool HasPlayer
    {
        get;
        private set;
    }

    protected void Awake()
    {
        if(linkedConversation)
        {
            // The end of the conversation drives the choice in OnLeaveConversation between opening
            // the inventory and playing the music transition.
            linkedConversation.OnLeaveConversation += OnLeaveConversation;
        }
    }

    /// <summary>
    /// The vendor whose area the player entered most recently; AddCurrentVendorText reaches it
    /// without needing a reference.
    /// </summary>
    private static Vendor current;

    protected void OnDisable()
    {
        // Drops a pending fade wait so the inventory is not opened later for a disabled vendor.
        if (waitForFadeUpdateHandle.IsValid)
        {
            Updater.instance.RemoveUpdate(waitForFadeUpdateHandle);
            waitForFadeUpdateHandle.Invalidate();
        }
    }

    public void AddVendorText(string vendorText)
    {
        // Without a text mesh, lines go to the HUD conversation messages instead.
        if(vendorTextMesh == null)
        {
            HudConvoMessageManager.instance.AddMessage(vendorText);
            return;
        }
        vendorTextMesh.text = vendorText;
    }

    public static void AddCurrentVendorText(string vendorText)
    {
        if(current != null)
        {
            current.AddVendorText(vendorText);
        }
    }
    
    public void EnterVendorArea()
    {
        HasPlayer = true;

        current = this;

        if(!string.IsNullOrEmpty(welcomeText))
        {
            AddVendorText(LocalizationManager.GetTranslation(welcomeText));
        }
    }

    public void UnsetFromInventory()
    {
        // Reset music
        if (finishMusicTransition != null)
        {
            finishMusicTransition.DoTransition();
        }
    }

    public void LeaveVendorArea()
    {
        HasPlayer = false;

        PlayerInventoryUI.instance.SetVendor(null);
        
        if(!string.IsNullOrEmpty(goodbyeText))
        {
            AddVendorText(LocalizationManager.GetTranslation(goodbyeText));
        }

        current = null;
    }

    public void PickUpVendorItem()
    {
        itemHoldCount++;
    }

    public void ReleasedVendorItem()
    {
        itemHoldCount--;
    }

    public void ItemSoldToVendor()
    {
        if(!string.IsNullOrEmpty(soldToVendorText))
        {
            AddVendorText(LocalizationManager.GetTranslation(soldToVendorText));
        }
    }

    public int ItemCount
    {
        get
        {
            return itemDataForSale.Length;
        }
    }

    public PlayerInventory.ItemData GetItemAtIndex(int i)
    {
        if(i < 0 || i >= itemDataForSale.Length)
        {
            throw new ArgumentOutOfRangeException("i", i, "item data index out of range");
        }

        // Count is always 1. The cost becomes -1 when the item is locked, meaning its required
        // objective is incomplete, its unlock is not owned, or the player holds none of its
        // required item; otherwise the serialized cost is passed through.
        return new PlayerInventory.ItemData(itemDataForSale[i].ItemPrefab,
            1, (((itemDataForSale[i].RequiredObjective != null && !ObjectiveManager.instance.IsObjectiveComplete(itemDataForSale[i].RequiredObjective)) ||
            (itemDataForSale[i].UnlockRequirement != PlayerInventory.PlayerUnlocks.NONE &&
            !PlayerInventory.instance.IsUnlocked(itemDataForSale[i].UnlockRequirement)) ||
            (itemDataForSale[i].RequiredItem != null && PlayerInventory.instance.GetItemCount(itemDataForSale[i].RequiredItem) == 0))
            ? -1 : itemDataForSale[i].VendorCost));
    }

    public int GetItemIndex(InventoryItem itemPrefab)
    {
        for(int i = 0; i < itemDataForSale.Length; i++)
        {
            if(itemDataForSale[i].ItemPrefab == itemPrefab)
            {
                return i;
            }
        }
        return -1;
    }

    public int GetPrice(InventoryItem itemPrefab)
    {
        int itemIndex = GetItemIndex(itemPrefab);
        if(itemIndex >= 0)
        {
            // This is the same lock test as GetItemAtIndex, but here a locked item, an owned
            // unique item and an item not on sale all price at int.MaxValue.
            bool locked = (itemDataForSale[itemIndex].RequiredObjective != null && !ObjectiveManager.instance.IsObjectiveComplete(itemDataForSale[itemIndex].RequiredObjective)) ||
                (itemDataForSale[itemIndex].UnlockRequirement != PlayerInventory.PlayerUnlocks.NONE &&
                !PlayerInventory.instance.IsUnlocked(itemDataForSale[itemIndex].UnlockRequirement)) ||
                (itemDataForSale[itemIndex].RequiredItem != null && PlayerInventory.instance.GetItemCount(itemDataForSale[itemIndex].RequiredItem) == 0);
            if(locked)
            {
                return int.MaxValue;
            }

            // A unique item the player already holds at least one of can't be bought again.
            if(itemPrefab.Unique && PlayerInventory.instance.GetItemCount(itemPrefab) > 0)
            {
                return int.MaxValue;
            }

            return itemDataForSale[itemIndex].VendorCost;
        }

        return int.MaxValue;
    }

    private const string INTVAR_OPEN_INVENTORY = "ShouldOpenInventory";

    private void OnLeaveConversation()
    {
        int openInventory = 0;
        bool openedInventoryThruInk = false;

        // The ink integer is read and then removed, so a value of 1 triggers at most one open per
        // conversation end.
        if(InkManager.instance.TryGetInkInt(INTVAR_OPEN_INVENTORY, out openInventory))
        {
            if(openInventory == 1)
            {
                openedInventoryThruInk = true;
                // The delegate is cached once so the same instance is registered each time.
                if(WaitForFadeUpdateAction == null)
                {
                    WaitForFadeUpdateAction = WaitForFadeUpdate;
                }
                // Prevents registering a second wait while one is pending; fadeStarted restarts
                // the two-phase wait.
                if(!waitForFadeUpdateHandle.IsValid)
                {
                    waitForFadeUpdateHandle = Updater.instance.AddUpdate(WaitForFadeUpdateAction);
                    fadeStarted = false;
                }
            }

            InkManager.instance.RemoveInkInt(INTVAR_OPEN_INVENTORY);
        }

        // Reset music
        if (!openedInventoryThruInk && finishMusicTransition != null)
        {
            finishMusicTransition.DoTransition();
        }
    }

    private Updater.UpdateHandle waitForFadeUpdateHandle;
    private Action WaitForFadeUpdateAction;
    private bool fadeStarted = false;
    /// <summary>
    /// Works in two phases: it waits until CombinedFade.FadeOpacity rises above zero, then until it
    /// falls back to exactly zero, and only then unregisters itself and opens the inventory.
    /// </summary>
    private void WaitForFadeUpdate()
    {
        if (!fadeStarted)
        {
            if (CombinedFade.FadeOpacity > 0)
            {
                fadeStarted = true;
            }
        }
        else
        {
            if (CombinedFade.FadeOpacity == 0)
            {
                waitForFadeUpdateHandle.Invalidate();
                // This runs from inside the update callback, so it removes the update that is
                // running now.
                Updater.instance.RemoveCurrentUpdate();
                fadeStarted = false;
                OpenInventory();
            }
        }
    }

    private void OpenInventory()
    {
        // The vendor is set before Open, so the inventory that opens is tied to this shop.
        PlayerInventoryUI.instance.SetVendor(this);
        PlayerInventoryUI.instance.Open(false);
    }
}
