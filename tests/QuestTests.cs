using System;
using System.Collections.Generic;
using GlobalReference;
using QuestInternals;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// Quests: QuestManager with its QuestData assets (QuestInternals), the scene's QuestLoader/QuestCompleter/QuestWatch,
// and the older per-scene Quests component (Quests.cs and its partial files).
public class QuestTests
{
	const string ManagerGuid = "5d0c7e21-8b3f-4c6a-a1e9-0f2b3c4d5e6f";

	static QuestData Quest(string name, QuestCompletionRequirementData[] requirements, params QuestInternals.QuestAction[] actions)
	{
		QuestData q = ScriptableObject.CreateInstance<QuestData>();
		q.name = name;
		TestKit.Set(q, "questCompletionRequirements", requirements);
		TestKit.Set(q, "questActions", actions);
		return q;
	}

	static QuestCompletionRequirementData QuestsComplete(params QuestData[] quests)
	{
		var r = new QuestCompletionRequirementData();
		TestKit.Set(r, "requirementType", QuestCompletionRequirementData.RequirementType.QUESTSCOMPLETE);
		var objects = new UnityEngine.Object[quests.Length];
		Array.Copy(quests, objects, quests.Length);
		TestKit.Set(r, "otherObjectParams", objects);
		return r;
	}

	// A scene object registered under a guid (GlobalReferenceGameObject) and a quest action that deactivates it.
	static QuestInternals.QuestAction Deactivate(out GameObject target)
	{
		var guid = new UnityGuidWrapper();
		guid.SetGuid(Guid.NewGuid().ToByteArray());
		target = TestKit.Make<GlobalReferenceGameObject>(r => TestKit.Set(r, "guid", guid), "QuestTarget").gameObject;
		var field = new GlobalReferenceField();
		TestKit.Set(field, "guid", guid);
		var action = new QuestInternals.QuestAction();
		TestKit.Set(action, "target", field);
		TestKit.Set(action, "paramType", QuestInternals.QuestAction.ParamType.SETACTIVE);
		TestKit.Set(action, "boolParam", false);
		return action;
	}

	static QuestManager Manager(params QuestData[] quests)
	{
		var guid = new UnityGuidWrapper();
		guid.SetGuid(new Guid(ManagerGuid).ToByteArray());
		return TestKit.Make<QuestManager>(m =>
		{
			TestKit.Set(m, "guid", guid);
			TestKit.Set(m, "allQuests", quests);
		});
	}

	static void DestroyAll(params UnityEngine.Object[] objects)
	{
		foreach (UnityEngine.Object o in objects)
		{
			if (o != null) UnityEngine.Object.Destroy(o is Component c ? c.gameObject : o);
		}
		EngineLoop.RunFrame();
	}

	// Job: two quests loaded by the scene's QuestLoader; completing the first (QuestCompleter) completes the second,
	// which needs it: its action runs and the scene's QuestWatch fires.
	[Fact]
	public void AQuestCompletesWhenTheQuestItNeedsIsDone()
	{
		string previous = SaveTests.FreshSlot("QUEST_JOB");
		QuestData neverDone = Quest("NeverDone", new QuestCompletionRequirementData[0]);
		QuestData find = Quest("FindTheFalcon", new[] { QuestsComplete(neverDone) });
		QuestData back = Quest("ReturnToCamp", new[] { QuestsComplete(find) }, Deactivate(out GameObject gate));
		QuestManager manager = Manager(neverDone, find, back);
		int fired = 0;
		QuestWatch watch = TestKit.Make<QuestWatch>(w =>
		{
			TestKit.Set(w, "questToWatch", back);
			w.OnQuestComplete = new UnityEvent();
			w.OnQuestComplete.AddListener(() => fired++);
		});
		QuestLoader loader = TestKit.Make<QuestLoader>();
		QuestCompleter completer = TestKit.Make<QuestCompleter>();
		try
		{
			EngineLoop.RunFrame();
			loader.LoadQuest(find);
			loader.LoadQuest(back);
			Assert.False(manager.IsComplete(find));
			Assert.False(manager.IsComplete(back));
			Assert.True(gate.activeSelf);

			completer.CompleteQuest(find);

			Assert.True(manager.IsComplete(find));
			Assert.True(manager.IsComplete(back));
			Assert.False(gate.activeSelf);
			Assert.Equal(1, fired);
		}
		finally
		{
			DestroyAll(manager, watch, loader, completer, gate);
			GameSave.SetSaveSlot(previous);
		}
	}

