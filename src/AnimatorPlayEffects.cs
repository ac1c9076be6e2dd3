/*
 * Plays or stops the ParticleSystem on one entry of the serialized effects array, chosen by index,
 * for example from animation events. An index past the end of the array, or a null array, makes
 * both calls do nothing.
 */
using UnityEngine;

public class AnimatorPlayEffects : MonoBehaviour {
	[SerializeField]
	private GameObject[] effects;

	#region private
	private ParticleSystem GetEffectFromIndex(int index) {

		if (effects == null || index >= effects.Length) {
			return null;
		}

		ParticleSystem particle = effects[index].GetComponent<ParticleSystem>();
		return particle;
	}


	#endregion

	#region public API
	public void PlayParticleEffect (int index) {

		ParticleSystem particle = GetEffectFromIndex(index);
		if (particle == null) {
			return;
		}
		particle.gameObject.SetActive(true);
		particle.Play();
	}

		public void StopParticleEffect (int index) {

			ParticleSystem particle = GetEffectFromIndex(index);
			if (particle == null) {
				return;
			}

			particle.Stop();

		}




	#endregion





}
