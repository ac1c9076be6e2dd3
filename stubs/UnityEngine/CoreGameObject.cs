// Stand-in for the Unity engine (UnityEngine): GameObject (components, activation, tag, layer, scene, SendMessage). Plain: only what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		// The scene holding this object; null for an asset (a prefab) that lives in no scene.
		internal SceneData m_scene;
		Transform m_transform;
		string m_name;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, (Type[])null) { }

		public GameObject(string name, params Type[] components) : this(name, SceneManager.SceneForNewObjects())
		{
			if (components != null)
			{
				foreach (Type t in components) AddComponent(t);
			}
		}

		// Creates a GameObject in the given scene (null: in no scene, as the engine does while it copies a hierarchy).
		internal GameObject(string name, SceneData scene)
		{
			m_name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			s_live.Add(this);
			s_live.Add(m_transform);
			m_scene = scene;
			scene?.roots.Add(this);
		}

		internal override string GetNameInternal() => m_name ?? "";
		internal override void SetNameInternal(string value) => m_name = value;

		public Transform transform => m_transform;

		public GameObject gameObject => this;

		/// <summary>
		/// In this stub any string can be set as the tag, and CompareTag is a plain string
		/// comparison. Unity reports an error when a tag that is not defined in the project is set
		/// or compared.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool isStatic { get; set; }

		public bool CompareTag(string tag) => this.tag == tag;

		int m_layer;
		public int layer
		{
			get => m_layer;
			set
			{
				if (value < 0 || value > 31) { Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); return; }
				m_layer = value;
			}
		}

		public Scene scene => new Scene(m_scene != null ? m_scene.handle : 0);

		public bool activeSelf => m_activeSelf;

		public bool activeInHierarchy
		{
			get
			{
				if (!m_activeSelf) return false;
				Transform p = m_transform.m_parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_destroyed || m_activeSelf == value) return;
			m_activeSelf = value;
			Lifecycle.Refresh(this);
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(m_transform) || componentType == typeof(Transform)) return m_transform;
				var t = (Transform)Activator.CreateInstance(componentType, true);
				t.m_gameObject = this;
				t.CopyPlaceFrom(m_transform);
				m_components[0] = t;
				s_live.Remove(m_transform);
				m_transform.m_destroyed = true;
				s_live.Add(t);
				m_transform = t;
				return t;
			}
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				RequireComponent req = (RequireComponent)a;
				foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (rt != null && rt != componentType && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			s_live.Add(c);
			Serializer.InitFields(c);
			Lifecycle.OnComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
			{
				if (c is T t && !c.m_destroyed) return t;
			}
			return default;
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
			}
			return null;
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_components)
			{
				if (c is T t && !c.m_destroyed) results.Add(t);
			}
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

		internal T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return default;
			T own = GetComponent<T>();
			if (own != null) return own;
			foreach (Transform child in m_transform.m_children)
			{
				T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null) return found;
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		internal T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			CollectInChildren(list, includeInactive);
			return list.ToArray();
		}

		void CollectInChildren<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in m_components)
			{
				if (c is T t && !c.m_destroyed) list.Add(t);
			}
			foreach (Transform child in m_transform.m_children) child.gameObject.CollectInChildren(list, includeInactive);
		}

		// ---- messages ----

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (Component c in m_components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.m_destroyed)
					{
						received |= Messages.Send(mb, methodName, value, true);
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}
	}
}
