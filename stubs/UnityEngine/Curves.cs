// Stand-in for the Unity engine (UnityEngine): AnimationCurve (Hermite evaluation between keys), Keyframe, WrapMode, Gradient and its keys. Plain: only what src/ calls.
using System;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8,
	}

	public enum WeightedMode
	{
		None = 0,
	}

	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
		public float inWeight { get; set; }
		public float outWeight { get; set; }
		public WeightedMode weightedMode { get; set; }

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			inTangent = 0f;
			outTangent = 0f;
			inWeight = 0f;
			outWeight = 0f;
			weightedMode = WeightedMode.None;
		}
	}

	/// A curve through keys, evaluated with cubic Hermite segments (weights are not applied).
	public class AnimationCurve
	{
		Keyframe[] m_Keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public AnimationCurve() : this(new Keyframe[0]) { }

		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

		/// A copy of the keys, ordered by time; setting sorts them.
		public Keyframe[] keys
		{
			get => (Keyframe[])m_Keys.Clone();
			set
			{
				m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length => m_Keys.Length;

		public Keyframe this[int index] => m_Keys[index];

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, value));
			return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
		}

		public float Evaluate(float time)
		{
			int n = m_Keys.Length;
			if (n == 0) return 0f;
			if (n == 1) return m_Keys[0].value;

			float start = m_Keys[0].time;
			float end = m_Keys[n - 1].time;
			float duration = end - start;
			if (time < start) time = Wrap(time, start, duration, preWrapMode);
			else if (time > end) time = Wrap(time, start, duration, postWrapMode);

			if (time <= start) return m_Keys[0].value;
			if (time >= end) return m_Keys[n - 1].value;

			int i = 0;
			while (i < n - 2 && time > m_Keys[i + 1].time) i++;
			return Segment(m_Keys[i], m_Keys[i + 1], time);
		}

		static float Wrap(float time, float start, float duration, WrapMode mode)
		{
			if (duration <= 0f) return start;
			float t = time - start;
			switch (mode)
			{
				case WrapMode.Loop:
					return start + (t - (float)Math.Floor(t / duration) * duration);
				case WrapMode.PingPong:
				{
					float twice = duration * 2f;
					float r = t - (float)Math.Floor(t / twice) * twice;
					return start + (duration - Math.Abs(r - duration));
				}
				default:
					return Mathf.Clamp(time, start, start + duration);
			}
		}

		static float Segment(Keyframe k0, Keyframe k1, float time)
		{
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			// An infinite tangent makes a step: the segment keeps the first key's value.
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (time - k0.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			float h00 = 2f * s3 - 3f * s2 + 1f;
			float h10 = s3 - 2f * s2 + s;
			float h01 = -2f * s3 + 3f * s2;
			float h11 = s3 - s2;
			return h00 * k0.value + h10 * k0.outTangent * dt + h01 * k1.value + h11 * k1.inTangent * dt;
		}
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	/// Colour over [0, 1], blended linearly between colour keys and, separately, between alpha keys.
	public class Gradient
	{
		GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			m_ColorKeys = (GradientColorKey[])colorKeys.Clone();
			m_AlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
			Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
			Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
		}

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				if (time <= m_ColorKeys[0].time) c = m_ColorKeys[0].color;
				else if (time >= m_ColorKeys[n - 1].time) c = m_ColorKeys[n - 1].color;
				else
				{
					int i = 0;
					while (time > m_ColorKeys[i + 1].time) i++;
					GradientColorKey k0 = m_ColorKeys[i], k1 = m_ColorKeys[i + 1];
					float span = k1.time - k0.time;
					c = span > 0f ? Color.Lerp(k0.color, k1.color, (time - k0.time) / span) : k1.color;
				}
			}

			float a = 1f;
			int m = m_AlphaKeys.Length;
			if (m > 0)
			{
				if (time <= m_AlphaKeys[0].time) a = m_AlphaKeys[0].alpha;
				else if (time >= m_AlphaKeys[m - 1].time) a = m_AlphaKeys[m - 1].alpha;
				else
				{
					int i = 0;
					while (time > m_AlphaKeys[i + 1].time) i++;
					GradientAlphaKey k0 = m_AlphaKeys[i], k1 = m_AlphaKeys[i + 1];
					float span = k1.time - k0.time;
					a = span > 0f ? Mathf.Lerp(k0.alpha, k1.alpha, (time - k0.time) / span) : k1.alpha;
				}
			}
			c.a = a;
			return c;
		}
	}
}
