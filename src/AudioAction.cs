/*
 * Base audio action: each public call forwards to an overridable hook, and Stop runs OnStop, then
 * raises OnComplete with this instance. GetPlayLength returns 0 unless a subclass overrides it.
 */
using UnityEngine;
using UnityEngine.Audio;
using DarkTonic.MasterAudio;

public class AudioAction : IAudioAction {
	public virtual void Start() {
		OnStart();
	}

	public virtual void Pause() {
		OnPause();
	}

	public virtual void Unpause() {
		OnUnpause();
	}

	public virtual void Stop() {
		OnStop();
		Complete();
	}

	public virtual void Destroy() {
		OnDestroy();
	}

	public virtual float GetPlayLength() {
		return 0f;
	}

	public event CompleteHandler OnComplete;

	protected virtual void Complete() {
		if (OnComplete != null) {
			OnComplete(this);
		}
	}

	protected virtual void OnStart() {}
	protected virtual void OnPause() {}
	protected virtual void OnUnpause() {}
	protected virtual void OnStop() {}
	protected virtual void OnDestroy() {}
}
