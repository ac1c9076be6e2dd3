using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The falcon: wearing equipment, the perch animation that waits for the bird to face its default point, and
// the meat pouch the player feeds it from; switching between the adult and the baby bird.
public class FalconTests
{
	// The falcon's equipment job (BirdEquipment.cs:216): the bird pecks a hat and wears it in its head socket
	// with the hat's buff; when the hat's wear time runs out it comes off, the buff goes, and the pickup is no longer
	// marked worn, so it is a whip target again.
	[Fact]
	public void APeckedHatIsWornWithItsBuffAndItsTimedUnequipFreesThePickup()
	{
		FlyingPetBrain previousPet = FlyingPetBrain.pet;
		PrefabPools previousPools = PrefabPools.instance;
		PrefabPools madePools = previousPools == null ? MakeEmptyPools() : null;
		FlyingPetBrain pet = MakePet();
		Transform headSocket = pet.transform.GetChild(0);
		GameObject item = new GameObject("Hat");
		try
		{
			item.SetActive(false);
			PlayerPickupableObject pickup = item.AddComponent<PlayerPickupableObject>();
			TestKit.Set(pickup, "body", item.AddComponent<Rigidbody>());
			BirdEquipment hat = item.AddComponent<BirdEquipment>();
			TestKit.Set(hat, "pickupObject", pickup);
			TestKit.Set(hat, "pooledPrefab", item.AddComponent<PooledPrefab>());
			TestKit.Set(hat, "buffs", new[] { new CompleteBuffDefinition { category = BuffDefinition.BuffCategory.SHOCKPROOF, definition = new BuffDefinition(BuffDefinition.BuffType.ADD, 1f) } });
			TestKit.Set(hat, "disableOnEquip", new Collider[0]);
			TestKit.Set(hat, "disableOnEquip2", new Behaviour[0]);
			TestKit.Set(hat, "equipBool", "hat_on");
			TestKit.Set(hat, "autoUnequipTime", 3f);
			item.SetActive(true);
			EngineLoop.RunFrame();
			Assert.Contains(pickup, WhipTargets());

			hat.OnPeck(false);
			Assert.True(hat.IsEquipped);
			Assert.Same(headSocket, item.transform.parent);
			Assert.True(pet.Anim.GetBool("hat_on"));
			Assert.True(pet.ShockProof);
			Assert.True(TestKit.Get<bool>(pickup, "equipped"));
			Assert.DoesNotContain(pickup, WhipTargets());

			TestKit.Run(3.1f);
			Assert.False(hat.IsEquipped);
			Assert.False(pet.EquipmentManager.HasAnyEquipment);
			Assert.False(pet.Anim.GetBool("hat_on"));
			Assert.False(pet.ShockProof);
			Assert.False(TestKit.Get<bool>(pickup, "equipped"));
			Assert.Contains(pickup, WhipTargets());
		}
		finally
		{
			Remove(item, pet.gameObject);
			if (madePools != null) Remove(madePools.gameObject);
			TestKit.SetStatic(typeof(PrefabPools), "instance", previousPools);
			FlyingPetBrain.pet = previousPet;
			EngineLoop.RunFrame();
		}
	}

	// The signed-angle rule (LandedInteractionAnimate.cs:50): landed on a perch, the bird facing 90 degrees
	// away on the negative side does not start the perch animation; once it faces the perch's default point it does,
	// once.
	[Fact]
	public void ThePerchAnimationWaitsUntilTheLandedBirdFacesTheDefaultPointNotWhileItFacesAwayOnTheNegativeSide()
	{
		FlyingPetBrain previousPet = FlyingPetBrain.pet;
		FlyingPetBrain pet = MakePet();
		GameObject perch = new GameObject("Perch");
		try
		{
			perch.transform.position = new Vector3(3f, 1f, -2f);
			Transform facePoint = new GameObject("FacePoint").transform;
			facePoint.SetParent(perch.transform, false);
			facePoint.localPosition = new Vector3(-2f, 0f, 0f);
			FlyToTarget spot = perch.AddComponent<FlyToTarget>();
			spot.turnToFaceOnLanding = facePoint;
			LandedInteractionAnimate animate = TestKit.Make<LandedInteractionAnimate>(a => TestKit.Set(a, "animTrigger", "perch_show"), "PerchAnimation", perch.transform);
			perch.AddComponent<LandedInteractionMessenger>().interactions = new List<LandedInteraction> { animate };

			// The bird sets down on the perch facing +z, as the flight code's landing does.
			pet.transform.position = perch.transform.position;
			pet.transform.rotation = Quaternion.identity;
			pet.gameObject.SendMessage("OnLanded", spot);
			Assert.True(pet.Landed);
			Assert.True(animate.enabled);
			Assert.Equal(-90f, pet.landedBehaviour.CalculateDefaultAngle(), 2);
			// The flight stack (FlyTo and its maneuvers) is not built, so the landed bird is held still here.
			pet.gameObject.SetActive(false);

			TestKit.Run(0.2f);
			Assert.False(pet.Anim.GetBool("perch_show"));
			Assert.True(animate.enabled);

			pet.transform.rotation = Quaternion.LookRotation(Vector3.left);
			EngineLoop.RunFrame();
			Assert.True(pet.Anim.GetBool("perch_show"));
			Assert.False(animate.enabled);
		}
		finally
		{
			Remove(perch, pet.gameObject);
			FlyingPetBrain.pet = previousPet;
			EngineLoop.RunFrame();
		}
	}

