// Stand-in for the Unity engine (UnityEngine): Object, the base of engine objects (name, Destroy, Instantiate, FindObjectOfType, DontDestroyOnLoad, null on destroy). Plain: only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		DontSave = 52
	}

	public class Object
	{
		static int s_nextInstanceID;
		// GameObjects, Components and ScriptableObjects that are alive, in creation order (FindObjectOfType).
		internal static readonly List<Object> s_live = new List<Object>();

		int m_instanceID;
		internal bool m_destroyed;
		string m_name;

		public Object()
		{
			m_instanceID = ++s_nextInstanceID;
		}

		// An object made without running its constructor (a copy) gets its id here.
		internal void EnsureInstanceID()
		{
			if (m_instanceID == 0) m_instanceID = ++s_nextInstanceID;
		}

		public string name
		{
			get => GetNameInternal();
			set => SetNameInternal(value);
		}

		internal virtual string GetNameInternal() => m_name ?? "";
		internal virtual void SetNameInternal(string value) => m_name = value;

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() => m_instanceID;

		public override int GetHashCode() => m_instanceID;

		public override bool Equals(object other)
		{
			if (other is Object o) return this == o;
			return other == null && m_destroyed;
		}

		public override string ToString() => (m_destroyed ? "null" : name) + " (" + GetType().FullName + ")";

		static bool IsNull(Object o) => (object)o == null || o.m_destroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object exists) => !IsNull(exists);

		// ---- destruction ----

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Lifecycle.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			Lifecycle.DestroyNow(obj);
		}

		// Called when the engine destroys this object (after its messages were sent).
		internal virtual void OnEngineDestroy() { }

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			if (go.transform.parent != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			SceneManager.MoveToSceneInternal(go, SceneManager.DontDestroyOnLoadScene);
		}

		// ---- finding ----

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		public static Object FindObjectOfType(Type type)
		{
			for (int i = 0; i < s_live.Count; i++)
			{
				Object o = s_live[i];
				if (!o.m_destroyed && type.IsInstanceOfType(o) && IsFindable(o)) return o;
			}
			return null;
		}

		// Active, loaded objects only: components on active GameObjects in a scene, GameObjects active in a scene, assets such as ScriptableObjects.
		static bool IsFindable(Object o)
		{
			if (o is GameObject go) return go.activeInHierarchy && go.m_scene != null;
			if (o is Component c) return c.gameObject != null && c.gameObject.activeInHierarchy && c.gameObject.m_scene != null;
			return true;
		}

		// ---- instantiating ----

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, null, null, false);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, null, null, false);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, null, position, rotation, false);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, position, rotation, false);
		}
	}
}
