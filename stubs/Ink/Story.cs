// Stand-in for the Ink runtime's Story, Choice and VariablesState (Ink.Runtime): runs a compiled ink story (read by
// InkJson.cs) a line at a time as the runtime does: text, glue, tags, choices (conditions, once-only, sticky, invisible
// defaults), diverts, knots and stitches, globals and temporaries, expressions, read counts, functions, tunnels and
// external functions, with the runtime's look-ahead past a newline for glue. Only what src/ calls.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ink.Runtime
{
	public class Story
	{
		public delegate void VariableObserver(string variableName, object newValue);

		private readonly Container root;
		internal readonly Dictionary<string, Container> containers = new Dictionary<string, Container>();
		internal readonly Dictionary<string, object> defaultGlobals;
		private readonly Dictionary<string, VariableObserver> observers = new Dictionary<string, VariableObserver>();
		private readonly Dictionary<string, Func<object[], object>> externalFunctions = new Dictionary<string, Func<object[], object>>();
		/// <summary>The state at the last newline while Continue looks ahead for glue; restored when the line has ended.</summary>
		private StoryState atNewline;
		private bool externalAfterNewline;

		public Story(string jsonString)
		{
			root = InkJson.ReadStory(jsonString, containers);
			globalTags = ReadGlobalTags();
			// The "global decl" container sets the globals' first values.
			state = new StoryState(this);
			Container decl;
			root.named.TryGetValue("global decl", out decl);
			state.frames.Add(new Frame { container = decl });
			while (canContinue)
			{
				Step();
			}
			defaultGlobals = state.globals;
			variablesState = new VariablesState(this);
			ResetState();
		}

		/// <summary>The story from the game's own character buffer type (read through its ToString); the story takes the buffer.</summary>
		public Story(object jsonSource, bool flag) : this(jsonSource.ToString())
		{
			(jsonSource as IDisposable)?.Dispose();
		}

		public StoryState state { get; private set; }
		public VariablesState variablesState { get; private set; }

		public bool canContinue
		{
			get { return state.Top.container != null; }
		}

		public string currentText
		{
			get { return state.CurrentText(); }
		}

		public List<string> currentTags
		{
			get { return state.CurrentTags(); }
		}

		/// <summary>The tags before the story's first content (null if none).</summary>
		public List<string> globalTags { get; private set; }

		/// <summary>The choices offered, without invisible defaults: none while the story can go on.</summary>
		public List<Choice> currentChoices
		{
			get { return canContinue ? new List<Choice>() : state.choices.FindAll(c => !c.invisible); }
		}

		/// <summary>Runs to the end of the next line; observers hear of the globals set on the way.</summary>
		public string Continue()
		{
			if (!canContinue)
			{
				throw new InvalidOperationException("ink: can't continue (check canContinue first)");
			}
			state.changed.Clear();
			state.output.Clear();
			atNewline = null;
			externalAfterNewline = false;
			while (canContinue)
			{
				Step();
				if (externalAfterNewline)
				{
					state = atNewline;
					break;
				}
				if (!canContinue && state.choices.Count > 0 && state.choices.TrueForAll(c => c.invisible))
				{
					Choose(state.choices[0]);
				}
				if (state.InString)
				{
					continue;
				}
				if (atNewline != null)
				{
					string was = atNewline.CurrentText();
					string now = state.CurrentText();
					bool newlineKept = was.Length > 0 && now.Length >= was.Length && now[was.Length - 1] == '\n';
					if (newlineKept && (state.CurrentTags().Count > atNewline.CurrentTags().Count || now.Substring(was.Length).Trim(' ', '\t').Length > 0))
					{
						state = atNewline;
						break;
					}
					if (!newlineKept)
					{
						atNewline = null;
					}
				}
				if (state.EndsInNewline())
				{
					atNewline = canContinue ? atNewline ?? state.Copy() : null;
				}
			}
			foreach (string name in state.changed)
			{
				Notify(name);
			}
			return currentText;
		}

		public void ChooseChoiceIndex(int choiceIdx)
		{
			List<Choice> choices = currentChoices;
			if (choiceIdx < 0 || choiceIdx >= choices.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(choiceIdx));
			}
			Choose(choices[choiceIdx]);
		}

		/// <summary>Back to the start with the first values of the globals (the observers hear of them); bindings and
		/// observers stay.</summary>
		public void ResetState()
		{
			state = new StoryState(this);
			state.frames.Add(new Frame { container = root });
			state.globals = new Dictionary<string, object>(defaultGlobals);
			foreach (string name in defaultGlobals.Keys)
			{
				Notify(name);
			}
		}

		public void ObserveVariable(string variableName, VariableObserver observer)
		{
			VariableObserver existing;
			observers.TryGetValue(variableName, out existing);
			observers[variableName] = existing + observer;
		}

		public void RemoveVariableObserver(VariableObserver observer, string specificVariableName)
		{
			VariableObserver existing;
			if (observers.TryGetValue(specificVariableName, out existing))
			{
				existing -= observer;
				if (existing == null)
				{
					observers.Remove(specificVariableName);
				}
				else
				{
					observers[specificVariableName] = existing;
				}
			}
		}

		public void BindExternalFunction(string funcName, Func<object> func)
		{
			externalFunctions[funcName] = args => func();
		}

		public void BindExternalFunction<T>(string funcName, Func<T, object> func)
		{
			externalFunctions[funcName] = args =>
				func(args[0] is T ? (T)args[0] : (T)Convert.ChangeType(args[0], typeof(T), CultureInfo.InvariantCulture));
		}

		public void UnbindExternalFunction(string funcName)
		{
			externalFunctions.Remove(funcName);
		}

		internal void SetGlobal(string name, object value)
		{
			if (!state.globals.ContainsKey(name))
			{
				throw new ArgumentException("ink: no global variable " + name);
			}
			state.globals[name] = value is double d ? (float)d : value;
			Notify(name);
		}

		private void Notify(string name)
		{
			VariableObserver observer;
			if (observers.TryGetValue(name, out observer))
			{
				observer(name, state.globals[name]);
			}
		}

		private List<string> ReadGlobalTags()
		{
			List<string> tags = new List<string>();
			Container c = root;
			while (c.content.Count > 0 && c.content[0] is Container first)
			{
				c = first;
			}
			// Each text inside a tag is a tag, as written.
			bool inTag = false;
			foreach (object o in c.content)
			{
				if (o is Tag t)
				{
					tags.Add(t.text);
				}
				else if (o is Command cmd && (cmd.name == "#" || cmd.name == "/#"))
				{
					inTag = cmd.name == "#";
				}
				else if (o is string s && inTag)
				{
					tags.Add(s);
				}
				else
				{
					break;
				}
			}
			return tags.Count > 0 ? tags : null;
		}

		// ---- Running ----

		/// <summary>Runs one item of content, entering containers at their start.</summary>
		private void Step()
		{
			Frame f = state.Top;
			object item = f.index < f.container.content.Count ? f.container.content[f.index] : null;
			while (item is Container inner)
			{
				Visit(inner, true);
				if (inner.content.Count == 0)
				{
					break;
				}
				f.container = inner;
				f.index = 0;
				item = inner.content[0];
			}
			state.previous = f.container;
			if (item == null || item is Container || !Perform(item))
			{
				Next();
			}
		}

		/// <summary>On to the next item, out of containers that end; a function that runs out returns.</summary>
		private void Next()
		{
			Frame f = state.Top;
			f.index++;
			while (f.index >= f.container.content.Count)
			{
				int at = f.container.parent == null ? -1 : f.container.parent.content.IndexOf(f.container);
				if (at < 0)
				{
					f.container = null;
					if (f.kind == FrameKind.Function)
					{
						state.PopFrame();
						if (state.Top.inEval)
						{
							state.evalStack.Add(VoidValue.Instance);
						}
						Next();
					}
					return;
				}
				f.container = f.container.parent;
				f.index = at + 1;
			}
		}

		/// <summary>True when the item has moved the story itself (or must not be passed).</summary>
		private bool Perform(object item)
		{
			Frame f = state.Top;
			switch (item)
			{
				case Command c:
					return RunCommand(c);
				case Divert d:
					return RunDivert(d);
				case ChoicePoint cp:
					bool show = (cp.flags & 1) == 0 || Truthy(Pop());
					string choiceOnly = (cp.flags & 4) != 0 ? Text(Pop()) : "";
					string start = (cp.flags & 2) != 0 ? Text(Pop()) : "";
					Container target = ContainerAt(cp.target);
					if (show && ((cp.flags & 16) == 0 || state.VisitCount(target) == 0))
					{
						state.choices.Add(new Choice
						{
							text = (start + choiceOnly).Trim(' ', '\t'), target = target, invisible = (cp.flags & 8) != 0,
							frames = Frame.CopyAll(state.frames), previous = state.previous,
						});
					}
					return false;
				case VariableRead r:
					state.evalStack.Add(r.countPath != null ? state.VisitCount(ContainerAt(r.countPath)) : Variable(r.name));
					return false;
				case Assignment a:
					// A new declaration says where it goes; a reassignment goes to the global if there is one.
					if (a.reassign ? state.globals.ContainsKey(a.name) : a.global)
					{
						state.globals[a.name] = Pop();
						state.changed.Add(a.name);
					}
					else
					{
						f.temps[a.name] = Pop();
					}
					return false;
				case Tag t:
					if (!state.InString)
					{
						state.output.Add(t);
					}
					return false;
				default:
					if (f.inEval)
					{
						state.evalStack.Add(item);
					}
					else
					{
						state.Push(item);
					}
					return false;
			}
		}

		private bool RunCommand(Command c)
		{
			Frame f = state.Top;
			switch (c.name)
			{
				case "ev":
					f.inEval = true;
					break;
				case "/ev":
					f.inEval = false;
					break;
				case "out":
					state.Push(Pop());
					break;
				case "pop":
					Pop();
					break;
				case "du":
					state.evalStack.Add(state.evalStack[state.evalStack.Count - 1]);
					break;
				case "nop":
					break;
				case "<>":
					state.Push(c);
					break;
				case "str":
					state.output.Add(c);
					f.inEval = false;
					break;
				case "/str":
					state.evalStack.Add(state.EndSection("str"));
					f.inEval = true;
					break;
				case "#":
					state.output.Add(c);
					break;
				case "/#":
					// A tag inside a choice's text belongs to the choice, which the game doesn't read.
					if (state.InString)
					{
						state.EndSection("#");
					}
					else
					{
						state.output.Add(c);
					}
					break;
				case "visit":
					state.evalStack.Add(state.VisitCount(f.container) - 1);
					break;
				case "readc":
					state.evalStack.Add(state.VisitCount(ContainerAt(((DivertTarget)Pop()).path)));
					break;
				case "choiceCnt":
					state.evalStack.Add(state.choices.Count);
					break;
				case "done":
					f.container = null;
					return true;
				case "end":
					state.frames = new List<Frame> { new Frame() };
					state.choices.Clear();
					return true;
				case "~ret":
				case "->->":
					// A tunnel's return may name where to go instead ("->-> target").
					DivertTarget onwards = c.name == "->->" && state.evalStack.Count > 0 ? Pop() as DivertTarget : null;
					if (f.kind == FrameKind.Base)
					{
						throw new InvalidOperationException("ink: " + c.name + " outside a function or tunnel");
					}
					state.PopFrame();
					if (onwards != null)
					{
						DivertTo(onwards.path);
						return true;
					}
					break;
				default:
					Operator(c.name);
					break;
			}
			return false;
		}

		private bool RunDivert(Divert d)
		{
			if (d.conditional && !Truthy(Pop()))
			{
				return false;
			}
			if (d.kind == DivertKind.External)
			{
				Func<object[], object> func;
				if (!externalFunctions.TryGetValue(d.target, out func))
				{
					throw new InvalidOperationException("ink: external function " + d.target + " is not bound");
				}
				// As the runtime does, an external function isn't called while looking ahead past a newline: the line
				// ends there and the next Continue calls it.
				if (atNewline != null)
				{
					externalAfterNewline = true;
					return true;
				}
				object[] args = new object[d.args];
				for (int i = d.args - 1; i >= 0; i--)
				{
					args[i] = Pop();
				}
				object result = func(args);
				state.evalStack.Add(result is double v ? (float)v : result ?? VoidValue.Instance);
				return false;
			}
			string path = d.target;
			if (d.toVariable)
			{
				DivertTarget t = Variable(d.target) as DivertTarget;
				if (t == null)
				{
					throw new InvalidOperationException("ink: variable " + d.target + " holds no divert target");
				}
				path = t.path;
			}
			if (d.kind != DivertKind.Plain)
			{
				Frame top = state.Top;
				FrameKind kind = d.kind == DivertKind.Function ? FrameKind.Function : FrameKind.Tunnel;
				state.frames.Add(new Frame { container = top.container, index = top.index, kind = kind, functionStart = state.output.Count });
			}
			DivertTo(path);
			return true;
		}

		private void Choose(Choice choice)
		{
			state.frames = Frame.CopyAll(choice.frames);
			state.previous = choice.previous;
			state.choices.Clear();
			DivertTo(choice.target, 0);
		}

		private void DivertTo(string path)
		{
			Container c;
			int index;
			InkJson.Resolve(root, path, out c, out index);
			DivertTo(c, Math.Max(index, 0));
		}

		/// <summary>Goes to content index i of c, counting a visit to each container entered (at its start or not, as
		/// its flags ask) that didn't already hold the content last run.</summary>
		private void DivertTo(Container c, int i)
		{
			state.Top.container = c;
			state.Top.index = i;
			if (i >= c.content.Count)
			{
				return;
			}
			HashSet<Container> held = new HashSet<Container>();
			for (Container p = state.previous; p != null; p = p.parent)
			{
				held.Add(p);
			}
			bool atStart = true;
			for (Container entered = c; entered != null && (!held.Contains(entered) || entered.CountsAtStartOnly); entered = entered.parent)
			{
				atStart &= i == 0;
				Visit(entered, atStart);
				i = entered.parent == null ? -1 : entered.parent.content.IndexOf(entered);
			}
		}

		private void Visit(Container c, bool atStart)
		{
			if (c.CountsVisits && (atStart || !c.CountsAtStartOnly))
			{
				state.visits[c] = state.VisitCount(c) + 1;
			}
		}

		private Container ContainerAt(string path)
		{
			Container c;
			int index;
			InkJson.Resolve(root, path, out c, out index);
			return c;
		}

		private object Variable(string name)
		{
			object v;
			if (state.Top.temps.TryGetValue(name, out v) || state.globals.TryGetValue(name, out v))
			{
				return v;
			}
			throw new InvalidOperationException("ink: no variable " + name);
		}

		// ---- Values and operators ----

		private object Pop()
		{
			object v = state.evalStack[state.evalStack.Count - 1];
			state.evalStack.RemoveAt(state.evalStack.Count - 1);
			return v;
		}

		internal static string Text(object v)
		{
			switch (v)
			{
				case string s:
					return s;
				case bool b:
					return b ? "true" : "false";
				case float f:
					return f.ToString(CultureInfo.InvariantCulture);
				case int i:
					return i.ToString(CultureInfo.InvariantCulture);
				case DivertTarget t:
					return t.path;
				default:
					return "";
			}
		}

		private static bool Truthy(object v)
		{
			switch (v)
			{
				case bool b:
					return b;
				case int i:
					return i != 0;
				case float f:
					return f != 0f;
				case string s:
					return s.Length > 0;
				default:
					return false;
			}
		}

		private static int Int(object v)
		{
			return v is bool b ? (b ? 1 : 0) : v is float f ? (int)f : (int)v;
		}

		private static float Float(object v)
		{
			return v is float f ? f : Int(v);
		}

		private void Operator(string op)
		{
			object a;
			switch (op)
			{
				case "!":
					state.evalStack.Add(!Truthy(Pop()));
					return;
				case "_":
					a = Pop();
					state.evalStack.Add(a is float f ? (object)-f : -Int(a));
					return;
				case "INT":
					state.evalStack.Add(Int(Pop()));
					return;
				case "FLOAT":
					state.evalStack.Add(Float(Pop()));
					return;
				case "FLOOR":
				case "CEILING":
					a = Pop();
					state.evalStack.Add(a is float v ? (object)(float)(op == "FLOOR" ? Math.Floor(v) : Math.Ceiling(v)) : Int(a));
					return;
			}
			object b = Pop();
			a = Pop();
			state.evalStack.Add(Binary(op, a, b));
		}

		private static object Binary(string op, object a, object b)
		{
			switch (op)
			{
				case "&&":
					return Truthy(a) && Truthy(b);
				case "||":
					return Truthy(a) || Truthy(b);
			}
			if (a is string || b is string || a is DivertTarget || b is DivertTarget)
			{
				string x = Text(a), y = Text(b);
				switch (op)
				{
					case "+":
						return x + y;
					case "==":
						return x == y;
					case "!=":
						return x != y;
					case "?":
						return x.Contains(y);
					case "!?":
						return !x.Contains(y);
				}
			}
			else
			{
				// Numbers: int with int gives an int, else a float (bools count as 1 and 0).
				bool isFloat = a is float || b is float;
				double x = Float(a), y = Float(b);
				object Number(double v) => isFloat ? (object)(float)v : (int)v;
				object result = op switch
				{
					"==" => x == y, "!=" => x != y, ">" => x > y, "<" => x < y, ">=" => x >= y, "<=" => x <= y,
					"+" => Number(x + y), "-" => Number(x - y), "*" => Number(x * y), "%" => Number(x % y),
					"/" => isFloat ? Number(x / y) : Int(a) / Int(b),
					"MIN" => Number(Math.Min(x, y)), "MAX" => Number(Math.Max(x, y)), "POW" => (float)Math.Pow(x, y),
					_ => null,
				};
				if (result != null)
				{
					return result;
				}
			}
			throw new InvalidOperationException("ink: " + op + " is not run here");
		}
	}

	public class Choice
	{
		public string text { get; internal set; }
		internal Container target;
		internal bool invisible;
		/// <summary>The call stack and the content last run where the choice was offered; choosing it goes on from there.</summary>
		internal List<Frame> frames;
		internal Container previous;
	}

	/// <summary>The story's global variables by name (null for an unknown one; setting an unknown one throws).</summary>
	public class VariablesState
	{
		private readonly Story story;

		internal VariablesState(Story story)
		{
			this.story = story;
		}

		public object this[string variableName]
		{
			get
			{
				object value;
				story.state.globals.TryGetValue(variableName, out value);
				return value;
			}
			set { story.SetGlobal(variableName, value); }
		}
	}
}
