/*
 * Plays a set of particle systems on demand and stops them once a timer set to 2 finishes. Update
 * only runs while the component is enabled; TriggerNow enables it and Untrigger disables it.
 */
using UnityEngine;

public class TriggerBirdFireEffect : MonoBehaviour {
	[SerializeField] protected ParticleSystem[] particles;

	SimpleTimer timer;

	public void TriggerNow () {
		enabled = true;

		for (int i = 0; i < particles.Length; i++) {
			// Systems on inactive objects are neither played nor stopped.
			if (particles[i].gameObject.activeInHierarchy) {
				particles[i].Play();
			}
		}

		timer.Set(2);
	}

	protected void Update () {
		if (timer.SetAndFinished) {
			timer.Clear();

			Untrigger();
		}
	}

	public void Untrigger () {
		enabled = false;

		for (int i = 0; i < particles.Length; i++) {
			if (particles[i].gameObject.activeInHierarchy) {
				particles[i].Stop();
			}
		}
	}
}
