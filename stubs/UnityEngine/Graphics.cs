// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): Graphics, GL, Gizmos, SystemInfo, CommandBuffer and the rendering enums. Plain: nothing is drawn; calls that only draw do nothing, command buffers keep their name. Only what src/ calls.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		/// <summary>Draws into a render texture in Unity; nothing is drawn here.</summary>
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }

		/// <summary>Copies the pixels when both are readable 2D textures of one size; other textures hold no pixels here.</summary>
		public static void CopyTexture(Texture src, Texture dst)
		{
			if (src is Texture2D s && dst is Texture2D d && s.width == d.width && s.height == d.height) d.SetPixels(s.GetPixels());
		}

		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
		public static void SetRenderTarget(RenderTexture rt) { }
	}

	/// <summary>Immediate-mode drawing: nothing is drawn here.</summary>
	public static class GL
	{
		public const int TRIANGLES = 4;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void LoadProjectionMatrix(Matrix4x4 mat) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void TexCoord2(float x, float y) { }
		public static void Vertex3(float x, float y, float z) { }
	}

	/// <summary>Editor drawing aids: colour and matrix keep their values, the draws do nothing.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
	}

	public static class SystemInfo
	{
		/// <summary>Video memory in megabytes: there is no graphics device here, so 0 unless the host sets it.</summary>
		public static int graphicsMemorySize { get; set; }
	}
}

namespace UnityEngine.Rendering
{
	public enum CameraEvent { BeforeDepthTexture = 0, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha }
	public enum BuiltinRenderTextureType { None = 0, CameraTarget = 2 }
	public enum DefaultReflectionMode { Skybox = 0, Custom = 1 }
	public enum ReflectionProbeMode { Baked = 0, Realtime = 1, Custom = 2 }
	public enum ReflectionProbeRefreshMode { OnAwake = 0, ViaScripting = 2 }
	public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce = 0, IndividualFaces = 1 }
	public enum ReflectionProbeClearFlags { Skybox = 1 }

	/// <summary>Names a render target: a temporary one by id, a texture, or a built-in one.</summary>
	public struct RenderTargetIdentifier
	{
		public readonly int nameID;
		public readonly Texture texture;
		public readonly BuiltinRenderTextureType type;

		public RenderTargetIdentifier(int nameID) { this.nameID = nameID; texture = null; type = BuiltinRenderTextureType.None; }
		public RenderTargetIdentifier(BuiltinRenderTextureType type) { nameID = 0; texture = null; this.type = type; }

		public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
	}

	/// <summary>A list of drawing commands a camera runs: nothing runs here, so the commands are not kept.</summary>
	public class CommandBuffer : System.IDisposable
	{
		public string name { get; set; } = "";

		public void Clear() { }
		public void Dispose() { }
		public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite) { }
		public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing) { }
		public void ReleaseTemporaryRT(int nameID) { }
		public void SetRenderTarget(RenderTargetIdentifier rt) { }
		public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { }
		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass, MaterialPropertyBlock properties) { }
		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { }
		public void SetGlobalVector(int nameID, Vector4 value) { }
		public void SetGlobalColor(int nameID, Color value) { }
		public void SetGlobalFloat(int nameID, float value) { }
	}

	/// <summary>Ambient lighting as spherical harmonics: 3 colour channels of 9 coefficients, indexed [channel, coefficient].</summary>
	public unsafe struct SphericalHarmonicsL2
	{
		fixed float c[27];

		public float this[int rgb, int coefficient]
		{
			get { Check(rgb, coefficient); return c[rgb * 9 + coefficient]; }
			set { Check(rgb, coefficient); c[rgb * 9 + coefficient] = value; }
		}

		static void Check(int rgb, int coefficient)
		{
			if ((uint)rgb >= 3u || (uint)coefficient >= 9u) throw new System.IndexOutOfRangeException("SphericalHarmonicsL2 index out of range");
		}

		public static SphericalHarmonicsL2 operator *(SphericalHarmonicsL2 lhs, float rhs)
		{
			var r = new SphericalHarmonicsL2();
			for (int i = 0; i < 27; i++) r.c[i] = lhs.c[i] * rhs;
			return r;
		}

		public static SphericalHarmonicsL2 operator +(SphericalHarmonicsL2 lhs, SphericalHarmonicsL2 rhs)
		{
			var r = new SphericalHarmonicsL2();
			for (int i = 0; i < 27; i++) r.c[i] = lhs.c[i] + rhs.c[i];
			return r;
		}
	}
}
