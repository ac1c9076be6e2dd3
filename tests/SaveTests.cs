using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using Xunit;

// Saves: GameSave's own save (async, over frames), its slot file on disk and its load.
public class SaveTests
{
	static bool initialized;

	// What ExtraStartup.Start does before anything saves: GameSave.Initialize (the save player loop). The loops it
	// installs call PerfWatch every frame, which reads the startup scene's LoadingScreen: one is made (and kept, as the
	// startup scene is) if no test has made one.
	internal static void EnsureGameSave()
	{
		if (initialized) return;
		if (LoadingScreen.instance == null)
		{
			LoadingScreen screen = TestKit.Make<LoadingScreen>(l =>
			{
				TestKit.Set(l, "loadingScreenUI", new GameObject("LoadingScreenUI"));
				TestKit.Set(l, "positionTransform", l.transform);
			}, "LoadingScreen");
			UnityEngine.Object.DontDestroyOnLoad(screen.gameObject);
		}
		GameSave.Initialize();
		initialized = true;
	}

	// GameSave.SaveAll(true) as the game's save points call it, then frames until the async save has finished.
	internal static void SaveAndWait()
	{
		EnsureGameSave();
		Assert.True(GameSave.SaveAll(true));
		for (int i = 0; i < 200 && !GameSave.CanSave; i++) EngineLoop.RunFrame();
		Assert.True(GameSave.CanSave, "the save did not finish");
	}

	// Makes the slot current with nothing saved in it (its file and its data in memory gone); returns the slot that was
	// current, for the test to put back.
	internal static string FreshSlot(string slot)
	{
		string previous = GameSave.GetSaveSlot();
		GameSave.DeleteSaveSlot(slot);
		GameSave.SetSaveSlot(slot);
		return previous;
	}

	// Drops the slot's data in memory and reads it again from its file (another slot, then this one).
	internal static void RereadSlot(string slot)
	{
		GameSave.SetSaveSlot(slot + "_ELSEWHERE");
		GameSave.SetSaveSlot(slot);
	}

	// The slot file, where GameSaveReadWriteFile puts it (under the documents folder of the temp HOME).
	static string SlotFile(string slot)
	{
		string docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
		return Path.Combine(docs, "My Games\\Falcon Age", slot + ".sav");
	}

	class Probe : GameSave.IGameSaveMainObjectAuto
	{
		public byte[] id;
		string b64;
		[SaveElement] public int count;
		[SaveElement] public float speed;
		[SaveElement] public string label;
		[SaveElement] public string nothing;
		[SaveElement] public bool flag;
		[SaveElement] public int[] ids;
		[SaveElement] public List<string> names = new List<string>();
		[SaveElement] public Dictionary<string, int> table = new Dictionary<string, int>();
		[SaveElement] public int Level { get; set; }

		public Probe(string guid) { id = new Guid(guid).ToByteArray(); }

		byte[] GameSave.IGameSaveMainObjectAuto.guidBytes => id;
		string GameSave.IGameSaveMainObjectAuto.guidBase64 { get => b64; set => b64 = value; }
	}

	// Job: a registered save object's [SaveElement] values are written by the save, reach the slot file, and are read
	// back from it by GameSave.Load.
	[Fact]
	public void SaveObjectValuesComeBackFromTheSlotFile()
	{
		const string slot = "SAVE_JOB";
		const string guid = "3f1c2b7a-0d4e-4a51-9b8c-1e2f3a4b5c6d";
		string previous = GameSave.GetSaveSlot();
		GameSave.SetSaveSlot(slot);
		var probe = new Probe(guid)
		{
			count = 7, speed = 2.5f, label = "falcon", nothing = null, flag = true, ids = new[] { 4, 5, 6 }, Level = 3
		};
		probe.names.AddRange(new[] { "a", "b" });
		probe.table["eggs"] = 12;
		GameSave.AddSaveObject(probe);
		try
		{
			SaveAndWait();
			Assert.True(GameSave.HasSaveInSlot(slot));

			RereadSlot(slot);
			var loaded = new Probe(guid) { label = "x", nothing = "not null", ids = new int[0] };
			loaded.names.Add("stale");
			Assert.True(GameSave.Load(loaded.id, loaded));

			Assert.Equal(7, loaded.count);
			Assert.Equal(2.5f, loaded.speed);
			Assert.Equal("falcon", loaded.label);
			Assert.Null(loaded.nothing);
			Assert.True(loaded.flag);
			Assert.Equal(new[] { 4, 5, 6 }, loaded.ids);
			Assert.Equal(new[] { "a", "b" }, loaded.names);
			Assert.Equal(12, loaded.table["eggs"]);
			Assert.Single(loaded.table);
			Assert.Equal(3, loaded.Level);
		}
		finally
		{
			GameSave.RemoveSaveObject(probe);
			GameSave.SetSaveSlot(previous);
		}
	}

