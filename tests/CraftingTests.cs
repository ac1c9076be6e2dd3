using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Crafting: the cooking station (CraftingTriggerArea) fed from the inventory through its hand trigger
// (PlayerHandTriggerCrafting), matching CraftingRecipe against the ingredients in its tray, cooking, and handing out
// the products and the recipe card.
public class CraftingTests
{
	sealed class Kitchen : IDisposable
	{
		public PlayerInventory inv;
		public PlayerInventoryUI ui;
		public CraftingIngredientDefinition flourKind, eggKind;
		public InventoryItem flour, egg, cake, card;
		public PlayerPickupableObject flourPrefab, eggPrefab;
		public CraftingRecipe recipe;
		public CraftingTriggerArea station;
		public PlayerHandTriggerCrafting trigger;
		public Transform tray, result;
		bool ownVrMode, inventoryWasUnlocked;

		public Kitchen()
		{
			inv = InventoryTests.Inventory();
			// The station's cook stage asks the VR mode manager for gamepad mode; a scene has one.
			if (VRModeManager.instance == null)
			{
				ownVrMode = true;
				VRModeManager._instance = EngineLoop.CreatePrefab("VRModeManager", go => go.AddComponent<VRModeManager>()).GetComponent<VRModeManager>();
			}
			// Opening the station immobilises the player through PlayerTeleport's lists, which the player rig's
			// PlayerTeleport.Awake makes; make them as it does if no rig has been built.
			TestKit.EnsureTeleportLists();
			// Keep the inventory panel itself from opening (it needs the whole player rig); the station still runs.
			inventoryWasUnlocked = inv.IsUnlocked(PlayerInventory.PlayerUnlocks.INVENTORY);
			inv.Lock(PlayerInventory.PlayerUnlocks.INVENTORY);
			ui = InventoryTests.MakeUI();

			flourKind = ScriptableObject.CreateInstance<CraftingIngredientDefinition>();
			eggKind = ScriptableObject.CreateInstance<CraftingIngredientDefinition>();
			flour = InventoryTests.Item("Flour", InventoryItem.InventoryItemType.INGREDIENT);
			egg = InventoryTests.Item("Egg", InventoryItem.InventoryItemType.INGREDIENT);
			cake = InventoryTests.Item("Cake");
			card = InventoryTests.Item("CakeCard", InventoryItem.InventoryItemType.RECIPE);
			flourPrefab = InventoryTests.Pickup(flour, PlayerPickupableObject.BackpackBehavior.COLLECT, 0, flourKind);
			eggPrefab = InventoryTests.Pickup(egg, PlayerPickupableObject.BackpackBehavior.COLLECT, 0, eggKind);
			PlayerPickupableObject cakePrefab = InventoryTests.Pickup(cake, PlayerPickupableObject.BackpackBehavior.COLLECT);
			recipe = Recipe(new[] { cakePrefab }, (flourKind, 2), (eggKind, 1));
			TestKit.Set(recipe, "recipeCardPrefab", card);

			tray = new GameObject("tray").transform;
			result = new GameObject("result").transform;
			station = TestKit.Make<CraftingTriggerArea>(a =>
			{
				TestKit.Set(a, "prepTime", 0.5f);
				TestKit.Set(a, "cookTime", 0.5f);
				TestKit.Set(a, "finishTime", 1f);
				TestKit.Set(a, "spawnInterval", 0.2f);
				TestKit.Set(a, "openingTime", 0.1f);
				TestKit.Set(a, "resultSpawnLocation", result);
				TestKit.Set(a, "validRecipes", new[] { recipe });
				TestKit.Set(a, "ingredientSpawnLocations", new[] { tray });
				TestKit.Set(a, "cookerAnim", a.gameObject.AddComponent<Animator>());
			});
			trigger = TestKit.Make<PlayerHandTriggerCrafting>(t => TestKit.Set(t, "triggerArea", station));
		}

