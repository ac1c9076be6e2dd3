// Stand-in for the Rewired input library (Rewired): ReInput and its player, controller and mapping helpers. Plain: only what src/ calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Rewired.Data;

namespace Rewired
{
	public static class ReInput
	{
		private static PlayerHelper _players = new PlayerHelper();
		private static readonly ControllerHelper _controllers = new ControllerHelper();
		private static readonly MappingHelper _mapping = new MappingHelper();
		private static readonly UserDataStore _userDataStore = new UserDataStore();
		private static Action<Player> _defaultMaps;

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		public static PlayerHelper players { get { return _players; } }
		public static ControllerHelper controllers { get { return _controllers; } }
		public static MappingHelper mapping { get { return _mapping; } }
		public static UserDataStore userDataStore { get { return _userDataStore; } }

		/// <summary>
		/// Not in the library (its Input Manager's part, for the host or a test): sets the players up
		/// as the library does when it starts. New players are made (so references taken before are
		/// stale), each with the maps that defaultMaps adds to it (the editor data's default maps),
		/// then the maps the user data store saved over them.
		/// </summary>
		public static void SetUpPlayers(Action<Player> defaultMaps)
		{
			_defaultMaps = defaultMaps;
			_players = new PlayerHelper();
		}

		/// <summary>
		/// Drops every event subscription and sets the players up again with empty input state and
		/// their default maps. The library's store keeps its maps in PlayerPrefs, which the game wipes
		/// just before (RewiredBindingUI.OnQuitPressed); this one keeps them in a file, dropped here.
		/// Actions, categories and controllers are kept.
		/// </summary>
		public static void Reset()
		{
			ControllerConnectedEvent = null;
			ControllerDisconnectedEvent = null;
			_userDataStore.Delete();
			_players = new PlayerHelper();
			_controllers.ResetState();
		}

		internal static void RaiseControllerConnected(ControllerStatusChangedEventArgs args)
		{
			ControllerConnectedEvent?.Invoke(args);
		}

		internal static void RaiseControllerDisconnected(ControllerStatusChangedEventArgs args)
		{
			ControllerDisconnectedEvent?.Invoke(args);
		}

		public sealed class PlayerHelper
		{
			private readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

			/// <summary>Players are made on first request, with their default maps and the saved ones.</summary>
			public Player GetPlayer(int playerId)
			{
				Player p;
				if (!byId.TryGetValue(playerId, out p))
				{
					p = new Player(playerId);
					byId[playerId] = p;
					_defaultMaps?.Invoke(p);
					_userDataStore.Load(p);
				}
				return p;
			}

			internal IEnumerable<Player> All { get { return byId.Values; } }
		}

		public sealed class ControllerHelper
		{
			private readonly Keyboard keyboard = new Keyboard();
			private readonly Mouse mouse = new Mouse();
			private readonly List<Joystick> joysticks = new List<Joystick>();
			private int nextJoystickId;
			private Controller lastActive;

			public Mouse Mouse { get { return mouse; } }
			internal Keyboard Keyboard { get { return keyboard; } }
			internal IList<Joystick> Joysticks { get { return joysticks; } }
			internal Controller LastActive { get { return lastActive; } }

			/// <summary>The controller that last had input; the keyboard when none has had any yet.</summary>
			public Controller GetLastActiveController()
			{
				return lastActive ?? keyboard;
			}

			/// <summary>True when a button of any controller of that type changed between the last frame and this one.</summary>
			public bool GetAnyButtonChanged(ControllerType controllerType)
			{
				foreach (Controller c in All())
				{
					if (c.type == controllerType && c.AnyButtonChanged())
						return true;
				}
				return false;
			}

			/// <summary>Not in the library (the host's part): plugs a joystick in, gives it the next id and raises ControllerConnectedEvent.</summary>
			public void ConnectJoystick(Joystick joystick)
			{
				if (joysticks.Contains(joystick))
					return;
				joystick.id = nextJoystickId++;
				joysticks.Add(joystick);
				RaiseControllerConnected(new ControllerStatusChangedEventArgs());
			}

			/// <summary>Not in the library (the host's part): unplugs a joystick and raises ControllerDisconnectedEvent.</summary>
			public void DisconnectJoystick(Joystick joystick)
			{
				if (!joysticks.Remove(joystick))
					return;
				if (lastActive == joystick)
					lastActive = null;
				RaiseControllerDisconnected(new ControllerStatusChangedEventArgs());
			}

			internal Controller Find(ControllerType controllerType, int controllerId)
			{
				foreach (Controller c in All())
				{
					if (c.type == controllerType && c.id == controllerId)
						return c;
				}
				return null;
			}

