/*
 * Keeps a particle system centred on the main camera each frame and moves any particle that leaves
 * a cube of half-size range around the camera back in on the opposite side.
 */
using UnityEngine;

public class ParticleCameraWrap : MonoBehaviour {
	[SerializeField] float range;

	ParticleSystem _ps;
	ParticleSystem.Particle[] _particles;


	void Start () {
		_ps = GetComponent<ParticleSystem>();
		if (_ps == null) {
			enabled = false;
			return;
		}

		_particles = new ParticleSystem.Particle[_ps.main.maxParticles];
	}


	float fmod (float a, float b) {
		// Floor-based modulo that stays non-negative for positive b, unlike the % operator; for
		// example, fmod(-1, 10) gives 9.
		return a - (b * Mathf.Floor(a / b));
	}

	void Update () {
		if (Camera.main == null) return;

		// global wrapping around the camera
		var extents = new Vector3(range, range, range);
		float wrapScale = range + range;

		var origin = Camera.main.transform.position;
		var min = origin - extents;

		transform.position = origin;
		int numParticlesAlive = _ps.GetParticles(_particles);
		var modified = false;

		for(int i = 0; i < numParticlesAlive; i++) {
			var pos = _particles[i].position;
			var lPos = pos - min;

			// With range 5, a particle 7 units right of the camera has lPos.x 12, so it lands at
			// min.x + 2, which is 3 units left of the camera.
			if (lPos.x >= wrapScale || lPos.x < 0) {
				modified = true;
				pos.x = min.x + fmod(lPos.x, wrapScale);
			}
			if (lPos.y >= wrapScale || lPos.y < 0) {
				modified = true;
				pos.y = min.y + fmod(lPos.y, wrapScale);
			}
			if (lPos.z >= wrapScale || lPos.z < 0) {
				modified = true;
				pos.z = min.z + fmod(lPos.z, wrapScale);
			}

			_particles[i].position = pos;
		}

		// Particles are written back only when at least one position changed.
		if (modified) {
		    _ps.SetParticles(_particles, numParticlesAlive);
		}

	}
}
