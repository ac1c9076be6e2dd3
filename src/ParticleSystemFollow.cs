/*
 * Drags live particles along with a target transform's movement, by an amount that depends on each
 * particle's age. Each LateUpdate combines last frame's world-to-local matrix with the inverse of
 * this frame's. It then blends each particle toward its transformed position by the strength
 * curve's value at that particle's age.
 */
using UnityEngine;

public class ParticleSystemFollow : MonoBehaviour {
	[SerializeField] AnimationCurve strength;
	[SerializeField] Transform target;

	private ParticleSystem _ps;
	private ParticleSystem.Particle[] _particles;
	private Matrix4x4 _prevWorldToLocal;
	private Transform _target;

	void Start () {
		_ps = GetComponent<ParticleSystem>();
		if (_ps == null) {
			enabled = false;
			return;
		}

		_particles = new ParticleSystem.Particle[_ps.main.maxParticles];
		_prevWorldToLocal = transform.worldToLocalMatrix;
		// Without an assigned target, the particle system's own transform is followed.
		_target = target ? target : transform;
	}

	void LateUpdate () {
		int particleCount = _ps.GetParticles(_particles);
		var worldToLocal = _target.worldToLocalMatrix;
		var rotate = _target.rotation;
		var worldPosition = _target.position;

		// Carries a point that sat at some place relative to the target's pose last frame to the
		// same relative place in its current pose.
		var skew = worldToLocal.inverse * _prevWorldToLocal;
		
		for (int i = 0; i < particleCount; i++) {
			// Age runs from 0 at birth to 1 at death; for example, 3 of 4 seconds remaining gives
			// 0.25.
			var age = 1 - Mathf.Clamp01(_particles[i].remainingLifetime / _particles[i].startLifetime);
			var str = strength.Evaluate(age);

			if (str > 0) {
				var pos = _particles[i].position;
				
				// rotation and translation and scale
				// (not rotation and scale, but who cares, local-space simulations have no scale)
				pos = skew.MultiplyPoint3x4(pos);

				_particles[i].position = Vector3.Lerp(_particles[i].position, pos, str);
			}
		}

		
		_ps.SetParticles(_particles, particleCount);
		// Stored after the loop so the next frame measures only the movement since this one.
		_prevWorldToLocal = worldToLocal;
	}
}