			internal IEnumerable<Controller> All()
			{
				yield return keyboard;
				yield return mouse;
				foreach (Joystick j in joysticks)
					yield return j;
			}

			internal void SetLastActive(Controller controller)
			{
				if (lastActive == controller)
					return;
				lastActive = controller;
				foreach (Player p in _players.All)
					p.controllers.RaiseLastActiveControllerChanged(controller);
			}

			internal void ResetState()
			{
				lastActive = null;
			}
		}

		public sealed class MappingHelper
		{
			private readonly List<InputCategory> categories = new List<InputCategory>();
			private readonly List<InputAction> actions = new List<InputAction>();

			public IList<InputCategory> ActionCategories { get { return new ReadOnlyCollection<InputCategory>(categories); } }
			public IList<InputAction> Actions { get { return new ReadOnlyCollection<InputAction>(actions); } }

			public IEnumerable<InputAction> ActionsInCategory(int categoryId, bool sort)
			{
				foreach (InputAction a in actions)
				{
					if (a.categoryId == categoryId)
						yield return a;
				}
			}

			public InputCategory GetActionCategory(int categoryId)
			{
				foreach (InputCategory c in categories)
				{
					if (c.id == categoryId)
						return c;
				}
				return null;
			}

			/// <summary>Not in the library (the Rewired editor data's part): adds an action category.</summary>
			public void AddActionCategory(InputCategory category)
			{
				categories.Add(category);
			}

			/// <summary>Not in the library (the Rewired editor data's part): adds an action.</summary>
			public void AddAction(InputAction action)
			{
				actions.Add(action);
			}

			internal InputAction GetAction(string name)
			{
				foreach (InputAction a in actions)
				{
					if (a.name == name)
						return a;
				}
				return null;
			}
		}
	}

	public class ControllerStatusChangedEventArgs : EventArgs
	{
	}
}

namespace Rewired.Data
{
	/// <summary>
	/// Keeps the players' maps in a file under Application.persistentDataPath; a player set up
	/// later gets them back in place of its default maps of the same controller, category and layout.
	/// </summary>
	public class UserDataStore
	{
		private static string FilePath { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "RewiredUserData.txt"); } }

		public void Save()
		{
			var lines = new List<string>();
			foreach (Player p in ReInput.players.All)
			{
				foreach (ControllerMap m in p.controllers.maps.All)
				{
					lines.Add(string.Join("\t", "map", p.id, m.controllerType, m.controllerId, m.categoryName, m.layoutName, m.hardwareGuid));
					foreach (ActionElementMap a in m.ElementMaps)
						lines.Add(string.Join("\t", "element", a.actionId, a.elementIdentifierId, a.elementIdentifierName, a.elementType, a.axisType, a.axisContribution, a.invert));
				}
			}
			File.WriteAllLines(FilePath, lines);
		}

		internal void Load(Player player)
		{
			if (!File.Exists(FilePath))
				return;
			ControllerMap map = null;
			foreach (string line in File.ReadAllLines(FilePath))
			{
				string[] f = line.Split('\t');
				if (f[0] == "map")
				{
					map = null;
					if (int.Parse(f[1]) == player.id)
					{
						map = new ControllerMap(Enum.Parse<ControllerType>(f[2]), int.Parse(f[3]), f[4], f[5], Guid.Parse(f[6]));
						player.controllers.maps.Replace(map);
					}
				}
				else if (map != null)
				{
					map.AddElementMap(new ActionElementMap
					{
						actionId = int.Parse(f[1]),
						elementIdentifierId = int.Parse(f[2]),
						elementIdentifierName = f[3],
						elementType = Enum.Parse<ControllerElementType>(f[4]),
						axisType = Enum.Parse<AxisType>(f[5]),
						axisContribution = Enum.Parse<Pole>(f[6]),
						invert = bool.Parse(f[7])
					});
				}
			}
		}

		internal void Delete()
		{
			File.Delete(FilePath);
		}
	}
}

namespace Rewired.Data.Mapping
{
	/// <summary>A joystick model's definition asset; src reads its Guid.</summary>
	public class HardwareJoystickMap : UnityEngine.ScriptableObject
	{
		public Guid Guid { get; set; }
	}
}

namespace Rewired.Joysticks
{
	// src/ only names this namespace in a using line; nothing from it is called.
	internal static class NamespaceMarker
	{
	}
}

namespace Rewired.UI.ControlMapper
{
	// src/ only names this namespace in a using line; nothing from it is called.
	internal static class NamespaceMarker
	{
	}
}
