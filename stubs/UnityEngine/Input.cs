// Stand-in for the Unity engine (UnityEngine): Input. Plain: only what src/ calls; nothing is ever pressed and the mouse does not move.
namespace UnityEngine
{
	public static class Input
	{
		public static bool anyKey { get { return false; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static bool GetButton(string buttonName) { return false; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static bool GetButtonUp(string buttonName) { return false; }
		public static float GetAxis(string axisName) { return 0f; }

		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}
}
