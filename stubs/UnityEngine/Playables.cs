// Stand-in for the Unity engine (UnityEngine.Playables): Playable, ScriptPlayable, PlayableBehaviour, PlayableAsset, PlayableDirector and kin. Plain: only what src/ calls; graphs are built but never evaluated.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Playables
{
	public struct PlayableGraph
	{
	}

	public struct FrameData
	{
		public float effectiveWeight { get; set; }
	}

	public struct PlayableBinding
	{
		public string streamName { get; set; }
		public Object sourceObject { get; set; }
	}

	public struct Playable
	{
		// What a playable holds: its local time and length (a script playable lasts until stopped).
		internal sealed class Node
		{
			public double time;
			public double duration = double.PositiveInfinity;
		}

		internal Node node;

		public double GetTime() { return node != null ? node.time : 0d; }
		public double GetDuration() { return node != null ? node.duration : 0d; }
	}

	public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
	{
		private Playable.Node node;
		private T behaviour;

		public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
		{
			return new ScriptPlayable<T> { node = new Playable.Node(), behaviour = new T() };
		}

		public T GetBehaviour() { return behaviour; }

		public static implicit operator Playable(ScriptPlayable<T> playable)
		{
			return new Playable { node = playable.node };
		}
	}

	public abstract class PlayableBehaviour
	{
		public virtual void OnGraphStop(Playable playable) { }
		public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
		public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
		public virtual void PrepareFrame(Playable playable, FrameData info) { }
		public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
	}

	public abstract class PlayableAsset : ScriptableObject
	{
		public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

		public virtual IEnumerable<PlayableBinding> outputs { get { return new PlayableBinding[0]; } }
	}

	public class PlayableDirector : Behaviour
	{
		private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();

		public PlayableAsset playableAsset { get; set; }

		// No graph is evaluated, so there is nothing to rebuild.
		public void RebuildGraph() { }

		public Object GetGenericBinding(Object key)
		{
			Object value;
			return key != null && bindings.TryGetValue(key, out value) ? value : null;
		}

		public void SetGenericBinding(Object key, Object value)
		{
			if (key != null) bindings[key] = value;
		}
	}
}