	// The meat pouch (PlayerMeatTrigger.cs:24): it lights while a hand is over it and goes dark when the last
	// hand leaves.
	[Fact]
	public void TheMeatPouchLightsWhileAHandIsOverItAndGoesDarkWhenTheHandLeaves()
	{
		GameObject glow = new GameObject("PouchGlow");
		GenericHighlight highlight = TestKit.Make<GenericHighlight>(h => TestKit.Set(h, "toggleOn", new List<GameObject> { glow }));
		PlayerMeatTrigger pouch = TestKit.Make<PlayerMeatTrigger>(t =>
		{
			TestKit.Set(t, "highlights", new HighlightBase[] { highlight });
			TestKit.Set(t, "remoteHighlights", new GlobalReference.GlobalReferenceField[0]);
			TestKit.Set(t, "pouchAnim", t.gameObject.AddComponent<Animator>());
		});
		// A hand: the pouch only keys its hover list on it (no hover animation is set).
		GameObject handObject = new GameObject("Hand");
		handObject.SetActive(false);
		HandInteraction hand = handObject.AddComponent<HandInteraction>();
		try
		{
			Assert.False(glow.activeSelf);
			pouch.OnStartActive(hand);
			Assert.True(glow.activeSelf);
			pouch.OnEndActive(hand);
			Assert.False(glow.activeSelf);
		}
		finally
		{
			Remove(glow, highlight.gameObject, pouch.gameObject, handObject);
			EngineLoop.RunFrame();
		}
	}

	// Pet switching (PetSwitcher.SwitchBirdType): switching to the bird that is already out keeps its damage.
	[Fact]
	public void SwitchingToTheBirdAlreadyOutKeepsItsDamage()
	{
		FlyingPetBrain previousPet = FlyingPetBrain.pet;
		PetSwitcher previousSwitcher = PetSwitcher.instance;
		FlyingPetBrain baby = MakePet();
		baby.gameObject.SetActive(false);
		FlyingPetBrain adult = MakePet();
		PetSwitcher switcher = TestKit.Make<PetSwitcher>(s => TestKit.Set(s, "birds", new[] { adult, baby }));
		switcher.enabled = false; // its Start would register it with the save system
		try
		{
			adult.damageable.TakeDamage(0.4f);
			switcher.SwitchBirdType(PetSwitcher.BirdType.ADULT, adult.transform);
			Assert.Same(adult, FlyingPetBrain.pet);
			Assert.Equal(0.4f, adult.damageable.damageTaken);
		}
		finally
		{
			Remove(switcher.gameObject, adult.gameObject, baby.gameObject);
			TestKit.SetStatic(typeof(PetSwitcher), "instance", previousSwitcher);
			FlyingPetBrain.pet = previousPet;
			EngineLoop.RunFrame();
		}
	}

