using System;
using System.Collections.Generic;
using System.IO;
using Ink.Runtime;
using NativeJson;
using TMPro;
using UnityEngine;
using Xunit;

using Object = UnityEngine.Object;

// Conversations: a speaker conversation (PlayerStartConversationTrigger, InkConversationStarter, InkConversation) playing
// the compiled ink story tests/data/ink/falconer.json (its ink source beside it) streamed through InkManager's loader;
// InkManager's rules for the stories and ink globals it keeps and saves; the game's own JSON reader (NativeJson).
public class ConversationTests
{
	const string StoryJson = "{\"inkVersion\":21,\"root\":[[\"^Hello\",\"\\n\",\"^Again\",\"\\n\",\"done\",null],\"done\",null],\"listDefs\":{}}";
	const string StoryName = "falconer";
	static bool initialized;
	static string storyPath;
	static InventoryItem feather;

	// As ExtraStartup does: InkManager.Initialize links the globals to InkConversation and registers for saving.
	static InkManager Ink()
	{
		SaveTests.EnsureGameSave();
		if (!initialized)
		{
			InkManager.instance.Initialize();
			initialized = true;
		}
		return InkManager.instance;
	}

	// Frames until the loader thread has built the story and InkManager's update has collected it.
	static Story WaitForStory(string name)
	{
		RunUntil(() => InkManager.instance.GetStory(name) != null, "no story " + name);
		return InkManager.instance.GetStory(name);
	}

	static void Reload(InkManager ink) => ((GameSave.IGameSaveReload)ink).Reload();

	// Frames (the story runs on the loader thread) until the condition holds.
	static void RunUntil(Func<bool> condition, string what)
	{
		for (int i = 0; i < 500 && !condition(); i++)
		{
			EngineLoop.RunFrame();
			System.Threading.Thread.Sleep(1);
		}
		Assert.True(condition(), what);
	}

	// What the falconer's scene holds: the conversation with its speakers (Bird, Falconer) and three option texts, its
	// starter naming the streamed story, and the talk trigger; the player rig's hands (the left one with its animator)
	// and VRModeManager (read by the hints that the options request); the feather item that the story counts and takes.
	sealed class Falconer
	{
		public InkConversation convo;
		public PlayerStartConversationTrigger trigger;
		public TextMeshPro bird, falconer;
		public TextMeshPro[] options;
		public int leaves;
		public readonly List<Object> made = new List<Object>();

		public string[] Shown() => Array.ConvertAll(Array.FindAll(options, o => o.gameObject.activeSelf), o => o.text);

		public void Destroy()
		{
			foreach (Object o in made) Object.Destroy(o);
			EngineLoop.RunFrame();
			Directory.Delete(Path.GetDirectoryName(InkConversationStarter.GetStreamPath(storyPath)), true);
		}
	}

