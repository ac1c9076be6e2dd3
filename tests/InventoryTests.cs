/*
 * Tests drive the shared PlayerInventory instance through its public calls and check counts,
 * ordering by category, unlock bits, currency, events and a save and reload through GameSave. The
 * helpers build item and pickup prefabs with EngineLoop.CreatePrefab and fill their private fields
 * through TestKit.Set, and Pickup links item and pickup both ways. The inventory is one instance
 * for all tests, so most tests clear it first or remove what they added, and unhook their event
 * handlers in finally. Inventory() should be the first call in a test, since registration with the
 * save system happens on the frame it runs.
 */
using System;
using UnityEngine;
using Xunit;

// The player's inventory (PlayerInventory.instance, a save object): items collected into the backpack, taken out,
// stacked, ordered by category, unlock items, currency, and the inventory's trip through GameSave.
// The internal helpers here build item prefabs, pickups and the inventory UI for CraftingTests and VendorTests too.
public class InventoryTests
{
	// ---- helpers (shared with CraftingTests and VendorTests) ----

	// The inventory registers with the save system on the first update after it is made; run that frame first.
	internal static PlayerInventory Inventory()
	{
		PlayerInventory inv = PlayerInventory.instance;
		EngineLoop.RunFrame();
		return inv;
	}

