// Stand-in for the Ink runtime's StoryState (Ink.Runtime.StoryState with its call stack and output stream): where a
// story stands (the call stack with its temporaries, the current line's output and tags, pending choices), its globals
// and visit counts. ToJson / LoadJson use the stand-in's own JSON form, not the runtime's.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Ink.Runtime
{
	internal enum FrameKind { Base, Function, Tunnel }

	/// <summary>One call stack element: where it stands (container null: nowhere), its temporaries, whether it is
	/// evaluating an expression, and for a function the output length at its call until it writes text.</summary>
	internal sealed class Frame
	{
		public Container container;
		public int index;
		public FrameKind kind;
		public bool inEval;
		public int functionStart = -1;
		public Dictionary<string, object> temps = new Dictionary<string, object>();

		public Frame Copy()
		{
			return new Frame { container = container, index = index, kind = kind, inEval = inEval, functionStart = functionStart, temps = new Dictionary<string, object>(temps) };
		}

		public static List<Frame> CopyAll(List<Frame> frames)
		{
			return frames.ConvertAll(f => f.Copy());
		}
	}

	public class StoryState
	{
		private readonly Story story;
		internal List<Frame> frames = new List<Frame>();
		internal List<object> evalStack = new List<object>();
		/// <summary>Text, tags, glue and the open "str" / "#" commands of the line being made.</summary>
		internal List<object> output = new List<object>();
		internal List<Choice> choices = new List<Choice>();
		internal Dictionary<string, object> globals = new Dictionary<string, object>();
		internal Dictionary<Container, int> visits = new Dictionary<Container, int>();
		/// <summary>The globals set during this Continue, for the observers.</summary>
		internal HashSet<string> changed = new HashSet<string>();
		/// <summary>The container of the content last run, for the visit counts of a divert.</summary>
		internal Container previous;

		internal StoryState(Story story)
		{
			this.story = story;
		}

		internal Frame Top
		{
			get { return frames[frames.Count - 1]; }
		}

		internal StoryState Copy()
		{
			StoryState s = new StoryState(story);
			s.frames = Frame.CopyAll(frames);
			s.evalStack = new List<object>(evalStack);
			s.output = new List<object>(output);
			s.choices = new List<Choice>(choices);
			s.globals = new Dictionary<string, object>(globals);
			s.visits = new Dictionary<Container, int>(visits);
			s.changed = new HashSet<string>(changed);
			s.previous = previous;
			return s;
		}

		internal int VisitCount(Container c)
		{
			int n;
			visits.TryGetValue(c, out n);
			return n;
		}

		// ---- The output: ink's rules for newlines and glue ----

		private static bool IsCommand(object o, string name)
		{
			return o is Command c && c.name == name;
		}

		/// <summary>A command other than glue ("str", "#", "/#").</summary>
		private static bool IsControl(object o)
		{
			return o is Command c && c.name != "<>";
		}

		private static bool IsText(object o)
		{
			return o is string s && s != "\n" && s.Trim(' ', '\t').Length > 0;
		}

		/// <summary>Glue takes away the newlines before it; a newline after glue, at the start, or after another is
		/// dropped; text after glue takes the glue away. A function's output starts (and ends, see PopFrame) without
		/// newlines.</summary>
		internal void Push(object value)
		{
			if (IsCommand(value, "<>"))
			{
				int from = -1;
				for (int i = output.Count - 1; i >= 0 && !IsControl(output[i]) && !IsText(output[i]); i--)
				{
					if ("\n".Equals(output[i]))
					{
						from = i;
					}
				}
				for (int i = from; i >= 0 && i < output.Count;)
				{
					if (output[i] is string)
					{
						output.RemoveAt(i);
					}
					else
					{
						i++;
					}
				}
				output.Add(value);
				return;
			}
			if (value is VoidValue)
			{
				return;
			}
			string text = Story.Text(value);
			int at = output.FindLastIndex(o => IsCommand(o, "<>") || IsCommand(o, "str"));
			bool glue = at >= 0 && IsCommand(output[at], "<>");
			int start = Top.kind == FrameKind.Function && (glue || at < Top.functionStart) ? Top.functionStart : -1;
			if (glue || start >= 0)
			{
				if (text == "\n")
				{
					return;
				}
				if (IsText(text))
				{
					for (int i = output.Count - 1; glue && i >= 0 && !IsControl(output[i]); i--)
					{
						if (IsCommand(output[i], "<>"))
						{
							output.RemoveAt(i);
						}
					}
					for (int i = frames.Count - 1; start >= 0 && frames[i].kind == FrameKind.Function; i--)
					{
						frames[i].functionStart = -1;
					}
				}
			}
			else if (text == "\n" && (EndsInNewline() || !output.Exists(o => o is string)))
			{
				return;
			}
			output.Add(text);
		}

		internal bool EndsInNewline()
		{
			for (int i = output.Count - 1; i >= 0; i--)
			{
				if ("\n".Equals(output[i]))
				{
					return true;
				}
				if (IsControl(output[i]) || IsText(output[i]))
				{
					break;
				}
			}
			return false;
		}

		/// <summary>Leaves the top call; a function's output loses the newlines and spaces at its end.</summary>
		internal void PopFrame()
		{
			for (int i = output.Count - 1; Top.kind == FrameKind.Function && i >= 0 && i >= Top.functionStart && !IsText(output[i]); i--)
			{
				if (output[i] is string)
				{
					output.RemoveAt(i);
				}
			}
			frames.RemoveAt(frames.Count - 1);
		}

		internal bool InString
		{
			get { return output.Exists(o => IsCommand(o, "str")); }
		}

		/// <summary>"/str" or "/#": the text since the open "str" or "#", taken out of the output.</summary>
		internal string EndSection(string name)
		{
			int start = output.FindLastIndex(o => IsCommand(o, name));
			StringBuilder sb = new StringBuilder();
			for (int i = start + 1; i < output.Count; i++)
			{
				if (output[i] is string s)
				{
					sb.Append(s);
				}
			}
			output.RemoveRange(start, output.Count - start);
			return sb.ToString();
		}

		/// <summary>The line's text outside tags; tags gets the line's tags: the text between "#" and "/#" (or the
		/// output's end) and the older tag objects.</summary>
		internal string CurrentText(List<string> tags = null)
		{
			StringBuilder sb = new StringBuilder();
			StringBuilder tag = null;
			for (int i = 0; i <= output.Count; i++)
			{
				object o = i < output.Count ? output[i] : null;
				if (o == null || IsCommand(o, "#") || IsCommand(o, "/#"))
				{
					if (tag != null && tag.Length > 0)
					{
						tags?.Add(Clean(tag.ToString()));
					}
					tag = IsCommand(o, "#") ? new StringBuilder() : null;
				}
				else if (o is string s)
				{
					(tag ?? sb).Append(s);
				}
				else if (o is Tag t && tag == null)
				{
					tags?.Add(t.text);
				}
			}
			return Clean(sb.ToString());
		}

		internal List<string> CurrentTags()
		{
			List<string> tags = new List<string>();
			CurrentText(tags);
			return tags;
		}

		/// <summary>Runs of spaces and tabs become one space; none at the start or end of a line.</summary>
		internal static string Clean(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			bool space = false;
			bool lineStart = true;
			foreach (char ch in s)
			{
				if (ch == ' ' || ch == '\t')
				{
					space = true;
					continue;
				}
				if (space && !lineStart && ch != '\n')
				{
					sb.Append(' ');
				}
				space = false;
				lineStart = ch == '\n';
				sb.Append(ch);
			}
			return sb.ToString();
		}

		// ---- Saving ----

		public string ToJson()
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter w = new Utf8JsonWriter(stream))
			{
				w.WriteStartObject();
				w.WritePropertyName("frames");
				WriteFrames(w, frames);
				w.WritePropertyName("eval");
				WriteList(w, evalStack);
				w.WritePropertyName("output");
				WriteList(w, output);
				w.WriteStartArray("choices");
				foreach (Choice c in choices)
				{
					w.WriteStartObject();
					w.WriteString("text", c.text);
					w.WriteString("target", c.target.path);
					w.WriteBoolean("invisible", c.invisible);
					w.WritePropertyName("frames");
					WriteFrames(w, c.frames);
					w.WriteString("previous", c.previous == null ? null : c.previous.path);
					w.WriteEndObject();
				}
				w.WriteEndArray();
				w.WritePropertyName("globals");
				WriteMap(w, globals);
				w.WriteStartObject("visits");
				foreach (KeyValuePair<Container, int> v in visits)
				{
					w.WriteNumber(v.Key.path, v.Value);
				}
				w.WriteEndObject();
				w.WriteString("previous", previous == null ? null : previous.path);
				w.WriteEndObject();
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		/// <summary>Globals that the saved state lacks keep the story's defaults.</summary>
		public void LoadJson(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				JsonElement top = doc.RootElement;
				frames = ReadFrames(top.GetProperty("frames"));
				evalStack = ReadList(top.GetProperty("eval"));
				output = ReadList(top.GetProperty("output"));
				choices = new List<Choice>();
				foreach (JsonElement c in top.GetProperty("choices").EnumerateArray())
				{
					choices.Add(new Choice
					{
						text = c.GetProperty("text").GetString(),
						target = story.containers[c.GetProperty("target").GetString()],
						invisible = c.GetProperty("invisible").GetBoolean(),
						frames = ReadFrames(c.GetProperty("frames")), previous = ContainerAt(c.GetProperty("previous")),
					});
				}
				globals = new Dictionary<string, object>(story.defaultGlobals);
				ReadMap(top.GetProperty("globals"), globals);
				visits = new Dictionary<Container, int>();
				foreach (JsonProperty v in top.GetProperty("visits").EnumerateObject())
				{
					visits[story.containers[v.Name]] = v.Value.GetInt32();
				}
				previous = ContainerAt(top.GetProperty("previous"));
			}
		}

		private Container ContainerAt(JsonElement path)
		{
			return path.GetString() == null ? null : story.containers[path.GetString()];
		}

		private static void WriteList(Utf8JsonWriter w, List<object> items)
		{
			w.WriteStartArray();
			foreach (object o in items)
			{
				InkJson.WriteItem(w, o);
			}
			w.WriteEndArray();
		}

		private static List<object> ReadList(JsonElement e)
		{
			List<object> items = new List<object>();
			foreach (JsonElement item in e.EnumerateArray())
			{
				items.Add(InkJson.ReadItem(item, null));
			}
			return items;
		}

		private static void WriteMap(Utf8JsonWriter w, Dictionary<string, object> map)
		{
			w.WriteStartObject();
			foreach (KeyValuePair<string, object> p in map)
			{
				w.WritePropertyName(p.Key);
				InkJson.WriteItem(w, p.Value);
			}
			w.WriteEndObject();
		}

		private static void ReadMap(JsonElement e, Dictionary<string, object> map)
		{
			foreach (JsonProperty p in e.EnumerateObject())
			{
				map[p.Name] = InkJson.ReadItem(p.Value, null);
			}
		}

		private static void WriteFrames(Utf8JsonWriter w, List<Frame> list)
		{
			w.WriteStartArray();
			foreach (Frame f in list)
			{
				w.WriteStartObject();
				w.WriteString("container", f.container == null ? null : f.container.path);
				w.WriteNumber("index", f.index);
				w.WriteNumber("kind", (int)f.kind);
				w.WriteBoolean("eval", f.inEval);
				w.WritePropertyName("temps");
				WriteMap(w, f.temps);
				w.WriteEndObject();
			}
			w.WriteEndArray();
		}

		private List<Frame> ReadFrames(JsonElement e)
		{
			List<Frame> list = new List<Frame>();
			foreach (JsonElement f in e.EnumerateArray())
			{
				Frame frame = new Frame
				{
					container = ContainerAt(f.GetProperty("container")),
					index = f.GetProperty("index").GetInt32(),
					kind = (FrameKind)f.GetProperty("kind").GetInt32(),
					inEval = f.GetProperty("eval").GetBoolean(),
				};
				ReadMap(f.GetProperty("temps"), frame.temps);
				list.Add(frame);
			}
			return list;
		}
	}
}
