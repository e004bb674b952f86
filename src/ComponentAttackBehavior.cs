using System.Collections.Generic;
using Engine;
using Game;
using GameEntitySystem;
using TemplatesDatabase;

namespace Mod
{
    /// <summary>
    /// A creature's attack: it picks a living creature within Reach, a player always and any other
    /// creature only when a roll is under m_chaseNonPlayerProbability, orders its model to attack,
    /// and injures the target at the model's hit moment. Nothing happens while AttackDelay is above
    /// 0; it counts down by update time.
    /// </summary>
    public class ComponentAttackBehavior : Component, IUpdateable
    {
        private ComponentCreature m_componentCreature;

        private ComponentMiner m_componentMiner;

        private ComponentCreature m_target;

        private Game.Random m_random = new Game.Random();

        private float m_reach;

        // The longest delay asked for, counted down here: ComponentBuff sets AttackDelay back to 0
        // as soon as a stun ends, which must not cut short the 2 s it asked for on top.
        private float m_hold;

        // Creatures in reach that the roll declined: each is rolled for once until it leaves reach.
        private HashSet<ComponentCreature> m_declined = new HashSet<ComponentCreature>();

        public float m_chaseNonPlayerProbability;

        public float AttackDelay { get; set; }

        public UpdateOrder UpdateOrder => UpdateOrder.Default;

        public void Update(float dt)
        {
            ComponentCreatureModel model = m_componentCreature.ComponentCreatureModel;
            m_declined.RemoveWhere(c => !IsInReach(c));
            m_hold = MathUtils.Max(m_hold - dt, AttackDelay);
            if (m_hold > 0f || m_componentCreature.ComponentHealth.Health <= 0f)
            {
                AttackDelay = MathUtils.Max(AttackDelay - dt, 0f);
                m_target = null;
                model.AttackOrder = false;
                return;
            }
            if (m_target != null && !IsInReach(m_target))
            {
                m_target = null;
            }
            if (m_target == null)
            {
                m_target = FindTarget();
            }
            if (m_target == null)
            {
                model.AttackOrder = false;
                return;
            }
            // The model sets IsAttackHitMoment in its own update, so the hit lands on the frame
            // after the swing reaches it.
            if (model.IsAttackHitMoment)
            {
                ComponentHealth targetHealth = m_target.ComponentHealth;
                float resilience = targetHealth.AttackResilience;
                float power = m_componentMiner.AttackPower;
                targetHealth.Injure(resilience > 0f ? power / resilience : power, m_componentCreature, false, (object)"攻击");
            }
            model.AttackOrder = true;
        }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            base.Load(valuesDictionary, idToEntityMap);
            m_componentCreature = Entity.FindComponent<ComponentCreature>(throwOnError: true);
            m_componentMiner = Entity.FindComponent<ComponentMiner>(throwOnError: true);
            m_chaseNonPlayerProbability = valuesDictionary.GetValue<float>("ChaseNonPlayerProbability");
            m_reach = valuesDictionary.GetValue<float>("Reach", 2f);
        }

        private bool IsInReach(ComponentCreature creature)
        {
            return creature.Entity.IsAddedToProject && creature.ComponentHealth.Health > 0f
                && Vector3.Distance(creature.ComponentBody.Position, m_componentCreature.ComponentBody.Position) <= m_reach;
        }

        private ComponentCreature FindTarget()
        {
            ComponentCreature chosen = null;
            foreach (Entity entity in Project.Entities)
            {
                ComponentCreature creature = entity.FindComponent<ComponentCreature>();
                if (entity == Entity || creature == null || !IsInReach(creature))
                {
                    continue;
                }
                if (entity.FindComponent<ComponentPlayer>() != null)
                {
                    // A player in reach is always attacked.
                    return creature;
                }
                if (chosen == null && !m_declined.Contains(creature))
                {
                    chosen = creature;
                }
            }
            // One roll for each creature that comes within reach decides whether it is attacked.
            if (chosen != null && m_random.Float(0f, 1f) >= m_chaseNonPlayerProbability)
            {
                m_declined.Add(chosen);
                chosen = null;
            }
            return chosen;
        }
    }
}
