// Stand-in for the Unity engine (UnityEngine.Experimental.LowLevel, UnityEngine.Experimental.PlayerLoop): the player loop that scripts read and replace. Plain: only what src/ calls, plus one internal hook for the frame driver.
using System;

namespace UnityEngine.Experimental.PlayerLoop
{
	// The engine's phases, in loop order, with the engine systems that src/ looks for by name.
	public struct EarlyUpdate
	{
		public struct UpdatePreloading { }
	}

	public struct FixedUpdate { }

	public struct PreUpdate
	{
		public struct SendMouseEvents { }
	}

	public struct Update { }

	public struct PreLateUpdate { }

	public struct PostLateUpdate
	{
		public struct PlayerSendFrameStarted { }
		public struct UpdateAudio { }
	}
}

namespace UnityEngine.Experimental.LowLevel
{
	public struct PlayerLoopSystem
	{
		public delegate void UpdateFunction();

		public Type type;
		public PlayerLoopSystem[] subSystemList;
		public UpdateFunction updateDelegate;
	}

	public static class PlayerLoop
	{
		private static PlayerLoopSystem current = GetDefaultPlayerLoop();

		// A fresh tree on every call, so callers may edit it freely.
		public static PlayerLoopSystem GetDefaultPlayerLoop()
		{
			return new PlayerLoopSystem
			{
				subSystemList = new[]
				{
					Phase(typeof(global::UnityEngine.Experimental.PlayerLoop.EarlyUpdate), typeof(global::UnityEngine.Experimental.PlayerLoop.EarlyUpdate.UpdatePreloading)),
					Phase(typeof(global::UnityEngine.Experimental.PlayerLoop.FixedUpdate)),
					Phase(typeof(global::UnityEngine.Experimental.PlayerLoop.PreUpdate), typeof(global::UnityEngine.Experimental.PlayerLoop.PreUpdate.SendMouseEvents)),
					Phase(typeof(global::UnityEngine.Experimental.PlayerLoop.Update)),
					Phase(typeof(global::UnityEngine.Experimental.PlayerLoop.PreLateUpdate)),
					Phase(typeof(global::UnityEngine.Experimental.PlayerLoop.PostLateUpdate), typeof(global::UnityEngine.Experimental.PlayerLoop.PostLateUpdate.PlayerSendFrameStarted), typeof(global::UnityEngine.Experimental.PlayerLoop.PostLateUpdate.UpdateAudio)),
				}
			};
		}

		public static void SetPlayerLoop(PlayerLoopSystem loop)
		{
			current = loop;
		}

		private static PlayerLoopSystem Phase(Type type, params Type[] systems)
		{
			PlayerLoopSystem[] list = new PlayerLoopSystem[systems.Length];
			for (int i = 0; i < systems.Length; i++)
				list[i] = new PlayerLoopSystem { type = systems[i] };
			return new PlayerLoopSystem { type = type, subSystemList = list };
		}

		// For the frame driver (not Unity): walks the loop last set, in order. Each engine phase still in the loop
		// (a system with no delegate, e.g. typeof(UnityEngine.Experimental.PlayerLoop.Update)) is handed to runPhase;
		// each script system (one with an updateDelegate) is called where the loop puts it.
		internal static void Run(Action<Type> runPhase)
		{
			Run(current, runPhase);
		}

		private static void Run(PlayerLoopSystem system, Action<Type> runPhase)
		{
			if (system.updateDelegate != null)
			{
				try { system.updateDelegate(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			else if (system.type != null && system.type.DeclaringType == null)
				runPhase(system.type);
			if (system.subSystemList == null) return;
			for (int i = 0; i < system.subSystemList.Length; i++)
				Run(system.subSystemList[i], runPhase);
		}
	}
}
