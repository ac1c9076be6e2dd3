// Stand-in for the SteamVR plugin (Valve.VR): SteamVR, SteamVR_Settings, SteamVR_Events, OpenVR, CVRSystem, VREvent_t and the enums. Plain: only what src/ calls; no runtime, so never active.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Valve.VR
{
	/// <summary>There is no OpenVR runtime here: SteamVR never becomes active.</summary>
	public sealed class SteamVR
	{
		private SteamVR()
		{
		}

		public static bool active { get { return false; } }
		public static bool calibrating { get { return false; } }

		/// <summary>No settings asset is loaded.</summary>
		public static SteamVR_Settings settings { get { return null; } }

		/// <summary>Finds no runtime, so SteamVR stays inactive.</summary>
		public static void Initialize(bool forceUnityVRMode = false)
		{
		}
	}

	public class SteamVR_Settings : ScriptableObject
	{
	}

	public static class SteamVR_Events
	{
		private static readonly Dictionary<EVREventType, Event<VREvent_t>> systemEvents = new Dictionary<EVREventType, Event<VREvent_t>>();

		/// <summary>The event for one system event type; no runtime sends any.</summary>
		public static Event<VREvent_t> System(EVREventType eventType)
		{
			Event<VREvent_t> e;
			if (!systemEvents.TryGetValue(eventType, out e))
			{
				e = new Event<VREvent_t>();
				systemEvents[eventType] = e;
			}
			return e;
		}

		public class Event<T>
		{
			private UnityAction<T> listeners;

			public void Listen(UnityAction<T> action)
			{
				listeners += action;
			}
		}
	}

	public enum EVREventType
	{
		VREvent_TrackedDeviceUserInteractionStarted,
		VREvent_TrackedDeviceUserInteractionEnded
	}

	public enum EDeviceActivityLevel
	{
		k_EDeviceActivityLevel_Unknown = -1,
		k_EDeviceActivityLevel_UserInteraction = 1
	}

	public struct VREvent_t
	{
	}

	/// <summary>No runtime and no headset. System is there so that the callers can ask it; it knows no device.</summary>
	public static class OpenVR
	{
		public const uint k_unTrackedDeviceIndex_Hmd = 0;

		private static readonly CVRSystem system = new CVRSystem();

		public static CVRSystem System { get { return system; } }

		public static bool IsHmdPresent()
		{
			return false;
		}
	}

	public class CVRSystem
	{
		internal CVRSystem()
		{
		}

		public EDeviceActivityLevel GetTrackedDeviceActivityLevel(uint unDeviceId)
		{
			return EDeviceActivityLevel.k_EDeviceActivityLevel_Unknown;
		}

		/// <summary>No device: the pulse goes nowhere.</summary>
		public void TriggerHapticPulse(uint unControllerDeviceIndex, uint unAxisId, char usDurationMicroSec)
		{
		}
	}
}

namespace Valve.VR.InteractionSystem
{
	// src/ only names this namespace in using lines; nothing from it is called.
	internal static class NamespaceMarker
	{
	}
}
