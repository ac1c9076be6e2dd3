// Stand-in for Unity's Timeline package (UnityEngine.Timeline): TrackAsset, AnimationTrack and the track attributes. Plain: only what src/ calls.
using System;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TrackBindingTypeAttribute : Attribute
	{
		public readonly Type type;
		public TrackBindingTypeAttribute(Type type) { this.type = type; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class TrackClipTypeAttribute : Attribute
	{
		public readonly Type inspectedType;
		public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
	}

	public abstract class TrackAsset : PlayableAsset
	{
		// A track's own playable is empty; its clips make the real ones.
		public override Playable CreatePlayable(PlayableGraph graph, GameObject go) { return default; }
	}

	public class AnimationTrack : TrackAsset
	{
	}
}
