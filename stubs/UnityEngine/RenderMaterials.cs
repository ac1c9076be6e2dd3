// Stand-in for the Unity engine (UnityEngine): shaders, materials, property blocks, textures, sprites and meshes. Plain: no rendering; values set by name or id are kept and given back. Only what src/ calls.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>Named values kept by a Material or a MaterialPropertyBlock (colours and vectors share slots, as floats and ints do).</summary>
	internal sealed class R_PropertyStore
	{
		internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
		internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		internal readonly Dictionary<int, float[]> floatArrays = new Dictionary<int, float[]>();
		internal readonly Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();

		internal void Clear()
		{
			floats.Clear(); vectors.Clear(); textures.Clear(); floatArrays.Clear(); vectorArrays.Clear();
		}

		internal void CopyFrom(R_PropertyStore other)
		{
			Clear();
			foreach (var kv in other.floats) floats[kv.Key] = kv.Value;
			foreach (var kv in other.vectors) vectors[kv.Key] = kv.Value;
			foreach (var kv in other.textures) textures[kv.Key] = kv.Value;
			foreach (var kv in other.floatArrays) floatArrays[kv.Key] = (float[])kv.Value.Clone();
			foreach (var kv in other.vectorArrays) vectorArrays[kv.Key] = (Vector4[])kv.Value.Clone();
		}

		internal static Vector4 ToVector(Color c) => new Vector4(c.r, c.g, c.b, c.a);
		internal static Color ToColor(Vector4 v) => new Color(v.x, v.y, v.z, v.w);

		internal Vector4 GetVector(int id) => vectors.TryGetValue(id, out var v) ? v : new Vector4(0f, 0f, 0f, 0f);
		internal Texture GetTexture(int id) => textures.TryGetValue(id, out var t) ? t : null;
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly R_PropertyStore globals = new R_PropertyStore();

		/// <summary>The same id for the same name, for the whole run.</summary>
		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id)) { id = ids.Count + 1; ids[name] = id; }
				return id;
			}
		}

		/// <summary>One shader object per name (no shader assets here to look up).</summary>
		public static Shader Find(string name)
		{
			// Any name gives a shader here, made on first request and then kept, whereas Unity's
			// Shader.Find gives null for a name with no such shader.
			if (!shaders.TryGetValue(name, out var s) || s == null) { s = new Shader { name = name }; shaders[name] = s; }
			return s;
		}

		public static void SetGlobalFloat(int nameID, float value) => globals.floats[nameID] = value;
		public static void SetGlobalInt(int nameID, int value) => globals.floats[nameID] = value;
		public static void SetGlobalVector(int nameID, Vector4 value) => globals.vectors[nameID] = value;
		public static void SetGlobalTexture(int nameID, Texture value) => globals.textures[nameID] = value;
		public static void SetGlobalVectorArray(int nameID, Vector4[] values) => globals.vectorArrays[nameID] = (Vector4[])values.Clone();
		public static Texture GetGlobalTexture(int nameID) => globals.GetTexture(nameID);
	}

	public class Material : Object
	{
		internal readonly R_PropertyStore props = new R_PropertyStore();
		readonly HashSet<string> keywords = new HashSet<string>();

		public Shader shader { get; set; }
		public bool enableInstancing { get; set; }

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			enableInstancing = source.enableInstancing;
			CopyPropertiesFromMaterial(source);
		}

		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
		public void SetColor(int nameID, Color value) => props.vectors[nameID] = R_PropertyStore.ToVector(value);
		public Color GetColor(int nameID) => R_PropertyStore.ToColor(props.GetVector(nameID));
		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => props.floats[nameID] = value;
		public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => props.textures[nameID] = value;
		public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
		public Texture GetTexture(int nameID) => props.GetTexture(nameID);

		public void EnableKeyword(string keyword) => keywords.Add(keyword);

		/// <summary>Copies the values and keywords of another material (the shader stays).</summary>
		public void CopyPropertiesFromMaterial(Material mat)
		{
			props.CopyFrom(mat.props);
			keywords.Clear();
			foreach (var k in mat.keywords) keywords.Add(k);
		}

		/// <summary>Sets each float and colour held by both materials to the blend of the two at t (0..1).</summary>
		public void Lerp(Material start, Material end, float t)
		{
			t = t < 0f ? 0f : (t > 1f ? 1f : t);
			foreach (var kv in start.props.floats)
				if (end.props.floats.TryGetValue(kv.Key, out float b)) props.floats[kv.Key] = kv.Value + (b - kv.Value) * t;
			foreach (var kv in start.props.vectors)
				if (end.props.vectors.TryGetValue(kv.Key, out Vector4 b))
				{
					Vector4 a = kv.Value;
					props.vectors[kv.Key] = new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
				}
		}

		/// <summary>No rendering here: the pass is taken as ready.</summary>
		public bool SetPass(int pass) => true;
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly R_PropertyStore props = new R_PropertyStore();

		public void SetColor(int nameID, Color value) => props.vectors[nameID] = R_PropertyStore.ToVector(value);
		public void SetVector(int nameID, Vector4 value) => props.vectors[nameID] = value;
		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => props.floats[nameID] = value;
		public float GetFloat(string name) => props.floats.TryGetValue(Shader.PropertyToID(name), out float f) ? f : 0f;
		public void SetInt(int nameID, int value) => props.floats[nameID] = value;
		public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => props.textures[nameID] = value;
		public void SetFloatArray(int nameID, float[] values) => props.floatArrays[nameID] = (float[])values.Clone();
		public void SetVectorArray(int nameID, Vector4[] values) => props.vectorArrays[nameID] = (Vector4[])values.Clone();
	}

	public enum TextureFormat { RGBA32 = 4, RGBAHalf = 17 }
	public enum FilterMode { Point = 0, Bilinear = 1 }
	public enum TextureWrapMode { Repeat = 0 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7, R8 = 16, DefaultHDR = 9 }
	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			this.width = width; this.height = height; format = textureFormat;
			pixels = new Color[width * height];
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != pixels.Length) throw new System.ArgumentException("SetPixels: array size does not match the texture");
			System.Array.Copy(colors, pixels, pixels.Length);
		}

		public Color GetPixel(int x, int y) => pixels[Wrap(y, height) * width + Wrap(x, width)];
		internal Color[] GetPixels() => (Color[])pixels.Clone();

		int Wrap(int v, int size)
		{
			if (size <= 0) return 0;
			if (wrapMode == TextureWrapMode.Repeat) { v %= size; return v < 0 ? v + size : v; }
			return v < 0 ? 0 : (v >= size ? size - 1 : v);
		}

		/// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
		public void Apply() { }
	}

	public struct RenderTextureDescriptor
	{
		public int width { get; set; }
		public int height { get; set; }
		public RenderTextureFormat colorFormat { get; set; }
		public int depthBufferBits { get; set; }
		public int msaaSamples { get; set; }
		public bool useMipMap { get; set; }
		public bool sRGB { get; set; }

		public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
		{
			this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits;
			msaaSamples = 1; useMipMap = false; sRGB = false;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTextureDescriptor descriptor { get; private set; }

		public RenderTexture(RenderTextureDescriptor desc) { descriptor = desc; width = desc.width; height = desc.height; }

		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary does nothing, whereas Unity keeps a
		/// pool and may hand back a released texture whose descriptor matches.
		/// </summary>
		public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => new RenderTexture(desc);
		public static void ReleaseTemporary(RenderTexture temp) { }
		/// <summary>Builds the mip levels on the GPU in Unity; nothing to do here.</summary>
		public void GenerateMips() { }
	}

	public class Cubemap : Texture
	{
		public TextureFormat format { get; private set; }
		public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { this.width = width; height = width; format = textureFormat; }
	}

	public class Sprite : Object { }

	public class ComputeShader : Object { }

	public class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		public int subMeshCount { get; set; } = 1;
	}
}
