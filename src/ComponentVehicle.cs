using Engine;
using Game;
using GameEntitySystem;
using TemplatesDatabase;

namespace Mod
{
    /// <summary>
    /// Drives a ridable vehicle's body from the orders its rider's ComponentTamer sets each frame.
    /// The speeds and FlyEnable come from the template.
    /// </summary>
    public class ComponentVehicle : Component, IUpdateable
    {
        private ComponentBody m_componentBody;

        private ComponentMount m_componentMount;

        private float m_walkSpeed;

        private float m_turnSpeed;

        private float m_flySpeed;

        private float m_jumpSpeed;

        public float TurnOrder { get; set; }

        public float MoveOrder { get; set; }

        public float JumpOrder { get; set; }

        public Vector3? FlyOrder { get; set; }

        public bool FlyEnable { get; private set; }

        public UpdateOrder UpdateOrder => UpdateOrder.Default;

        public void Update(float dt)
        {
            // A vehicle nobody rides is at rest: the last rider's orders are dropped.
            if (m_componentMount.Rider == null)
            {
                TurnOrder = 0f;
                MoveOrder = 0f;
                JumpOrder = 0f;
                FlyOrder = null;
            }
            // Turning is a yaw about the vertical axis; a positive order turns right.
            if (TurnOrder != 0f)
            {
                m_componentBody.Rotation *= Quaternion.CreateFromYawPitchRoll(-TurnOrder * m_turnSpeed * dt, 0f, 0f);
            }
            // The horizontal velocity follows the facing; the vertical part is kept unless flying
            // or jumping changes it.
            Vector3 forward = m_componentBody.Matrix.Forward;
            Vector3 velocity = m_componentBody.Velocity;
            velocity.X = forward.X * MoveOrder * m_walkSpeed;
            velocity.Z = forward.Z * MoveOrder * m_walkSpeed;
            if (FlyEnable && FlyOrder != null)
            {
                velocity.Y = FlyOrder.Value.Y * m_flySpeed;
            }
            if (JumpOrder > 0f && m_componentBody.StandingOnValue != null)
            {
                velocity.Y = JumpOrder * m_jumpSpeed;
            }
            m_componentBody.Velocity = velocity;
        }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            base.Load(valuesDictionary, idToEntityMap);
            m_componentBody = Entity.FindComponent<ComponentBody>(throwOnError: true);
            m_componentMount = Entity.FindComponent<ComponentMount>(throwOnError: true);
            FlyEnable = valuesDictionary.GetValue<bool>("FlyEnable");
            m_walkSpeed = valuesDictionary.GetValue<float>("WalkSpeed");
            m_turnSpeed = valuesDictionary.GetValue<float>("TurnSpeed");
            m_flySpeed = valuesDictionary.GetValue<float>("FlySpeed");
            m_jumpSpeed = valuesDictionary.GetValue<float>("JumpSpeed");
        }
    }
}