		// What the physics engine would report as the ingredient lands in (or leaves) the station's trigger.
		public void Enter(Component ingredient) => station.gameObject.SendMessage("OnTriggerEnter", ingredient.GetComponent<Collider>());
		public void Exit(Component ingredient) => station.gameObject.SendMessage("OnTriggerExit", ingredient.GetComponent<Collider>());

		public CraftingIngredient[] InTray() => tray.GetComponentsInChildren<CraftingIngredient>();

		public void Dispose()
		{
			station.OnPlayerLeftStation();
			EngineLoop.RunFrame();
			InventoryTests.Dispose(station, trigger, ui, tray, result);
			if (inventoryWasUnlocked) inv.Unlock(PlayerInventory.PlayerUnlocks.INVENTORY);
			if (ownVrMode) VRModeManager._instance = null;
		}
	}

	static CraftingRecipe Recipe(PlayerPickupableObject[] products, params (CraftingIngredientDefinition kind, int count)[] lines)
	{
		CraftingRecipe recipe = ScriptableObject.CreateInstance<CraftingRecipe>();
		recipe.ingredients = lines.Select(l => new CraftingRecipe.Ingredient { ingredient = l.kind, count = l.count }).ToArray();
		recipe.products = products;
		return recipe;
	}

	// ---- the job ----

	[Fact]
	public void IngredientsFromTheInventoryAreCookedIntoTheProductAndTheRecipeCard()
	{
		using Kitchen k = new Kitchen();
		k.inv.AddItem(k.flour, 2);
		k.inv.AddItem(k.egg, 1);

		k.station.OnPlayerAtStation();
		k.station.Open(k.trigger);
		k.trigger.UseItem(k.flour);
		k.trigger.UseItem(k.flour);
		k.trigger.UseItem(k.egg);
		Assert.Equal(0, k.inv.GetItemCount(k.flour));
		Assert.Equal(0, k.inv.GetItemCount(k.egg));
		CraftingIngredient[] placed = k.InTray();
		Assert.Equal(3, placed.Length);
		foreach (CraftingIngredient ci in placed) k.Enter(ci);

		TestKit.Run(3f);

		Assert.All(placed, ci => Assert.True(ci == null)); // consumed
		PlayerPickupableObject[] made = k.result.GetComponentsInChildren<PlayerPickupableObject>();
		Assert.Single(made);
		Assert.Same(k.cake, made[0].InventoryItemPrefab);
		Assert.Equal(1, k.inv.GetItemCount(k.card));

		// Leaving the station sends the uncollected product to the backpack.
		k.station.OnPlayerLeftStation();
		EngineLoop.RunFrame();
		Assert.Equal(1, k.inv.GetItemCount(k.cake));

		k.inv.RemoveItem(k.cake);
		k.inv.RemoveItem(k.card);
	}

	// ---- the rules it rests on ----

	[Fact]
	public void ARecipeMatchesOnlyTheExactIngredientsEachObjectCountingOnce()
	{
		CraftingIngredientDefinition flour = ScriptableObject.CreateInstance<CraftingIngredientDefinition>();
		CraftingIngredientDefinition egg = ScriptableObject.CreateInstance<CraftingIngredientDefinition>();
		CraftingIngredientDefinition salt = ScriptableObject.CreateInstance<CraftingIngredientDefinition>();
		List<CraftingIngredient> made = new List<CraftingIngredient>();
		CraftingIngredient Of(params CraftingIngredientDefinition[] kinds)
		{
			CraftingIngredient ci = TestKit.Make<CraftingIngredient>(c => TestKit.Set(c, "definitions", kinds));
			made.Add(ci);
			return ci;
		}
		CraftingIngredient f1 = Of(flour), f2 = Of(flour), f3 = Of(flour), e = Of(egg), s = Of(salt), both = Of(flour, egg);
		CraftingRecipe dough = Recipe(new PlayerPickupableObject[0], (flour, 2), (egg, 1));
		bool Matches(CraftingRecipe r, params CraftingIngredient[] input)
		{
			List<CraftingIngredient> list = input.ToList();
			bool m = r.Matches(list);
			Assert.Equal(input.OrderBy(x => x.GetHashCode()), list.OrderBy(x => x.GetHashCode())); // only reordered
			return m;
		}

		Assert.True(Matches(dough, f1, f2, e));
		Assert.True(Matches(dough, e, f1, f2));
		Assert.True(Matches(dough, f1, e, f2));
		Assert.False(Matches(dough, f1, e));           // too few
		Assert.False(Matches(dough, f1, f2, f3, e));   // too many
		Assert.False(Matches(dough, f1, f2, e, s));    // something left over
		Assert.False(Matches(dough, f1, both));        // one object fills one line only
		Assert.True(Matches(dough, f1, both, e));
		Assert.True(Matches(Recipe(new PlayerPickupableObject[0], (egg, 1)), both));

		InventoryTests.Dispose(made.ToArray());
	}

