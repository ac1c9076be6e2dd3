// Stand-in for the Unity engine (UnityEngine): Application (paths the host may set, Quit raising a flag the host reads). Plain: only what src/ calls.
using System.IO;

namespace UnityEngine
{
	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		High = 4
	}

	public static class Application
	{
		static string s_persistentDataPath;
		static string s_streamingAssetsPath;

		public static bool isPlaying => true;

		public static bool runInBackground { get; set; }

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		// Settable by the host or a test; default: a folder under the system temp folder. The folder exists once read.
		public static string persistentDataPath
		{
			get
			{
				string p = s_persistentDataPath ?? Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
				Directory.CreateDirectory(p);
				return p;
			}
			set => s_persistentDataPath = value;
		}

		public static string streamingAssetsPath
		{
			get => s_streamingAssetsPath ?? Path.Combine(Path.GetTempPath(), "UnityStandIn", "StreamingAssets");
			set => s_streamingAssetsPath = value;
		}

		// The host's part (not in Unity): true once Quit was called.
		public static bool quitRequested { get; private set; }

		public static void Quit() => quitRequested = true;

		public static void OpenURL(string url) { }

		internal static void ResetInternal() => quitRequested = false;
	}
}
