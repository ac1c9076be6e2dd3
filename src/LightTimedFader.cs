/*
 * Fades a set of lights in when the component is enabled and out when it is disabled, scaling each
 * light's intensity by a smoothed fraction of its stored starting value. StartFadeIn and
 * StartFadeOut set the direction and speed, and register DoFade with Updater's late-update list if
 * no registration is active. DoFade advances the fraction each frame and unregisters itself when
 * it reaches the end it is heading for.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightTimedFader : MonoBehaviour {
	[SerializeField] Light[] _lights;
	/// <summary>
	/// Indexed in step with _lights, so it needs at least as many entries as _lights.
	/// </summary>
	[SerializeField, HideInInspector] float[] _initialIntensities;

	[SerializeField] float _fadeInDuration = 1;
	[SerializeField] float _fadeOutDuration = 1;

	bool _fadingIn;
	/// <summary>
	/// Linear progress from 0 to 1; SmoothStep eases it before it reaches the lights.
	/// </summary>
	float _fadeFrac;
	float _fadeSpeed;
	Updater.UpdateHandle updateHandle;

	void UpdateLocalLights (float scale) {
		if (_lights == null) return;

		scale = Mathf.Clamp01(scale);
		// At zero the lights' GameObjects are deactivated rather than left at zero intensity.
		if (scale > 0) {
			for (int i = 0; i < _lights.Length; i++) {
	    		_lights[i].intensity = _initialIntensities[i] * scale;
				_lights[i].gameObject.SetActive(true);
			}
		}
		else {
			for (int i = 0; i < _lights.Length; i++) {
				_lights[i].gameObject.SetActive(false);
			}
		}

	}

	void DoFade () {
		float delta = Time.deltaTime * _fadeSpeed;
		if (_fadingIn) {
			_fadeFrac += delta;
		}
		else {
			_fadeFrac -= delta;
		}
		_fadeFrac = Mathf.Clamp01(_fadeFrac);

		UpdateLocalLights(Mathf.SmoothStep(0, 1, _fadeFrac));

		if (
		    (_fadingIn && _fadeFrac == 1) ||
			(!_fadingIn && _fadeFrac == 0)
		) {
			Updater.instance.RemoveLateUpdate(updateHandle);
			updateHandle.Invalidate();
		}
	}

	public void StartFadeIn (float duration) {
		_fadingIn = true;
		// Speed is the fraction covered per second; for example, a duration of 2 gives 0.5, so a
		// fade from 0 to 1 takes two seconds.
		_fadeSpeed = 1 / duration;

		// Reversing direction mid-fade keeps the existing registration, so the fraction carries on
		// from where it was.
		if (!updateHandle.IsValid) {
			updateHandle = Updater.instance.AddLateUpdate(DoFade);
		}
	}

	public void StartFadeOut (float duration) {
		_fadingIn = false;
		_fadeSpeed = 1 / duration;
		
		if (!updateHandle.IsValid) {
			updateHandle = Updater.instance.AddLateUpdate(DoFade);
		}
	}

	void OnEnable () {
		StartFadeIn(_fadeInDuration);
	}

	void OnDisable () {
		StartFadeOut(_fadeOutDuration);
	}

	protected void OnDestroy () {
		if (updateHandle.IsValid) {
			Updater.instance.RemoveLateUpdate(updateHandle);
		}
	}
}
