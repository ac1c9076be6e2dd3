/*
 * Tests vendor buying and selling in the one shared engine world. Each test builds a vendor with
 * TestKit.Make, so its sign, thank-you text and stock array are set before Awake. It then drives a
 * purchase through a shelf good, the vendor's price lookups or the inventory panel in shop mode,
 * and checks currency and item counts. The inventory and UI from InventoryTests outlive each test,
 * so each test puts back the discount, unlocks, pet and items it changed.
 */
using System;
using System.Reflection;
using I2.Loc;
using TMPro;
using UnityEngine;
using Xunit;

// Vendors: goods on a shop shelf (VendorItem) bought for currency, the vendor's stock list with its lock conditions
// (Vendor.GetPrice / GetItemAtIndex), and buying and selling through the inventory panel in shop mode.
public class VendorTests
{
	/// <summary>
	/// Empties the wallet by deducting the whole balance, then adds `amount`, so the balance is
	/// exact whatever earlier tests left; for example, 40 becomes 0 and then 12.
	/// </summary>
	static int SetCurrency(PlayerInventory inv, int amount)
	{
		inv.TryDeductCurrency(inv.Currency);
		inv.AddCurrency(amount);
		return amount;
	}

	/// <summary>
	/// The sign may be null when a test only reads prices; `stock` becomes the vendor's
	/// itemDataForSale array as given.
	/// </summary>
	static Vendor MakeVendor(TextMeshPro sign, string soldText = "", params Vendor.VendorItemData[] stock) =>
		TestKit.Make<Vendor>(v =>
		{
			TestKit.Set(v, "vendorTextMesh", sign);
			TestKit.Set(v, "soldToVendorText", soldText);
			TestKit.Set(v, "itemDataForSale", stock);
		});

	static Vendor.VendorItemData Stock(InventoryItem item, int cost, PlayerInventory.PlayerUnlocks unlock = PlayerInventory.PlayerUnlocks.NONE, InventoryItem required = null)
	{
		// Boxing first matters if VendorItemData is a value type: each reflective SetValue then
		// changes the one boxed copy that is unboxed at the end, rather than a throwaway copy.
		object d = new Vendor.VendorItemData();
		TestKit.Set(d, "itemPrefab", item);
		TestKit.Set(d, "vendorCost", cost);
		TestKit.Set(d, "unlockRequirement", unlock);
		TestKit.Set(d, "requiredItem", required);
		return (Vendor.VendorItemData)d;
	}

	// ---- the job ----

	[Fact]
	public void AShelfGoodIsBoughtAtTheDiscountedPriceAndRefusedWhenThePlayerIsTooPoor()
	{
		PlayerInventory inv = InventoryTests.Inventory();
		PlayerInventoryUI ui = InventoryTests.MakeUI();
		float oldDiscount = FlyingPetBrain.StoreDiscount;
		// StoreDiscount is static and outlives this test, so the old value is restored in finally.
		FlyingPetBrain.StoreDiscount = 0.9f;
		try
		{
			TextMeshPro sign = TestKit.Make<TextMeshPro>();
			Vendor vendor = MakeVendor(sign);
			VendorArea area = TestKit.Make<VendorArea>(a => TestKit.Set(a, "myVendor", vendor));
			Collider player = new GameObject("player").AddComponent<CapsuleCollider>();
			// SendMessage calls the trigger handler directly, so no physics step or rigidbody is
			// needed to put the player in the area.
			area.gameObject.SendMessage("OnTriggerEnter", player);
			Assert.True(vendor.HasPlayer);

			InventoryItem seeds = InventoryTests.Item("Seeds");
			InventoryItem trowel = InventoryTests.Item("Trowel");
			Transform shelf = new GameObject("shelf").transform;
			shelf.SetParent(vendor.transform, false); // the good finds its vendor among its parents
			CostElement label = TestKit.Make<CostElement>(c => TestKit.Set(c, "textMesh", c.gameObject.AddComponent<TextMeshPro>()), parent: shelf);
			VendorItem good = TestKit.Make<VendorItem>(g =>
			{
				TestKit.Set(g, "shopLine", g.gameObject.AddComponent<LineRenderer>());
				TestKit.Set(g, "costElement", label);
				TestKit.Set(g, "cost", 15);
				TestKit.Set(g, "shopBuyText", "Enjoy!");
				TestKit.Set(g, "itemStackCount", 3);
				TestKit.Set(g, "inventoryItemPrefab", seeds);
				TestKit.Set(g, "additionalItems", Pairs((trowel, 0)));
			}, parent: shelf);
			Assert.Equal("13", TestKit.Get<TextMeshPro>(label, "textMesh").text); // 0.9 x 15, rounded down

			// 12 is one short of the discounted 13, so the purchase is refused and nothing is
			// deducted or granted.
			SetCurrency(inv, 12);
			Assert.False(good.TryBuy());
			Assert.Equal(12, inv.Currency);
			Assert.Equal(0, inv.GetItemCount(seeds));

			inv.AddCurrency(3);
			Assert.True(good.TryBuy());
			// Unity's Destroy takes effect at the end of the frame, so the good only compares
			// equal to null after this frame.
			EngineLoop.RunFrame();
			Assert.Equal(2, inv.Currency);
			Assert.Equal(3, inv.GetItemCount(seeds));
			Assert.Equal(1, inv.GetItemCount(trowel)); // a count of 0 is granted as 1
			Assert.Equal("Enjoy!", sign.text);
			Assert.True(good == null);

			area.gameObject.SendMessage("OnTriggerExit", player);
			Assert.False(vendor.HasPlayer);

			// These steps are inside try, so a failed assertion skips them and leaves the bought
			// goods in the shared inventory.
			inv.RemoveItem(seeds, 3);
			inv.RemoveItem(trowel);
			InventoryTests.Dispose(vendor, area, player, sign);
		}
		finally
		{
			FlyingPetBrain.StoreDiscount = oldDiscount;
			InventoryTests.Dispose(ui);
		}
	}

