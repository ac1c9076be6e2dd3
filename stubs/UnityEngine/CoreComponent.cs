// Stand-in for the Unity engine (UnityEngine): Component, Behaviour, MonoBehaviour (coroutines, Invoke), ScriptableObject. Plain: only what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken;

		public GameObject gameObject => m_gameObject;

		public Transform transform => m_gameObject?.transform;

		internal override string GetNameInternal() => m_gameObject != null ? m_gameObject.name : base.GetNameInternal();
		internal override void SetNameInternal(string value)
		{
			if (m_gameObject != null) m_gameObject.name = value;
			else base.SetNameInternal(value);
		}

		public string tag
		{
			get => m_gameObject.tag;
			set => m_gameObject.tag = value;
		}

		public T GetComponent<T>() => m_gameObject.GetComponent<T>();

		public void GetComponents<T>(List<T> results) => m_gameObject.GetComponents(results);

		public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();

		public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();

		// This object or its nearest parent that holds a T, active ones only.
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.m_parent)
			{
				T found = t.gameObject.activeInHierarchy ? t.gameObject.GetComponent<T>() : default;
				if (found != null) return found;
			}
			return default;
		}

		public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName);

		public void SendMessage(string methodName, object value) => m_gameObject.SendMessage(methodName, value);

		public void SendMessage(string methodName, SendMessageOptions options) => m_gameObject.SendMessage(methodName, options);
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		// True between the OnEnable and OnDisable messages (the behaviour is active and enabled in a loaded scene).
		internal bool m_enabledState;

		public bool enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_gameObject != null && !m_destroyed) Lifecycle.RefreshComponent(this);
			}
		}

		public bool isActiveAndEnabled => m_enabledState;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;
		internal bool m_startQueued;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			if (m_gameObject == null || !m_gameObject.activeInHierarchy || m_destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine);
		}

		public void StopAllCoroutines() => Coroutines.StopAll(this);

		public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time);

		public void CancelInvoke() => Invokes.CancelAll(this);

		public static void print(object message) => Debug.Log(message);
	}

	public class ScriptableObject : Object
	{
		internal bool m_enabledState;

		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("Instance of " + type + " couldn't be created.");
				return null;
			}
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			s_live.Add(so);
			Serializer.InitFields(so);
			Lifecycle.AwakeScriptableObject(so);
			return so;
		}
	}
}
