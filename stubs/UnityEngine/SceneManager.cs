// Stand-in for the Unity engine (UnityEngine.SceneManagement): Scene, SceneManager, LoadSceneMode; scenes are builders that the host registers. Plain: only what src/ calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	// One loaded (or loading) instance of a scene.
	internal sealed class SceneData
	{
		internal int handle;
		internal string name;
		internal int buildIndex = -1;
		internal bool isLoaded;
		internal bool unloaded;
		internal readonly List<GameObject> roots = new List<GameObject>();
	}

	public struct Scene
	{
		readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		internal SceneData Data => SceneManager.DataFor(m_Handle);

		public string name => Data?.name;

		public int buildIndex => Data?.buildIndex ?? -1;

		public bool isLoaded => Data != null && Data.isLoaded;

		public bool IsValid() => Data != null && !Data.unloaded;

		public GameObject[] GetRootGameObjects()
		{
			var list = new List<GameObject>();
			GetRootGameObjects(list);
			return list.ToArray();
		}

		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			SceneData d = Data;
			// A scene that is not loaded gives an empty list in this stub, unlike Unity, which
			// throws an ArgumentException saying the scene is not loaded.
			if (d == null || !d.isLoaded) return;
			foreach (GameObject go in d.roots)
			{
				if (!go.m_destroyed) rootGameObjects.Add(go);
			}
		}

		public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
		public override int GetHashCode() => m_Handle;
	}

	public static class SceneManager
	{
		sealed class Registered
		{
			internal string name;
			internal Action build;
		}

		sealed class PendingLoad
		{
			internal SceneData scene;
			internal Registered reg;
			internal LoadSceneMode mode;
			internal AsyncOperation op;
			internal int requestFrame;
		}

		sealed class PendingUnload
		{
			internal SceneData scene;
			internal AsyncOperation op;
			internal int requestFrame;
		}

		static readonly List<Registered> s_registered = new List<Registered>();
		static readonly Dictionary<int, SceneData> s_byHandle = new Dictionary<int, SceneData>();
		// Scenes loaded or being loaded, in load order (not the DontDestroyOnLoad scene).
		static readonly List<SceneData> s_scenes = new List<SceneData>();
		static readonly List<PendingLoad> s_loads = new List<PendingLoad>();
		static readonly List<PendingLoad> s_syncLoads = new List<PendingLoad>();
		static readonly List<PendingUnload> s_unloads = new List<PendingUnload>();
		static int s_nextHandle;
		static SceneData s_active;
		static SceneData s_building;
		static SceneData s_ddol;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		static SceneManager() => ResetInternal();

		// ---- the host's part (not in Unity) ----

		// Registers a scene: build is called when the scene loads; GameObjects created during it belong to that scene.
		// Build indexes follow the order of registration; registering a name again replaces its builder.
		public static void RegisterScene(string name, Action build)
		{
			foreach (Registered r in s_registered)
			{
				if (r.name == name) { r.build = build; return; }
			}
			s_registered.Add(new Registered { name = name, build = build });
		}

		// ---- queries ----

		public static int sceneCount => s_scenes.Count;

		public static bool SetActiveScene(Scene scene)
		{
			SceneData d = scene.Data;
			if (d == null || !d.isLoaded || d == s_ddol)
			{
				Debug.LogError("SceneManager.SetActiveScene failed; scene '" + d?.name + "' is not loaded and therefore cannot be set active");
				return false;
			}
			s_active = d;
			return true;
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (SceneData d in s_scenes)
			{
				if (string.Equals(d.name, name, StringComparison.OrdinalIgnoreCase)) return new Scene(d.handle);
			}
			return default;
		}

		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			foreach (SceneData d in s_scenes)
			{
				if (d.buildIndex == buildIndex && d.buildIndex >= 0 && d.isLoaded) return new Scene(d.handle);
			}
			return default;
		}

		// ---- loading ----

		public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(Find(sceneName, -1), mode, false);

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(Find(null, sceneBuildIndex), mode, false);

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(Find(sceneName, -1), mode, true);

		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			SceneData d = scene.Data;
			if (d == null || d.unloaded || !s_scenes.Contains(d))
			{
				Debug.LogError("Scene to unload is invalid");
				return null;
			}
			if (s_scenes.Count <= 1)
			{
				Debug.LogError("Unloading the last loaded scene " + d.name + ", is not supported. Please use SceneManager.LoadScene()/EditorSceneManager.OpenScene() to switch to another scene.");
				return null;
			}
			foreach (PendingUnload u in s_unloads)
			{
				if (u.scene == d) return u.op;
			}
			var op = new AsyncOperation();
			s_unloads.Add(new PendingUnload { scene = d, op = op, requestFrame = Time.frameCount });
			return op;
		}

		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			SceneData d = scene.Data;
			if (go == null || d == null || !d.isLoaded)
			{
				Debug.LogError("MoveGameObjectToScene: the GameObject or the scene is invalid (the scene must be loaded).");
				return;
			}
			if (go.transform.parent != null)
			{
				Debug.LogError("Gameobject is not a root in a scene");
				return;
			}
			MoveToSceneInternal(go, d);
		}

		// ---- engine internals ----

		internal static SceneData DataFor(int handle) => handle != 0 && s_byHandle.TryGetValue(handle, out SceneData d) ? d : null;

		internal static SceneData DontDestroyOnLoadScene => s_ddol;

		// The scene that a new GameObject goes to: the scene being built, else the active scene.
		internal static SceneData SceneForNewObjects() => s_assetDepth > 0 ? null : s_building ?? s_active;

		static int s_assetDepth;

		// EngineLoop.CreatePrefab: GameObjects created until EndAsset live in no scene.
		internal static GameObject BeginAsset(string name)
		{
			s_assetDepth++;
			return new GameObject(name);
		}

		internal static void EndAsset() => s_assetDepth--;

		internal static void MoveToSceneInternal(GameObject go, SceneData target)
		{
			if (go.m_scene == target) return;
			go.m_scene?.roots.Remove(go);
			SetSceneRecursive(go, target);
			target?.roots.Add(go);
			Lifecycle.Refresh(go);
		}

		internal static void SetSceneRecursive(GameObject go, SceneData scene)
		{
			go.m_scene = scene;
			foreach (Transform child in go.transform.m_children) SetSceneRecursive(child.gameObject, scene);
		}

		static SceneData NewScene(string name, int buildIndex, bool loaded)
		{
			var d = new SceneData { handle = ++s_nextHandle, name = name, buildIndex = buildIndex, isLoaded = loaded };
			s_byHandle[d.handle] = d;
			return d;
		}

		static Registered Find(string name, int index)
		{
			if (name == null)
			{
				if (index >= 0 && index < s_registered.Count) return s_registered[index];
				Debug.LogError("Cannot load scene: Invalid scene index (" + index + "). Use SceneManager.sceneCountInBuildSettings to ensure the scene index is valid.");
				return null;
			}
			foreach (Registered r in s_registered)
			{
				if (string.Equals(r.name, name, StringComparison.OrdinalIgnoreCase)) return r;
			}
			Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
			return null;
		}

		static AsyncOperation Request(Registered reg, LoadSceneMode mode, bool async)
		{
			if (reg == null) return null;
			SceneData d = NewScene(reg.name, s_registered.IndexOf(reg), false);
			s_scenes.Add(d);
			var op = new AsyncOperation();
			var load = new PendingLoad { scene = d, reg = reg, mode = mode, op = op, requestFrame = Time.frameCount };
			(async ? s_loads : s_syncLoads).Add(load);
			return async ? op : null;
		}

		// Called by the frame driver at the start of each frame: finishes loads and unloads requested on earlier frames.
		internal static void ProcessPending()
		{
			int frame = Time.frameCount;
			foreach (PendingLoad l in s_syncLoads.ToArray())
			{
				if (l.requestFrame >= frame) continue;
				s_syncLoads.Remove(l);
				LoadNow(l);
			}
			while (s_loads.Count > 0)
			{
				PendingLoad l = s_loads[0];
				if (l.requestFrame >= frame) break;
				// Progress jumps straight to 0.9 on the first frame after the request, where Unity
				// raises it in steps as the scene loads. With allowSceneActivation off, the load
				// stays at 0.9 in both.
				if (l.op.m_progress < 0.9f) l.op.m_progress = 0.9f;
				if (!l.op.allowSceneActivation) break;
				s_loads.RemoveAt(0);
				LoadNow(l);
			}
			foreach (PendingUnload u in s_unloads.ToArray())
			{
				if (u.requestFrame >= frame) continue;
				s_unloads.Remove(u);
				UnloadNow(u.scene);
				u.op.Complete();
			}
		}

		static void LoadNow(PendingLoad l)
		{
			SceneData d = l.scene;
			if (l.mode == LoadSceneMode.Single)
			{
				foreach (SceneData other in s_scenes.ToArray())
				{
					if (other != d && !IsLoading(other)) UnloadNow(other);
				}
				Time.OnLevelLoaded();
			}
			SceneData previousBuilding = s_building;
			s_building = d;
			try { l.reg.build?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { s_building = previousBuilding; }
			d.isLoaded = true;
			foreach (GameObject root in d.roots.ToArray())
			{
				CallAfterDeserialize(root);
			}
			if (l.mode == LoadSceneMode.Single || s_active == null || !s_active.isLoaded) s_active = d;
			foreach (GameObject root in d.roots.ToArray()) Lifecycle.Refresh(root);
			l.op.Complete();
			try { sceneLoaded?.Invoke(new Scene(d.handle), l.mode); }
			catch (Exception e) { Debug.LogException(e); }
		}

		static bool IsLoading(SceneData d)
		{
			foreach (PendingLoad l in s_loads)
			{
				if (l.scene == d) return true;
			}
			foreach (PendingLoad l in s_syncLoads)
			{
				if (l.scene == d) return true;
			}
			return false;
		}

		static void CallAfterDeserialize(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				if (c is ISerializationCallbackReceiver r) Serializer.Call(r.OnAfterDeserialize);
			}
			foreach (Transform child in go.transform.m_children.ToArray()) CallAfterDeserialize(child.gameObject);
		}

		static void UnloadNow(SceneData d)
		{
			if (d.unloaded) return;
			foreach (GameObject root in d.roots.ToArray()) Lifecycle.DestroyNow(root);
			d.roots.Clear();
			d.isLoaded = false;
			d.unloaded = true;
			s_scenes.Remove(d);
			if (s_active == d)
			{
				s_active = null;
				foreach (SceneData other in s_scenes)
				{
					if (other.isLoaded) { s_active = other; break; }
				}
			}
		}

		// For EngineLoop.Reset: destroys every object, forgets scenes and registrations, starts again with one empty scene.
		internal static void ResetInternal()
		{
			foreach (SceneData d in s_scenes.ToArray()) UnloadNow(d);
			if (s_ddol != null) UnloadNow(s_ddol);
			s_registered.Clear();
			s_byHandle.Clear();
			s_scenes.Clear();
			s_loads.Clear();
			s_unloads.Clear();
			s_syncLoads.Clear();
			s_building = null;
			s_assetDepth = 0;
			s_ddol = NewScene("DontDestroyOnLoad", -1, true);
			s_active = NewScene("Untitled", -1, true);
			s_scenes.Add(s_active);
			sceneLoaded = null;
		}
	}
}