	// Completed quests are saved (QuestManager's dictionary of persistence records) and known to the next session's
	// manager; a quest saved complete doesn't run its actions again when loaded; unfinished ones stay unfinished.
	[Fact]
	public void CompletedQuestsSurviveASaveAndDontRunAgain()
	{
		string previous = SaveTests.FreshSlot("QUEST_SAVE");
		QuestData neverDone = Quest("NeverDone", new QuestCompletionRequirementData[0]);
		QuestData beacon = Quest("LightTheBeacon", new[] { QuestsComplete(neverDone) }, Deactivate(out GameObject gate));
		QuestData open = Quest("Unfinished", new[] { QuestsComplete(neverDone) });
		QuestManager manager = Manager(neverDone, beacon, open);
		QuestManager next = null;
		try
		{
			manager.LoadQuest("Unfinished");
			manager.CompleteQuest("LightTheBeacon"); // by name: loads it, then completes it
			Assert.False(gate.activeSelf);
			SaveTests.SaveAndWait();
			DestroyAll(manager);
			SaveTests.RereadSlot("QUEST_SAVE");

			gate.SetActive(true);
			next = Manager(neverDone, beacon, open);
			Assert.True(next.IsComplete("LightTheBeacon"));
			Assert.False(next.IsComplete("Unfinished"));
			next.LoadQuest(beacon);
			Assert.True(gate.activeSelf);
		}
		finally
		{
			DestroyAll(manager, next, gate);
			GameSave.SetSaveSlot(previous);
		}
	}

	// QuestManager's rules: completing an unloaded quest by asset does nothing, an unknown name is ignored; a quest
	// with no requirements, or whose requirements are already met, completes as soon as it is loaded; a completed
	// quest's actions run once.
	[Fact]
	public void CompletionRules()
	{
		string previous = SaveTests.FreshSlot("QUEST_RULES");
		QuestData neverDone = Quest("NeverDone", new QuestCompletionRequirementData[0]);
		QuestData first = Quest("First", new[] { QuestsComplete(neverDone) }, Deactivate(out GameObject gate));
		QuestData empty = Quest("NoRequirements", new QuestCompletionRequirementData[0]);
		QuestData after = Quest("AfterFirst", new[] { QuestsComplete(first) });
		QuestManager manager = Manager(neverDone, first, empty, after);
		try
		{
			manager.CompleteQuest(first);
			Assert.False(manager.IsComplete(first));
			Assert.True(gate.activeSelf);
			manager.CompleteQuest("NoSuchQuest");
			Assert.False(manager.IsComplete("NoSuchQuest"));

			manager.LoadQuest(empty);
			Assert.True(manager.IsComplete(empty));

			manager.LoadQuest(first);
			manager.CompleteQuest(first);
			Assert.False(gate.activeSelf);
			gate.SetActive(true);
			manager.CompleteQuest(first);
			Assert.True(gate.activeSelf);

			manager.LoadQuest(after);
			Assert.True(manager.IsComplete(after));
		}
		finally
		{
			DestroyAll(manager, gate);
			GameSave.SetSaveSlot(previous);
		}
	}

	// A continue (QuestManager's Reload after the slot is read): a quest that was running when saved runs again, and
	// only the reloaded runtime completes it: once, and saved as complete.
	[Fact]
	public void AQuestRunningWhenSavedRunsOnceAfterAReload()
	{
		string previous = SaveTests.FreshSlot("QUEST_RELOAD");
		QuestData neverDone = Quest("NeverDone", new QuestCompletionRequirementData[0]);
		QuestData step = Quest("FeedTheFalcon", new[] { QuestsComplete(neverDone) });
		QuestData goal = Quest("AfterFeeding", new[] { QuestsComplete(step) });
		QuestManager manager = Manager(neverDone, step, goal);
		int fired = 0;
		manager.OnQuestComplete += q => { if (q.QuestData == goal) fired++; };
		try
		{
			manager.LoadQuest(goal);
			SaveTests.SaveAndWait();
			((GameSave.IGameSaveReload)manager).Reload();

			manager.CompleteQuest("FeedTheFalcon");
			Assert.True(manager.IsComplete(goal));
			Assert.Equal(1, fired);
		}
		finally
		{
			DestroyAll(manager);
			GameSave.SetSaveSlot(previous);
		}
	}

