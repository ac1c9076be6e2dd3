/*
 * Singleton inventory that keeps item stacks, currency and an unlock bit mask, saved through
 * GameSave and rebuilt on load or reload. AddItem keeps visible items at the front of the list,
 * grouped in ascending item type order, and puts hidden items after them. inventoryItemTypeOffsets
 * holds the first index of each type's group or -1, and VisibleCount marks where the visible items
 * end. Adding and removing keep this layout and the offsets in step, unlock items also set or
 * clear bits, and callbacks report each change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerInventory : GameSave.IGameSaveMainObjectAuto, GameSave.IGameSaveReload
{
	private string guidbase64;

	// Player Inventory holds an ordered list of the player's items, followed by their currency

	public enum PlayerUnlocks
	{
		WHIP				= 1<<0,
		HACKING				= 1<<1,
		BATON				= 1<<2,
		MAP					= 1<<3,
		WHISTLE				= 1<<4,
		INVENTORY			= 1<<5,
		POINTERWHISTLE		= 1<<6,
		REGULAR_CLOTHES		= 1<<7,
		HIGH_BABY_STATS		= 1<<8,
		HAMMER				= 1<<9,
		SELL_GOURD			= 1<<10,
		SELL_MELON			= 1<<11,
		SELL_POTATO			= 1<<12,
		SELL_TURNIP			= 1<<13,
		SELL_BEET			= 1<<14,
		HIDE_BODY			= 1<<15,
		PREVENT_BIRD_EQUIP	= 1<<16,
		CREDITS_SCREEN		= 1<<17,
		END_BIRD_RELEASE	= 1<<18,
		ARRROW_SWITCHING	= 1<<19,

		NONE				= 0,

		ALL					= ~0,
		/// <summary>
		/// Clears HAMMER, HIDE_BODY, PREVENT_BIRD_EQUIP and CREDITS_SCREEN (0x38200) from the full
		/// mask.
		/// </summary>
		ALLDEBUG			= ~0x38200,

		/// <summary>
		/// Bits 10 to 14, SELL_GOURD through SELL_BEET.
		/// </summary>
		PRODUCE_TROPHY		= 0x7C00, // sell all produce
	}

	[Serializable]
	public struct ItemData
	{
		public InventoryItem itemPrefab;
		[SaveElement]
		public int itemCount;
		public int vendorPrice;

		public ItemData(InventoryItem itemPrefab, int itemCount, int vendorPrice = 0)
		{
			this.itemPrefab = itemPrefab;
			this.itemCount = itemCount;
			this.vendorPrice = vendorPrice;
		}

		/// <summary>
		/// The prefab is saved by its GameObject name and resolved through ItemManager.LookupItem
		/// on load; vendorPrice is not marked for saving.
		/// </summary>
		[SaveElement]
		public string itemPrefabName
		{
			get
			{
				return itemPrefab != null ? itemPrefab.gameObject.name : null;
			}
			set
			{
				this.itemPrefab = ItemManager.LookupItem(value);
			}
		}
	}

	/// <summary>
	/// Only items, currency and playerUnlocks are saved; VisibleCount and the type offsets are
	/// rebuilt by FinishLoad.
	/// </summary>
	[SaveElement]
	private List<ItemData> items;
	[SaveElement]
	private int currency;
	[SaveElement]
	private int playerUnlocks;
	public int Count
	{
		get
		{
			return items.Count;
		}
	}

	public int VisibleCount {
		get;
		private set;
	}

	public Action<InventoryItem, int> OnAddItem;
	public Action<InventoryItem, int> OnRemoveItem;
	public Action<InventoryItem, int> OnNewItem;
	public Action<InventoryItem> OnEmptiedItem;

	public Action OnCurrencyChange;
	public Action OnUnlockChange;

	private byte[] guid = new Guid("7a1938a3-b972-4a24-99d6-9426575cbeaa").ToByteArray();

	byte[] GameSave.IGameSaveMainObjectAuto.guidBytes 
	{
		get
		{
			return guid;
		}
	}

	string GameSave.IGameSaveMainObjectAuto.guidBase64 
	{
		get
		{
			return guidbase64;
		}
		set
		{
			guidbase64 = value;
		}
	}

	public int Currency {
		get
		{
			return currency;
		}
	}

	/// <summary>
	/// Holds the index of the first visible item of each ItemType, or -1 when that type has none;
	/// ItemType values must lie from 0 to 4.
	/// </summary>
	private int[] inventoryItemTypeOffsets = new int[5];

	// instance created here, registers with save on first update
	public static readonly PlayerInventory instance = new PlayerInventory();
	private PlayerInventory() 
	{
		items = new List<ItemData>();

		Updater.instance.AddSingleUpdate(Load);
	}

	private void Load()
	{
		Debug.Log("PlayerInventory.Load()");
		GameSave.AddClassType(typeof(PlayerInventory));
		GameSave.AddClassType(typeof(PlayerInventory.ItemData));
		GameSave.AddSaveObject(this);
		GameSave.Load(guid, this, guidbase64);
		GameSave.AddReload(this);
		Debug.Log("PlayerInventory.Load() finished " + items.Count);
		this.FinishLoad();
	}

	void GameSave.IGameSaveReload.Reload() 
	{
		if (!GameSave.Load(guid, this, guidbase64))
		{
			this.ClearAll();
		}
		else
		{
			this.FinishLoad();
		}
	}

	private void FinishLoad()
	{
		// Rebuilds VisibleCount and the offsets by scanning the list, which relies on the saved
		// order already grouping visible items by type.
		this.VisibleCount = 0;
		for (int i = 0; i < this.inventoryItemTypeOffsets.Length; i++)
		{
			this.inventoryItemTypeOffsets[i] = -1;
		}
		for (int i = 0; i < items.Count; i++)
		{
			if (!this.items[i].itemPrefab.Hidden)
			{
				this.VisibleCount++;
				int itemTypeNdx = (int)this.items[i].itemPrefab.ItemType;
				if (this.inventoryItemTypeOffsets[itemTypeNdx] == -1)
				{
					this.inventoryItemTypeOffsets[itemTypeNdx] = i;
				}
			}
		}
		// Fires even when no unlock changed, so listeners refresh after every load.
		if (OnUnlockChange != null)
		{
			OnUnlockChange();
		}
	}

	private int FindItemIndex(InventoryItem item) {
		for (int x = 0; x < items.Count; x += 1) {
			if (items[x].itemPrefab == item) {
				return x; // found at index x
			}
		}
		return -1;
	}

	private int FindItemIndex(string itemName) {
		for (int x = 0; x < items.Count; x += 1) {
			if (items[x].itemPrefab.name == itemName) {
				return x; // found at index x
			}
		}
		return -1;
	}

	private void AddItem(InventoryItem item, int index, int count, bool message) {

		if (item is InventoryItemUnlock) 
		{
			var unlockItem = item as InventoryItemUnlock;
			var oldVal = playerUnlocks;
			// Unlock bits are added before any list change. DontAddToInventory items stop after
			// the optional message, with no list entry and no OnAddItem.
			playerUnlocks |= unlockItem.Unlocks;
			if (playerUnlocks != oldVal && OnUnlockChange != null) 
			{
				OnUnlockChange();
			}
			if (unlockItem.DontAddToInventory)
			{
				if (message)
				{
					ShowItemAddMessage(item, count);
				}
				return;
			}
			bool allProduce = (unlockItem.Unlocks & (int)PlayerUnlocks.PRODUCE_TROPHY) != 0; 
			// The trophy is awarded only when this item carries a produce bit and the five produce
			// bits go from incomplete to all set.
			if (allProduce && ((oldVal & (int)PlayerUnlocks.PRODUCE_TROPHY)  != (int)PlayerUnlocks.PRODUCE_TROPHY) &&
				((playerUnlocks & (int)PlayerUnlocks.PRODUCE_TROPHY) == (int)PlayerUnlocks.PRODUCE_TROPHY)) {
				TrophyManager.AwardTrophy(TrophyManager.TrophyValues.COLLECTALLSEEDS);
			}
		}

		if (index == -1) {
			index = items.Count;

			// Hidden items are appended after everything, outside the typed groups.
			if (item.Hidden)
			{
				items.Add(new ItemData(item, count));
			}
			else 
			{
				int itemTypeNdx = (int)item.ItemType;
				int itemOffset = inventoryItemTypeOffsets[itemTypeNdx];
				// An empty type takes the start of the next later non-empty group, or the end of
				// the visible items. For example, offsets [0,-1,3,-1,-1] with VisibleCount 5,
				// adding type 1, insert at 3.
				if (itemOffset == -1) 
				{
					for (int i = itemTypeNdx; i < this.inventoryItemTypeOffsets.Length; i += 1)
					{
						if (this.inventoryItemTypeOffsets[i] >= 0)
						{
							itemOffset = this.inventoryItemTypeOffsets[i];
							this.inventoryItemTypeOffsets[itemTypeNdx] = itemOffset;
							break;
						}
					}
					if (itemOffset == -1) 
					{
						itemOffset = this.VisibleCount;
						this.inventoryItemTypeOffsets[itemTypeNdx] = itemOffset;
					}
				}
				// Each later group moves down one slot, so in that example type 2 becomes 4.
				for (int j = itemTypeNdx + 1; j < this.inventoryItemTypeOffsets.Length; j += 1) 
				{
					if (this.inventoryItemTypeOffsets[j] >= 0)
					{
						this.inventoryItemTypeOffsets[j] = this.inventoryItemTypeOffsets[j] + 1;
					}
				}
				items.Insert(itemOffset, new ItemData(item, count));
				index = itemOffset;
				VisibleCount++;
			}
			
			if (OnNewItem != null) {
				OnNewItem(item, items[index].itemCount);
			}

		} else if (!item.Unique) {
			// A known item adds to its stack unless it is Unique; then the count stays the same
			// and only the callbacks and message run.
			items[index] = new ItemData(item, items[index].itemCount + count);
		}

		if (OnAddItem != null) {
			OnAddItem(item, items[index].itemCount);
		}

		if (message) {
			ShowItemAddMessage(item, count);
		}
	}

	public void AddItem(string itemName, int count = 1, bool message = false) {	
		InventoryItem mine;
		int index = FindItemIndex(itemName);
		if (index == -1) {
			// A name not in the list is resolved through ItemManager; an unknown name throws.
			mine = ItemManager.LookupItem(itemName);
			if (mine == null) {
				throw new System.ArgumentException("AddItem for nonexistent item " + itemName);
			}
		} else {
			mine = items[index].itemPrefab;
		}
		AddItem(mine, index, count, message);
	}

	public void AddItem(InventoryItem item, int count = 1, bool message = false) {	
		int index = FindItemIndex(item);
		AddItem(item, index, count, message);
	}

	public void ShowItemAddMessage(InventoryItem item, int count)
	{
		ItemGetNotificationManager.instance.AddItem(item, count);
	}

	private void RemoveItem(int index, InventoryItem item, int count) {
		if (count <= 0) {
			return;
		}
		// A missing or short stack throws for ordinary items. Unlock items pass through with the
		// list untouched, so their bits can still be cleared below.
		if (index == -1 || (items[index]).itemCount < count) {
			// need unlocks to be removed regardless of whether nothing was in inventory to remove from
			int itemCount = 0;
			if (index != -1)
			{
				itemCount = items[index].itemCount;
			}
			if (!(item is InventoryItemUnlock))
			{
				throw new ArgumentException("Cannot remove " + count + " " + item.name + " from inventory, have " + itemCount);
			}
		} else {
			// OnRemoveItem gets the remaining count, which may be 0 just before the entry is
			// removed.
			items[index] = new ItemData(item, items[index].itemCount - count);
			if (OnRemoveItem != null) {
				OnRemoveItem(item, items[index].itemCount);
			}
			if (items[index].itemCount == 0) {
				items.RemoveAt(index);

				if (!item.Hidden)
				{
					this.VisibleCount--;
					// A type whose start pointed at the removed slot is cleared if that slot now
					// lies past the visible items or holds another type. Starts after the slot
					// shift back by one and get the same check.
					for (int i = 0; i < this.inventoryItemTypeOffsets.Length; i++)
					{
						if (this.inventoryItemTypeOffsets[i] != -1)
						{
							if (this.inventoryItemTypeOffsets[i] == index && 
								(this.inventoryItemTypeOffsets[i] >= this.VisibleCount 
									|| (int)this.items[this.inventoryItemTypeOffsets[i]].itemPrefab.ItemType != i)) 
							{
								this.inventoryItemTypeOffsets[i] = -1;
							}
							if (this.inventoryItemTypeOffsets[i] > index)
							{ 
								this.inventoryItemTypeOffsets[i] = this.inventoryItemTypeOffsets[i] - 1;
								if (this.inventoryItemTypeOffsets[i] >= this.VisibleCount ||
									(int)this.items[this.inventoryItemTypeOffsets[i]].itemPrefab.ItemType != i) 
								{
									this.inventoryItemTypeOffsets[i] = -1;
								}
							}
						}
					}
				}

				if (OnEmptiedItem != null) {
					OnEmptiedItem(item);
				}
			}

		}

		// Bits are cleared only for DontAddToInventory unlock items; unlock items kept as list
		// entries keep their bits.
		if (item is InventoryItemUnlock)
		{
			var unlockItem = item as InventoryItemUnlock;
			if (unlockItem.DontAddToInventory) 
			{
				var oldVal = playerUnlocks;
				playerUnlocks &= ~unlockItem.Unlocks;
				if (playerUnlocks != oldVal && OnUnlockChange != null) 
				{
					OnUnlockChange();
				}
			}
		}
	}

	public void RemoveItem(InventoryItem item, int count = 1) {
		int index = FindItemIndex(item);
		RemoveItem(index, item, count);
	}

	public void RemoveItem(string itemName, int count) {
		int index = FindItemIndex(itemName);
		InventoryItem mine;
		if (index == -1) {
			mine = ItemManager.LookupItem(itemName);
			// A name missing from the list is allowed only for unlock items, which may be removed
			// without a stack.
			if (mine == null || !(mine is InventoryItemUnlock)) {
				throw new ArgumentException("Cannot remove " + count + " " + itemName + " from inventory, not found");
			}
		} else {
			mine = items[index].itemPrefab;
		}		
		RemoveItem(index, mine, count);
	}

	public int GetItemCount(InventoryItem item) {
		int index = FindItemIndex(item);
		if (index == -1) {
			return 0; // item doesn't exist
		}
		return items[index].itemCount;
	}

	public PlayerInventory.ItemData GetItemAtIndex(int index) {
		return items[index];
	}

	public PlayerInventory.ItemData GetItemAtIndex(int index, InventoryItem.InventoryItemType itemType) 
	{
		// index counts from the start of that type's group; GetCategoryCount gives the group size.
		int itemOffset = this.inventoryItemTypeOffsets[(int)itemType];
		if (itemOffset == -1)
		{
			throw new Exception("No items of type");
		}
		return items[index + itemOffset];
	}

	public PlayerInventory.ItemData GetItemAtIndex(int index, PlayerHandTriggerInventoryWorldInteraction worldInteraction)
	{
		// Returns the index-th item, counting from 0, that worldInteraction can use, in list
		// order; if none matches, the first list entry is returned.
		int usableIndex = -1;
		for (int i = 0; i < items.Count; i++)
		{
			if (worldInteraction.CanUseItem(this.items[i].itemPrefab))
			{
				usableIndex++;
			}
			if (index == usableIndex)
			{
				return items[i];
			}
		}
		return items[0];
	}


	// Return zero if not found, otherwise count of item
	public int GetItemCount(string itemName) {
		int index = FindItemIndex(itemName);
		if (index == -1) {
			return 0;
		}
		return items[index].itemCount;
	}

	public void AddCurrency(int amount) {
		// Zero and negative amounts are ignored, with no callback.
		if (amount > 0) {
			currency += amount;
			if (OnCurrencyChange != null) {
				OnCurrencyChange();
			}
		}
	}
	public bool TryDeductCurrency(int amount) {
		// When funds are short, returns false and leaves currency unchanged.
		if (currency >= amount) {
			currency -= amount;
			if (OnCurrencyChange != null)
			{
				OnCurrencyChange();
			}
			return true;
		} else {
			return false;
		}
	}

	public void Lock(PlayerUnlocks unl)
	{
		var oldUnlocks = playerUnlocks;
		playerUnlocks &= ~(int)unl;
		if (oldUnlocks != playerUnlocks && OnUnlockChange != null)
		{
			OnUnlockChange();
		}
	}
	public void Unlock(PlayerUnlocks unl)
	{
		var oldUnlocks = playerUnlocks;
		playerUnlocks |= (int)unl;
		if (oldUnlocks != playerUnlocks && OnUnlockChange != null)
		{
			OnUnlockChange();
		}
	}
	public bool IsUnlocked(PlayerUnlocks unl) 
	{
		// True when any bit of unl is set; IsUnlocked(NONE) is always false and IsLocked(NONE)
		// always true.
		return 0 != (playerUnlocks & (int)unl);
	}

	public bool IsLocked(PlayerUnlocks unl) 
	{
		return 0 == (playerUnlocks & (int)unl);
	}

	/// <summary>
	/// Requires every bit in the mask, for example PRODUCE_TROPHY for all five produce unlocks.
	/// </summary>
	public bool IsAllUnlocked(int unl) {
		return (playerUnlocks & unl) == unl;
	}

	public bool IsAllLocked(int unl) {
		return (playerUnlocks & unl) == 0;
	}

	public void ClearAll() {
		// Unlocks reset and OnUnlockChange fires before the items are removed back to front, with
		// OnEmptiedItem fired for each.
		currency = 0;
		playerUnlocks = 0;
		if (OnUnlockChange != null)
		{
			OnUnlockChange();
		}
		for (int x = items.Count - 1; x >= 0; x -= 1) {
			InventoryItem item = items[x].itemPrefab;
			items.RemoveAt(x);
			
			if (!item.Hidden) {
				VisibleCount -= 1;
			}

			if (OnEmptiedItem != null) {
				OnEmptiedItem(item);
			}
		}
		VisibleCount = 0;
		for (int i = 0; i < inventoryItemTypeOffsets.Length; i += 1)
		{
			inventoryItemTypeOffsets[i] = -1;
		}
	}

	public int GetCategoryCount(InventoryItem.InventoryItemType invItemType) 
	{
		int offset = this.inventoryItemTypeOffsets[(int)invItemType];
		if (offset == -1)
		{
			return 0;
		}
		// A group ends where the next later non-empty group begins, or at VisibleCount. Offsets
		// [0,-1,3,-1,-1] with VisibleCount 5 give 3 for type 0 and 2 for type 2.
		for (int i = ((int)invItemType) + 1; i < this.inventoryItemTypeOffsets.Length; i += 1)
		{
			if (this.inventoryItemTypeOffsets[i] != -1)
			{
				return this.inventoryItemTypeOffsets[i] - offset;
			}
		}
		return this.VisibleCount - offset;
	}

	public int GetWorldInteractionCount(PlayerHandTriggerInventoryWorldInteraction worldInteraction)
	{
		// Counts the same entries that GetItemAtIndex walks for this worldInteraction.
		int usableCount = 0;
		for (int i = 0; i < this.items.Count; i++)
		{
			if (worldInteraction.CanUseItem(this.items[i].itemPrefab))
			{
				usableCount++;
			}
		}
		return usableCount;
	}
}
