// Stand-in for the TextMeshPro library (TMPro): TMP_Text and TextMeshPro. Plain: text components keep the text, colour, style and margins set on them; no text is laid out or drawn, so the text info holds no characters and the bounds are empty. Only what src/ calls.
using UnityEngine;

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		private string m_text = string.Empty;
		private Color m_color = Color.white;
		private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();

		public string text
		{
			get { return m_text; }
			set { m_text = value ?? string.Empty; }
		}

		public Color color
		{
			get { return m_color; }
			set { m_color = value; }
		}

		/// <summary>The alpha of the text colour.</summary>
		public float alpha
		{
			get { return m_color.a; }
			set { m_color.a = value; }
		}

		public FontStyles fontStyle { get; set; }

		public Vector4 margin { get; set; }

		/// <summary>Bounds of the laid-out text: empty, as no text is laid out.</summary>
		public Bounds textBounds
		{
			get { return new Bounds(); }
		}

		/// <summary>Bounds of the text mesh: empty, as no mesh is built.</summary>
		public Bounds bounds
		{
			get { return new Bounds(); }
		}

		/// <summary>The layout of the text: no characters, lines or meshes, as no text is laid out.</summary>
		public TMP_TextInfo textInfo
		{
			get { return m_textInfo; }
		}

		public void SetText(string sourceText)
		{
			text = sourceText;
		}

		/// <summary>The characters up to the first '\0' (or all of them) become the text.</summary>
		public void SetCharArray(char[] sourceText)
		{
			if (sourceText == null)
			{
				text = string.Empty;
				return;
			}
			int length = System.Array.IndexOf(sourceText, '\0');
			text = new string(sourceText, 0, length < 0 ? sourceText.Length : length);
		}

		public void SetCharArray(char[] sourceText, int start, int length)
		{
			text = sourceText == null ? string.Empty : new string(sourceText, start, length);
		}

		public void ForceMeshUpdate(bool ignoreActiveState = false)
		{
		}

		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
		{
		}

		public void UpdateGeometry(Mesh mesh, int index)
		{
		}
	}

	/// <summary>The text component for 3D space.</summary>
	public class TextMeshPro : TMP_Text
	{
	}

	[System.Flags]
	public enum FontStyles
	{
		Strikethrough = 1
	}

	public enum TMP_VertexDataUpdateFlags
	{
		Colors32
	}
}