	static Quests.Quest LegacyQuest(GameObject target, params Quests.Quest.QuestRequirementData[] requirements)
	{
		var action = new Quests.QuestAction();
		TestKit.Set(action, "target", target);
		TestKit.Set(action, "action", "SetActive");
		TestKit.Set(action, "paramType", Quests.QuestAction.ParamType.BOOL);
		TestKit.Set(action, "boolParam", false);
		var quest = new Quests.Quest();
		TestKit.Set(quest, "requirementData", new List<Quests.Quest.QuestRequirementData>(requirements));
		TestKit.Set(quest, "actions", new List<Quests.QuestAction> { action });
		return quest;
	}

	static Quests.Quest.QuestRequirementData LegacyRequirement(Quests.Quest.QuestRequirementData.RequirementType type, int param = 0)
	{
		var r = new Quests.Quest.QuestRequirementData();
		TestKit.Set(r, "requirementType", type);
		TestKit.Set(r, "intParams", new List<int> { param });
		return r;
	}

	// The older Quests component: each check completes the quests whose requirements hold, in list order (a quest
	// needing a later one waits for the next check; PREVIOUSQUESTCOMPLETE needs the one before it), and runs a
	// quest's actions only once.
	[Fact]
	public void LegacyQuestsCompleteInListOrderAndOnce()
	{
		var targets = new[] { new GameObject("T0"), new GameObject("T1"), new GameObject("T2") };
		Quests quests = TestKit.Make<Quests>(q => TestKit.Set(q, "allQuests", new List<Quests.Quest>
		{
			LegacyQuest(targets[0], LegacyRequirement(Quests.Quest.QuestRequirementData.RequirementType.SPECIFICQUESTCOMPLETE, 2)),
			LegacyQuest(targets[1], LegacyRequirement(Quests.Quest.QuestRequirementData.RequirementType.PREVIOUSQUESTCOMPLETE)),
			LegacyQuest(targets[2])
		}));
		try
		{
			Quests.CheckCompletion();
			Assert.True(targets[0].activeSelf);
			Assert.True(targets[1].activeSelf);
			Assert.False(targets[2].activeSelf);

			Quests.CheckCompletion();
			Assert.False(targets[0].activeSelf);
			Assert.False(targets[1].activeSelf);

			foreach (GameObject t in targets) t.SetActive(true);
			Quests.CheckCompletion();
			Assert.All(targets, t => Assert.True(t.activeSelf));
		}
		finally
		{
			DestroyAll(quests, targets[0], targets[1], targets[2]);
		}
	}

	// The older Quests component's scene unloads: its quests no longer check when the whistle blows, so their actions
	// don't run.
	[Fact]
	public void LegacyQuestsOfADestroyedComponentNoLongerCheck()
	{
		var target = new GameObject("T");
		Quests quests = TestKit.Make<Quests>(q => TestKit.Set(q, "allQuests", new List<Quests.Quest>
		{
			LegacyQuest(target, LegacyRequirement(Quests.Quest.QuestRequirementData.RequirementType.EXTRAWHISTLECOUNT, 0))
		}));
		DestroyAll(quests);
		try
		{
			typeof(PlayerWhistle).GetMethod("InternalOnWhistleBlow", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
			Assert.True(target.activeSelf);
		}
		finally
		{
			DestroyAll(target);
		}
	}

	// The older Quests' BACKPACKITEMCOUNT counts every item the player carries, whatever its kind, as items come and go.
	[Fact]
	public void LegacyBackpackCountFollowsTheInventory()
	{
		PlayerInventory inv = InventoryTests.Inventory();
		inv.ClearAll();
		InventoryItem feather = InventoryTests.Item("Feather");
		InventoryItem stone = InventoryTests.Item("Stone");
		var target = new GameObject("T");
		Quests quests = TestKit.Make<Quests>(q => TestKit.Set(q, "allQuests", new List<Quests.Quest>
		{
			LegacyQuest(target, LegacyRequirement(Quests.Quest.QuestRequirementData.RequirementType.BACKPACKITEMCOUNT, 3))
		}));
		try
		{
			inv.AddItem(feather, 3);
			inv.RemoveItem(feather);
			Quests.CheckCompletion();
			Assert.True(target.activeSelf);

			inv.AddItem(stone);
			Quests.CheckCompletion();
			Assert.False(target.activeSelf);
		}
		finally
		{
			inv.ClearAll();
			DestroyAll(quests, target);
		}
	}
}
