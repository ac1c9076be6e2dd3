// Stand-in for the Unity engine (UnityEngine): how the engine sends script messages (Awake, OnEnable, Start, Update..., SendMessage) and destroys objects. Plain: only what src/ needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// Finds a message method by name on the script class and its bases (public or not), parameterless or taking the one argument.
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal sealed class Candidate
		{
			internal MethodInfo method;
			internal Type parameter;   // null: parameterless
		}

		static readonly Dictionary<(Type, string), Candidate[]> s_cache = new Dictionary<(Type, string), Candidate[]>();

		// Candidates declared on the most derived class that has any method of that name.
		static Candidate[] Candidates(Type type, string name)
		{
			if (s_cache.TryGetValue((type, name), out Candidate[] found)) return found;
			found = Array.Empty<Candidate>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				var list = new List<Candidate>();
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length <= 1) list.Add(new Candidate { method = m, parameter = ps.Length == 1 ? ps[0].ParameterType : null });
				}
				if (list.Count > 0) { found = list.ToArray(); break; }
			}
			s_cache[(type, name)] = found;
			return found;
		}

		internal static Candidate Find(Type type, string name, object arg, bool hasArg)
		{
			Candidate none = null;
			foreach (Candidate c in Candidates(type, name))
			{
				if (c.parameter == null) { none = c; continue; }
				if (!hasArg) continue;
				Type pt = c.parameter;
				if (arg == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(arg)) return c;
			}
			return none;
		}

		// Sends a parameterless message; returns whether the object has it.
		internal static bool Send(Object target, string name) => Send(target, name, null, false);

		internal static bool Send(Object target, string name, object arg, bool hasArg)
		{
			Candidate c = Find(target.GetType(), name, arg, hasArg);
			if (c == null) return false;
			object[] args = null;
			if (c.parameter != null)
			{
				args = new object[] { arg };
			}
			Invoke(target, c.method, args);
			return true;
		}

		internal static void Invoke(Object target, MethodInfo m, object[] args)
		{
			try
			{
				object r = m.Invoke(target, args);
				// Any message whose method returns an IEnumerator is started as a coroutine here,
				// as long as the object is active. Unity does this only for messages that may be
				// coroutines, such as Start, and does not run Update that way.
				if (r is IEnumerator routine && target is MonoBehaviour mb && mb.m_gameObject != null && mb.m_gameObject.activeInHierarchy)
					mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}
	}

	// Awake, OnEnable, Start, OnDisable, OnDestroy as the engine sends them, and the objects waiting for Start or destruction.
	internal static class Lifecycle
	{
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> s_pendingStarts = new List<MonoBehaviour>();
		static readonly List<(Object obj, float time)> s_pendingDestroys = new List<(Object, float)>();

		// Active in the hierarchy of a loaded scene: the state in which scripts get messages.
		internal static bool IsLive(GameObject go) =>
			go != null && !go.m_destroyed && go.m_scene != null && go.m_scene.isLoaded && go.activeInHierarchy;

		internal static void OnComponentAdded(Component c) => RefreshComponent(c);

		// Brings one component in line with its object's state: Awake the first time the object is live, OnEnable/OnDisable on change.
		internal static void RefreshComponent(Component c)
		{
			GameObject go = c.m_gameObject;
			if (c.m_destroyed || go == null) return;
			bool live = IsLive(go);
			if (live && !c.m_awoken)
			{
				c.m_awoken = true;
				if (c is MonoBehaviour mb0)
				{
					s_behaviours.Add(mb0);
					Messages.Send(mb0, "Awake");
				}
				live = IsLive(go) && !c.m_destroyed;
			}
			if (c is Behaviour b)
			{
				bool want = live && b.m_enabled && !b.m_destroyed;
				if (want != b.m_enabledState)
				{
					b.m_enabledState = want;
					if (b is MonoBehaviour mb)
					{
						if (want)
						{
							if (!mb.m_started && !mb.m_startQueued)
							{
								mb.m_startQueued = true;
								s_pendingStarts.Add(mb);
							}
							Messages.Send(mb, "OnEnable");
						}
						else
						{
							Messages.Send(mb, "OnDisable");
						}
					}
				}
				if (b is MonoBehaviour m2 && !IsLive(go)) Coroutines.StopAll(m2);
			}
		}

		// After activation, deactivation, re-parenting or a scene load: every component of the hierarchy.
		internal static void Refresh(GameObject go)
		{
			if (go == null || go.m_destroyed) return;
			foreach (Component c in go.m_components.ToArray()) RefreshComponent(c);
			foreach (Transform child in go.transform.m_children.ToArray()) Refresh(child.gameObject);
		}

		internal static void AwakeScriptableObject(ScriptableObject so)
		{
			Messages.Send(so, "Awake");
			if (so.m_destroyed) return;
			so.m_enabledState = true;
			Messages.Send(so, "OnEnable");
		}

		internal static void RunStarts()
		{
			for (int guard = 0; guard < 100 && s_pendingStarts.Count > 0; guard++)
			{
				MonoBehaviour[] batch = s_pendingStarts.ToArray();
				s_pendingStarts.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.m_startQueued = false;
					if (mb.m_destroyed || mb.m_started || !mb.m_enabledState) continue;
					mb.m_started = true;
					Messages.Send(mb, "Start");
				}
			}
		}

		// Update, FixedUpdate or LateUpdate on every started, active and enabled behaviour.
		internal static void RunUpdate(string message)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.m_destroyed || !mb.m_started || !mb.m_enabledState) continue;
				Messages.Send(mb, message);
			}
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object obj, float t)
		{
			s_pendingDestroys.Add((obj, Time.time + Math.Max(0f, t)));
		}

		internal static void RunPendingDestroys()
		{
			if (s_pendingDestroys.Count == 0) return;
			float now = Time.time;
			var due = new List<Object>();
			s_pendingDestroys.RemoveAll(p =>
			{
				if (p.time > now) return false;
				due.Add(p.obj);
				return true;
			});
			foreach (Object o in due) DestroyNow(o);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			switch (obj)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform t:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					DestroyComponent(c);
					break;
				case ScriptableObject so:
					if (so.m_enabledState)
					{
						so.m_enabledState = false;
						Messages.Send(so, "OnDisable");
					}
					Messages.Send(so, "OnDestroy");
					so.m_destroyed = true;
					Object.s_live.Remove(so);
					so.OnEngineDestroy();
					break;
				default:
					obj.m_destroyed = true;
					obj.OnEngineDestroy();
					break;
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c is Behaviour b && b.m_enabledState)
			{
				b.m_enabledState = false;
				if (b is MonoBehaviour mb) Messages.Send(mb, "OnDisable");
			}
			if (c.m_destroyed) return;
			if (c is MonoBehaviour m && m.m_awoken) Messages.Send(m, "OnDestroy");
			c.m_gameObject?.m_components.Remove(c);
			MarkDestroyed(c);
		}

		static void DestroyGameObject(GameObject root)
		{
			var all = new List<GameObject>();
			Collect(root, all);
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					if (c is Behaviour b && b.m_enabledState)
					{
						b.m_enabledState = false;
						if (b is MonoBehaviour mb) Messages.Send(mb, "OnDisable");
					}
				}
			}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Messages.Send(mb, "OnDestroy");
				}
			}
			if (root.m_destroyed) return;
			Transform p = root.transform.m_parent;
			if (p != null) p.m_children.Remove(root.transform);
			else root.m_scene?.roots.Remove(root);
			foreach (GameObject g in all)
			{
				g.m_destroyed = true;
				Object.s_live.Remove(g);
				foreach (Component c in g.m_components) MarkDestroyed(c);
				g.OnEngineDestroy();
			}
		}

		static void Collect(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform child in go.transform.m_children) Collect(child.gameObject, all);
		}

		static void MarkDestroyed(Component c)
		{
			if (c.m_destroyed) return;
			c.m_destroyed = true;
			Object.s_live.Remove(c);
			if (c is MonoBehaviour mb)
			{
				s_behaviours.Remove(mb);
				s_pendingStarts.Remove(mb);
				Coroutines.StopAll(mb);
				Invokes.CancelAll(mb);
			}
			c.OnEngineDestroy();
		}

		internal static void Clear()
		{
			s_behaviours.Clear();
			s_pendingStarts.Clear();
			s_pendingDestroys.Clear();
		}
	}
}
