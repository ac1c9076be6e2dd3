// Stand-in for the Rewired input library (Rewired): Player, its controllers and its controller maps. Plain: only what src/ calls.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public delegate void PlayerActiveControllerChangedDelegate(Player player, Controller controller);

	/// <summary>
	/// Reads its actions from a state that the host or a test sets with SetButton and SetAxis
	/// (not in the library); nothing is pressed by default.
	/// </summary>
	public class Player
	{
		private readonly InputValues<string> actions = new InputValues<string>();

		internal Player(int id)
		{
			this.id = id;
			controllers = new ControllerHelper(this);
		}

		public int id { get; private set; }
		public ControllerHelper controllers { get; private set; }

		/// <summary>Not in the library (the host's or a test's input state): presses or releases an action by name.</summary>
		public void SetButton(string actionName, bool pressed)
		{
			actions.Set(actionName, pressed ? 1f : 0f);
		}

		/// <summary>Not in the library (the host's or a test's input state): sets an action's axis value by name.</summary>
		public void SetAxis(string actionName, float value)
		{
			actions.Set(actionName, value);
		}

		public bool GetButton(string actionName) { return actions.Value(actionName) != 0f; }
		public bool GetButtonDown(string actionName) { return actions.Down(actionName); }
		public bool GetButtonUp(string actionName) { return actions.Up(actionName); }

		/// <summary>Plain: true on the press frame only (no repeat while held).</summary>
		public bool GetButtonRepeating(string actionName) { return actions.Down(actionName); }

		public bool GetAnyButtonDown() { return actions.AnyDown(); }

		public float GetAxis(string actionName) { return actions.Value(actionName); }
		public float GetAxisPrev(string actionName) { return actions.Previous(actionName); }

		public Vector2 GetAxis2D(string xAxisActionName, string yAxisActionName)
		{
			return new Vector2(GetAxis(xAxisActionName), GetAxis(yAxisActionName));
		}

		public Vector2 GetAxis2DRaw(string xAxisActionName, string yAxisActionName)
		{
			return GetAxis2D(xAxisActionName, yAxisActionName);
		}

		public Vector2 GetAxis2DPrev(string xAxisActionName, string yAxisActionName)
		{
			return new Vector2(GetAxisPrev(xAxisActionName), GetAxisPrev(yAxisActionName));
		}

		/// <summary>No hardware here: the vibration goes nowhere.</summary>
		public void SetVibration(int motorIndex, float motorLevel, float duration)
		{
		}

		public sealed class ControllerHelper
		{
			private readonly Player player;
			private PlayerActiveControllerChangedDelegate lastActiveChanged;

			internal ControllerHelper(Player player)
			{
				this.player = player;
				maps = new MapHelper();
			}

			public MapHelper maps { get; private set; }

			public Keyboard Keyboard { get { return ReInput.controllers.Keyboard; } }
			public Mouse Mouse { get { return ReInput.controllers.Mouse; } }
			public bool hasKeyboard { get { return true; } }
			public bool hasMouse { get { return true; } }
			public IList<Joystick> Joysticks { get { return new List<Joystick>(ReInput.controllers.Joysticks).AsReadOnly(); } }
			public int joystickCount { get { return ReInput.controllers.Joysticks.Count; } }

			/// <summary>Null until a controller has had input.</summary>
			public Controller GetLastActiveController()
			{
				return ReInput.controllers.LastActive;
			}

			public Controller GetController(ControllerType controllerType, int controllerId)
			{
				return ReInput.controllers.Find(controllerType, controllerId);
			}

			public void AddLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback)
			{
				lastActiveChanged += callback;
			}

			public void RemoveLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback)
			{
				lastActiveChanged -= callback;
			}

			internal void RaiseLastActiveControllerChanged(Controller controller)
			{
				lastActiveChanged?.Invoke(player, controller);
			}
		}

		/// <summary>The player's controller maps; they keep the bindings set on them.</summary>
		public sealed class MapHelper
		{
			private readonly List<ControllerMap> maps = new List<ControllerMap>();

			internal MapHelper()
			{
			}

			internal IEnumerable<ControllerMap> All { get { return maps; } }

			public ControllerMap GetMap(int mapId)
			{
				foreach (ControllerMap m in maps)
				{
					if (m.id == mapId)
						return m;
				}
				return null;
			}

			public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
			{
				foreach (ControllerMap m in maps)
				{
					if (m.controllerType == controllerType && m.controllerId == controllerId && m.categoryName == categoryName && m.layoutName == layoutName)
						return m;
				}
				return null;
			}

			/// <summary>Adds an empty map unless one with the same controller, category and layout is there.</summary>
			public void AddEmptyMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
			{
				if (GetMap(controllerType, controllerId, categoryName, layoutName) != null)
					return;

				System.Guid guid = System.Guid.Empty;
				if (controllerType == ControllerType.Joystick)
				{
					foreach (Joystick j in ReInput.controllers.Joysticks)
					{
						if (j.id == controllerId)
							guid = j.hardwareTypeGuid;
					}
				}
				maps.Add(new ControllerMap(controllerType, controllerId, categoryName, layoutName, guid));
			}

			/// <summary>Puts the map in place of the one with the same controller, category and layout, or adds it.</summary>
			internal void Replace(ControllerMap map)
			{
				maps.Remove(GetMap(map.controllerType, map.controllerId, map.categoryName, map.layoutName));
				maps.Add(map);
			}

			/// <summary>Enables or disables every map of the category.</summary>
			public void SetMapsEnabled(bool state, string categoryName)
			{
				foreach (ControllerMap m in maps)
				{
					if (m.categoryName == categoryName)
						m.enabled = state;
				}
			}

			/// <summary>The first binding of the named action among the maps of that controller.</summary>
			public ActionElementMap GetFirstElementMapWithAction(Controller controller, string actionName, bool skipDisabledMaps)
			{
				if (controller == null)
					return null;
				return FindFirst(controller, actionName, skipDisabledMaps);
			}

			/// <summary>The first binding of the named action among all the player's maps.</summary>
			public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps)
			{
				return FindFirst(null, actionName, skipDisabledMaps);
			}

			private ActionElementMap FindFirst(Controller controller, string actionName, bool skipDisabledMaps)
			{
				InputAction action = ReInput.mapping.GetAction(actionName);
				if (action == null)
					return null;

				foreach (ControllerMap m in maps)
				{
					if (skipDisabledMaps && !m.enabled)
						continue;
					if (controller != null && (m.controllerType != controller.type || m.controllerId != controller.id))
						continue;
					foreach (ActionElementMap aem in m.ElementMapsWithAction(action.id))
						return aem;
				}
				return null;
			}
		}
	}
}
