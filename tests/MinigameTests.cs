using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

using Object = UnityEngine.Object;

public class MinigameTests
{
	const string StatusInt = "LastTestMinigameStatus";

	// Counts FinishGame calls; everything else is the game's BombMinigame.
	class CountingBombMinigame : BombMinigame
	{
		public int finishes;

		protected override void FinishGame()
		{
			finishes++;
			base.FinishGame();
		}
	}

	// Minigame job: the bomb minigame starts when its conversation ends with the Ink status START,
	// and when time runs out it writes QUIT and finishes once, even if the last targets were hit in the
	// same frame (the old code went on to overwrite the status and ran FinishGame a second time).
	[Fact]
	public void BombMinigameThatTimesOutFinishesOnceWithQuit()
	{
		List<Object> made = new List<Object>();
		CountingBombMinigame game = MakeGame(made, 2, out InkConversation convo, out BombMinigameTarget[] targets, out GameObject exploder);
		try
		{
			InkManager.instance.SetInkInt(StatusInt, (int)MinigameStatus.START);
			convo.OnLeaveConversation();
			Assert.Same(game, MinigameBase.runningMinigame);
			Assert.True(targets[0].gameObject.activeSelf);

			EngineLoop.RunFrame(0.5f);
			Assert.Equal(0, game.finishes);
			// Both bombs go off just before the frame in which the 1-second timer runs out.
			foreach (BombMinigameTarget t in targets) t.OnExplosionHit(exploder.GetComponent<ExploderBase>());
			EngineLoop.RunFrame(0.6f);
			EngineLoop.RunFrame();

			Assert.Equal(1, game.finishes);
			InkManager.instance.TryGetInkInt(StatusInt, out int status);
			Assert.Equal((int)MinigameStatus.QUIT, status);
			Assert.Null(MinigameBase.runningMinigame);
			Assert.False(HudTimer.instance.gameObject.activeSelf);
		}
		finally
		{
			Cleanup(made);
		}
	}

	// BombMinigame rules: all targets hit before time runs out gives GOOD within goodTime and BAD after it,
	// each finishing the game once; a conversation that ends with another status does not start the game.
	[Fact]
	public void BombMinigameAllTargetsHitGradesByGoodTime()
	{
		foreach (bool fast in new[] { true, false })
		{
			List<Object> made = new List<Object>();
			CountingBombMinigame game = MakeGame(made, 1, out InkConversation convo, out BombMinigameTarget[] targets, out GameObject exploder);
			try
			{
				InkManager.instance.SetInkInt(StatusInt, (int)MinigameStatus.QUIT);
				convo.OnLeaveConversation();
				Assert.NotSame(game, MinigameBase.runningMinigame);

				InkManager.instance.SetInkInt(StatusInt, (int)MinigameStatus.START);
				convo.OnLeaveConversation();
				// goodTime is 0.5 s of the 1 s game.
				EngineLoop.RunFrame(fast ? 0.2f : 0.7f);
				targets[0].OnExplosionHit(exploder.GetComponent<ExploderBase>());
				EngineLoop.RunFrame(0.1f);
				EngineLoop.RunFrame(0.5f);

				Assert.Equal(1, game.finishes);
				InkManager.instance.TryGetInkInt(StatusInt, out int status);
				Assert.Equal((int)(fast ? MinigameStatus.GOOD : MinigameStatus.BAD), status);
			}
			finally
			{
				Cleanup(made);
			}
		}
	}

	// The minigame as a scene holds it: its conversation, targets, the bomb item, and the player's parts that
	// StartGame and Cleanup reach (hands, pet, HUD timer).
	static CountingBombMinigame MakeGame(List<Object> made, int targetCount, out InkConversation convo, out BombMinigameTarget[] targets, out GameObject exploder)
	{
		if (PlayerToolHand.leftHand == null) TestKit.Make<PlayerToolHand>(h => TestKit.Set(h, "isLeftHand", true), "LeftHand");
		if (PlayerToolHand.rightHand == null) TestKit.Make<PlayerToolHand>(null, "RightHand");
		if (FlyingPetBrain.pet == null)
		{
			GameObject petGo = new GameObject("Pet");
			petGo.SetActive(false);
			FlyingPetBrain.pet = petGo.AddComponent<FlyingPetBrain>();
		}
		if (HudTimer.instance == null)
		{
			TestKit.Make<HudTimer>(h => TestKit.Set(h, "textMesh", h.gameObject.AddComponent<TextMeshPro>()));
		}
		InventoryItem bomb = EngineLoop.CreatePrefab("BirdBomb", go => go.AddComponent<InventoryItem>()).GetComponent<InventoryItem>();

		GameObject convoGo = new GameObject("BombConversation");
		convoGo.SetActive(false);
		convo = convoGo.AddComponent<InkConversation>();
		made.Add(convoGo);

		BombMinigameTarget[] ts = new BombMinigameTarget[targetCount];
		InkConversation c = convo;
		CountingBombMinigame game = TestKit.Make<CountingBombMinigame>(g =>
		{
			TestKit.Set(g, "linkedConversation", c);
			TestKit.Set(g, "numBombs", 0);
			TestKit.Set(g, "bombPrefab", bomb);
			TestKit.Set(g, "maxTime", 1f);
			TestKit.Set(g, "goodTime", 0.5f);
			for (int i = 0; i < ts.Length; i++)
			{
				GameObject tgo = new GameObject("Target" + i);
				tgo.SetActive(false);
				tgo.transform.SetParent(g.transform, false);
				ts[i] = tgo.AddComponent<BombMinigameTarget>();
				TestKit.Set(ts[i], "parent", g);
				TestKit.Set(ts[i], "expectedInvItemPrefab", bomb);
			}
			TestKit.Set(g, "targets", ts);
		});
		made.Add(game.gameObject);
		targets = ts;

		// A thrown bird bomb going off: its exploder and the pickup that names the bomb item.
		exploder = new GameObject("BombExploder");
		exploder.SetActive(false);
		exploder.AddComponent<ExploderBase>();
		TestKit.Set(exploder.AddComponent<PlayerPickupableObject>(), "inventoryItemPrefab", bomb);
		made.Add(exploder);
		return game;
	}

	static void Cleanup(List<Object> made)
	{
		if (MinigameBase.runningMinigame != null && made.Contains(MinigameBase.runningMinigame.gameObject))
		{
			MinigameBase.runningMinigame = null;
		}
		foreach (Object o in made)
		{
			if (o != null) Object.Destroy(o);
		}
		EngineLoop.RunFrame();
	}
}
