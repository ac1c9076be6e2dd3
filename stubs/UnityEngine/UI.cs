// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): TextMesh, Cloth, OcclusionPortal. Plain: they keep the values set on them. Only what src/ calls.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text { get; set; } = "";
	}

	/// <summary>Cloth simulation: none here; the settings keep their values.</summary>
	public class Cloth : Component
	{
		public bool enabled { get; set; } = true;
		public float worldAccelerationScale { get; set; } = 1f;
		public float worldVelocityScale { get; set; } = 0.5f;
		public void ClearTransformMotion() { }
	}

	public class OcclusionPortal : Component
	{
		public bool open { get; set; } = true;
	}
}

namespace UnityEngine.UI
{
	/// <summary>src/ imports UnityEngine.UI but calls none of its types; this one keeps the namespace in being.</summary>
	public class CanvasScaler : Behaviour { }
}
