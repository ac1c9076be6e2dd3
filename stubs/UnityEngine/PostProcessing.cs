// Stand-in for the Unity post-processing stack (UnityEngine.Rendering.PostProcessing, and the older UnityEngine.PostProcessing): volumes, profiles, layer, resources. Plain: no effects; values keep what is set on them. Only what src/ calls.
namespace UnityEngine.Rendering.PostProcessing
{
	public class PostProcessProfile : ScriptableObject { }

	public class PostProcessVolume : MonoBehaviour
	{
		public bool isGlobal;
		public float priority;
		public float weight = 1f;
		public PostProcessProfile profile { get; set; }
	}

	public class PostProcessLayer : MonoBehaviour { }

	public class PostProcessResources : ScriptableObject
	{
		public Texture2D[] blueNoise64 = new Texture2D[0];
	}
}

namespace UnityEngine.PostProcessing
{
	/// <summary>src/ imports this older namespace but calls none of its types; this one keeps the namespace in being.</summary>
	public class PostProcessingBehaviour : MonoBehaviour { }
}
