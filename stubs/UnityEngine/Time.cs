// Stand-in for the Unity engine (UnityEngine): Time, advanced by EngineLoop.RunFrame (simulated frames, so realtime follows the frames too). Plain: only what src/ reads.
namespace UnityEngine
{
	public static class Time
	{
		static double s_time, s_unscaledTime, s_fixedTime, s_levelLoadTime;
		static float s_deltaTime, s_unscaledDeltaTime;
		static float s_timeScale = 1f;
		static float s_fixedDeltaTime = 0.02f;
		static int s_frameCount;
		// True while FixedUpdate and the coroutines waiting for it run: time and deltaTime report the fixed step then, as in Unity.
		internal static bool s_inFixedStep;

		public static float time => s_inFixedStep ? (float)s_fixedTime : (float)s_time;

		public static float deltaTime => s_inFixedStep ? s_fixedDeltaTime : s_deltaTime;

		public static float unscaledTime => (float)s_unscaledTime;

		public static float unscaledDeltaTime => s_unscaledDeltaTime;

		public static float fixedTime => (float)s_fixedTime;

		public static float fixedDeltaTime
		{
			get => s_fixedDeltaTime;
			set => s_fixedDeltaTime = value < 0.0001f ? 0.0001f : value;
		}

		public static float timeScale
		{
			get => s_timeScale;
			set => s_timeScale = value < 0f ? 0f : value;
		}

		public static float timeSinceLevelLoad => (float)(s_time - s_levelLoadTime);

		public static int frameCount => s_frameCount;

		public static float realtimeSinceStartup => (float)s_unscaledTime;

		internal static void BeginFrame(float dt)
		{
			if (dt < 0f) dt = 0f;
			s_frameCount++;
			s_unscaledDeltaTime = dt;
			s_unscaledTime += dt;
			s_deltaTime = dt * s_timeScale;
			s_time += s_deltaTime;
		}

		// The fixed steps due this frame: each runs while fixedTime (its start) is not past time.
		internal static bool NextFixedStep(ref double next)
		{
			if (s_timeScale <= 0f || next > s_time) return false;
			s_fixedTime = next;
			next += s_fixedDeltaTime;
			return true;
		}

		internal static void OnLevelLoaded() => s_levelLoadTime = s_time;

		internal static void Reset()
		{
			s_time = s_unscaledTime = s_fixedTime = s_levelLoadTime = 0.0;
			s_deltaTime = s_unscaledDeltaTime = 0f;
			s_timeScale = 1f;
			s_fixedDeltaTime = 0.02f;
			s_frameCount = 0;
			s_inFixedStep = false;
		}
	}
}
