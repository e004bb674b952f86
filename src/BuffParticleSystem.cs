using Engine;
using Engine.Graphics;
using Game;

namespace Mod
{
    /// <summary>
    /// Particles around a creature while one of its buffs lasts. They appear at random points
    /// within Radius around Position and rise at Speed unless MoveAble is false. Once stopped no
    /// more appear, and the system ends when the last one is gone.
    /// </summary>
    public class BuffParticleSystem : ParticleSystemBase
    {
        private class Particle
        {
            public bool IsActive;
            public Vector3 Position;
            public float Time;
            public float Duration;
            public Vector2 Size;
            public Color Color;
            public int TextureSlot;
        }

        private Particle[] m_particles;

        private Game.Random m_random = new Game.Random();

        private float m_toGenerate;

        // Each particle lives between these many seconds.
        private const float m_minDuration = 0.5f;

        private const float m_maxDuration = 1.5f;

        public Texture2D Texture { get; set; }

        public Vector3 Position { get; set; }

        public float Radius { get; set; }

        public Color Color { get; set; } = Color.White;

        public Vector2 Size { get; set; }

        public bool MoveAble { get; set; } = true;

        public float Speed { get; set; } = 1f;

        public int TextureSlotsCount { get; set; } = 1;

        public BuffParticleSystem(int particlesCount)
        {
            m_particles = new Particle[particlesCount];
            for (int i = 0; i < particlesCount; i++)
            {
                m_particles[i] = new Particle();
            }
        }

        /// <summary>
        /// Returns true once stopped and every particle has died.
        /// </summary>
        public override bool Simulate(float dt)
        {
            // About particlesCount new particles a second, matching their mean life of 1 s.
            m_toGenerate = IsStopped ? 0f : MathUtils.Min(m_toGenerate + m_particles.Length * dt, 1f);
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
                    else if (MoveAble)
                    {
                        particle.Position.Y += Speed * dt;
                    }
                }
                else if (m_toGenerate >= 1f)
                {
                    m_toGenerate -= 1f;
                    // A random point in the horizontal disc of Radius around Position.
                    float angle = m_random.Float(0f, 6.2831855f);
                    float distance = Radius * MathUtils.Sqrt(m_random.Float(0f, 1f));
                    particle.IsActive = true;
                    particle.Position = Position + new Vector3(distance * MathUtils.Sin(angle + 1.5707964f), 0f, distance * MathUtils.Sin(angle));
                    particle.Time = 0f;
                    particle.Duration = m_random.Float(m_minDuration, m_maxDuration);
                    particle.Size = Size;
                    particle.Color = Color;
                    particle.TextureSlot = m_random.Int(0, TextureSlotsCount > 1 ? TextureSlotsCount - 1 : 0);
                }
                anyActive |= particle.IsActive;
            }
            return IsStopped && !anyActive;
        }
    }
}
