// Stand-in for the Unity engine (UnityEngine): Resources; Load finds what the host registered (nothing by default). Plain: only what src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

		// The host's part (not in Unity): makes an asset loadable under a Resources path.
		public static void Register(string path, Object asset) => s_assets[path] = asset;

		public static Object Load(string path) => s_assets.TryGetValue(path, out Object o) && o != null ? o : null;

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}

		internal static void Clear() => s_assets.Clear();
	}
}

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; }
	}
}

namespace UnityEngine.Assertions
{
	// src only names the namespace in a using line.
	internal static class AssertionsPlaceholder { }
}
