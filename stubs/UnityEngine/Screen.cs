// Stand-in for the Unity engine (UnityEngine): Screen, FullScreenMode, Display, Cursor. Plain: there is no window; the screen keeps the size and mode set on it, and reports one display mode (the desktop's, 1920x1080 at 60 Hz unless the host sets another). Only what src/ calls.
namespace UnityEngine
{
	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

	public static class Screen
	{
		static Resolution _desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		static int _refreshRate = 60;

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

		/// <summary>Turning full screen on picks the full-screen window mode, turning it off the windowed mode.</summary>
		public static bool fullScreen
		{
			get => fullScreenMode != FullScreenMode.Windowed;
			set
			{
				if (value == fullScreen) return;
				fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
			}
		}

		/// <summary>The display's mode: the size set when full screen, the desktop's when windowed.</summary>
		public static Resolution currentResolution => fullScreen ? new Resolution { width = width, height = height, refreshRate = _refreshRate } : _desktop;

		/// <summary>The display modes the monitor offers: here only the desktop's.</summary>
		public static Resolution[] resolutions => new[] { _desktop };

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreenMode = fullscreenMode;
			_refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : _desktop.refreshRate;
		}
	}

	public class Display
	{
		/// <summary>One display: the main one.</summary>
		public static Display[] displays { get; } = { new Display() };
		/// <summary>The one display is in use.</summary>
		public bool active => true;
	}

	public enum CursorLockMode { None = 0, Locked = 1 }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
	}
}
