// Stand-in for the Unity engine (UnityEngine.XR): XRSettings, XRDevice, XRStats. Plain: no headset is present; no device ever loads, the settings keep the values set on them. Only what src/ calls.
namespace UnityEngine.XR
{
	public static class XRSettings
	{
		public static bool enabled { get; set; }
		public static float eyeTextureResolutionScale { get; set; } = 1f;

		/// <summary>The loaded device's name: no device is present here, so it stays empty.</summary>
		public static string loadedDeviceName { get; private set; } = "";

		/// <summary>Asks for a device by name (or the first of a list that loads): none is present, so nothing loads.</summary>
		public static void LoadDeviceByName(string deviceName) { }
		public static void LoadDeviceByName(string[] prioritizedDeviceNameList) { }
	}

	public static class XRDevice
	{
		/// <summary>The native device pointer: zero, since no device is present.</summary>
		public static System.IntPtr GetNativePtr() => System.IntPtr.Zero;
	}

	public static class XRStats
	{
		/// <summary>No headset frame timing here: false, with 0.</summary>
		public static bool TryGetGPUTimeLastFrame(out float gpuTimeLastFrame) { gpuTimeLastFrame = 0f; return false; }
	}
}
