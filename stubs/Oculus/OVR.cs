// Stand-in for the Oculus integration (OVRInput, OVRPlugin, OVRManager): no headset and nothing pressed. Plain: only what src/ calls.
using System;
using UnityEngine;

/// <summary>Nothing pressed, axes at rest; controllers at the origin, unrotated and still.</summary>
public static class OVRInput
{
	[Flags]
	public enum Button
	{
		One = 1 << 0,
		Two = 1 << 1,
		Start = 1 << 2,
		PrimaryIndexTrigger = 1 << 3,
		PrimaryHandTrigger = 1 << 4,
		PrimaryThumbstick = 1 << 5,
		Any = ~0
	}

	[Flags]
	public enum Axis1D
	{
		PrimaryIndexTrigger = 1 << 0
	}

	[Flags]
	public enum Axis2D
	{
		PrimaryThumbstick = 1 << 0
	}

	[Flags]
	public enum Controller
	{
		LTouch = 1 << 0,
		RTouch = 1 << 1,
		Active = 1 << 31
	}

	public static bool Get(Button virtualMask, Controller controllerMask) { return false; }
	public static float Get(Axis1D virtualMask, Controller controllerMask) { return 0f; }
	public static Vector2 Get(Axis2D virtualMask, Controller controllerMask) { return Vector2.zero; }
	public static bool GetDown(Button virtualMask, Controller controllerMask) { return false; }
	public static bool GetUp(Button virtualMask, Controller controllerMask) { return false; }

	public static Vector3 GetLocalControllerPosition(Controller controllerType) { return Vector3.zero; }
	public static Quaternion GetLocalControllerRotation(Controller controllerType) { return Quaternion.identity; }
	public static Vector3 GetLocalControllerVelocity(Controller controllerType) { return Vector3.zero; }
	public static Vector3 GetLocalControllerAngularVelocity(Controller controllerType) { return Vector3.zero; }
	public static Vector3 GetLocalControllerAcceleration(Controller controllerType) { return Vector3.zero; }

	/// <summary>No controller: the vibration goes nowhere.</summary>
	public static void SetControllerVibration(float frequency, float amplitude, Controller controllerMask) { }
}

/// <summary>No headset, nobody wearing one, no controller.</summary>
public static class OVRPlugin
{
	public enum Controller
	{
		None,
		Touch,
		Gamepad
	}

	public static bool hmdPresent { get { return false; } }
	public static bool userPresent { get { return false; } }

	public static Controller GetActiveController() { return Controller.None; }
}

public class OVRManager : MonoBehaviour
{
	private static readonly OVRTracker _tracker = new OVRTracker();

	public static OVRTracker tracker { get { return _tracker; } }
}

/// <summary>No tracker: every pose is at the origin, unrotated.</summary>
public class OVRTracker
{
	internal OVRTracker()
	{
	}

	public OVRPose GetPose(int tracker)
	{
		return new OVRPose { position = Vector3.zero, orientation = Quaternion.identity };
	}
}

public struct OVRPose
{
	public Vector3 position;
	public Quaternion orientation;
}