	[Fact]
	public void TheStationWaitsForTheWholeRecipeAndAbortsWhenAnIngredientLeavesDuringPrep()
	{
		using Kitchen k = new Kitchen();
		k.station.OnPlayerAtStation();
		k.station.Open(k.trigger);
		PlayerPickupableObject f1 = UnityEngine.Object.Instantiate(k.flourPrefab, k.tray);
		PlayerPickupableObject f2 = UnityEngine.Object.Instantiate(k.flourPrefab, k.tray);
		PlayerPickupableObject e = UnityEngine.Object.Instantiate(k.eggPrefab, k.tray);

		// One flour short: nothing is cooked or consumed.
		k.Enter(f1);
		k.Enter(e);
		TestKit.Run(3f);
		Assert.True(f1 != null && e != null);
		Assert.Empty(k.result.GetComponentsInChildren<PlayerPickupableObject>());

		// The last flour arrives, then leaves again before prep ends: the cook is called off.
		k.Enter(f2);
		TestKit.Run(0.2f);
		k.Exit(f2);
		TestKit.Run(3f);
		Assert.True(f1 != null && f2 != null && e != null);
		Assert.Empty(k.result.GetComponentsInChildren<PlayerPickupableObject>());
		Assert.Equal(0, k.inv.GetItemCount(k.card));

		// Back in, left alone: it cooks.
		k.Enter(f2);
		TestKit.Run(3f);
		Assert.True(f1 == null && f2 == null && e == null);
		Assert.Single(k.result.GetComponentsInChildren<PlayerPickupableObject>());
		Assert.Equal(1, k.inv.GetItemCount(k.card));
		k.inv.RemoveItem(k.card);
	}

	[Fact]
	public void LeavingAnIdleStationReturnsTheUncookedIngredientsToTheInventory()
	{
		using Kitchen k = new Kitchen();
		k.station.OnPlayerAtStation();
		k.station.Open(k.trigger);
		PlayerPickupableObject f1 = UnityEngine.Object.Instantiate(k.flourPrefab, k.tray);
		PlayerPickupableObject e = UnityEngine.Object.Instantiate(k.eggPrefab, k.tray);
		k.Enter(f1);
		k.Enter(e);
		TestKit.Run(1f);

		k.station.OnPlayerLeftStation();
		EngineLoop.RunFrame();
		Assert.True(f1 == null && e == null);
		Assert.Equal(1, k.inv.GetItemCount(k.flour));
		Assert.Equal(1, k.inv.GetItemCount(k.egg));

		// Closed: an ingredient dropped in later starts nothing until the station is opened again.
		PlayerPickupableObject f2 = UnityEngine.Object.Instantiate(k.flourPrefab, k.tray);
		PlayerPickupableObject f3 = UnityEngine.Object.Instantiate(k.flourPrefab, k.tray);
		PlayerPickupableObject e2 = UnityEngine.Object.Instantiate(k.eggPrefab, k.tray);
		k.Enter(f2);
		k.Enter(f3);
		k.Enter(e2);
		TestKit.Run(3f);
		Assert.True(f2 != null && f3 != null && e2 != null);
		Assert.Equal(0, k.inv.GetItemCount(k.card));

		k.inv.RemoveItem(k.flour);
		k.inv.RemoveItem(k.egg);
		InventoryTests.Dispose(f2, f3, e2);
	}
}
