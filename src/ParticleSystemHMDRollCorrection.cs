/*
 * Adds a roll angle to the rotation of each live particle whenever HMDRollTracker calls
 * CorrectRoll. Each instance registers with the tracker on enable and leaves on disable. A single
 * particle buffer is shared by every instance and is grown in Awake to fit the largest system
 * seen.
 */
using UnityEngine;

public class ParticleSystemHMDRollCorrection : MonoBehaviour {
	[SerializeField] bool correctInitialRotation;

	private ParticleSystem _ps;

	/// <summary>
	/// Static, so all instances share one buffer; Awake creates it with at least 1000 entries and
	/// replaces it when a larger system needs more.
	/// </summary>
	private static ParticleSystem.Particle[] _particles;

	void Awake () {
		_ps = GetComponent<ParticleSystem>();
		if (_ps == null) {
			enabled = false;
			return;
		}

		const int startingLen = 1000;
		if (_particles == null) {
			_particles = new ParticleSystem.Particle[Mathf.Max(startingLen, _ps.main.maxParticles)];
		}
		else if (_particles.Length < _ps.main.maxParticles) {
			_particles = new ParticleSystem.Particle[_ps.main.maxParticles];
		}
	}

	void OnEnable () {
		HMDRollTracker._instance.AddCorrection(this);
	}

	void OnDisable () {
		HMDRollTracker._instance.RemoveCorrection(this);
	}

	public void CorrectRoll (float rollOffset, float roll) {
		int particleCount = _ps.GetParticles(_particles);
		
		for (int i = 0; i < particleCount; i++) {

			// Particles born within the last frame get the full roll instead of the offset.
			if (correctInitialRotation && (_particles[i].startLifetime - _particles[i].remainingLifetime) <= Time.deltaTime) {
				// correct twice for first frame, since it disappears immediately after
				_particles[i].rotation = _particles[i].rotation + roll;
			}
			else {
				_particles[i].rotation = _particles[i].rotation + rollOffset;
			}
		}

		_ps.SetParticles(_particles, particleCount);
	}
}
