// Stand-in for the Unity engine (UnityEngine): the frame driver, the host's part that Unity itself lacks (RunFrame, RunFrames, Reset). Plain.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static double s_nextFixedTime;

		// One frame: time advances by dt; pending scene loads finish; Starts; then the player loop's phases: FixedUpdate for each fixed step due (and the
		// coroutines waiting for it); Update; coroutines and Invokes; LateUpdate; end-of-frame coroutines; pending Destroys.
		public static void RunFrame(float dt = 1f / 60f)
		{
			Time.BeginFrame(dt);
			SceneManager.ProcessPending();
			Lifecycle.RunStarts();
			// The engine's phases run where the player loop (which scripts may replace) puts them.
			Experimental.LowLevel.PlayerLoop.Run(RunPhase);
			Coroutines.Run(FramePhase.EndOfFrame);
			Lifecycle.RunPendingDestroys();
		}

		static void RunPhase(System.Type phase)
		{
			if (phase == typeof(Experimental.PlayerLoop.FixedUpdate))
			{
				while (Time.NextFixedStep(ref s_nextFixedTime))
				{
					Time.s_inFixedStep = true;
					try
					{
						Lifecycle.RunUpdate("FixedUpdate");
						Coroutines.Run(FramePhase.Fixed);
					}
					finally { Time.s_inFixedStep = false; }
				}
			}
			else if (phase == typeof(Experimental.PlayerLoop.Update))
			{
				Lifecycle.RunUpdate("Update");
				Coroutines.Run(FramePhase.Update);
				Invokes.Run();
			}
			else if (phase == typeof(Experimental.PlayerLoop.PreLateUpdate))
			{
				Lifecycle.RunUpdate("LateUpdate");
			}
		}

		public static void RunFrames(int n, float dt = 1f / 60f)
		{
			for (int i = 0; i < n; i++) RunFrame(dt);
		}

		// For tests: destroys every object, forgets scenes, coroutines, Invokes, PlayerPrefs and registered resources; time back to zero.
		public static void Reset()
		{
			Coroutines.Clear();
			Invokes.Clear();
			SceneManager.ResetInternal();
			foreach (Object o in Object.s_live.ToArray())
			{
				if (!o.m_destroyed) Lifecycle.DestroyNow(o);
			}
			Object.s_live.Clear();
			Lifecycle.Clear();
			Coroutines.Clear();
			Invokes.Clear();
			Time.Reset();
			s_nextFixedTime = 0.0;
			PlayerPrefs.DeleteAll();
			Resources.Clear();
			Application.ResetInternal();
			Experimental.LowLevel.PlayerLoop.SetPlayerLoop(Experimental.LowLevel.PlayerLoop.GetDefaultPlayerLoop());
		}

		// Makes an asset GameObject (a prefab): it lives in no scene and gets no messages; build (if given) adds its
		// children and components, and GameObjects created during build are part of the asset too. Instantiate copies it into the scene.
		public static GameObject CreatePrefab(string name, System.Action<GameObject> build = null)
		{
			GameObject root = SceneManager.BeginAsset(name);
			try { build?.Invoke(root); }
			finally { SceneManager.EndAsset(); }
			return root;
		}
	}
}