	class Link { [SaveElement] public int length; }

	class Chain : GameSave.IGameSaveMainObjectAuto
	{
		public readonly byte[] id = Guid.NewGuid().ToByteArray();
		string b64;
		[SaveElement] public Link next;
		[SaveElement] public int links;

		byte[] GameSave.IGameSaveMainObjectAuto.guidBytes => id;
		string GameSave.IGameSaveMainObjectAuto.guidBase64 { get => b64; set => b64 = value; }
	}

	// GameSave's writer: a class-typed member left null is left out of the save, and the members after it are still
	// saved; the member stays null on load.
	[Fact]
	public void ANullClassMemberIsLeftOutAndTheMembersAfterItAreSaved()
	{
		string previous = FreshSlot("SAVE_NULL_MEMBER");
		var chain = new Chain { links = 2 };
		GameSave.AddSaveObject(chain);
		try
		{
			SaveAndWait();
			chain.links = 0;
			Assert.False(GameSave.Load(chain.id, chain));
			Assert.Equal(2, chain.links);
			Assert.Null(chain.next);
		}
		finally
		{
			GameSave.RemoveSaveObject(chain);
			GameSave.SetSaveSlot(previous);
		}
	}

	// Job (SavePoint.AutoSave): a save point's save reaches the slot file, as the pump's does.
	[Fact]
	public void ASavePointWritesTheSaveToTheSlotFile()
	{
		const string slot = "SAVE_POINT";
		EnsureGameSave();
		string previous = FreshSlot(slot);
		HudConvoMessageManager hud = MakeHud();
		SavePoint point = TestKit.Make<SavePoint>();
		try
		{
			point.AutoSave();
			for (int i = 0; i < 200 && !GameSave.CanSave; i++) EngineLoop.RunFrame();
			Assert.True(File.Exists(SlotFile(slot)));
		}
		finally
		{
			UnityEngine.Object.Destroy(point.gameObject);
			UnityEngine.Object.Destroy(hud.gameObject);
			EngineLoop.RunFrame();
			GameSave.SetSaveSlot(previous);
		}
	}

	// The HUD's message line, where the save point tells the player it saved.
	static HudConvoMessageManager MakeHud() => TestKit.Make<HudConvoMessageManager>(h =>
	{
		GameObject text = new GameObject("HudText");
		text.transform.SetParent(h.transform, false);
		TestKit.Set(h, "textMesh", text.AddComponent<TextMeshPro>());
		TestKit.Set(h, "textAnim", text.AddComponent<ConversationTextAnimation>());
		GameObject hidden = new GameObject("HudHandTriggerAndIcon");
		hidden.transform.SetParent(h.transform, false);
		TestKit.Set(h, "handTrigger", hidden);
		TestKit.Set(h, "iconParent", hidden);
		TestKit.Set(h, "iconMesh", h.gameObject.AddComponent<MeshRenderer>());
	});

	// Job (SaveObjectActivator): a switch turned on, saved, then turned off and saved is off in the save; so
	// is one that a reload turned on from the save, turned off and saved.
	[Fact]
	public void ASaveObjectActivatorTurnedOffAfterASaveIsOffInTheSave()
	{
		const string slot = "SAVE_ACTIVATOR";
		string previous = FreshSlot(slot);
		var guid = new UnityGuidWrapper();
		guid.SetGuid(Guid.NewGuid().ToByteArray());
		GameObject lamp = new GameObject("Lamp");
		SaveObjectActivator activator = TestKit.Make<SaveObjectActivator>(a =>
		{
			TestKit.Set(a, "guid", guid);
			TestKit.Set(a, "target", lamp);
			TestKit.Set(a, "savesOnGameSave", true);
		});
		try
		{
			Assert.False(lamp.activeSelf); // nothing saved: the default
			lamp.SetActive(true);
			SaveAndWait();
			lamp.SetActive(false);
			SaveAndWait();
			RereadSlot(slot);
			Assert.False(SavedActive(guid));

			activator.SetActiveSaveDataOnly(true);
			((GameSave.IGameSaveReload)activator).Reload();
			Assert.True(lamp.activeSelf);
			lamp.SetActive(false);
			SaveAndWait();
			Assert.False(SavedActive(guid));
		}
		finally
		{
			UnityEngine.Object.Destroy(activator.gameObject);
			UnityEngine.Object.Destroy(lamp);
			EngineLoop.RunFrame();
			GameSave.SetSaveSlot(previous);
		}
	}

