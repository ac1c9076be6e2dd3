// Stand-in for the Unity engine (UnityEngine): coroutines and yield instructions (WaitForSeconds, WaitForFixedUpdate, WaitForEndOfFrame, AsyncOperation), Invoke. Plain: only what src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		internal float m_progress;
		bool m_allowSceneActivation = true;

		public bool isDone => m_isDone;
		public float progress => m_progress;
		/// <summary>
		/// Only stored: nothing in this class acts on it, whereas in Unity false holds a scene load
		/// at progress 0.9 with isDone false.
		/// </summary>
		public bool allowSceneActivation
		{
			get => m_allowSceneActivation;
			set => m_allowSceneActivation = value;
		}

		internal void Complete()
		{
			m_progress = 1f;
			m_isDone = true;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal object m_wait;
		internal int m_waitFrame;
		internal long m_waitPhase;
		internal float m_waitUntil;
		internal bool m_finished;

		internal Coroutine() { }
	}

	internal enum FramePhase { Update, Fixed, EndOfFrame }

	// Runs coroutines: each is stepped where its current yield says (after Update, after FixedUpdate, at the end of the frame).
	internal static class Coroutines
	{
		static readonly List<Coroutine> s_running = new List<Coroutine>();
		// Counts phases, so a yield made during a phase never resumes in that same phase.
		internal static long s_phase;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { m_owner = owner };
			co.m_stack.Push(routine);
			s_running.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_running)
			{
				if (co.m_owner == (object)owner) co.m_finished = true;
			}
			s_running.RemoveAll(c => c.m_owner == (object)owner);
		}

		// Runs the coroutine until its next yield or its end.
		static void Advance(Coroutine co)
		{
			IEnumerator fresh = null;
			while (!co.m_finished)
			{
				if (co.m_stack.Count == 0) { co.m_finished = true; break; }
				IEnumerator top = co.m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					co.m_finished = true;
					break;
				}
				if (co.m_finished) break;
				if (!moved)
				{
					co.m_stack.Pop();
					// A yielded enumerator that ends at its first step (a wait already over) resumes its caller on the next frame.
					if (top == fresh && co.m_stack.Count > 0) { co.m_wait = null; co.m_waitFrame = Time.frameCount; co.m_waitPhase = s_phase; return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { co.m_stack.Push(nested); fresh = nested; continue; }
				co.m_wait = y;
				co.m_waitFrame = Time.frameCount;
				co.m_waitPhase = s_phase;
				if (y is WaitForSeconds w) co.m_waitUntil = Time.time + w.m_Seconds;
				return;
			}
			s_running.Remove(co);
		}

		static bool Ready(Coroutine co, FramePhase phase)
		{
			object w = co.m_wait;
			switch (w)
			{
				case WaitForFixedUpdate _:
					return phase == FramePhase.Fixed && s_phase > co.m_waitPhase;
				case WaitForEndOfFrame _:
					return phase == FramePhase.EndOfFrame && s_phase > co.m_waitPhase;
				case WaitForSeconds _:
					return phase == FramePhase.Update && Time.frameCount > co.m_waitFrame && Time.time >= co.m_waitUntil;
				case Coroutine other:
					return phase == FramePhase.Update && other.m_finished;
				case AsyncOperation op:
					return phase == FramePhase.Update && op.isDone;
				default:
					return phase == FramePhase.Update && Time.frameCount > co.m_waitFrame;
			}
		}

		internal static void Run(FramePhase phase)
		{
			s_phase++;
			foreach (Coroutine co in s_running.ToArray())
			{
				if (co.m_finished) continue;
				MonoBehaviour owner = co.m_owner;
				if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
				{
					co.m_finished = true;
					s_running.Remove(co);
					continue;
				}
				if (Ready(co, phase)) Advance(co);
			}
		}

		internal static void Clear()
		{
			foreach (Coroutine co in s_running) co.m_finished = true;
			s_running.Clear();
		}
	}

	// MonoBehaviour.Invoke: calls a method by name after a delay in scaled time.
	internal static class Invokes
	{
		sealed class Pending
		{
			internal MonoBehaviour target;
			internal string method;
			internal float time;
		}

		static readonly List<Pending> s_pending = new List<Pending>();

		internal static void Add(MonoBehaviour target, string method, float delay)
		{
			s_pending.Add(new Pending { target = target, method = method, time = Time.time + Math.Max(0f, delay) });
		}

		internal static void CancelAll(MonoBehaviour target) => s_pending.RemoveAll(p => p.target == (object)target);

		internal static void Run()
		{
			float now = Time.time;
			foreach (Pending p in s_pending.ToArray())
			{
				if (p.time > now || !s_pending.Contains(p)) continue;
				s_pending.Remove(p);
				if (p.target.m_destroyed) continue;
				Messages.Candidate m = Messages.Find(p.target.GetType(), p.method, null, false);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + p.target.GetType().Name + "." + p.method + " couldn't be called.");
					continue;
				}
				Messages.Invoke(p.target, m.method, null);
			}
		}

		internal static void Clear() => s_pending.Clear();
	}
}
