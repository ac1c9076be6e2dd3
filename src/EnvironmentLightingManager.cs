/*
 * Blends scene lighting toward the settings of the highest-priority registered volume.
 * SetNewEnvironmentLighting only queues settings in static fields, and Update starts one
 * UpdateEnvironmentLighting coroutine at a time, shifting current into previous and the queued
 * settings into current. That coroutine runs the fog-ramp, skybox, sun, post-process and ambient
 * setup steps. It eases every part that reported a change over the fade time, then snaps each one
 * to its end value. When realtime probes are allowed, a reflection probe recaptures the skybox
 * into a custom reflection cubemap whenever a blend flags it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

public class EnvironmentLightingManager : MonoBehaviour
{
	public struct DirectionalLightSettings
	{
		public Color color;
		public float intensity;
		public Quaternion rotation;

		/// <summary>
		/// Copies the light's colour, intensity and rotation by value, as a snapshot.
		/// </summary>
		public DirectionalLightSettings(Light light)
		{
			color = light.color;
			intensity = light.intensity;
			rotation = light.transform.rotation;
		}

		public DirectionalLightSettings(Color inColor, float inIntensity, Quaternion inRotation)
		{
			color = inColor;
			intensity = inIntensity;
			rotation = inRotation;
		}

		public void Apply(Light light)
		{
			light.color = color;
			light.intensity = intensity;
			light.transform.rotation = rotation;
		}

		/// <summary>
		/// Unity's Color.Lerp, Mathf.Lerp and Quaternion.Slerp clamp a to 0..1.
		/// </summary>
		public static DirectionalLightSettings Lerp(DirectionalLightSettings x, DirectionalLightSettings y, float a)
		{
			return new DirectionalLightSettings(
				Color.Lerp(x.color, y.color, a),
				Mathf.Lerp(x.intensity, y.intensity, a),
				Quaternion.Slerp(x.rotation, y.rotation, a));
		}
	}

	[Serializable]
	public struct EnvironmentLightingSettings
	{
		public float priority;
		public Light mainLight;
		public Material skybox;
		public float ambientIntensity;
		public Texture2D fogRamp;
		public PostProcessVolume post;
		public float transitionTime;

		public SphericalHarmonicsL2 ambientProbe;

		/// <summary>
		/// Only four fields are compared, so settings that differ only in priority, post,
		/// transitionTime or ambientProbe count as equal.
		/// </summary>
		public bool IsEqual(object obj)
		{
			if(!(obj is EnvironmentLightingSettings)) {
				return false;
			}

			EnvironmentLightingSettings other = (EnvironmentLightingSettings)obj;
			if(other.mainLight != mainLight ||
				other.skybox != skybox ||
				other.ambientIntensity != ambientIntensity ||
				other.fogRamp != fogRamp) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Settings that carry only post-processing or ambient values are rejected.
		/// </summary>
		public bool IsValid()
		{
			if(mainLight == null && skybox == null && fogRamp == null) {
				return false;
			}

			return true;
		}
	}

	//Singleton Pattern
	#region Singleton Structure
	static EnvironmentLightingManager _instance = null;
	/// <summary>
	/// Returns null while quitting. Otherwise it finds a scene instance or builds a hidden, unsaved
	/// one, whose Awake runs inside AddComponent.
	/// </summary>
	public static EnvironmentLightingManager instance {
		get {
			if(isQuitting) {
				return null;
			}

			//If there's no instance, re-create or remake it
			if(_instance == null) {
				_instance = FindObjectOfType<EnvironmentLightingManager>();

				//If we still can't find it in the scene, recreate it
				if(_instance == null) {
					GameObject go = new GameObject();
					go.name = "SingletonEnvironmentLightingManager";

					//Move it to the bottom of the scene with a profile hideflag
					go.transform.position = new Vector3(0, -10000, 0);
					go.hideFlags = HideFlags.DontSave;

					//Add our component
					_instance = go.AddComponent<EnvironmentLightingManager>();
				}
			}

			return _instance;
		}
	}
	#endregion Singleton Structure

	/// <summary>
	/// Volumes stay sorted ascending, so the last one wins, and -1 takes the fade time from
	/// transitionTime. The same volume can be added twice.
	/// </summary>
	public static void Register(EnvironmentLightingVolume volume)
	{
		_volumes.Add(volume);
		SortByPriority(_volumes);

		//Force apply to the scene
		EnvironmentLightingVolume volumePriority = _volumes[_volumes.Count - 1];
		SetNewEnvironmentLighting(volumePriority.settings, -1);
	}

	public static void Unregister(EnvironmentLightingVolume volume)
	{
		// Removes one occurrence. With none left, only the sun and the fog ramp are cleared.
		_volumes.Remove(volume);
		if(_volumes.Count > 0) {
			//Force apply to the scene
			EnvironmentLightingVolume volumePriority = _volumes[_volumes.Count - 1];
			SetNewEnvironmentLighting(volumePriority.settings, -1);
		} else {
			//Clear the scene
			RenderSettings.sun = null;
			SetFogTexture(null);
		}
	}

	/// <summary>
	/// Stable insertion sort: among equal priorities the later-registered volume stays last and
	/// wins. Example: 1, 3, 2 becomes 1, 2, 3.
	/// </summary>
	private static void SortByPriority(List<EnvironmentLightingVolume> volumes)
	{
		for(int i = 1; i < volumes.Count; i++) {
			var x = volumes[i];
			int j = i - 1;
			for(; j >= 0 && volumes[j].priority > x.priority; j--) {
				volumes[j + 1] = volumes[j];
			}
			volumes[j + 1] = x;
		}
	}

	/// <summary>
	/// The previous settings are blended from, the current settings are the running target, and the
	/// next settings are queued for Update.
	/// </summary>
	private static EnvironmentLightingSettings _prevSettings;
	private static EnvironmentLightingSettings _currentSettings;
	public EnvironmentLightingSettings _debug_currentSettings;
	private static EnvironmentLightingSettings _nextSettings;
	private static List<EnvironmentLightingVolume> _volumes = new List<EnvironmentLightingVolume>();

	public static int fogRampID = Shader.PropertyToID("_FogRamp");
	public static int useFogRampID = Shader.PropertyToID("_UseFogRamp");

	public static void SetFogTexture(Texture ramp)
	{
		Shader.SetGlobalTexture(fogRampID, ramp);
		Shader.SetGlobalFloat(useFogRampID, ramp != null ? 1f : 0f);
	}

	public void Init()
	{
	}

	void Awake()
	{
		// Only the getter sets _instance, so a copy is destroyed only if the getter already holds
		// another manager.
		if(_instance != null) {
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
		SetupReflectionProbe();
	}

	ReflectionProbe _reflectionProbe;
	Cubemap _cubeMap;
	bool _updateReflectionProbe;
	bool expensiveOperationSet;
	void SetupReflectionProbe()
	{
		if(_reflectionProbe != null) {
			return;
		}

		if(!QualitySettings.realtimeReflectionProbes) {
			return;
		}

		_reflectionProbe = gameObject.AddComponent<ReflectionProbe>();
		_reflectionProbe.enabled = false;
		_reflectionProbe.resolution = 64;
		// Zero size and cullingMask 0 capture only the skybox clear into a 64-pixel HDR cubemap.
		_reflectionProbe.size = Vector3.zero;
		_reflectionProbe.cullingMask = 0;
		_reflectionProbe.farClipPlane = 1f;
		_reflectionProbe.importance = 0;
		_reflectionProbe.shadowDistance = 0f;
		_reflectionProbe.hdr = true;
		_reflectionProbe.clearFlags = ReflectionProbeClearFlags.Skybox;
		_reflectionProbe.mode = ReflectionProbeMode.Realtime;
		_reflectionProbe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;
		_reflectionProbe.timeSlicingMode = ReflectionProbeTimeSlicingMode.IndividualFaces;

		_cubeMap = new Cubemap(_reflectionProbe.resolution, _reflectionProbe.hdr ? TextureFormat.RGBAHalf : TextureFormat.RGBA32, true);

		_updateReflectionProbe = true;

		StartCoroutine(UpdateReflectionProbe());
	}

	/// <summary>
	/// At most one render runs at a time. A finished render is copied into _cubeMap and installed,
	/// then five frames must pass (done at 100, next at 105 or later). Requests made during a
	/// render or cooldown merge into one, because the flag clears only when a render starts.
	/// </summary>
	IEnumerator UpdateReflectionProbe()
	{
		int nextFrameUpdate = 0;
		while(true) {
			//Waiting for the probe to be done
			if(_probeID > -1 && _reflectionProbe.IsFinishedRendering(_probeID)) {
				Graphics.CopyTexture(_reflectionProbe.texture, _cubeMap);
				RenderSettings.customReflection = _cubeMap;
				RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom;

				//Clear out and cooldown
				_probeID = -1;
				nextFrameUpdate = Time.frameCount + 5;
				yield return null;
				continue;
			}

			//We aren't rendering, need to update
			if(_probeID == -1 && _updateReflectionProbe && Time.frameCount >= nextFrameUpdate) {
				_reflectionProbe.enabled = true;
				_probeID = _reflectionProbe.RenderProbe();
				_updateReflectionProbe = false;
			}

			yield return null;
		}
	}

	public static void SetNewEnvironmentLighting(EnvironmentLightingSettings settings, float fadeTime = -1)
	{
		if(!settings.IsValid()) {
			return;
		}

		// Compared with the running target, not the queued one, and a match cancels any queued
		// change.
		if(settings.IsEqual(_currentSettings)) {
			_nextFadeTime = -1;
			return;
		}

		// Reading instance may create the manager; while quitting it is null and the request is
		// dropped.
		if(instance != null) {
			instance.Internal_EnvironmentLightingSettings(settings, fadeTime);
		}
	}

	void Internal_EnvironmentLightingSettings(EnvironmentLightingSettings settings, float fadeTime)
	{
		// An explicit positive fadeTime wins, and moving to lower priority uses the current
		// transitionTime. Example: current priority 5 with 2 s and new priority 1 with 0.5 s gives
		// 2 s.
		if(fadeTime > 0) {
			_nextFadeTime = fadeTime;
		} else if(_currentSettings.priority > settings.priority) {
			_nextFadeTime = _currentSettings.transitionTime;
		} else {
			_nextFadeTime = settings.transitionTime;
		}
		_nextSettings = settings;
	}

	/// <summary>
	/// -1 means idle: _fadeTime is set while a blend runs, and _nextFadeTime is set while a change
	/// is queued.
	/// </summary>
	private static float _fadeTime = -1;
	private static float _nextFadeTime = -1;

	private RenderTexture _rampRT;
	private Texture _lastFogRamp;
	private Texture2D _newFogRamp;
	private Material _rampBlendMat;
	bool SetupFogRampBlend()
	{
		//If we're transitioning to nothing, transition to our last value
		//Doing this allows us to specify a nice ramp-related transition speed
		if(_currentSettings.fogRamp == null) {
			// Carried forward so it becomes the from-ramp of a later transition.
			_currentSettings.fogRamp = _prevSettings.fogRamp;
			return false;
		}

		_newFogRamp = _currentSettings.fogRamp;
		_lastFogRamp = Shader.GetGlobalTexture(fogRampID);

		// Nothing is bound yet, so the new ramp is applied without blending.
		if(_lastFogRamp == null) {
			SetFogTexture(_newFogRamp);
			return false;
		}

		if(_newFogRamp == _lastFogRamp) {
			return false;
		}

		// A one-pixel-high temporary target at the new ramp's width, reused and reallocated only
		// when the width changes.
		if(_rampRT != null && _newFogRamp.width != _rampRT.width) {
			RenderTexture.ReleaseTemporary(_rampRT);
			_rampRT = null;
		}

		if(_rampRT == null) {
			_rampRT = RenderTexture.GetTemporary(new RenderTextureDescriptor(_newFogRamp.width, 1, RenderTextureFormat.DefaultHDR, 0) {
				useMipMap = false,
				sRGB = true
			});
		}

		// Binding a copy of the old ramp keeps the shader on it until the coroutine blits the new
		// ramp through _rampBlendMat.
		Graphics.Blit(_lastFogRamp, _rampRT);
		SetFogTexture(_rampRT);

		if(_rampBlendMat == null) {
			_rampBlendMat = new Material(Shader.Find("Hidden/QUAVITO/FogRampBlend"));
		}

		_rampBlendMat.SetTexture("_LastTex", _lastFogRamp);

		return true;
	}

	private Material _startMaterial;
	private Material _endMaterial;
	private Material _blendMaterial;
	bool SetupSkyBlend()
	{
		// With nothing to blend from, a null target adopts the live skybox; otherwise the target
		// is applied at once.
		if(_prevSettings.skybox == null) {
			if(_currentSettings.skybox == null) {
				_currentSettings.skybox = RenderSettings.skybox;
			} else {
				RenderSettings.skybox = _currentSettings.skybox;
			}
			return false;
		}

		if(_currentSettings.skybox == null) {
			return false;
		}

		if(_prevSettings.skybox == _currentSettings.skybox) {
			return false;
		}

		if(_startMaterial == null) {
			_startMaterial = new Material(_prevSettings.skybox);
			_endMaterial = new Material(_currentSettings.skybox);
			_blendMaterial = new Material(_prevSettings.skybox);
			_blendMaterial.EnableKeyword("PS_BLEND_CUBE");
		} else {
			_startMaterial.CopyPropertiesFromMaterial(_prevSettings.skybox);
			_endMaterial.CopyPropertiesFromMaterial(_currentSettings.skybox);
		}

		Texture tex0 = _startMaterial.GetTexture("_Tex");
		Texture tex1 = _endMaterial.GetTexture("_Tex");

		// Both ends hold tex0 as _Tex and tex1 as _TexB. They differ by _TexBlend 0 and 1 plus the
		// skyboxes' other properties, which Material.Lerp moves with t.
		_startMaterial.EnableKeyword("PS_BLEND_CUBE");
		_startMaterial.SetTexture("_TexB", tex1);
		_startMaterial.SetFloat("_TexBlend", 0);

		_endMaterial.EnableKeyword("PS_BLEND_CUBE");
		_endMaterial.SetTexture("_TexB", tex1);
		_endMaterial.SetTexture("_Tex", tex0);
		_endMaterial.SetFloat("_TexBlend", 1);

		_blendMaterial.CopyPropertiesFromMaterial(_startMaterial);

		RenderSettings.skybox = _blendMaterial;

		return true;
	}

	private DirectionalLightSettings _startMainLight;
	private DirectionalLightSettings _endMainLight;
	private Light _blendMainLight;
	bool SetupLightBlend()
	{
		// Follows the same rule as the skybox, using RenderSettings.sun.
		if(_prevSettings.mainLight == null) {
			if(_currentSettings.mainLight == null) {
				_currentSettings.mainLight = RenderSettings.sun;
			} else {
				RenderSettings.sun = _currentSettings.mainLight;
			}
			return false;
		}

		if(_currentSettings.mainLight == null) {
			return false;
		}

		if(_prevSettings.mainLight == _currentSettings.mainLight) {
			return false;
		}

		// The first blend clones the sun, disables the original and makes the clone the sun, and
		// later blends reuse it. The target light is never enabled and only lends its values.
		if(_blendMainLight == null) {
			_blendMainLight = Instantiate(RenderSettings.sun);
			_blendMainLight.gameObject.SetActive(true);
			RenderSettings.sun.gameObject.SetActive(false);
			RenderSettings.sun = _blendMainLight;
		}

		_startMainLight = new DirectionalLightSettings(RenderSettings.sun);
		_endMainLight = new DirectionalLightSettings(_currentSettings.mainLight);

		return true;
	}

	private PostProcessVolume _blendInPost;
	private PostProcessVolume _blendOutPost;

	bool SetupPostProcessBlend()
	{
		_blendInPost = null;
		_blendOutPost = null;

		//Do nothing they're equal
		if(_prevSettings.post == _currentSettings.post) {
			return false;
		}

		//Moving out of a post processing setting
		if(_prevSettings.post != null) {
			// If the old volume has higher priority, the new one starts at full weight and the old
			// one fades out. Otherwise the new one fades in while the old one keeps its weight
			// until it is zeroed and disabled at the end.
			_blendOutPost = _prevSettings.post;

			if(_currentSettings.post != null) {
				_currentSettings.post.gameObject.SetActive(true);
				if(_prevSettings.post.priority > _currentSettings.post.priority) {
					_currentSettings.post.weight = 1;
				} else {
					_blendInPost = _currentSettings.post;
					_currentSettings.post.weight = 0;
				}
			}

			return true;
		} else if(_currentSettings.post == null) {
			return false;
		}

		//We are transitioning to a new post effect
		{
			_currentSettings.post.gameObject.SetActive(true);
			_blendInPost = _currentSettings.post;
			_blendInPost.weight = 0;
			return true;
		}
	}

	private float _startAmbientIntensity;
	private float _endAmbientIntensity;
	private SphericalHarmonicsL2 _startAmbientProbe;
	private SphericalHarmonicsL2 _endAmbientProbe;
	bool SetupAmbientLightBlend()
	{
		// Probes are interpolated only during sky or light blends, so a change in probe alone is
		// not applied.
		_startAmbientProbe = _prevSettings.ambientProbe;
		_endAmbientProbe = _currentSettings.ambientProbe;

		if(_prevSettings.ambientIntensity == _currentSettings.ambientIntensity) {
			return false;
		}

		_startAmbientIntensity = _prevSettings.ambientIntensity;
		_endAmbientIntensity = _currentSettings.ambientIntensity;

		return true;
	}

	// Update is called once per frame
	void Update()
	{
		//If we've overwritten one or both, only copy once
		if(_fadeTime < 0 && _nextFadeTime >= 0) {
			// Runs only when idle, so requests made during a blend collapse into the latest one,
			// which starts after _fadeTime returns to -1.
			_fadeTime = _nextFadeTime;
			_nextFadeTime = -1;

			_prevSettings = _currentSettings;
			_currentSettings = _nextSettings;
			_debug_currentSettings = _currentSettings;

			StartCoroutine(UpdateEnvironmentLighting());
		}
	}

	int _probeID = -1;
	IEnumerator UpdateEnvironmentLighting()
	{
		// Fog, sky and light setup may fill null fields of _currentSettings, which becomes the
		// next _prevSettings.
		bool doFogRampBlend = SetupFogRampBlend();
		bool doSkyBlend = SetupSkyBlend();
		bool doLightBlend = SetupLightBlend();
		bool doPostProcessBlend = SetupPostProcessBlend();
		bool doAmbientLightBlend = SetupAmbientLightBlend();
		if(!doFogRampBlend && !doSkyBlend && !doLightBlend && !doPostProcessBlend && !doAmbientLightBlend) {
			// Frees the manager at once for the next queued change.
			_fadeTime = -1;
			yield break;
		}

		if(doSkyBlend || doLightBlend) {
			ExpensiveOperationManager.instance.AddExpensiveOperation(this, 2f);
		}

		// Real time ignores Time.timeScale. With a 2 s fade, 0.5 s in gives a ratio of 0.25 and t
		// = 0.15625 after SmoothStep.
		float start = Time.realtimeSinceStartup;
		float t = 0;
		do {

			yield return null;
			float now = Time.realtimeSinceStartup;
			t = Mathf.SmoothStep(0, 1, Mathf.Clamp01((now - start) / _fadeTime));

			// Snaps to the end when a loading screen's startFrame is under 10 frames ahead or
			// already past.
			if(LoadingScreen.instance != null && LoadingScreen.instance.startFrame - Time.frameCount < 10) {
				t = 1;
			}

			if(t < 1) {
				if(doAmbientLightBlend) {
					RenderSettings.ambientIntensity = Mathf.Lerp(_startAmbientIntensity, _endAmbientIntensity, t);
				}

				if(doFogRampBlend) {
					_rampBlendMat.SetFloat("_Blend", t);
					Graphics.Blit(_newFogRamp, _rampRT, _rampBlendMat);
				}

				if(doSkyBlend) {
					_blendMaterial.Lerp(_startMaterial, _endMaterial, t);
				}

				if(doLightBlend) {
					DirectionalLightSettings.Lerp(_startMainLight, _endMainLight, t).Apply(_blendMainLight);
				}

				if(doSkyBlend || doLightBlend) {
					// Each such frame also requests a new reflection capture.
					RenderSettings.ambientProbe = _startAmbientProbe * (1.0f - t) + _endAmbientProbe * t;
					_updateReflectionProbe = true;
				}

				if(doPostProcessBlend) {
					if(_blendInPost != null) {
						_blendInPost.weight = t;
					} else {
						_blendOutPost.weight = 1 - t;
					}
				}
			}
		} while(t < 1);

		if(doAmbientLightBlend) {
			RenderSettings.ambientIntensity = _endAmbientIntensity;
		}

		if(doFogRampBlend) {
			SetFogTexture(_newFogRamp);
			// The old ramp is released only if it was itself a RenderTexture.
			if(_rampRT) {
				RenderTexture.ReleaseTemporary(_rampRT);
				_rampRT = null;
			}
			if(_lastFogRamp != null && _lastFogRamp as RenderTexture != null) {
				RenderTexture.ReleaseTemporary(_lastFogRamp as RenderTexture);
				_lastFogRamp = null;
			}
		}

		if(doSkyBlend) {
			// The target material itself replaces the blend copy.
			RenderSettings.skybox = _currentSettings.skybox;
		}

		if(doLightBlend) {
			_endMainLight.Apply(_blendMainLight);
		}

		if(doSkyBlend || doLightBlend) {
			RenderSettings.ambientProbe = _endAmbientProbe;
			_updateReflectionProbe = true;
			
			//Flag for an extra frame since lighting changed
			ExpensiveOperationManager.instance.RemoveExpensiveOperation(this);
			ExpensiveOperationManager.instance.AddExpensiveOperationSingleFrame(this, 2f);
		}

		if(doPostProcessBlend) {
			if(_blendInPost != null) {
				_blendInPost.weight = 1;
			}

			if(_blendOutPost != null) {
				_blendOutPost.weight = 0;
				_blendOutPost.gameObject.SetActive(false);
			}
		}

		// Reset last so Update can start the next queued change.
		_fadeTime = -1;
	}

	static bool isQuitting = false;
	void OnApplicationQuit()
	{
		// The getter now returns null, so nothing creates a new manager during shutdown.
		isQuitting = true;
		Destroy(gameObject);
	}
}