	/// <summary>
	/// A random suffix keeps items distinct, because items are also looked up by name and several
	/// tests reuse names such as Salt and Hat; "Salt" becomes "Salt_" plus the first 8 of the 32
	/// hex digits of an "N"-format GUID.
	/// </summary>
	internal static string UniqueName(string name) => name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);

	// An item prefab (an asset: it gets no messages), as ItemManager and the pickups reference it.
	internal static T Item<T>(string name, InventoryItem.InventoryItemType type = InventoryItem.InventoryItemType.DEFAULT,
		bool hidden = false, bool unique = false, Action<T> fill = null) where T : InventoryItem
	{
		// Assigned inside the build callback, so this stays null unless CreatePrefab runs the
		// callback before it returns.
		T item = null;
		EngineLoop.CreatePrefab(UniqueName(name), go =>
		{
			item = go.AddComponent<T>();
			TestKit.Set(item, "itemType", type);
			TestKit.Set(item, "hidden", hidden);
			TestKit.Set(item, "unique", unique);
			// fill runs after the three defaults are set, so it can overwrite them or set fields
			// only a subtype has, such as unlocks on InventoryItemUnlock.
			fill?.Invoke(item);
		});
		return item;
	}

	internal static InventoryItem Item(string name, InventoryItem.InventoryItemType type = InventoryItem.InventoryItemType.DEFAULT,
		bool hidden = false, bool unique = false) => Item<InventoryItem>(name, type, hidden, unique);

	// The world object of an item (a prefab with a body and a collider), linked both ways as the item assets are.
	internal static PlayerPickupableObject Pickup(InventoryItem item, PlayerPickupableObject.BackpackBehavior backpack,
		int sellValue = 0, params CraftingIngredientDefinition[] ingredientKinds)
	{
		PlayerPickupableObject pickup = null;
		EngineLoop.CreatePrefab(item.name + "_pickup", go =>
		{
			Rigidbody body = go.AddComponent<Rigidbody>();
			// A kinematic body is not moved by the physics simulation, so instances stay where
			// they are placed.
			body.isKinematic = true;
			go.AddComponent<SphereCollider>();
			pickup = go.AddComponent<PlayerPickupableObject>();
			TestKit.Set(pickup, "inventoryItemPrefab", item);
			TestKit.Set(pickup, "backpackBehavior", backpack);
			TestKit.Set(pickup, "body", body);
			TestKit.Set(pickup, "sellValue", sellValue);
			TestKit.Set(pickup, "noWhip", true);
			// Only pickups given ingredient kinds get a CraftingIngredient; with none passed, the
			// params array is empty, not null.
			if (ingredientKinds.Length > 0)
			{
				CraftingIngredient ci = go.AddComponent<CraftingIngredient>();
				TestKit.Set(ci, "definitions", ingredientKinds);
			}
		});
		// The back link is set after the prefab exists, closing the two-way link; the placement
		// tests expect the object taken out to point back at this item.
		TestKit.Set(item, "pickupObjectPrefab", pickup);
		return pickup;
	}

	// The inventory panel as the scene holds it (closed), with the objects its Awake and mode switches touch.
	internal static PlayerInventoryUI MakeUI()
	{
		// The root starts disabled, so the panel starts closed.
		PanelUIRoot root = TestKit.Make<PanelUIRoot>(r => r.enabled = false);
		return TestKit.Make<PlayerInventoryUI>(ui =>
		{
			TestKit.Set(ui, "panelRoot", root);
			TestKit.Set(ui, "itemsPerRow", 4);
			// With 4 items per row and 2 rows, a page holds 8 items.
			TestKit.Set(ui, "rowsPerPage", 2);
			foreach (string f in new[] { "activeWhenOpen", "buyModeElementRoot", "sellModeElementRoot", "ingredientModeElementRoot",
				"recipeModeElementRoot", "worldInteractionModeElementRoot", "nextPageArrow", "prevPageArrow", "nextPageArrowMesh", "prevPageArrowMesh" })
			{
				// Each named field gets its own empty GameObject, so Awake and the mode switches
				// find an object to toggle.
				TestKit.Set(ui, f, new GameObject(f));
			}
		});
	}

	internal static void Dispose(params Component[] parts)
	{
		foreach (Component c in parts)
		{
			// Parts destroyed earlier read as null through Unity's equality and are skipped.
			if (c != null) UnityEngine.Object.Destroy(c.gameObject);
		}
		// Object.Destroy takes effect only at the end of the frame, so a frame is run before the
		// next test looks at the scene.
		EngineLoop.RunFrame();
	}

	// ---- the job ----

	[Fact]
	public void PickupsPutInTheBackpackStackInTheInventoryAndComeOutOneAtATime()
	{
		PlayerInventory inv = Inventory();
		PlayerInventoryUI ui = MakeUI();
		InventoryItem apple = Item("Apple");
		PlayerPickupableObject applePrefab = Pickup(apple, PlayerPickupableObject.BackpackBehavior.COLLECT);
		PlayerPickupableObject first = UnityEngine.Object.Instantiate(applePrefab);
		PlayerPickupableObject second = UnityEngine.Object.Instantiate(applePrefab);

		// A COLLECT pickup with an item reports true from OnBackpack.
		Assert.True(first.OnBackpack());
		Assert.True(second.OnBackpack());
		EngineLoop.RunFrame();
		Assert.Equal(2, inv.GetItemCount(apple));
		Assert.Equal(2, inv.GetItemCount(apple.name));
		// The pickups are gone only after the frame above, because destruction is deferred.
		Assert.True(first == null && second == null); // collected pickups leave the world

		Transform spot = new GameObject("spot").transform;
		// Taking one out lowers the count by one: 2 becomes 1.
		PlayerPickupableObject taken = apple.UseFromInventoryForPlacement(spot);
		Assert.NotNull(taken);
		Assert.Same(apple, taken.InventoryItemPrefab);
		Assert.Equal(1, inv.GetItemCount(apple));

		Assert.True(taken.OnBackpack());
		// Putting it back collects it again: 1 becomes 2.
		Assert.Equal(2, inv.GetItemCount(apple));

		// Removes both apples so the shared inventory is left as it was found.
		inv.RemoveItem(apple, 2);
		Dispose(ui, spot);
	}

	// ---- the rules it rests on ----

	[Fact]
	public void ItemsAreGroupedByCategoryAheadOfHiddenOnesAndCategoriesFollowAddsAndRemoves()
	{
		PlayerInventory inv = Inventory();
		// Cleared so the order read below holds only these six items.
		inv.ClearAll();
		InventoryItem misc = Item("Misc");
		InventoryItem salt = Item("Salt", InventoryItem.InventoryItemType.INGREDIENT);
		InventoryItem herb = Item("Herb", InventoryItem.InventoryItemType.INGREDIENT);
		InventoryItem hat = Item("Hat", InventoryItem.InventoryItemType.BIRDGEAR);
		InventoryItem seed = Item("Seed", InventoryItem.InventoryItemType.PLANTABLE);
		InventoryItem secret = Item("Secret", InventoryItem.InventoryItemType.INGREDIENT, hidden: true);

		inv.AddItem(hat);
		inv.AddItem(secret);
		inv.AddItem(salt);
		inv.AddItem(seed);
		inv.AddItem(misc);
		inv.AddItem(herb);

		// DEFAULT, INGREDIENT (newest first), BIRDGEAR, PLANTABLE, then the hidden item.
		Assert.Equal(new[] { misc, herb, salt, hat, seed, secret }, Order(inv));
		Assert.Equal(6, inv.Count);
		Assert.Equal(5, inv.VisibleCount);
		Assert.Equal(1, inv.GetCategoryCount(InventoryItem.InventoryItemType.DEFAULT));
		Assert.Equal(2, inv.GetCategoryCount(InventoryItem.InventoryItemType.INGREDIENT));
		Assert.Equal(1, inv.GetCategoryCount(InventoryItem.InventoryItemType.BIRDGEAR));
		Assert.Equal(0, inv.GetCategoryCount(InventoryItem.InventoryItemType.RECIPE));
		Assert.Equal(1, inv.GetCategoryCount(InventoryItem.InventoryItemType.PLANTABLE));
		// Index 1 within INGREDIENT is salt, because herb was added after salt and newer items
		// sort ahead.
		Assert.Same(salt, inv.GetItemAtIndex(1, InventoryItem.InventoryItemType.INGREDIENT).itemPrefab);
		Assert.Same(seed, inv.GetItemAtIndex(0, InventoryItem.InventoryItemType.PLANTABLE).itemPrefab);

		// Emptying the only BIRDGEAR item closes that category; the later one moves down.
		inv.RemoveItem(hat);
		Assert.Equal(0, inv.GetCategoryCount(InventoryItem.InventoryItemType.BIRDGEAR));
		Assert.Same(seed, inv.GetItemAtIndex(0, InventoryItem.InventoryItemType.PLANTABLE).itemPrefab);
		// Asking for an index in an empty category throws, and the test expects exactly Exception.
		Assert.Throws<Exception>(() => inv.GetItemAtIndex(0, InventoryItem.InventoryItemType.BIRDGEAR));

		// Emptying the first of two INGREDIENT items keeps the category at the next one.
		inv.RemoveItem(herb);
		Assert.Equal(1, inv.GetCategoryCount(InventoryItem.InventoryItemType.INGREDIENT));
		Assert.Same(salt, inv.GetItemAtIndex(0, InventoryItem.InventoryItemType.INGREDIENT).itemPrefab);

		// Emptying the first category, then adding to an empty category between two present ones.
		inv.RemoveItem(misc);
		// Re-adding hat places it between INGREDIENT and PLANTABLE even though BIRDGEAR was empty.
		inv.AddItem(hat);
		Assert.Equal(new[] { salt, hat, seed, secret }, Order(inv));
		// Four items held, the hidden one not counted: 3 visible.
		Assert.Equal(3, inv.VisibleCount);
		Assert.Equal(0, inv.GetCategoryCount(InventoryItem.InventoryItemType.DEFAULT));
		Assert.Equal(1, inv.GetCategoryCount(InventoryItem.InventoryItemType.INGREDIENT));
		Assert.Equal(1, inv.GetCategoryCount(InventoryItem.InventoryItemType.BIRDGEAR));
		Assert.Equal(1, inv.GetCategoryCount(InventoryItem.InventoryItemType.PLANTABLE));
		inv.ClearAll();
	}

	static InventoryItem[] Order(PlayerInventory inv)
	{
		InventoryItem[] order = new InventoryItem[inv.Count];
		// Reads every index up to Count, so hidden items appear too, at the end.
		for (int i = 0; i < order.Length; i++) order[i] = inv.GetItemAtIndex(i).itemPrefab;
		return order;
	}

	[Fact]
	public void CountsStackUniqueItemsStayAtOneAndShortRemovalsAreRefused()
	{
		PlayerInventory inv = Inventory();
		InventoryItem bolt = Item("Bolt");
		InventoryItem crown = Item("Crown", unique: true);
		int emptied = 0;
		Action<InventoryItem> onEmptied = i => { if (i == bolt) emptied++; };
		inv.OnEmptiedItem += onEmptied;
		try
		{
			// Taken as a baseline because other tests may have left items in the shared inventory.
			int before = inv.Count;
			inv.AddItem(bolt, 3);
			// 3 plus 2 stack into one entry of 5.
			inv.AddItem(bolt, 2);
			Assert.Equal(5, inv.GetItemCount(bolt));
			Assert.Equal(before + 1, inv.Count); // one entry per item

			inv.AddItem(crown);
			// A unique item stays at 1 however often it is added.
			inv.AddItem(crown);
			Assert.Equal(1, inv.GetItemCount(crown));

			// Removing 6 of 5 throws ArgumentException and leaves the count at 5.
			Assert.Throws<ArgumentException>(() => inv.RemoveItem(bolt, 6));
			Assert.Equal(5, inv.GetItemCount(bolt));
			// Removing zero is a no-op, not an error.
			inv.RemoveItem(bolt, 0);
			Assert.Equal(5, inv.GetItemCount(bolt));
			inv.RemoveItem(bolt, 5);
			Assert.Equal(0, inv.GetItemCount(bolt));
			// OnEmptiedItem fired once, when the count reached 0; the handler counts only bolt
			// events.
			Assert.Equal(1, emptied);
			// Removing an item no longer held also throws.
			Assert.Throws<ArgumentException>(() => inv.RemoveItem(bolt, 1));
			inv.RemoveItem(crown);
			Assert.Equal(before, inv.Count);
		}
		finally
		{
			inv.OnEmptiedItem -= onEmptied;
		}
	}

	[Fact]
	public void ItemsNamedByStringResolveThroughTheItemManager()
	{
		PlayerInventory inv = Inventory();
		InventoryItem rope = Item("Rope");
		// allItems is the table that string names are resolved against.
		ItemManager manager = TestKit.Make<ItemManager>(m => TestKit.Set(m, "allItems", new[] { rope }));

		inv.AddItem(rope.name, 2);
		Assert.Equal(2, inv.GetItemCount(rope));
		inv.RemoveItem(rope.name, 1);
		Assert.Equal(1, inv.GetItemCount(rope.name));
		Assert.Throws<ArgumentException>(() => inv.AddItem("NoSuchItem_x", 1));
		Assert.Throws<ArgumentException>(() => inv.RemoveItem("NoSuchItem_x", 1));
		// Unknown names throw on add and remove, yet GetItemCount returns 0 for them.
		Assert.Equal(0, inv.GetItemCount("NoSuchItem_x"));

		inv.RemoveItem(rope, 1);
		Dispose(manager);
	}

	[Fact]
	public void UnlockItemsSetTheirBitsAndOnlyInventoryLessOnesAreClearedOnRemoval()
	{
		PlayerInventory inv = Inventory();
		// Both bits are locked first so the test starts from known state whatever earlier tests
		// unlocked.
		inv.Lock(PlayerInventory.PlayerUnlocks.MAP | PlayerInventory.PlayerUnlocks.HAMMER);
		InventoryItemUnlock mapKey = Item<InventoryItemUnlock>("MapKey", fill: u =>
		{
			TestKit.Set(u, "unlocks", (int)PlayerInventory.PlayerUnlocks.MAP);
			TestKit.Set(u, "dontAddToInventory", true);
		});
		InventoryItemUnlock hammer = Item<InventoryItemUnlock>("HammerItem", fill: u =>
			TestKit.Set(u, "unlocks", (int)PlayerInventory.PlayerUnlocks.HAMMER));
		int changes = 0;
		Action onChange = () => changes++;
		inv.OnUnlockChange += onChange;
		try
		{
			((IExec)mapKey).Execute();
			Assert.True(inv.IsUnlocked(PlayerInventory.PlayerUnlocks.MAP));
			// With dontAddToInventory set, the item unlocks its bits without being held.
			Assert.Equal(0, inv.GetItemCount(mapKey));
			Assert.Equal(1, changes);
			inv.AddItem(mapKey); // no change, no event
			// The bits were already set, so adding it raises no unlock event.
			Assert.Equal(1, changes);

			// An item that is never held still clears its bits on removal, raising a second event.
			inv.RemoveItem(mapKey); // not held, yet its bits go
			Assert.True(inv.IsLocked(PlayerInventory.PlayerUnlocks.MAP));
			Assert.Equal(2, changes);

			inv.AddItem(hammer);
			Assert.True(inv.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER));
			Assert.Equal(1, inv.GetItemCount(hammer));
			inv.RemoveItem(hammer);
			Assert.Equal(0, inv.GetItemCount(hammer));
			// An item that was held keeps its bit set after it is removed.
			Assert.True(inv.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER));
			Assert.True(inv.IsAllUnlocked((int)PlayerInventory.PlayerUnlocks.HAMMER));
			// IsAllUnlocked needs every bit of the mask set; MAP is locked, so the pair fails.
			Assert.False(inv.IsAllUnlocked((int)(PlayerInventory.PlayerUnlocks.HAMMER | PlayerInventory.PlayerUnlocks.MAP)));
		}
		finally
		{
			inv.OnUnlockChange -= onChange;
			// Relocks hammer; MAP was already locked by the removal above.
			inv.Lock(PlayerInventory.PlayerUnlocks.HAMMER);
		}
	}

	[Fact]
	public void CurrencyIgnoresNonPositiveGainsAndRefusesDeductionsBeyondWhatIsHeld()
	{
		PlayerInventory inv = Inventory();
		int changes = 0;
		Action onChange = () => changes++;
		inv.OnCurrencyChange += onChange;
		try
		{
			// The starting amount is whatever earlier tests left.
			int start = inv.Currency;
			inv.AddCurrency(0);
			inv.AddCurrency(-5);
			Assert.Equal(start, inv.Currency);
			// Zero and negative gains change nothing and raise no event.
			Assert.Equal(0, changes);

			inv.AddCurrency(10);
			Assert.Equal(start + 10, inv.Currency);
			// start + 11 exceeds the start + 10 held, so the deduction is refused and nothing
			// changes.
			Assert.False(inv.TryDeductCurrency(start + 11));
			Assert.Equal(start + 10, inv.Currency);
			Assert.Equal(1, changes);
			// Deducting exactly what is held succeeds and leaves 0.
			Assert.True(inv.TryDeductCurrency(start + 10));
			Assert.Equal(0, inv.Currency);
			Assert.Equal(2, changes);
			// Adds the starting amount back.
			inv.AddCurrency(start);
		}
		finally
		{
			inv.OnCurrencyChange -= onChange;
		}
	}

	[Fact]
	public void TheInventorySavedThroughGameSaveComesBackOnReload()
	{
		PlayerInventory inv = Inventory();
		inv.ClearAll();
		InventoryItem gem = Item("Gem");
		InventoryItem salt = Item("Salt", InventoryItem.InventoryItemType.INGREDIENT);
		InventoryItem hat = Item("Hat", InventoryItem.InventoryItemType.BIRDGEAR);
		InventoryItem note = Item("Note", hidden: true);
		// Every saved item is listed so names in the save can be resolved on reload.
		ItemManager manager = TestKit.Make<ItemManager>(m => TestKit.Set(m, "allItems", new[] { gem, salt, hat, note }));
		inv.AddItem(hat);
		inv.AddItem(gem, 3);
		inv.AddItem(note);
		inv.AddItem(salt, 2);
		inv.AddCurrency(42);
		inv.Unlock(PlayerInventory.PlayerUnlocks.WHIP);

		// The interface view exposes the guid fields that GameSave.Save takes.
		GameSave.IGameSaveMainObjectAuto saved = inv;
		// Save returns the id string, which is stored back for the next save.
		saved.guidBase64 = GameSave.Save(saved.guidBytes, inv, saved.guidBase64);
		// Cleared so whatever is read back must come from the save.
		inv.ClearAll();
		Assert.Equal(0, inv.Count);

		((GameSave.IGameSaveReload)inv).Reload();

		// The reload gives category order (DEFAULT, INGREDIENT, BIRDGEAR, hidden), not the order
		// of adding (hat, gem, note, salt).
		Assert.Equal(new[] { gem, salt, hat, note }, Order(inv));
		Assert.Equal(3, inv.GetItemCount(gem));
		Assert.Equal(2, inv.GetItemCount(salt));
		Assert.Equal(42, inv.Currency);
		Assert.True(inv.IsUnlocked(PlayerInventory.PlayerUnlocks.WHIP));
		Assert.Equal(3, inv.VisibleCount);
		Assert.Equal(1, inv.GetCategoryCount(InventoryItem.InventoryItemType.INGREDIENT));
		Assert.Same(hat, inv.GetItemAtIndex(0, InventoryItem.InventoryItemType.BIRDGEAR).itemPrefab);

		// Adds after a reload still land in their category.
		InventoryItem pepper = Item("Pepper", InventoryItem.InventoryItemType.INGREDIENT);
		inv.AddItem(pepper);
		// Pepper, the newer INGREDIENT, lands ahead of salt.
		Assert.Equal(new[] { gem, pepper, salt, hat, note }, Order(inv));

		inv.ClearAll();
		// The empty inventory is saved over this one so later loads do not bring these items back.
		saved.guidBase64 = GameSave.Save(saved.guidBytes, inv, saved.guidBase64);
		Dispose(manager);
	}

	[Fact]
	public void ThingsFromTheInventoryAreNotCollectedTwiceWhenPutBack()
	{
		PlayerInventory inv = Inventory();
		PlayerInventoryUI ui = MakeUI();
		Transform spot = new GameObject("spot").transform;

		// A tool that stays counted while out: putting it back only removes the copy.
		InventoryItem lamp = Item("Lamp");
		// With this set, taking the lamp out leaves its count at 1.
		TestKit.Set(lamp, "doNotDecrementOnTakeOut", true);
		PlayerPickupableObject lampPrefab = Pickup(lamp, PlayerPickupableObject.BackpackBehavior.DESTROY_IF_FROM_INVENTORY);
		inv.AddItem(lamp);
		PlayerPickupableObject lampOut = lamp.UseFromInventoryForPlacement(spot);
		Assert.Equal(1, inv.GetItemCount(lamp));
		// DESTROY_IF_FROM_INVENTORY takes the copy back and destroys it, without adding to the
		// count.
		Assert.True(lampOut.OnBackpack());
		EngineLoop.RunFrame();
		Assert.True(lampOut == null);
		Assert.Equal(1, inv.GetItemCount(lamp));

		// The same kind found in the world is collected.
		PlayerPickupableObject found = UnityEngine.Object.Instantiate(lampPrefab);
		Assert.True(found.OnBackpack());
		// A fresh instance, not taken out of the inventory, is collected: 1 becomes 2.
		Assert.Equal(2, inv.GetItemCount(lamp));

		// A pickup with nothing to give stays put; an IGNORE one is never taken.
		PlayerPickupableObject empty = UnityEngine.Object.Instantiate(lampPrefab);
		TestKit.Set(empty, "inventoryItemPrefab", null);
		TestKit.Set(empty, "backpackBehavior", PlayerPickupableObject.BackpackBehavior.COLLECT);
		// No item to give, so it is refused even as COLLECT.
		Assert.False(empty.OnBackpack());
		PlayerPickupableObject ignored = UnityEngine.Object.Instantiate(lampPrefab);
		TestKit.Set(ignored, "backpackBehavior", PlayerPickupableObject.BackpackBehavior.IGNORE);
		Assert.False(ignored.OnBackpack());
		EngineLoop.RunFrame();
		// Both refused pickups are still in the world after the frame.
		Assert.True(empty != null && ignored != null);
		Assert.Equal(2, inv.GetItemCount(lamp));

		// Removes the two lamps counted above so the shared inventory is left as found.
		inv.RemoveItem(lamp, 2);
		Dispose(ui, spot, empty, ignored);
	}
}
