// Stand-in for the Unity engine (UnityEngine): RenderSettings and ReflectionProbe. Plain: the scene's lighting settings keep the values set on them; a probe "renders" at once and holds no picture. Only what src/ calls.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class RenderSettings
	{
		public static Light sun { get; set; }
		public static Material skybox { get; set; }
		public static float ambientIntensity { get; set; } = 1f;
		public static SphericalHarmonicsL2 ambientProbe { get; set; }
		public static Texture customReflection { get; set; }
		public static DefaultReflectionMode defaultReflectionMode { get; set; } = DefaultReflectionMode.Skybox;
	}

	public class ReflectionProbe : Behaviour
	{
		public int resolution { get; set; } = 128;
		public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
		public int cullingMask { get; set; } = -1;
		public float farClipPlane { get; set; } = 1000f;
		public int importance { get; set; } = 1;
		public float shadowDistance { get; set; } = 100f;
		public bool hdr { get; set; } = true;
		public ReflectionProbeClearFlags clearFlags { get; set; } = ReflectionProbeClearFlags.Skybox;
		public ReflectionProbeMode mode { get; set; } = ReflectionProbeMode.Baked;
		public ReflectionProbeRefreshMode refreshMode { get; set; } = ReflectionProbeRefreshMode.OnAwake;
		public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; } = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;

		/// <summary>Nothing renders here, so the probe holds no texture.</summary>
		public Texture texture => null;

		int _lastRenderId;

		/// <summary>Starts a render and returns its id; with no rendering it is done at once.</summary>
		public int RenderProbe() => ++_lastRenderId;

		/// <summary>True for every render id this probe has handed out.</summary>
		public bool IsFinishedRendering(int renderId) => renderId > 0 && renderId <= _lastRenderId;
	}
}
