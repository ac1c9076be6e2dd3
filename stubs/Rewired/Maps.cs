// Stand-in for the Rewired input library (Rewired): InputAction, InputCategory, ControllerMap, ActionElementMap and their enums. Plain: only what src/ calls.
using System;
using System.Collections.Generic;

namespace Rewired
{
	public enum InputActionType
	{
		Axis,
		Button
	}

	public enum AxisRange
	{
		Full,
		Positive,
		Negative
	}

	public enum Pole
	{
		Positive,
		Negative
	}

	public enum ControllerElementType
	{
		Axis,
		Button
	}

	/// <summary>None for a button, Normal for a whole axis, Split for half of one.</summary>
	public enum AxisType
	{
		None,
		Normal,
		Split
	}

	/// <summary>An action of the input configuration. The setters stand in for the Rewired editor data.</summary>
	public class InputAction
	{
		public int id { get; set; }
		public string name { get; set; }
		public InputActionType type { get; set; }
		public string descriptiveName { get; set; }
		public string positiveDescriptiveName { get; set; }
		public string negativeDescriptiveName { get; set; }
		public int categoryId { get; set; }
		public bool userAssignable { get; set; }
	}

	/// <summary>An action category of the input configuration. The setters stand in for the Rewired editor data.</summary>
	public class InputCategory
	{
		public int id { get; set; }
		public string descriptiveName { get; set; }
		public string tag { get; set; }
		public bool userAssignable { get; set; }
	}

	/// <summary>One controller's bindings for one map category and layout.</summary>
	public class ControllerMap
	{
		private static int nextId;

		private readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

		internal ControllerMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName, Guid hardwareGuid)
		{
			id = nextId++;
			this.controllerType = controllerType;
			this.controllerId = controllerId;
			this.categoryName = categoryName;
			this.layoutName = layoutName;
			this.hardwareGuid = hardwareGuid;
			enabled = true;
		}

		public int id { get; private set; }
		public ControllerType controllerType { get; private set; }
		public int controllerId { get; private set; }
		public Guid hardwareGuid { get; private set; }
		public bool enabled { get; set; }

		internal string categoryName { get; private set; }
		internal string layoutName { get; private set; }
		internal IEnumerable<ActionElementMap> ElementMaps { get { return elementMaps; } }

		public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId)
		{
			foreach (ActionElementMap aem in elementMaps.ToArray())
			{
				if (aem.actionId == actionId)
					yield return aem;
			}
		}

		public ActionElementMap GetElementMap(int elementMapId)
		{
			foreach (ActionElementMap aem in elementMaps)
			{
				if (aem.id == elementMapId)
					return aem;
			}
			return null;
		}

		/// <summary>Removes the binding; false when the map holds none with that id.</summary>
		public bool DeleteElementMap(int elementMapId)
		{
			ActionElementMap aem = GetElementMap(elementMapId);
			if (aem == null)
				return false;
			elementMaps.Remove(aem);
			aem.controllerMap = null;
			return true;
		}

		/// <summary>Not in the library (the Rewired editor data's part, for the host or a test): adds a binding and gives it its id.</summary>
		public void AddElementMap(ActionElementMap elementMap)
		{
			elementMap.id = ActionElementMap.NextId();
			elementMap.controllerMap = this;
			elementMaps.Add(elementMap);
		}
	}

	/// <summary>One binding: an action bound to an element of a controller. The setters stand in for the Rewired editor data.</summary>
	public class ActionElementMap
	{
		private static int nextId;

		internal static int NextId() { return nextId++; }

		public int id { get; internal set; }
		public ControllerMap controllerMap { get; internal set; }
		public int actionId { get; set; }
		public int elementIdentifierId { get; set; }
		public string elementIdentifierName { get; set; }
		public ControllerElementType elementType { get; set; }
		public AxisType axisType { get; set; }
		public Pole axisContribution { get; set; }
		public bool invert { get; set; }
	}
}
