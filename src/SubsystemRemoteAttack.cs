using System.Collections.Generic;
using Engine;
using Engine.Graphics;
using Game;
using GameEntitySystem;
using TemplatesDatabase;

namespace Mod
{
    /// <summary>
    /// Lightning called down on a body: it injures and burns the target, and each strike is kept
    /// as a LightningStrike that fades out and is drawn as a bolt from the sky while it lasts.
    /// </summary>
    public class SubsystemRemoteAttack : Subsystem, IUpdateable, IDrawable
    {
        private SubsystemAudio m_subsystemAudio;

        private SubsystemModelsRenderer m_subsystemModelsRenderer;

        private List<LightningStrike> m_lightningStrikes = new List<LightningStrike>();

        // A strike fades from brightness 1 to 0 in 0.5 s.
        private const float m_fadeSpeed = 2f;

        // The bolt starts this far above the struck point.
        private const float m_boltHeight = 60f;

        // Seconds a burnable target keeps burning.
        private const float m_fireDuration = 5f;

        private int[] m_drawOrders = new int[] { 110 };

        public UpdateOrder UpdateOrder => UpdateOrder.Default;

        public int[] DrawOrders => m_drawOrders;

        public void MakeLightningStrike(ComponentBody target, ComponentCreature attacker, float power)
        {
            Vector3 position = target.Position;
            m_lightningStrikes.Add(new LightningStrike
            {
                LightningStrikePosition = position,
                LightningStrikeBrightness = 1f,
                Attacker = attacker,
                AttackPower = power
            });
            m_subsystemAudio.PlaySound("Audio/Thunder", 1f, 0f, position, 10f, true);
            // A body without health is still struck, it only takes no injury.
            ComponentHealth componentHealth = target.Entity.FindComponent<ComponentHealth>();
            if (componentHealth != null)
            {
                float resilience = componentHealth.AttackResilience;
                componentHealth.Injure(resilience > 0f ? power / resilience : power, attacker, false, (object)"雷击");
            }
            ComponentOnFire componentOnFire = target.Entity.FindComponent<ComponentOnFire>();
            if (componentOnFire != null)
            {
                componentOnFire.SetOnFire(attacker, m_fireDuration);
            }
        }

        public void Update(float dt)
        {
            for (int i = m_lightningStrikes.Count - 1; i >= 0; i--)
            {
                LightningStrike strike = m_lightningStrikes[i];
                strike.LightningStrikeBrightness = MathUtils.Max(strike.LightningStrikeBrightness - m_fadeSpeed * dt, 0f);
                if (strike.LightningStrikeBrightness <= 0f)
                {
                    m_lightningStrikes.RemoveAt(i);
                }
            }
        }

        public void Draw(Camera camera, int drawOrder)
        {
            foreach (LightningStrike strike in m_lightningStrikes)
            {
                Vector3 position = strike.LightningStrikePosition.Value;
                int c = (int)(255f * strike.LightningStrikeBrightness);
                m_subsystemModelsRenderer.PrimitivesRenderer.FlatBatch().QueueLine(position + new Vector3(0f, m_boltHeight, 0f), position, new Color(c, c, c, c));
            }
        }

        public override void Load(ValuesDictionary valuesDictionary)
        {
            base.Load(valuesDictionary);
            m_subsystemAudio = Project.FindSubsystem<SubsystemAudio>(throwOnError: true);
            m_subsystemModelsRenderer = Project.FindSubsystem<SubsystemModelsRenderer>(throwOnError: true);
        }
    }
}