	/// <summary>
	/// ItemPair is private to VendorItem, so the array is made by reflection with that exact
	/// element type, as the additionalItems field needs. Each pair's fields are set before
	/// a.SetValue, because a value-type element is copied into the array at that point.
	/// </summary>
	static Array Pairs(params (InventoryItem item, int count)[] pairs)
	{
		Type pairType = typeof(VendorItem).GetNestedType("ItemPair", BindingFlags.NonPublic);
		Array a = Array.CreateInstance(pairType, pairs.Length);
		for (int i = 0; i < pairs.Length; i++)
		{
			object p = Activator.CreateInstance(pairType);
			pairType.GetField("itemPrefab").SetValue(p, pairs[i].item);
			pairType.GetField("count").SetValue(p, pairs[i].count);
			a.SetValue(p, i);
		}
		return a;
	}

	// ---- the rules it rests on ----

	[Fact]
	public void StockIsLockedUntilItsUnlockAndRequiredItemAndAUniqueItemIsSoldOnce()
	{
		PlayerInventory inv = InventoryTests.Inventory();
		// The prior HAMMER state is recorded so the finally block can lock it again, and the test
		// starts from a locked state.
		bool hadHammer = inv.IsUnlocked(PlayerInventory.PlayerUnlocks.HAMMER);
		inv.Lock(PlayerInventory.PlayerUnlocks.HAMMER);
		InventoryItem bread = InventoryTests.Item("Bread");
		InventoryItem nails = InventoryTests.Item("Nails");
		InventoryItem permit = InventoryTests.Item("Permit");
		InventoryItem license = InventoryTests.Item("License");
		InventoryItem hat = InventoryTests.Item("Hat", unique: true);
		InventoryItem elsewhere = InventoryTests.Item("Elsewhere");
		Vendor vendor = MakeVendor(null, "", Stock(bread, 5), Stock(nails, 7, PlayerInventory.PlayerUnlocks.HAMMER),
			Stock(license, 9, required: permit), Stock(hat, 20));
		try
		{
			Assert.Equal(5, vendor.GetPrice(bread));
			Assert.Equal(5, vendor.GetItemAtIndex(0).vendorPrice);
			// Goods not in stock give two sentinels: int.MaxValue from GetPrice and -1 from
			// GetItemIndex.
			Assert.Equal(int.MaxValue, vendor.GetPrice(elsewhere));
			Assert.Equal(-1, vendor.GetItemIndex(elsewhere));

			// Locked stock is also priced int.MaxValue by GetPrice, but its listing reports
			// vendorPrice -1.
			Assert.Equal(int.MaxValue, vendor.GetPrice(nails));
			Assert.Equal(-1, vendor.GetItemAtIndex(1).vendorPrice);
			inv.Unlock(PlayerInventory.PlayerUnlocks.HAMMER);
			Assert.Equal(7, vendor.GetPrice(nails));
			Assert.Equal(7, vendor.GetItemAtIndex(1).vendorPrice);

			Assert.Equal(int.MaxValue, vendor.GetPrice(license));
			Assert.Equal(-1, vendor.GetItemAtIndex(2).vendorPrice);
			inv.AddItem(permit);
			Assert.Equal(9, vendor.GetPrice(license));
			Assert.Equal(9, vendor.GetItemAtIndex(2).vendorPrice);
			Assert.Same(license, vendor.GetItemAtIndex(2).itemPrefab);
			Assert.Equal(1, vendor.GetItemAtIndex(2).itemCount);

			// A unique item is for sale until the player owns one, then its price becomes
			// int.MaxValue.
			Assert.Equal(20, vendor.GetPrice(hat));
			inv.AddItem(hat);
			Assert.Equal(int.MaxValue, vendor.GetPrice(hat));

			// ItemCount counts all four entries, locked ones included, and indexes outside 0..3
			// throw.
			Assert.Equal(4, vendor.ItemCount);
			Assert.Throws<ArgumentOutOfRangeException>(() => vendor.GetItemAtIndex(4));
			Assert.Throws<ArgumentOutOfRangeException>(() => vendor.GetItemAtIndex(-1));
		}
		finally
		{
			if (!hadHammer) inv.Lock(PlayerInventory.PlayerUnlocks.HAMMER);
			if (inv.GetItemCount(permit) > 0) inv.RemoveItem(permit);
			if (inv.GetItemCount(hat) > 0) inv.RemoveItem(hat);
			InventoryTests.Dispose(vendor);
		}
	}

