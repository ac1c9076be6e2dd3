// Stand-in for the Unity engine (UnityEngine): LayerMask, with a fixed table of the layer names src/ uses. Plain: only what src/ calls.
namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers, then the project's layers that src/ names (from layer 8, where user layers start).
		static readonly string[] s_LayerNames =
		{
			"Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			"Ground", "OtherTerrain", "Bird", "Enemy", "PermeableEnemy", "PlayerDetectionTrigger", "WorldItems", "Invisible",
		};

		int m_Mask;

		public int value { get => m_Mask; set => m_Mask = value; }

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		/// The layer index of the name, or -1 when no layer has it.
		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < s_LayerNames.Length; i++)
				if (s_LayerNames[i] != null && s_LayerNames[i] == layerName) return i;
			return -1;
		}

		/// A mask with the bit of each named layer set; unknown names add nothing.
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
