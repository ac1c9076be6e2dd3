// Stand-in for the Ink runtime (Ink.Runtime): Story, StoryState, VariablesState, Choice. Plain, members only: no story is run (canContinue false, no choices); the text, variables, bindings and saved state keep what is set on them. Only what src/ calls.
using System;
using System.Collections.Generic;

namespace Ink.Runtime
{
	public class Story
	{
		public delegate void VariableObserver(string variableName, object newValue);

		private readonly string jsonText;
		private readonly Dictionary<string, VariableObserver> observers = new Dictionary<string, VariableObserver>();
		private readonly Dictionary<string, Delegate> externalFunctions = new Dictionary<string, Delegate>();

		public Story(string jsonString)
		{
			jsonText = jsonString;
			state = new StoryState();
			variablesState = new VariablesState();
		}

		public Story(string jsonString, bool flag) : this(jsonString)
		{
		}

		/// <summary>The story from the game's own character buffer type (read through its ToString).</summary>
		public Story(object jsonSource, bool flag) : this(jsonSource != null ? jsonSource.ToString() : null)
		{
		}

		public StoryState state { get; private set; }
		public VariablesState variablesState { get; private set; }

		public bool canContinue
		{
			get { return false; }
		}

		public string currentText
		{
			get { return string.Empty; }
		}

		public List<Choice> currentChoices { get; } = new List<Choice>();
		public List<string> currentTags { get; } = new List<string>();
		public List<string> globalTags { get; } = new List<string>();

		/// <summary>Nothing to run: answers the current text.</summary>
		public string Continue()
		{
			return currentText;
		}

		public void ChooseChoiceIndex(int choiceIdx)
		{
			if (choiceIdx < 0 || choiceIdx >= currentChoices.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(choiceIdx));
			}
		}

		public void ResetState()
		{
			state = new StoryState();
			variablesState = new VariablesState();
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
			externalFunctions[funcName] = func;
		}

		public void BindExternalFunction<T>(string funcName, Func<T, object> func)
		{
			externalFunctions[funcName] = func;
		}

		public void UnbindExternalFunction(string funcName)
		{
			externalFunctions.Remove(funcName);
		}
	}

	/// <summary>The story's save state: keeps the JSON loaded into it.</summary>
	public class StoryState
	{
		private string json = "{}";

		public string ToJson()
		{
			return json;
		}

		public void LoadJson(string json)
		{
			this.json = json;
		}
	}

	/// <summary>The story's global variables by name (null for an unknown one).</summary>
	public class VariablesState
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public object this[string variableName]
		{
			get
			{
				object value;
				values.TryGetValue(variableName, out value);
				return value;
			}
			set { values[variableName] = value; }
		}
	}

	public class Choice
	{
		public string text { get; set; }
	}
}