	static bool SavedActive(UnityGuidWrapper guid)
	{
		GameSave.LoadField(guid._GUIDBytes, null, "TargetActive", typeof(bool), out object active, false);
		return (bool)active;
	}

	// GuidBuffer: the object's guid goes into the file as its sixteen bytes and is read back exactly, so objects whose
	// guids differ only in the first or only in the last eight bytes each get their own values.
	[Fact]
	public void ObjectGuidsRoundTripThroughTheFile()
	{
		const string slot = "SAVE_GUID";
		string previous = FreshSlot(slot);
		var a = new Probe("00000000-0000-0000-0000-000000000001");
		var b = new Probe("00000000-0000-0000-0000-000000000002");
		var c = new Probe("00000001-0000-0000-0000-000000000001");
		try
		{
			a.count = 1; b.count = 2; c.count = 3;
			GameSave.Save(a.id, a);
			GameSave.WriteToDisk();
			byte[] file = File.ReadAllBytes(SlotFile(slot));
			Assert.Equal(a.id, file[12..28]); // after the three section counts: the first int entry's guid

			GameSave.Save(b.id, b);
			GameSave.Save(c.id, c);
			GameSave.WriteToDisk();
			RereadSlot(slot);

			foreach (Probe p in new[] { a, b, c })
			{
				var loaded = new Probe(new Guid(p.id).ToString());
				Assert.True(GameSave.Load(loaded.id, loaded));
				Assert.Equal(p.count, loaded.count);
			}
		}
		finally
		{
			GameSave.SetSaveSlot(previous);
		}
	}

	// A missing file gives an empty slot; a cut-off (corrupt) file is dropped whole, even the part read before the
	// fault; Load then reports false and leaves the object's values as they were; deleting a slot removes its file
	// and its data in memory.
	[Fact]
	public void MissingOrCorruptSlotFilesLoadNothing()
	{
		const string slot = "SAVE_BROKEN";
		string previous = GameSave.GetSaveSlot();
		try
		{
			GameSave.DeleteSaveSlot(slot);
			Assert.False(GameSave.HasSaveInSlot(slot));
			GameSave.SetSaveSlot(slot);
			var fresh = new Probe("6a1d0c55-1111-4222-8333-944455556666") { count = 9, label = "kept" };
			Assert.False(GameSave.Load(fresh.id, fresh));
			Assert.Equal(9, fresh.count);
			Assert.Equal("kept", fresh.label);

			var saved = new Probe("6a1d0c55-1111-4222-8333-944455556666") { count = 4, label = "a long enough label" };
			GameSave.Save(saved.id, saved);
			GameSave.WriteToDisk();
			byte[] whole = File.ReadAllBytes(SlotFile(slot));
			File.WriteAllBytes(SlotFile(slot), whole[..(whole.Length - 6)]);
			RereadSlot(slot);

			var loaded = new Probe("6a1d0c55-1111-4222-8333-944455556666") { count = -1 };
			Assert.False(GameSave.Load(loaded.id, loaded));
			Assert.Equal(-1, loaded.count); // the int section was whole, but the corrupt file is dropped entirely

			GameSave.Save(saved.id, saved);
			GameSave.DeleteSaveSlot(slot);
			Assert.False(GameSave.HasSaveInSlot(slot));
			Assert.False(GameSave.Load(loaded.id, loaded));
		}
		finally
		{
			GameSave.SetSaveSlot(previous);
		}
	}

	// A save can't start while a blocker is registered or while another save is running; the save pauses game time
	// until it has finished.
	[Fact]
	public void SavesWaitForBlockersAndForEachOther()
	{
		EnsureGameSave();
		object blocker = new object();
		GameSave.AddBlocker(blocker);
		Assert.False(GameSave.SaveAll(true));
		GameSave.RemoveBlocker(blocker);

		Assert.True(GameSave.SaveAll(false));
		Assert.False(GameSave.CanSave);
		Assert.False(GameSave.SaveAll(false));
		Assert.Equal(0f, Time.timeScale);
		for (int i = 0; i < 200 && !GameSave.CanSave; i++) EngineLoop.RunFrame();
		Assert.True(GameSave.CanSave);
		Assert.NotEqual(0f, Time.timeScale);
	}
}