	static Falconer MakeFalconer()
	{
		Ink();
		if (storyPath == null)
		{
			storyPath = "tests-" + Guid.NewGuid().ToString("N") + "/falconer.json";
			feather = EngineLoop.CreatePrefab("FalconerFeather", go => go.AddComponent<InventoryItem>()).GetComponent<InventoryItem>();
		}
		// The story file where the game streams it from (under the streaming assets' ink folder).
		string dest = InkConversationStarter.GetStreamPath(storyPath);
		Directory.CreateDirectory(Path.GetDirectoryName(dest));
		File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "ink", "falconer.json"), dest, true);
		if (PlayerToolHand.leftHand == null || PlayerToolHand.leftHand.Anim == null)
		{
			GameObject animGo = new GameObject("LeftHandAnimator");
			animGo.SetActive(false);
			HandAnimator anim = animGo.AddComponent<HandAnimator>();
			TestKit.Set(anim, "nonVrAnim", animGo.AddComponent<Animator>());
			TestKit.Make<PlayerToolHand>(h => { TestKit.Set(h, "isLeftHand", true); TestKit.Set(h, "handAnim", anim); }, "LeftHand");
		}
		if (PlayerToolHand.rightHand == null) TestKit.Make<PlayerToolHand>(null, "RightHand");

		Falconer f = new Falconer();
		if (VRModeManager.instance == null) f.made.Add(TestKit.GamepadVRMode().gameObject);
		TextMeshPro Text(string name)
		{
			GameObject go = new GameObject(name);
			f.made.Add(go);
			return go.AddComponent<TextMeshPro>();
		}
		InkConversation.ConversationField Speaker(string owner, TextMeshPro text) =>
			new InkConversation.ConversationField { ownerName = owner, textMesh = text, animators = new[] { text.gameObject.AddComponent<Animator>() } };
		f.bird = Text("BirdText");
		f.falconer = Text("FalconerText");
		f.options = new[] { Text("Option0"), Text("Option1"), Text("Option2") };
		f.convo = TestKit.Make<InkConversation>(c =>
		{
			TestKit.Set(c, "speakers", new[] { Speaker("Bird", f.bird), Speaker("Falconer", f.falconer) });
			TestKit.Set(c, "optionTextMeshes", f.options);
			TestKit.Set(c, "activateWhileRunning", new GameObject[0]);
			Type eventType = typeof(InkConversation).GetNestedType("ConversationEvent", System.Reflection.BindingFlags.NonPublic);
			TestKit.Set(c, "conversationEvents", Array.CreateInstance(eventType, 0));
			TestKit.Set(c, "onConvoStart", new Object[0]);
			TestKit.Set(c, "onConvoLeave", new Object[0]);
		}, "FalconerConversation");
		f.convo.OnLeaveConversation += () => f.leaves++;
		InkConversationStarter starter = TestKit.Make<InkConversationStarter>(s =>
		{
			TestKit.Set(s, "ink", f.convo);
			TestKit.Set(s, "conversations", new[] { new InkConversationStarter.ConversationStarterData
			{
				inkStoryName = StoryName, streamingPath = storyPath, requiredQuests = new QuestData[0], requiredObjectives = new ObjectiveDefinition[0],
			} });
		});
		f.trigger = TestKit.Make<PlayerStartConversationTrigger>(t => TestKit.Set(t, "conversationStarter", starter));
		f.made.AddRange(new Object[] { f.convo.gameObject, starter.gameObject, f.trigger.gameObject });
		return f;
	}

	// The player's hand presses the talk trigger (once the shared restart lockout of the last conversation is over).
	static void Talk(Falconer f)
	{
		while (PlayerStartConversationTrigger.globalConversationRestartTimer.SetAndNotFinished) EngineLoop.RunFrame();
		GameObject handGo = new GameObject("RightHandInteraction");
		handGo.SetActive(false);
		f.made.Add(handGo);
		HandInteraction hand = handGo.AddComponent<HandInteraction>();
		TestKit.Set(hand, "toolHand", handGo.AddComponent<PlayerToolHand>());
		f.trigger.OnHandPressed(hand);
		RunUntil(() => f.convo.storyIsRunning, "the conversation did not start");
	}

	// The option picked as the option's HandTumblerText does, then frames until the next line is shown.
	static void Choose(Falconer f, int option, Func<bool> shown)
	{
		f.convo.ChooseOption(option);
		RunUntil(shown, "the line after option " + option + " was not shown");
	}

	// Job: the player talks to the falconer. The story asks the game how many feathers the player has (GetItemCount,
	// answered on the main thread), the first line is shown on the speaker its SPEAKER tag names, with the options the
	// count allows; the chosen option's line has a REMOVEITEM tag that takes a feather; when the player goes on past
	// the last line the conversation ends and the story's EXPORTVAR global reaches the game's ink globals.
	[Fact]
	public void TalkingToTheFalconerPlaysTheStory()
	{
		PlayerInventory inv = InventoryTests.Inventory();
		Falconer f = MakeFalconer();
		inv.AddItem(feather, 2);
		try
		{
			Talk(f);
			RunUntil(() => f.options[0].gameObject.activeSelf, "no options were offered");
			Assert.Equal("Welcome, traveller.\n", f.falconer.text);
			Assert.True(f.falconer.gameObject.activeSelf);
			Assert.False(f.bird.gameObject.activeSelf);
			Assert.Equal(new[] { "Ask about the falcon", "Show a feather", "Wait here" }, f.Shown());

			Choose(f, 1, () => f.falconer.text == "You have 2 feathers!\n");
			Assert.Equal(1, inv.GetItemCount("FalconerFeather"));
			Assert.Empty(f.Shown());

			f.convo.ContinueStory(); // the select press after the last line
			Assert.False(f.convo.storyIsRunning);
			Assert.Equal(1, f.leaves);
			Assert.True(InkConversation.TryGetInkGlobal("feathers", out int exported));
			Assert.Equal(2, exported);
		}
		finally
		{
			inv.RemoveItem(feather, inv.GetItemCount(feather));
			f.Destroy();
			InkManager.instance.ClearAll();
		}
	}

	// The choices the player is offered: with no feathers the option whose condition asks for one is hidden; the
	// once-only option taken is gone when the story comes back to the options. The pose the story sets (its "pose"
	// global, observed) plays on the speakers' animators after the line, each time the story sets it, the same pose
	// again too.
	[Fact]
	public void HiddenAndOnceOnlyOptionsAreNotOffered()
	{
		Falconer f = MakeFalconer();
		try
		{
			Talk(f);
			RunUntil(() => f.options[0].gameObject.activeSelf, "no options were offered");
			Assert.Equal(new[] { "Ask about the falcon", "Wait here" }, f.Shown());
			Animator anim = f.falconer.GetComponent<Animator>();
			Assert.True(anim.GetBool("Bow"));
			anim.ResetTrigger("Bow");

			Choose(f, 0, () => f.bird.text == "She hunts at dawn.\n");
			Assert.True(anim.GetBool("Bow"));
			RunUntil(() => f.options[0].gameObject.activeSelf, "no options were offered again");
			Assert.Equal(new[] { "Wait here" }, f.Shown());
		}
		finally
		{
			f.Destroy();
			InkManager.instance.ClearAll();
		}
	}

	// A PERSISTENT story left part-way (its LEAVESTORY line) is kept by InkManager; after a save and a reload of the
	// game (the slot read again, the scene made anew) talking again goes on from where it was left, with the
	// once-only option taken before still gone, and the global the story exported on leaving is back too.
	[Fact]
	public void ALeftPersistentConversationGoesOnAfterASaveAndReload()
	{
		InkManager ink = Ink();
		string previous = SaveTests.FreshSlot("INK_JOB");
		Falconer f = null;
		try
		{
			Reload(ink); // starts from the empty slot
			f = MakeFalconer();
			Talk(f);
			RunUntil(() => f.options[0].gameObject.activeSelf, "no options were offered");
			Choose(f, 1, () => !f.convo.storyIsRunning);
			Assert.Equal("Come back later.\n", f.bird.text);
			Assert.True(ink.TryGetInkInt("feathers", out _));

			SaveTests.SaveAndWait();
			ink.SetInkInt("feathers", 5);
			SaveTests.RereadSlot("INK_JOB");
			Reload(ink);
			f.Destroy();
			Assert.True(InkConversation.TryGetInkGlobal("feathers", out int feathers));
			Assert.Equal(0, feathers);

			f = MakeFalconer();
			Talk(f);
			RunUntil(() => f.options[0].gameObject.activeSelf, "no options were offered after the reload");
			Assert.Equal("Welcome back.\n", f.bird.text);
			Assert.Equal(new[] { "Ask about the falcon" }, f.Shown());
		}
		finally
		{
			f?.Destroy();
			ink.ClearAll();
			GameSave.SetSaveSlot(previous);
		}
	}

	// InkManager's rules: a second load of a story already loading is not queued; a language change snapshots the live
	// story's state and drops it, so the next load rebuilds it where it stood; an ended story (DeletePersistentStory,
	// as InkConversation.EndStory does) is loaded from its start; an ink int can be removed.
	[Fact]
	public void StoryStateRules()
	{
		InkManager ink = Ink();
		ink.ClearAll();
		try
		{
			ink.LoadStoryAsync("hermit", StoryJson);
			ink.LoadStoryAsync("hermit", "not json at all");
			Story story = WaitForStory("hermit");
			Assert.NotNull(story);
			for (int i = 0; i < 5; i++) EngineLoop.RunFrame();
			Assert.Same(story, ink.GetStory("hermit"));

			Assert.Equal("Hello\n", story.Continue());
			ink.SaveStory("hermit", story);
			ink.HandleLanguageChange();
			Assert.Null(ink.GetStory("hermit"));
			ink.LoadStoryAsync("hermit", StoryJson);
			Story rebuilt = WaitForStory("hermit");
			Assert.NotSame(story, rebuilt);
			Assert.Equal("Hello\n", rebuilt.currentText);
			Assert.Equal("Again\n", rebuilt.Continue());

			ink.DeletePersistentStory("hermit");
			ink.RemoveLoadedStory("hermit");
			ink.LoadStoryAsync("hermit", StoryJson);
			Assert.Equal("Hello\n", WaitForStory("hermit").Continue());

			ink.SetInkInt("gift", 3);
			Assert.True(ink.RemoveInkInt("gift"));
			Assert.False(ink.TryGetInkInt("gift", out _));
			Assert.False(InkConversation.TryGetInkGlobal("gift", out int none));
			Assert.Equal(-1, none);
		}
		finally
		{
			ink.ClearAll();
		}
	}

	// InkStoryLoader: a story load queued after the loader thread finished the last one, before InkManager collected
	// it, leaves both stories to InkManager under their own names.
	[Fact]
	public void AStoryQueuedBeforeTheLastOneIsCollectedLeavesBoth()
	{
		InkManager ink = Ink();
		System.Reflection.FieldInfo done = typeof(InkStoryLoader).GetField("done", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		try
		{
			ink.LoadStoryAsync("first queued", StoryJson);
			for (int i = 0; i < 500 && !(bool)done.GetValue(InkStoryLoader.instance); i++) System.Threading.Thread.Sleep(1);
			ink.LoadStoryAsync("second queued", StoryJson);
			Assert.NotNull(WaitForStory("first queued"));
			Assert.NotNull(WaitForStory("second queued"));
		}
		finally
		{
			ink.RemoveLoadedStory("first queued");
			ink.RemoveLoadedStory("second queued");
		}
	}

	// NativeJson: a value of each JsonObjectType read from one document, with the string escapes the reader handles
	// and lookups by key and index.
	[Fact]
	public void JsonReaderReadsEachValueType()
	{
		string text = " {\"i\": -7, \"d\": 12.5e-1, \"s\": \"a\\\"b\\\\c\\nd\\re\\t\\u0042\", \"t\": true, \"f\": false, \"n\": null,"
			+ " \"l\": [1, \"x\", [], {}], \"o\": {\"k\": 3}, \"e\": \"\"} ";
		JsonData data = new JsonReader().ReadJsonData(text);
		using (data)
		{
			JsonObject root = data.GetRoot();
			Assert.True(root.IsDict);
			Assert.Equal(9, root.Length);

			JsonObject i = root[data, "i"];
			Assert.True(i.IsInt);
			Assert.Equal(-7, i.GetInt());
			Assert.Equal(-7.0, i.GetDouble());
			JsonObject d = root[data, "d"];
			Assert.True(d.IsDouble);
			Assert.Equal(1.25, d.GetDouble(), 9);
			Assert.Equal("a\"b\\c\nde\tB", root[data, "s"].GetString(data.jsonStringData).ToString());
			Assert.True(root[data, "t"].IsBool && root[data, "t"].GetBool());
			Assert.True(root[data, "f"].IsBool && !root[data, "f"].GetBool());
			Assert.True(root[data, "n"].IsNull);
			Assert.True(root[data, "missing"].IsNone);
			Assert.False(root.TryGetValue(data, "missing", out _));
			Assert.True(root.HasKey(data, "e"));
			Assert.Equal(0, root[data, "e"].GetString(data.jsonStringData).Length);

			JsonObject list = root[data, "l"];
			Assert.True(list.IsList);
			Assert.Equal(4, list.Length);
			Assert.Equal(1, list[data, 0].GetInt());
			Assert.True(list[data, 1].GetString(data.jsonStringData).Equals("x"));
			Assert.True(list[data, 2].IsList && list[data, 2].Length == 0);
			Assert.True(list[data, 3].IsDict && list[data, 3].Length == 0);

			JsonObject inner = root[data, "o"];
			Assert.True(inner.TryGetValue(data, "k", out JsonObject k));
			Assert.Equal(3, k.GetInt());
			Assert.Equal("k", inner.GetKey(data, 0).GetString(data.jsonStringData).ToString());
			Assert.Equal(3, inner.GetValue(data, 0).GetInt());
		}
	}

	// The reader's error paths: malformed documents throw with the reader's message.
	[Fact]
	public void MalformedJsonIsRejected()
	{
		Assert.Contains("Expected \"", Assert.ThrowsAny<Exception>(() => new JsonReader().ReadJsonData("{\"a\": \"open")).Message);
		Assert.Contains("Expected :", Assert.ThrowsAny<Exception>(() => new JsonReader().ReadJsonData("{\"a\" 1}")).Message);
		Assert.Contains("Expected }", Assert.ThrowsAny<Exception>(() => new JsonReader().ReadJsonData("{\"a\": 1 \"b\": 2}")).Message);
		Assert.Contains("Unhandled object type", Assert.ThrowsAny<Exception>(() => new JsonReader().ReadJsonData("[nope]")).Message);
		Assert.Contains("Failed to parse number", Assert.ThrowsAny<Exception>(() => new JsonReader().ReadJsonData("[1.2.3]")).Message);
	}
}
