// Stand-in for the TextMeshPro library (TMPro): TMP_TextInfo and the layout records it holds (characters, lines, meshes). Plain: only what src/ calls.
using UnityEngine;

namespace TMPro
{
	public class TMP_TextInfo
	{
		public int characterCount;
		public int lineCount;
		public int materialCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

		/// <summary>A copy of each mesh's vertex positions and colours.</summary>
		public TMP_MeshInfo[] CopyMeshInfoVertexData()
		{
			TMP_MeshInfo[] copy = new TMP_MeshInfo[meshInfo.Length];
			for (int i = 0; i < meshInfo.Length; i++)
			{
				copy[i].mesh = meshInfo[i].mesh;
				copy[i].vertices = meshInfo[i].vertices != null ? (Vector3[])meshInfo[i].vertices.Clone() : null;
				copy[i].colors32 = meshInfo[i].colors32 != null ? (Color32[])meshInfo[i].colors32.Clone() : null;
			}
			return copy;
		}
	}

	public struct TMP_CharacterInfo
	{
		public char character;
		public bool isVisible;
		public int materialReferenceIndex;
		public int vertexIndex;
	}

	public struct TMP_LineInfo
	{
		public int firstVisibleCharacterIndex;
		public int lastVisibleCharacterIndex;
		public int visibleCharacterCount;
	}

	public struct TMP_MeshInfo
	{
		public Mesh mesh;
		public Vector3[] vertices;
		public Color32[] colors32;
	}
}
