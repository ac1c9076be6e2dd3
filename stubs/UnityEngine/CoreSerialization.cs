// Stand-in for the Unity engine (UnityEngine): what the engine's serializer does to scripts (default values of serialized fields, copies made by Instantiate). Plain: only what src/ needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	internal static class Serializer
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// Nested serializable classes are filled and copied down to depth 7 here, while Unity's
		/// serializer stops at a depth limit of 10.
		/// </summary>
		const int MaxDepth = 7;
		static readonly Assembly s_engine = typeof(Object).Assembly;

		static bool IsCoreType(Type t) =>
			t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ||
			t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(object);

		// A script field that Unity serializes: public or [SerializeField], not static, readonly, const or [NonSerialized].
		static bool IsSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

		static bool IsSerializableClass(Type t) =>
			t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);

		// What a scene gives a script: serialized fields of script types never stay null (strings empty, arrays and lists empty, serializable classes created).
		internal static void InitFields(object obj) => InitFields(obj, 0);

		static void InitFields(object obj, int depth)
		{
			for (Type t = obj.GetType(); t != null && !IsCoreType(t); t = t.BaseType)
			{
				if (t.Assembly == s_engine) continue;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (!IsSerialized(f) || f.FieldType.IsValueType) continue;
					if (f.GetValue(obj) != null) continue;
					object v = DefaultFor(f.FieldType, depth);
					if (v != null) f.SetValue(obj, v);
				}
			}
		}

		static object DefaultFor(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray && t.GetArrayRank() == 1) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (depth < MaxDepth && IsSerializableClass(t) && !t.ContainsGenericParameters)
			{
				object o = New(t);
				if (o != null && t.Assembly != s_engine) InitFields(o, depth + 1);
				return o;
			}
			return null;
		}

		internal static object New(Type t)
		{
			try
			{
				if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					return Activator.CreateInstance(t, true);
				return RuntimeHelpers.GetUninitializedObject(t);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		// Copies what Instantiate copies from src to dst (same type): serialized fields of scripts, all state of engine types;
		// references to objects inside the copied hierarchy are pointed at their copies (map).
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && !IsCoreType(t); t = t.BaseType)
			{
				bool engine = t.Assembly == s_engine;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsStatic || f.IsLiteral) continue;
					if (!engine && !IsSerialized(f)) continue;
					if (CopyValue(f.GetValue(src), map, depth, engine, out object v)) f.SetValue(dst, v);
				}
			}
		}

		static bool CopyValue(object v, Dictionary<Object, Object> map, int depth, bool engine, out object result)
		{
			result = v;
			if (v == null) return true;
			if (v is Object o)
			{
				if (map.TryGetValue(o, out Object mapped)) result = mapped;
				return true;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return true;
			if (v is Delegate d)
			{
				if (!engine) return false;
				result = Rebind(d, map);
				return true;
			}
			if (depth > MaxDepth) return engine;
			if (v is Array a)
			{
				// A multidimensional array is shallow-cloned here even when it is a script's
				// field. Unity does not serialize such arrays, so its Instantiate does not copy
				// them.
				if (a.Rank != 1) { result = a.Clone(); return true; }
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					if (!CopyValue(a.GetValue(i), map, depth + 1, engine, out object e)) return false;
					na.SetValue(e, i);
				}
				result = na;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v)
				{
					if (!CopyValue(item, map, depth + 1, engine, out object e)) return false;
					nl.Add(e);
				}
				result = nl;
				return true;
			}
			if (engine && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary nd = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in (IDictionary)v)
				{
					CopyValue(e.Value, map, depth + 1, true, out object ev);
					nd[e.Key] = ev;
				}
				result = nd;
				return true;
			}
			if (t.Assembly == s_engine)
			{
				// Engine values (vectors, colours, curves...): structs copy by value; serializable engine classes are copied, others shared.
				if (t.IsValueType || !t.IsDefined(typeof(SerializableAttribute), false)) return true;
				object copy = New(t);
				if (copy == null) return true;
				CopyFields(v, copy, map, depth + 1);
				result = copy;
				return true;
			}
			if (!engine && !t.IsDefined(typeof(SerializableAttribute), false)) return false;
			if (t.IsAbstract) return engine;
			object c = t.IsValueType ? Activator.CreateInstance(t) : New(t);
			if (c == null) return engine;
			if (v is ISerializationCallbackReceiver before) Call(before.OnBeforeSerialize);
			CopyFields(v, c, map, depth + 1);
			if (c is ISerializationCallbackReceiver after) Call(after.OnAfterDeserialize);
			result = c;
			return true;
		}

		static Delegate Rebind(Delegate d, Dictionary<Object, Object> map)
		{
			Delegate result = null;
			foreach (Delegate one in d.GetInvocationList())
			{
				Delegate r = one;
				if (one.Target is Object o && map.TryGetValue(o, out Object mapped))
				{
					try { r = Delegate.CreateDelegate(one.GetType(), mapped, one.Method); }
					catch (ArgumentException) { r = one; }
				}
				result = Delegate.Combine(result, r);
			}
			return result;
		}

		internal static void Call(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}

	// Instantiate: copies a GameObject hierarchy (or another Object) with its components.
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (srcRoot == null)
			{
				Object fresh = (Object)Serializer.New(original.GetType());
				fresh.EnsureInstanceID();
				map[original] = fresh;
				Serializer.CopyFields(original, fresh, map, 0);
				fresh.name = original.name + "(Clone)";
				if (fresh is ScriptableObject so)
				{
					Object.s_live.Add(so);
					Lifecycle.AwakeScriptableObject(so);
				}
				return fresh;
			}

			var pairs = new List<(Component src, Component dst)>();
			GameObject clone = CopyHierarchy(srcRoot, map, pairs);
			foreach (var (src, dst) in pairs)
			{
				if (src is ISerializationCallbackReceiver before) Serializer.Call(before.OnBeforeSerialize);
				Serializer.CopyFields(src, dst, map, 0);
				if (dst is ISerializationCallbackReceiver after) Serializer.Call(after.OnAfterDeserialize);
			}
			clone.name = srcRoot.name + "(Clone)";

			Transform ct = clone.transform, st = srcRoot.transform;
			SceneData scene = parent != null ? parent.gameObject.m_scene : SceneManager.SceneForNewObjects();
			if (parent != null)
			{
				ct.m_parent = parent;
				parent.m_children.Add(ct);
			}
			else
			{
				scene?.roots.Add(clone);
			}
			SceneManager.SetSceneRecursive(clone, scene);
			if (position.HasValue)
			{
				ct.position = position.Value;
				ct.rotation = rotation.Value;
			}
			else if (parent == null || worldPositionStays)
			{
				ct.position = st.position;
				ct.rotation = st.rotation;
			}
			Lifecycle.Refresh(clone);
			return original is GameObject ? clone : map[original];
		}

		static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(src.name, (SceneData)null);
			go.m_activeSelf = src.m_activeSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			go.hideFlags = src.hideFlags;
			map[src] = go;
			Transform st = src.transform;
			if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
			Transform gt = go.transform;
			map[st] = gt;
			gt.localPosition = st.localPosition;
			gt.localRotation = st.localRotation;
			gt.localScale = st.localScale;
			pairs.Add((st, gt));
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_gameObject = go;
				if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
				copy.hideFlags = c.hideFlags;
				go.m_components.Add(copy);
				Object.s_live.Add(copy);
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (Transform child in st.m_children)
			{
				if (child.gameObject.m_destroyed) continue;
				GameObject cc = CopyHierarchy(child.gameObject, map, pairs);
				cc.transform.m_parent = gt;
				gt.m_children.Add(cc.transform);
			}
			return go;
		}
	}
}
