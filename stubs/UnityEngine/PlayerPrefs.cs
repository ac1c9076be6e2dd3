// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in memory. Plain: only what src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

		public static bool HasKey(string key) => s_values.ContainsKey(key);

		public static void DeleteKey(string key) => s_values.Remove(key);

		public static void DeleteAll() => s_values.Clear();

		public static void Save() { }

		public static void SetInt(string key, int value) => s_values[key] = value;

		public static void SetFloat(string key, float value) => s_values[key] = value;

		public static void SetString(string key, string value) => s_values[key] = value ?? "";

		// As in Unity, a key stored with another type reads as the default.
		public static int GetInt(string key) => s_values.TryGetValue(key, out object v) && v is int i ? i : 0;

		public static float GetFloat(string key) => s_values.TryGetValue(key, out object v) && v is float f ? f : 0f;

		public static string GetString(string key) => s_values.TryGetValue(key, out object v) && v is string s ? s : "";
	}
}
