// Stand-in for the Unity engine (UnityEngine): Camera. Plain: nothing is drawn; settings keep their values, Camera.main finds the first enabled camera tagged MainCamera, and the view maths is a plain perspective (or orthographic) projection from the camera's transform. Only what src/ calls.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public delegate void CameraCallback(Camera cam);

		/// <summary>Called before each camera culls in Unity; no camera renders here, so it is never raised.</summary>
		public static CameraCallback onPreCull;

		static readonly List<Camera> all = new List<Camera>();

		public Camera() { lock (all) all.Add(this); }

		/// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
		public static Camera main
		{
			get
			{
				lock (all)
				{
					all.RemoveAll(c => c == null);
					foreach (var c in all)
						if (c.isActiveAndEnabled && c.gameObject != null && c.gameObject.CompareTag("MainCamera"))
							return c;
				}
				return null;
			}
		}

		/// <summary>The camera that is rendering right now: none, since nothing renders here.</summary>
		public static Camera current => null;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public bool useOcclusionCulling { get; set; } = true;
		public RenderTexture targetTexture { get; set; }

		float? _aspect;
		/// <summary>Width over height of the target (the render texture, else the screen) unless set.</summary>
		public float aspect
		{
			get
			{
				if (_aspect.HasValue) return _aspect.Value;
				return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
			}
			set => _aspect = value;
		}

		int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

		readonly Dictionary<CameraEvent, List<CommandBuffer>> _buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			if (!_buffers.TryGetValue(evt, out var list)) _buffers[evt] = list = new List<CommandBuffer>();
			list.Add(buffer);
		}

		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
		{
			if (_buffers.TryGetValue(evt, out var list)) list.Remove(buffer);
		}

		Matrix4x4? _projection;

		/// <summary>OpenGL-style projection from fieldOfView, aspect and the clip planes (or orthographicSize), unless one was set.</summary>
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (_projection.HasValue) return _projection.Value;
				float n = nearClipPlane, f = farClipPlane;
				var m = new Matrix4x4();
				if (orthographic)
				{
					m.m00 = 1f / (orthographicSize * aspect);
					m.m11 = 1f / orthographicSize;
					m.m22 = -2f / (f - n);
					m.m23 = -(f + n) / (f - n);
					m.m33 = 1f;
				}
				else
				{
					float t = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
					m.m00 = t / aspect;
					m.m11 = t;
					m.m22 = (f + n) / (n - f);
					m.m23 = 2f * f * n / (n - f);
					m.m32 = -1f;
				}
				return m;
			}
			set => _projection = value;
		}

		/// <summary>World to camera space; camera space looks down -z, as in Unity.</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
				m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
				return m;
			}
		}

		public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

		/// <summary>x, y in 0..1 across the view; z is the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float depth = local.z;
			float hx, hy;
			if (orthographic) { hy = orthographicSize; hx = hy * aspect; }
			else
			{
				float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				hy = tan * depth; hx = hy * aspect;
			}
			float nx = hx != 0f ? local.x / hx : 0f, ny = hy != 0f ? local.y / hy : 0f;
			return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, depth);
		}

		/// <summary>The world point at viewport x, y (0..1) and z in front of the camera.</summary>
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, depth = position.z;
			float hx, hy;
			if (orthographic) { hy = orthographicSize; hx = hy * aspect; }
			else
			{
				float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				hy = tan * depth; hx = hy * aspect;
			}
			return transform.position + transform.rotation * new Vector3(nx * hx, ny * hy, depth);
		}

		/// <summary>A ray from the near plane through the given pixel (x, y in pixels of the target).</summary>
		public Ray ScreenPointToRay(Vector3 pos)
		{
			float vx = pixelWidth > 0 ? pos.x / pixelWidth : 0.5f, vy = pixelHeight > 0 ? pos.y / pixelHeight : 0.5f;
			Vector3 origin = ViewportToWorldPoint(new Vector3(vx, vy, nearClipPlane));
			Vector3 dir = orthographic ? transform.forward : (origin - transform.position).normalized;
			return new Ray(origin, dir);
		}
	}
}