	// The falcon as the game's bird prefab holds it, with what these jobs reach for: landing, animator, buffs and the
	// equipment sockets. BirdEquipmentManager is left disabled so its Start does not register the bird with the save
	// system (a destroyed bird would stay in every later save and reload).
	static FlyingPetBrain MakePet()
	{
		GameObject go = new GameObject("Falcon");
		go.SetActive(false);
		Animator anim = go.AddComponent<Animator>();
		go.AddComponent<LandedBehaviour>();
		BuffableLocalTimers buffs = go.AddComponent<BuffableLocalTimers>();
		BirdEquipmentManager equipment = go.AddComponent<BirdEquipmentManager>();
		equipment.enabled = false;
		Transform headSocket = new GameObject("HeadSocket").transform;
		headSocket.SetParent(go.transform, false);
		TestKit.Set(equipment, "sockets", new[] { headSocket });
		TestKit.Set(equipment, "defaultSocket", go.transform);
		FlyingPetBrain pet = go.AddComponent<FlyingPetBrain>();
		TestKit.Set(pet, "circleTarget", new GameObject("CircleTarget").AddComponent<FlyToTarget>());
		TestKit.Set(pet, "dropTarget", new GameObject("DropTarget").AddComponent<FlyToDropTarget>());
		TestKit.Set(pet, "groundLandingTarget", new GameObject("GroundLandingTarget").AddComponent<FlyToTarget>());
		TestKit.Set(pet, "visionBone", go.transform);
		TestKit.Set(pet, "animator", anim);
		TestKit.Set(pet, "_buffable", buffs);
		TestKit.Set(pet, "equipmentManager", equipment);
		TestKit.Set(pet, "healthBars", new UIBarBase[0]);
		TestKit.Set(pet, "damageableRenderers", new DamageableRenderer[0]);
		go.SetActive(true);
		return pet;
	}

	// BirdEquipmentManager.OnEquip tells the pools that a pooled item left its scene.
	static PrefabPools MakeEmptyPools()
	{
		PrefabPoolData data = ScriptableObject.CreateInstance<PrefabPoolData>();
		data.prefabs = new PrefabPoolData.PoolInfo[0];
		return TestKit.Make<PrefabPools>(p =>
		{
			TestKit.Set(p, "poolData", data);
			TestKit.Set(p, "instanceParent", p.transform);
		});
	}

	// The flight graph's octree lookup (NavGraph3D.cs): from the root cell, the managed and the native lookup both
	// descend to the leaf cell that holds the point and answer that cell's index.
	[Fact]
	public void TheNavGraphLookupAnswersTheLeafCellHoldingThePoint()
	{
		var cells = new NavGraph3D.CubeGraphNodeClass[9];
		var native = new Unity.Collections.NativeArray<NavGraph3D.CubeGraphNodeNative>(9, Unity.Collections.Allocator.Persistent);
		var children = new Unity.Collections.NativeArray<int>(9 * NavGraph3D.childrenCount, Unity.Collections.Allocator.Persistent);
		for (int i = 0; i < 9; i++)
		{
			Vector3 octant = new Vector3((i - 1) & 1, ((i - 1) >> 1) & 1, ((i - 1) >> 2) & 1) * 2f - Vector3.one;
			cells[i] = new NavGraph3D.CubeGraphNodeClass { native = new NavGraph3D.CubeGraphNodeNative
			{
				gridIndex = i, position = i == 0 ? Vector3.zero : octant, halfExtent = i == 0 ? 2f : 1f
			} };
			native[i] = cells[i].native;
		}
		cells[0].children = new[] { 1, 2, 3, 4, 5, 6, 7, 8 };
		for (int c = 0; c < children.Length; c++) children[c] = c < 8 ? c + 1 : -1;
		GameObject holder = new GameObject("NavGraph");
		holder.SetActive(false);
		NavGraph3D graph = holder.AddComponent<NavGraph3D>();
		graph.graphNodes = cells;
		try
		{
			Vector3 point = new Vector3(0.5f, -0.5f, 0.5f); // in the cell at (1, -1, 1), index 6
			Assert.Equal(6, cells[0].GetNodeAtPosition(point, graph));
			Assert.Equal(6, native[0].GetNodeAtPosition(point, native, children));
		}
		finally
		{
			native.Dispose();
			children.Dispose();
			Object.Destroy(holder);
		}
	}

	static List<object> WhipTargets()
	{
		IEnumerable list = (IEnumerable)typeof(PlayerToolWhip).GetField("allWhipTargets", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		List<object> targets = new List<object>();
		foreach (object t in list) targets.Add(t);
		return targets;
	}

	// Put away (so nothing of theirs runs in the frame that destroys them) and destroy; the bird's targets were unparented.
	static void Remove(params GameObject[] objects)
	{
		foreach (GameObject go in objects)
		{
			if (go == null) continue;
			FlyingPetBrain pet = go.GetComponent<FlyingPetBrain>();
			if (pet != null)
			{
				foreach (string target in new[] { "circleTarget", "dropTarget", "groundLandingTarget" })
					UnityEngine.Object.Destroy(TestKit.Get<Component>(pet, target).gameObject);
			}
			go.SetActive(false);
			UnityEngine.Object.Destroy(go);
		}
	}
}
