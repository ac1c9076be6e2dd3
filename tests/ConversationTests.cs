using System;
using Ink.Runtime;
using NativeJson;
using Unity.Collections;
using UnityEngine;
using Xunit;

// Conversations: InkManager (the stories and ink globals that conversations keep and save), InkStoryLoader (the
// background loader), and the game's own JSON reader (NativeJson over ArrayString).
public class ConversationTests
{
	const string StoryJson = "{\"inkVersion\":19,\"root\":[\"^Hello\",\"done\"]}";
	static bool initialized;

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
		for (int i = 0; i < 300 && InkManager.instance.GetStory(name) == null; i++)
		{
			EngineLoop.RunFrame();
			System.Threading.Thread.Sleep(1);
		}
		return InkManager.instance.GetStory(name);
	}

	static void Reload(InkManager ink) => ((GameSave.IGameSaveReload)ink).Reload();

	// Job: a conversation's story is loaded, left part-way (SaveStory, as InkConversation.LeaveStory does) and an ink
	// global set; after a save and a reload both are back: the global through InkConversation too, and the story's
	// state is handed to the loader when the story is loaded again.
	[Fact]
	public void ALeftConversationAndItsGlobalsSurviveASaveAndReload()
	{
		InkManager ink = Ink();
		string previous = GameSave.GetSaveSlot();
		GameSave.DeleteSaveSlot("INK_JOB");
		GameSave.SetSaveSlot("INK_JOB");
		try
		{
			Reload(ink); // starts from the empty slot
			ink.LoadStoryAsync("falconer", StoryJson);
			Story story = WaitForStory("falconer");
			Assert.NotNull(story);
			story.state.LoadJson("{\"visits\":2}"); // where the conversation was left
			ink.SaveStory("falconer", story);
			ink.SetInkInt("met_falconer", 1);

			SaveTests.SaveAndWait();
			ink.SetInkInt("met_falconer", 5);
			SaveTests.RereadSlot("INK_JOB");
			Reload(ink);

			Assert.True(ink.TryGetInkInt("met_falconer", out int met));
			Assert.Equal(1, met);
			Assert.True(InkConversation.TryGetInkGlobal("met_falconer", out int fromConversation));
			Assert.Equal(1, fromConversation);
			Assert.Null(ink.GetStory("falconer"));
			ink.LoadStoryAsync("falconer", StoryJson);
			Story again = WaitForStory("falconer");
			Assert.NotNull(again);
			Assert.NotSame(story, again);
			Assert.Equal("{\"visits\":2}", again.state.ToJson());
		}
		finally
		{
			ink.ClearAll();
			GameSave.SetSaveSlot(previous);
		}
	}

	// InkManager's rules: a second load of a story already loading is not queued; a language change snapshots the live
	// story's state and drops it, so the next load rebuilds it with that state; an ended story (DeletePersistentStory,
	// as InkConversation.EndStory does) is loaded fresh; an ink int can be removed.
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

			story.state.LoadJson("{\"asked\":true}");
			ink.SaveStory("hermit", story);
			ink.HandleLanguageChange();
			Assert.Null(ink.GetStory("hermit"));
			ink.LoadStoryAsync("hermit", StoryJson);
			Assert.Equal("{\"asked\":true}", WaitForStory("hermit").state.ToJson());

			ink.DeletePersistentStory("hermit");
			ink.RemoveLoadedStory("hermit");
			ink.LoadStoryAsync("hermit", StoryJson);
			Assert.Equal("{}", WaitForStory("hermit").state.ToJson());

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

	// NativeJson: a value of each JsonObjectType read from one document, with the string escapes the reader handles
	// and lookups by key and index.
	[Fact]
	public void JsonReaderReadsEachValueType()
	{
		string text = " {\"i\": -7, \"d\": 12.5e-1, \"s\": \"a\\\"b\\\\c\\nd\\re\", \"t\": true, \"f\": false, \"n\": null,"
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
			Assert.Equal("a\"b\\c\nde", root[data, "s"].GetString(data.jsonStringData).ToString());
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

	// The reader's error paths: malformed documents throw with the reader's message; the number rules
	// (TryParseDouble: one sign, one dot, an exponent that needs digits).
	[Fact]
	public void MalformedJsonAndNumbersAreRejected()
	{
		Assert.Contains("Expected \"", Assert.ThrowsAny<Exception>(() => new JsonReader().ReadJsonData("{\"a\": \"open")).Message);
		Assert.Contains("Expected :", Assert.ThrowsAny<Exception>(() => new JsonReader().ReadJsonData("{\"a\" 1}")).Message);
		Assert.Contains("Expected }", Assert.ThrowsAny<Exception>(() => new JsonReader().ReadJsonData("{\"a\": 1 \"b\": 2}")).Message);
		Assert.Contains("Unhandled object type", Assert.ThrowsAny<Exception>(() => new JsonReader().ReadJsonData("[nope]")).Message);
		Assert.Contains("Failed to parse number", Assert.ThrowsAny<Exception>(() => new JsonReader().ReadJsonData("[1.2.3]")).Message);

		Assert.Equal(-1250.0, Parse("-12.5e2"), 9);
		Assert.Equal(3.0, Parse("+3"), 9);
		Assert.Equal(4.0, Parse(" 4 "), 9);
		Assert.Equal(0.5, Parse(".5"), 9);
		Assert.Equal(0.02, Parse("2E-2"), 9);
		foreach (string bad in new[] { "1e", "e5", "1.2.3", "1e+", "- 5", "1x" })
		{
			var s = new ArrayString(bad, Allocator.Persistent);
			try { Assert.False(s.GetSlice().TryParseDouble(out _), bad); }
			finally { s.Dispose(); }
		}
	}

	static double Parse(string text)
	{
		var s = new ArrayString(text, Allocator.Persistent);
		try
		{
			Assert.True(s.GetSlice().TryParseDouble(out double v), text);
			return v;
		}
		finally { s.Dispose(); }
	}

	// The streaming story load: the file is read into a buffer and cut at its terminator (ArrayString.TrimFrom) before
	// the story is built; TrimFrom keeps the whole buffer when there is no terminator.
	[Fact]
	public void StreamedStoriesAreCutAtTheirTerminator()
	{
		InkManager ink = Ink();
		string path = System.IO.Path.Combine(Application.persistentDataPath, "story-stream.json");
		System.IO.File.WriteAllText(path, StoryJson);
		try
		{
			ink.LoadStoryStreamAsync("streamed", path);
			Assert.NotNull(WaitForStory("streamed"));
		}
		finally
		{
			ink.RemoveLoadedStory("streamed");
		}

		var withEnd = new NativeArray<ushort>(new ushort[] { 'a', 'b', 0, 'c' }, Allocator.Persistent);
		var noEnd = new NativeArray<ushort>(new ushort[] { 'a', 'b' }, Allocator.Persistent);
		ArrayString cut = ArrayString.TrimFrom(withEnd);
		ArrayString whole = ArrayString.TrimFrom(noEnd);
		try
		{
			Assert.Equal("ab", cut.ToString());
			Assert.Equal("ab", whole.ToString());
		}
		finally
		{
			cut.Dispose(); whole.Dispose(); withEnd.Dispose(); noEnd.Dispose();
		}
	}
}