	[Fact]
	public void ThroughTheInventoryPanelTheShopSellsWithThePetsDiscountAndBuysBackAtSellValue()
	{
		PlayerInventory inv = InventoryTests.Inventory();
		PlayerInventoryUI ui = InventoryTests.MakeUI();
		// The pet's DISCOUNT buff prices the panel's goods.
		FlyingPetBrain oldPet = FlyingPetBrain.pet;
		// The pet's DISCOUNT buff multiplies by 0.75, so the hat's 10 becomes 7 and the balance
		// goes from 20 to 13.
		GameObject petAsset = EngineLoop.CreatePrefab("Pet", go =>
		{
			BuffableLocalTimers buffs = go.AddComponent<BuffableLocalTimers>();
			buffs.AddBuff(BuffDefinition.BuffCategory.DISCOUNT, new BuffDefinition(BuffDefinition.BuffType.MULTIPLY, 0.75f));
			TestKit.Set(go.AddComponent<FlyingPetBrain>(), "_buffable", buffs);
		});
		FlyingPetBrain.pet = petAsset.GetComponent<FlyingPetBrain>();
		// The term is added under the current language, or English when none is set, so the
		// vendor's soldToVendorText key resolves to the text asserted after the sale.
		string lang = string.IsNullOrEmpty(LocalizationManager.CurrentLanguage) ? "English" : LocalizationManager.CurrentLanguage;
		LocalizationManager.AddTerm("Test/VendorThanks", lang, "Thank you kindly");
		TextMeshPro sign = TestKit.Make<TextMeshPro>();
		InventoryItem hat = InventoryTests.Item("Hat", unique: true);
		InventoryItem plough = InventoryTests.Item("Plough");
		InventoryItem turnip = InventoryTests.Item("Turnip");
		InventoryItem pebble = InventoryTests.Item("Pebble");
		InventoryTests.Pickup(hat, PlayerPickupableObject.BackpackBehavior.COLLECT);
		InventoryTests.Pickup(plough, PlayerPickupableObject.BackpackBehavior.COLLECT);
		// Only the turnip has a sell value (4); the pebble is left without one, which makes it
		// unsellable later.
		InventoryTests.Pickup(turnip, PlayerPickupableObject.BackpackBehavior.COLLECT, sellValue: 4);
		InventoryTests.Pickup(pebble, PlayerPickupableObject.BackpackBehavior.COLLECT);
		Vendor vendor = MakeVendor(sign, "Test/VendorThanks", Stock(hat, 10), Stock(plough, 30));
		try
		{
			SetCurrency(inv, 20);
			// With a vendor set, the panel opens in buy mode, where using a stocked item buys it.
			ui.SetVendor(vendor);
			Assert.False(ui.IsSellMode);

			hat.UseFromInventory(null);
			Assert.Equal(13, inv.Currency); // 0.75 x 10, rounded down
			Assert.Equal(1, inv.GetItemCount(hat));
			hat.UseFromInventory(null); // unique and owned: not for sale again
			Assert.Equal(13, inv.Currency);
			Assert.Equal(1, inv.GetItemCount(hat));
			plough.UseFromInventory(null); // 22 is more than 13
			Assert.Equal(13, inv.Currency);
			Assert.Equal(0, inv.GetItemCount(plough));

			inv.AddItem(turnip, 2);
			inv.AddItem(pebble);
			ui.SetSellMode(true);
			turnip.UseFromInventory(null); // right after switching modes, presses are held off
			Assert.Equal(2, inv.GetItemCount(turnip));
			// Waiting 0.6 s clears the hold-off, so this sale goes through: 13 + 4 = 17, one
			// turnip taken.
			TestKit.Run(0.6f);
			turnip.UseFromInventory(null);
			Assert.Equal(17, inv.Currency);
			Assert.Equal(1, inv.GetItemCount(turnip));
			Assert.Equal("Thank you kindly", sign.text);
			pebble.UseFromInventory(null); // worth nothing: kept
			Assert.Equal(17, inv.Currency);
			Assert.Equal(1, inv.GetItemCount(pebble));
		}
		finally
		{
			// The plough is left out of the cleanup because it was never bought.
			ui.SetVendor(null);
			FlyingPetBrain.pet = oldPet;
			foreach (InventoryItem item in new[] { hat, turnip, pebble })
			{
				int n = inv.GetItemCount(item);
				if (n > 0) inv.RemoveItem(item, n);
			}
			InventoryTests.Dispose(vendor, sign, ui);
		}
	}
}
