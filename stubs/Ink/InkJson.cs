// Stand-in for the Ink runtime's story content and its JSON reading (Ink.Runtime's Container, Divert, ChoicePoint,
// ControlCommand and the rest, read by its JsonSerialisation): the compiled ink JSON that inklecate writes (inkVersion
// 19 to 21) read into containers of content, and the values of a saved state written and read back. Lists, threads,
// variable pointers (ref parameters) and the other content the game's stories can't reach are not read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace Ink.Runtime
{
	/// <summary>A container: its content in order, its named sub-containers and its "#f" count flags.</summary>
	internal sealed class Container
	{
		public readonly List<object> content = new List<object>();
		public readonly Dictionary<string, Container> named = new Dictionary<string, Container>();
		public Container parent;
		public string path;
		public int flags;

		public bool CountsVisits { get { return (flags & 1) != 0; } }
		public bool CountsAtStartOnly { get { return (flags & 4) != 0; } }
	}

	/// <summary>A control command ("ev", "str", "done" ...), a native function ("+", "==" ...) or glue ("&lt;&gt;").</summary>
	internal sealed class Command
	{
		public string name;
	}

	internal enum DivertKind { Plain, Function, Tunnel, External }

	/// <summary>"->", "f()", "->t->" or "x()"; "var" diverts to the target held by a variable, "c" only if a popped value is true.</summary>
	internal sealed class Divert
	{
		public DivertKind kind;
		public string target;
		public bool toVariable;
		public bool conditional;
		public int args;
	}

	/// <summary>"*": a choice offered with the text and condition on the evaluation stack ("flg": 1 condition, 2 start
	/// content, 4 choice-only content, 8 invisible default, 16 once only).</summary>
	internal sealed class ChoicePoint
	{
		public string target;
		public int flags;
	}

	/// <summary>"VAR?" reads a variable; "CNT?" a container's visit count.</summary>
	internal sealed class VariableRead
	{
		public string name;
		public string countPath;
	}

	/// <summary>"VAR=" sets a global, "temp=" a temporary of the current call; "re" marks a reassignment.</summary>
	internal sealed class Assignment
	{
		public string name;
		public bool global;
		public bool reassign;
	}

	internal sealed class Tag
	{
		public string text;
	}

	/// <summary>A divert target value ("^->").</summary>
	internal sealed class DivertTarget
	{
		public string path;
	}

	internal sealed class VoidValue
	{
		public static readonly VoidValue Instance = new VoidValue();
	}

	internal static class InkJson
	{
		/// <summary>Reads the story's root container; every container goes into byPath under its path.</summary>
		public static Container ReadStory(string json, Dictionary<string, Container> byPath)
		{
			using (JsonDocument doc = JsonDocument.Parse(json.TrimStart('\uFEFF')))
			{
				int version = doc.RootElement.GetProperty("inkVersion").GetInt32();
				if (version < 19 || version > 21)
				{
					throw new FormatException("ink version " + version + " is not read here (19 to 21)");
				}
				return ReadContainer(doc.RootElement.GetProperty("root"), null, null, byPath);
			}
		}

		// The last element holds the named content, "#f" (flags) and "#n" (the name of a container in content).
		static Container ReadContainer(JsonElement array, Container parent, string key, Dictionary<string, Container> byPath)
		{
			Container c = new Container { parent = parent };
			int count = array.GetArrayLength();
			JsonElement last = count > 0 ? array[count - 1] : default(JsonElement);
			bool hasMeta = last.ValueKind == JsonValueKind.Object || last.ValueKind == JsonValueKind.Null;
			JsonElement name;
			if (last.ValueKind == JsonValueKind.Object && last.TryGetProperty("#n", out name))
			{
				key = name.GetString();
				parent.named[key] = c;
			}
			c.path = parent == null ? "" : parent.path.Length == 0 ? key : parent.path + "." + key;
			byPath[c.path] = c;
			for (int i = 0; i < (hasMeta ? count - 1 : count); i++)
			{
				c.content.Add(ReadItem(array[i], c, byPath));
			}
			if (last.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty p in last.EnumerateObject())
				{
					if (p.Name == "#f")
					{
						c.flags = p.Value.GetInt32();
					}
					else if (p.Name != "#n")
					{
						c.named[p.Name] = ReadContainer(p.Value, c, p.Name, byPath);
					}
				}
			}
			return c;
		}

		/// <summary>One item of content or a saved value; c is the container it is in (null for a saved value).</summary>
		public static object ReadItem(JsonElement e, Container c, Dictionary<string, Container> byPath = null)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Array:
					return ReadContainer(e, c, c.content.Count.ToString(CultureInfo.InvariantCulture), byPath);
				case JsonValueKind.Number:
					string raw = e.GetRawText();
					if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0)
					{
						return float.Parse(raw, CultureInfo.InvariantCulture);
					}
					return int.Parse(raw, CultureInfo.InvariantCulture);
				case JsonValueKind.True:
				case JsonValueKind.False:
					return e.GetBoolean();
				case JsonValueKind.String:
					string s = e.GetString();
					if (s.StartsWith("^"))
					{
						return s.Substring(1);
					}
					if (s == "\n")
					{
						return s;
					}
					if (s == "void")
					{
						return VoidValue.Instance;
					}
					return new Command { name = s };
				case JsonValueKind.Object:
					JsonElement v;
					if (e.TryGetProperty("^->", out v))
					{
						return new DivertTarget { path = Absolute(v.GetString(), c) };
					}
					if (e.TryGetProperty("->", out v))
					{
						return ReadDivert(e, v, DivertKind.Plain, c);
					}
					if (e.TryGetProperty("f()", out v))
					{
						return ReadDivert(e, v, DivertKind.Function, c);
					}
					if (e.TryGetProperty("->t->", out v))
					{
						return ReadDivert(e, v, DivertKind.Tunnel, c);
					}
					if (e.TryGetProperty("x()", out v))
					{
						return ReadDivert(e, v, DivertKind.External, c);
					}
					if (e.TryGetProperty("*", out v))
					{
						JsonElement flags;
						return new ChoicePoint { target = Absolute(v.GetString(), c), flags = e.TryGetProperty("flg", out flags) ? flags.GetInt32() : 0 };
					}
					if (e.TryGetProperty("VAR?", out v))
					{
						return new VariableRead { name = v.GetString() };
					}
					if (e.TryGetProperty("CNT?", out v))
					{
						return new VariableRead { countPath = Absolute(v.GetString(), c) };
					}
					if (e.TryGetProperty("VAR=", out v) || e.TryGetProperty("temp=", out v))
					{
						return new Assignment { name = v.GetString(), global = e.TryGetProperty("VAR=", out _), reassign = e.TryGetProperty("re", out _) };
					}
					if (e.TryGetProperty("#", out v))
					{
						return new Tag { text = v.GetString().Trim() };
					}
					break;
			}
			throw new FormatException("ink content not read here: " + e.GetRawText());
		}

		static Divert ReadDivert(JsonElement e, JsonElement target, DivertKind kind, Container c)
		{
			JsonElement v;
			Divert d = new Divert { kind = kind, conditional = e.TryGetProperty("c", out v) && v.GetBoolean() };
			d.toVariable = e.TryGetProperty("var", out v) && v.GetBoolean();
			d.target = d.toVariable || kind == DivertKind.External ? target.GetString() : Absolute(target.GetString(), c);
			if (e.TryGetProperty("exArgs", out v))
			{
				d.args = v.GetInt32();
			}
			return d;
		}

		/// <summary>A relative path (".^.s": "^" first stands for the item's own container, then up or down) made absolute.</summary>
		static string Absolute(string path, Container c)
		{
			if (!path.StartsWith(".") || c == null)
			{
				return path;
			}
			List<string> parts = new List<string>(c.path.Length == 0 ? new string[0] : c.path.Split('.'));
			string[] rel = path.Substring(1).Split('.');
			for (int i = 1; i < rel.Length; i++)
			{
				if (rel[i] == "^")
				{
					parts.RemoveAt(parts.Count - 1);
				}
				else
				{
					parts.Add(rel[i]);
				}
			}
			return string.Join(".", parts);
		}

		/// <summary>Walks an absolute path from the root: index is -1 when it names a container, else the content index in c.</summary>
		public static void Resolve(Container root, string path, out Container c, out int index)
		{
			c = root;
			index = -1;
			foreach (string part in path.Length == 0 ? new string[0] : path.Split('.'))
			{
				if (index >= 0)
				{
					c = c.content[index] as Container;
					index = -1;
				}
				int i;
				if (c != null && int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out i))
				{
					index = i;
				}
				else if (c == null || !c.named.TryGetValue(part, out c))
				{
					throw new InvalidOperationException("ink: no content at " + path);
				}
			}
			if (index >= 0 && index < c.content.Count && c.content[index] is Container inner)
			{
				c = inner;
				index = -1;
			}
		}

		/// <summary>A value, command, tag or text as the compiled JSON writes it (text as "^text").</summary>
		public static void WriteItem(Utf8JsonWriter w, object v)
		{
			switch (v)
			{
				case int i:
					w.WriteNumberValue(i);
					break;
				case float f:
					string s = f.ToString("R", CultureInfo.InvariantCulture);
					w.WriteRawValue(s.IndexOfAny(new[] { '.', 'E' }) < 0 ? s + ".0" : s);
					break;
				case bool b:
					w.WriteBooleanValue(b);
					break;
				case string text:
					w.WriteStringValue("^" + text);
					break;
				case Command cmd:
					w.WriteStringValue(cmd.name);
					break;
				case Tag tag:
					w.WriteStartObject();
					w.WriteString("#", tag.text);
					w.WriteEndObject();
					break;
				case DivertTarget target:
					w.WriteStartObject();
					w.WriteString("^->", target.path);
					w.WriteEndObject();
					break;
				default:
					w.WriteStringValue("void");
					break;
			}
		}
	}
}
