// Stand-in for the Unity engine (UnityEngine): QualitySettings and its enums. Plain: each setting keeps the value set on it; the quality level is an index into names (Unity's default level names unless the host sets the project's). Only what src/ calls.
namespace UnityEngine
{
	public enum ShadowQuality { Disable = 0, All = 2 }
	public enum BlendWeights { FourBones = 4 }

	public static class QualitySettings
	{
		static string[] _names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static int _level = 3;

		/// <summary>The quality level names of the project (a copy).</summary>
		public static string[] names
		{
			get => (string[])_names.Clone();
			set { _names = value == null ? new string[0] : (string[])value.Clone(); if (_level >= _names.Length) _level = _names.Length > 0 ? _names.Length - 1 : 0; }
		}

		public static int GetQualityLevel() => _level;

		/// <summary>Selects a level by index; an index outside names is ignored, as in Unity.</summary>
		public static void SetQualityLevel(int index)
		{
			if (index >= 0 && index < _names.Length) _level = index;
		}

		public static int pixelLightCount { get; set; } = 4;
		public static int antiAliasing { get; set; }
		public static bool softParticles { get; set; }
		public static bool realtimeReflectionProbes { get; set; } = true;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static float shadowDistance { get; set; } = 150f;
		public static int shadowCascades { get; set; } = 4;
		public static float shadowCascade2Split { get; set; } = 1f / 3f;
		public static Vector3 shadowCascade4Split { get; set; } = new Vector3(0.0667f, 0.2f, 0.467f);
		public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
		public static int vSyncCount { get; set; } = 1;
		public static float lodBias { get; set; } = 1f;
		public static int particleRaycastBudget { get; set; } = 4096;
		public static int asyncUploadTimeSlice { get; set; } = 2;
		public static int masterTextureLimit { get; set; }
	}
}
