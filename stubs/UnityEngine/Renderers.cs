// Stand-in for the Unity engine (UnityEngine): renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer) and MeshFilter. Plain: no drawing; materials, property blocks and settings keep what is set on them. Only what src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _sharedMaterials = new Material[0];
		readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();
		readonly Dictionary<int, MaterialPropertyBlock> _slotBlocks = new Dictionary<int, MaterialPropertyBlock>();

		/// <summary>A renderer is a component with its own on/off switch (it is not a Behaviour in Unity).</summary>
		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		/// <summary>Nothing is batched here.</summary>
		public bool isPartOfStaticBatch => false;
		public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;

		public Material sharedMaterial
		{
			get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
			set
			{
				if (_sharedMaterials.Length == 0) _sharedMaterials = new Material[1];
				_sharedMaterials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get => (Material[])_sharedMaterials.Clone();
			set => _sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
		}

		/// <summary>Copies the block's values onto this renderer (as Unity does).</summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null) _block.props.Clear(); else _block.props.CopyFrom(properties.props);
		}

		/// <summary>Fills the given block with the values last set on this renderer.</summary>
		public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.props.CopyFrom(_block.props);

		/// <summary>Copies the block's values onto one material slot of this renderer.</summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
		{
			if (properties == null) { _slotBlocks.Remove(materialIndex); return; }
			if (!_slotBlocks.TryGetValue(materialIndex, out var b)) _slotBlocks[materialIndex] = b = new MaterialPropertyBlock();
			b.props.CopyFrom(properties.props);
		}

		/// <summary>Fills the given block with the values last set on that material slot (empty if none).</summary>
		public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
		{
			if (_slotBlocks.TryGetValue(materialIndex, out var b)) dest.props.CopyFrom(b.props); else dest.props.Clear();
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] _positions = { Vector3.zero, Vector3.forward }; // as Unity: a new line has two points, one unit along z

		public bool useWorldSpace { get; set; } = true;
		public float startWidth { get; set; } = 1f;
		public Gradient colorGradient { get; set; }
		public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);

		public int positionCount
		{
			get => _positions.Length;
			set { var p = new Vector3[value < 0 ? 0 : value]; System.Array.Copy(_positions, p, System.Math.Min(p.Length, _positions.Length)); _positions = p; }
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= _positions.Length) throw new System.IndexOutOfRangeException("LineRenderer.SetPosition: index out of range");
			_positions[index] = position;
		}

		/// <summary>Sets the first positionCount positions from the array.</summary>
		public void SetPositions(Vector3[] positions)
		{
			int n = System.Math.Min(positions.Length, _positions.Length);
			System.Array.Copy(positions, _positions, n);
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}
}
