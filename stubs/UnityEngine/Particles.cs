// Stand-in for the Unity engine (UnityEngine): ParticleSystem with its main module and particles. Plain: no simulation; Play/Stop/Clear keep the playing state, emitted or set particles are kept as they are, the main module keeps its values. Only what src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public float rotation { get; set; }
			public float startLifetime { get; set; }
			public float remainingLifetime { get; set; }
		}

		public struct EmitParams
		{
			bool _positionSet;
			Vector3 _position;
			public Vector3 position { get => _position; set { _position = value; _positionSet = true; } }
			public bool applyShapeToPosition { get; set; }
			internal bool positionSet => _positionSet;
		}

		public struct MinMaxGradient
		{
			public Color color { get; set; }
			public MinMaxGradient(Color color) { this.color = color; }
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}

		/// <summary>A view on the system's main settings: values set through any copy land on the system, as in Unity.</summary>
		public struct MainModule
		{
			readonly ParticleSystem _system;
			internal MainModule(ParticleSystem system) { _system = system; }

			public int maxParticles { get => _system._maxParticles; set => _system._maxParticles = value < 0 ? 0 : value; }
			public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
		}

		int _maxParticles = 1000;
		MinMaxGradient _startColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
		float _startLifetime = 5f;
		readonly List<Particle> _particles = new List<Particle>();

		public MainModule main => new MainModule(this);

		public bool isPlaying { get; private set; }

		/// <summary>Starts this system and, by default, the particle systems below it.</summary>
		public void Play() => Play(true);
		public void Play(bool withChildren)
		{
			foreach (var ps in Family(withChildren)) ps.isPlaying = true;
		}

		/// <summary>Stops this system and, by default, the ones below it; particles already out stay.</summary>
		public void Stop() => Stop(true);
		public void Stop(bool withChildren)
		{
			foreach (var ps in Family(withChildren)) ps.isPlaying = false;
		}

		/// <summary>Removes every particle of this system and, by default, of the ones below it.</summary>
		public void Clear() => Clear(true);
		public void Clear(bool withChildren)
		{
			foreach (var ps in Family(withChildren)) ps._particles.Clear();
		}

		IEnumerable<ParticleSystem> Family(bool withChildren)
		{
			yield return this;
			if (!withChildren) yield break;
			foreach (var ps in GetComponentsInChildren<ParticleSystem>())
				if (!ReferenceEquals(ps, this)) yield return ps;
		}

		/// <summary>Adds count particles, at emitParams.position when it was set (up to maxParticles).</summary>
		public void Emit(EmitParams emitParams, int count)
		{
			Vector3 pos = emitParams.positionSet ? emitParams.position : transform.position;
			for (int i = 0; i < count && _particles.Count < _maxParticles; i++)
				_particles.Add(new Particle { position = pos, startLifetime = _startLifetime, remainingLifetime = _startLifetime });
		}

		/// <summary>Copies the live particles into the array and returns how many were copied.</summary>
		public int GetParticles(Particle[] particles)
		{
			int n = System.Math.Min(particles.Length, _particles.Count);
			_particles.CopyTo(0, particles, 0, n);
			return n;
		}

		/// <summary>Replaces the live particles with the first size entries of the array.</summary>
		public void SetParticles(Particle[] particles, int size)
		{
			_particles.Clear();
			int n = System.Math.Min(System.Math.Min(size, particles.Length), _maxParticles);
			for (int i = 0; i < n; i++) _particles.Add(particles[i]);
		}
	}
}
