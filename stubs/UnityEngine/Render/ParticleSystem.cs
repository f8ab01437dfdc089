// Stand-in for the engine (UnityEngine): a particle system holding its modules' settings; on frame steps it emits at its rate, ages and moves its particles (no drawing).
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private readonly Settings m_settings = new Settings();
		private readonly List<Particle> m_particles = new List<Particle>();
		private bool m_playing = true;
		private bool m_paused;
		private float m_toEmit;

		static ParticleSystem() { Simulation.Updating += delta => { foreach (Object o in Simulation.FindAll(typeof(ParticleSystem), false)) ((ParticleSystem)o).Advance(delta); }; }

		// What the module structs read and write, as the engine's modules all point at their system.
		internal class Settings
		{
			public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f;
			public MinMaxGradient startColor = Color.white;
			public float startRotationY, simulationSpeed = 1f, duration = 5f;
			public bool loop = true;
			public bool emissionEnabled = true, subEmittersEnabled;
			public MinMaxCurve rateOverTime = 10f;
			public Vector3 box = Vector3.one;
			public float radius = 1f;
		}

		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) { this.constant = constant; }
			/// <summary>
			/// Time is ignored and only the constant mode exists, whereas Unity's curve also has
			/// curve and random-between modes that vary with time.
			/// </summary>
			public float Evaluate(float time) { return constant; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			public Color color;
			public MinMaxGradient(Color color) { this.color = color; }
			/// <summary>
			/// Only a single colour exists here, and the time argument is ignored.
			/// </summary>
			public Color Evaluate(float time) { return color; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		public struct MainModule
		{
			internal Settings s;
			public MinMaxCurve startLifetime { get { return s.startLifetime; } set { s.startLifetime = value; } }
			public MinMaxCurve startSpeed { get { return s.startSpeed; } set { s.startSpeed = value; } }
			public MinMaxCurve startSize { get { return s.startSize; } set { s.startSize = value; } }
			public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
			public float startRotationY { get { return s.startRotationY; } set { s.startRotationY = value; } }
			public float simulationSpeed { get { return s.simulationSpeed; } set { s.simulationSpeed = value; } }
			public float duration { get { return s.duration; } set { s.duration = value; } }
			public bool loop { get { return s.loop; } set { s.loop = value; } }
		}

		public struct EmissionModule
		{
			internal Settings s;
			public bool enabled { get { return s.emissionEnabled; } set { s.emissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return s.rateOverTime; } set { s.rateOverTime = value; } }
		}

		public struct ShapeModule
		{
			internal Settings s;
			public Vector3 box { get { return s.box; } set { s.box = value; } }
			public float radius { get { return s.radius; } set { s.radius = value; } }
		}

		public struct SubEmittersModule
		{
			internal Settings s;
			public bool enabled { get { return s.subEmittersEnabled; } set { s.subEmittersEnabled = value; } }
		}

		public struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public float startLifetime;
			public float remainingLifetime;
			public float startSize;
			public Color startColor;
		}

		public struct EmitParams
		{
			private bool m_hasPosition, m_hasSize, m_hasLifetime, m_hasColor;
			private Vector3 m_position;
			private float m_size, m_lifetime;
			private Color m_color;
			public Vector3 velocity { get; set; }
			public Vector3 position { get { return m_position; } set { m_position = value; m_hasPosition = true; } }
			public float startSize { get { return m_size; } set { m_size = value; m_hasSize = true; } }
			public float startLifetime { get { return m_lifetime; } set { m_lifetime = value; m_hasLifetime = true; } }
			public Color startColor { get { return m_color; } set { m_color = value; m_hasColor = true; } }

			internal Particle ToParticle(ParticleSystem system)
			{
				Settings s = system.m_settings;
				float life = m_hasLifetime ? m_lifetime : s.startLifetime.constant;
				return new Particle
				{
					position = m_hasPosition ? m_position : (system.transform != null ? system.transform.position : Vector3.zero),
					velocity = velocity,
					startLifetime = life,
					remainingLifetime = life,
					startSize = m_hasSize ? m_size : s.startSize.constant,
					startColor = m_hasColor ? m_color : s.startColor.color
				};
			}
		}

		public MainModule main { get { return new MainModule { s = m_settings }; } }
		public EmissionModule emission { get { return new EmissionModule { s = m_settings }; } }
		public ShapeModule shape { get { return new ShapeModule { s = m_settings }; } }
		public SubEmittersModule subEmitters { get { return new SubEmittersModule { s = m_settings }; } }

		public bool isPlaying { get { return m_playing && !m_paused; } }

		public float time { get; set; }
		public bool IsAlive() { return m_playing || m_particles.Count > 0; }

		public void Play() { if (!m_playing) time = 0f; m_playing = true; m_paused = false; }
		public void Pause() { m_paused = true; }
		public void Stop() { m_playing = false; m_paused = false; }
		public void Clear() { m_particles.Clear(); }

		public void Emit(int count)
		{
			// Particles emitted this way have zero velocity and start at the transform's position,
			// so startSpeed and the shape module's box and radius have no effect. Unity spreads
			// them over the shape and launches them at startSpeed.
			for (int i = 0; i < count; i++) m_particles.Add(new EmitParams().ToParticle(this));
		}

		public void Emit(EmitParams emitParams, int count)
		{
			for (int i = 0; i < count; i++) m_particles.Add(emitParams.ToParticle(this));
		}

		// One frame: emission at the rate while playing (a system that does not loop stops after its duration), then particles age and move.
		private void Advance(float delta)
		{
			if (m_paused) return;
			float dt = delta * m_settings.simulationSpeed;
			for (int i = m_particles.Count - 1; i >= 0; i--)
			{
				Particle p = m_particles[i];
				p.remainingLifetime -= dt;
				p.position += p.velocity * dt;
				if (p.remainingLifetime <= 0f) m_particles.RemoveAt(i); else m_particles[i] = p;
			}
			if (!m_playing) return;
			time += dt;
			if (m_settings.emissionEnabled)
			{
				m_toEmit += m_settings.rateOverTime.constant * dt;
				int n = (int)m_toEmit;
				m_toEmit -= n;
				Emit(n);
			}
			if (!m_settings.loop && time >= m_settings.duration) m_playing = false;
		}

		public int GetParticles(Particle[] particles)
		{
			int n = Mathf.Min(particles.Length, m_particles.Count);
			m_particles.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_particles.Clear();
			for (int i = 0; i < size; i++) m_particles.Add(particles[i]);
		}
	}
}
