using Engine;
using Engine.Graphics;
using Game;

namespace Mod
{
    /// <summary>
    /// Trail left behind a thrown item. While not stopped it leaves particles of its colour and
    /// size at Position; each lives up to maxDuration. Once stopped it ends when they are gone.
    /// </summary>
    public class TrailParticleSystem : ParticleSystemBase, ITrailParticleSystem
    {
        private class Particle
        {
            public bool IsActive;
            public Vector3 Position;
            public float Time;
            public float Duration;
            public float Size;
            public Color Color;
            public int TextureSlot;
        }

        private Particle[] m_particles;

        private Game.Random m_random = new Game.Random();

        private float m_size;

        private float m_maxDuration;

        private Color m_color;

        private float m_toGenerate;

        public Vector3 Position { get; set; }

        public Texture2D Texture { get; set; }

        public int TextureSlotsCount { get; set; } = 1;

        public TrailParticleSystem(int particlesCount, float size, float maxDuration, Color color)
        {
            m_particles = new Particle[particlesCount];
            for (int i = 0; i < particlesCount; i++)
            {
                m_particles[i] = new Particle();
            }
            m_size = size;
            m_maxDuration = maxDuration;
            m_color = color;
        }

        /// <summary>
        /// Returns true once stopped and every particle has died.
        /// </summary>
        public override bool Simulate(float dt)
        {
            // Emission spreads the particles over maxDuration, so a steady trail holds about
            // particlesCount of them.
            if (!IsStopped)
            {
                m_toGenerate += m_particles.Length / m_maxDuration * dt;
            }
            else
            {
                m_toGenerate = 0f;
            }
            bool anyActive = false;
            foreach (Particle particle in m_particles)
            {
                if (particle.IsActive)
                {
                    particle.Time += dt;
                    if (particle.Time >= particle.Duration)
                    {
                        particle.IsActive = false;
                    }
                }
                else if (m_toGenerate >= 1f)
                {
                    m_toGenerate -= 1f;
                    particle.IsActive = true;
                    particle.Position = Position;
                    particle.Time = 0f;
                    particle.Duration = m_random.Float(0.5f, 1f) * m_maxDuration;
                    particle.Size = m_random.Float(0.5f, 1f) * m_size;
                    particle.Color = m_color;
                    particle.TextureSlot = m_random.Int(0, TextureSlotsCount > 1 ? TextureSlotsCount - 1 : 0);
                }
                anyActive |= particle.IsActive;
            }
            // Emission that finds no free particle is dropped rather than saved up.
            m_toGenerate = MathUtils.Min(m_toGenerate, 1f);
            return IsStopped && !anyActive;
        }
    }
}
