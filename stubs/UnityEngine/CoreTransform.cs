// Stand-in for the Unity engine (UnityEngine): Transform (hierarchy, local and world position, rotation, scale). Plain: only what src/ calls.
using System.Collections;
using System.Collections.Generic;
using static UnityEngine.CoreMath;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition;
		Quaternion m_localRotation = CoreMath.Identity;
		Vector3 m_localScale = CoreMath.One;

		internal Transform() { }

		// AddComponent of a Transform subclass (RectTransform) replaces the object's Transform, keeping its place and values.
		internal void CopyPlaceFrom(Transform old)
		{
			m_parent = old.m_parent;
			m_children.AddRange(old.m_children);
			foreach (Transform c in m_children) c.m_parent = this;
			if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(old)] = this;
			m_localPosition = old.m_localPosition;
			m_localRotation = old.m_localRotation;
			m_localScale = old.m_localScale;
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get => m_parent;
			set => SetParent(value, true);
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent) return;
			for (Transform t = p; t != null; t = t.m_parent)
			{
				if (t == this)
				{
					Debug.LogError("Cannot set the parent of " + name + ": it would become its own ancestor.");
					return;
				}
			}
			Vector3 wp = position;
			Quaternion wr = rotation;
			Vector3 ws = lossyScale;
			GameObject go = gameObject;
			if (m_parent != null) m_parent.m_children.Remove(this);
			else go.m_scene?.roots.Remove(go);
			m_parent = p;
			if (p != null)
			{
				p.m_children.Add(this);
				SceneManagement.SceneManager.SetSceneRecursive(go, p.gameObject.m_scene);
			}
			else
			{
				go.m_scene?.roots.Add(go);
			}
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				m_localScale = p == null ? ws : InvScale(ws, p.lossyScale);
			}
			Lifecycle.Refresh(go);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null) t = t.m_parent;
				return t;
			}
		}

		public int childCount => m_children.Count;

		public Transform GetChild(int index)
		{
			// This stub throws ArgumentOutOfRangeException, where Unity throws a UnityException
			// with the same message.
			if (index < 0 || index >= m_children.Count) throw new System.ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
			return m_children[index];
		}

		/// <summary>
		/// Enumerates a snapshot of the children, so re-parenting children inside a foreach skips
		/// none of them here. Unity's enumerator reads the live child list by index.
		/// </summary>
		public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

		// ---- local values ----

		public Vector3 localPosition
		{
			get => m_localPosition;
			set => m_localPosition = value;
		}

		public Quaternion localRotation
		{
			get => m_localRotation;
			set => m_localRotation = Normalize(value);
		}

		public Vector3 localScale
		{
			get => m_localScale;
			set => m_localScale = value;
		}

		// ---- world values ----

		public Vector3 position
		{
			get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
			set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get
			{
				Quaternion q = m_localRotation;
				for (Transform t = m_parent; t != null; t = t.m_parent) q = Mul(t.m_localRotation, q);
				return q;
			}
			set
			{
				Quaternion q = Normalize(value);
				m_localRotation = m_parent == null ? q : Normalize(Mul(Inverse(m_parent.rotation), q));
			}
		}

		public Vector3 eulerAngles => ToEuler(rotation);

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = m_localScale;
				for (Transform t = m_parent; t != null; t = t.m_parent) s = Scale(s, t.m_localScale);
				return s;
			}
		}

		public Vector3 forward
		{
			get => CoreMath.Rotate(rotation, CoreMath.Forward);
			set
			{
				if (Length(value) == 0f) { Debug.Log("Look rotation viewing vector is zero"); return; }
				rotation = LookRotation(value, CoreMath.Up);
			}
		}

		public Vector3 up
		{
			get => CoreMath.Rotate(rotation, CoreMath.Up);
			set => rotation = FromToRotation(CoreMath.Up, value);
		}

		public Vector3 right => CoreMath.Rotate(rotation, CoreMath.Right);

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		// ---- conversions ----

		public Vector3 TransformPoint(Vector3 position)
		{
			for (Transform t = this; t != null; t = t.m_parent)
				position = Add(CoreMath.Rotate(t.m_localRotation, Scale(t.m_localScale, position)), t.m_localPosition);
			return position;
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = m_parent == null ? position : m_parent.InverseTransformPoint(position);
			return InvScale(CoreMath.Rotate(Inverse(m_localRotation), Sub(p, m_localPosition)), m_localScale);
		}

		public Vector3 TransformDirection(Vector3 direction) => CoreMath.Rotate(rotation, direction);

		public Vector3 InverseTransformDirection(Vector3 direction) => CoreMath.Rotate(Inverse(rotation), direction);

		public Vector3 TransformVector(Vector3 vector)
		{
			for (Transform t = this; t != null; t = t.m_parent)
				vector = CoreMath.Rotate(t.m_localRotation, Scale(t.m_localScale, vector));
			return vector;
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			Vector3 v = m_parent == null ? vector : m_parent.InverseTransformVector(vector);
			return InvScale(CoreMath.Rotate(Inverse(m_localRotation), v), m_localScale);
		}

		// ---- movement ----

		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = Mul(m_localRotation, AngleAxis(angle, axis));
			else rotation = Mul(AngleAxis(angle, axis), rotation);
		}

		public void LookAt(Transform target)
		{
			if (target != null) LookAt(target.position, CoreMath.Up);
		}

		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, CoreMath.Up);

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = Sub(worldPosition, position);
			if (Length(dir) < 1e-6f) return;
			rotation = LookRotation(dir, worldUp);
		}
	}
}

namespace UnityEngine
{
	// The Transform of a UI element; rect is its rectangle in local space.
	public sealed class RectTransform : Transform
	{
		internal Rect m_rect;

		internal RectTransform() { }

		public Rect rect => m_rect;
	}
}
