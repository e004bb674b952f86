// Stand-in for the game host (not the game): written from the mod's callers only.
// Host components: frame/body, health, locomotion, miner and inventory, player, models, small helpers.
using System;
using System.Collections.Generic;
using Engine;
using Engine.Graphics;
using GameEntitySystem;
using TemplatesDatabase;

namespace Game
{
    public enum BreathingMode { Air, Water }

    public enum CreatureCategory { LandOther, WaterOther, WaterPredator }

    public enum ModelRenderingMode { Solid, Opaque, TransparentBeforeWater, TransparentAfterWater }

    public struct PlayerInput
    {
        public Vector3 Move;
        public bool Jump;
        public Vector2 Look;
    }

    public class PlayerData
    {
        public float Level { get; set; } = 1f;
    }

    public class ComponentFrame : Component
    {
        Vector3 m_position;
        Quaternion m_rotation = Quaternion.Identity;

        public event Action<ComponentFrame> PositionChanged;
        public event Action<ComponentFrame> RotationChanged;

        public Vector3 Position
        {
            get => m_position;
            set { if (value != m_position) { m_position = value; PositionChanged?.Invoke(this); } }
        }

        public Quaternion Rotation
        {
            get => m_rotation;
            set { m_rotation = value; RotationChanged?.Invoke(this); }
        }

        public Matrix Matrix => Matrix.CreateFromQuaternion(m_rotation) * Matrix.CreateTranslation(m_position);
    }

    public class ComponentBody : ComponentFrame, IUpdateable
    {
        public Vector3 Velocity { get; set; }
        public Vector3 BoxSize { get; set; }
        public float Mass { get; set; }
        public ComponentBody ParentBody { get; set; }
        public int? StandingOnValue { get; set; }
        public float ImmersionFactor { get; set; }
        public UpdateOrder UpdateOrder => UpdateOrder.Body;

        public BoundingBox BoundingBox => new BoundingBox(
            Position - new Vector3(BoxSize.X / 2f, 0f, BoxSize.Z / 2f), Position + new Vector3(BoxSize.X / 2f, BoxSize.Y, BoxSize.Z / 2f));

        public bool IsChildOfBody(ComponentBody componentBody) =>
            ParentBody != null && (ParentBody == componentBody || ParentBody.IsChildOfBody(componentBody));

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            BoxSize = valuesDictionary.GetValue("BoxSize", Vector3.One);
            Mass = valuesDictionary.GetValue("Mass", 50f);
        }

        public void Update(float dt)
        {
            // Only adds velocity times dt to the position here; this stub has no gravity,
            // collision, ground detection or water handling, all of which the game's body physics
            // applies in its update.
            Position += Velocity * dt;
        }
    }

    public class ComponentHealth : Component
    {
        SubsystemGameInfo m_subsystemGameInfo;

        public event Action<ComponentCreature> Attacked;
        public float Health { get; set; }
        public float AttackResilience { get; set; }
        public float FireResilience { get; set; }
        public BreathingMode BreathingMode { get; set; }
        public float AirCapacity { get; set; }
        public float CorpseDuration { get; set; }
        public double? DeathTime { get; set; }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            m_subsystemGameInfo = Project.FindSubsystem<SubsystemGameInfo>(true);
            Health = valuesDictionary.GetValue("Health", 1f);
            AttackResilience = valuesDictionary.GetValue("AttackResilience", 1f);
            FireResilience = valuesDictionary.GetValue("FireResilience", 1f);
            BreathingMode = valuesDictionary.GetValue("BreathingMode", BreathingMode.Air);
            AirCapacity = valuesDictionary.GetValue("AirCapacity", 10f);
            CorpseDuration = valuesDictionary.GetValue("CorpseDuration", 5f);
        }

        public void Heal(float amount)
        {
            if (Health > 0f) Health = MathUtils.Min(Health + amount, 1f);
        }

        /// <summary>
        /// The ignoreInvulnerability and cause arguments are ignored in this stub, so every hit
        /// with a positive amount lands on a living creature; the game's health component takes
        /// invulnerability into account before applying damage.
        /// </summary>
        public void Injure(float amount, ComponentCreature attacker, bool ignoreInvulnerability, object cause)
        {
            if (Health <= 0f || amount <= 0f) return;
            Health = MathUtils.Max(Health - amount, 0f);
            if (Health == 0f) DeathTime = m_subsystemGameInfo.TotalElapsedGameTime;
            if (attacker != null) Attacked?.Invoke(attacker);
        }
    }

    public class ComponentLocomotion : Component
    {
        public float WalkSpeed { get; set; }
        public float SwimSpeed { get; set; }
        public float FlySpeed { get; set; }
        public float JumpSpeed { get; set; }
        public float TurnSpeed { get; set; }
        public float JumpOrder { get; set; }
        public Vector2 LookOrder { get; set; }
        public Vector3? LastSwimOrder { get; set; }
        public Vector3? LastFlyOrder { get; set; }
        public Vector2? LastWalkOrder { get; set; }
        public Vector2 LastTurnOrder { get; set; }
        public Vector2 LookAngles { get; set; }
        public bool IsCreativeFlyEnabled { get; set; }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            WalkSpeed = valuesDictionary.GetValue("WalkSpeed", 4f);
            SwimSpeed = valuesDictionary.GetValue("SwimSpeed", 2f);
            FlySpeed = valuesDictionary.GetValue("FlySpeed", 0f);
            JumpSpeed = valuesDictionary.GetValue("JumpSpeed", 3f);
            TurnSpeed = valuesDictionary.GetValue("TurnSpeed", 6f);
        }
    }

    public class ComponentCreature : Component
    {
        ComponentBody m_body;
        ComponentHealth m_health;
        ComponentLocomotion m_locomotion;
        ComponentCreatureModel m_model;
        ComponentSpawn m_spawn;
        ComponentCreatureSounds m_sounds;

        // Siblings are looked up on first use, so they work whatever the components' load order.
        public ComponentBody ComponentBody => m_body ??= Entity.FindComponent<ComponentBody>(true);
        public ComponentHealth ComponentHealth => m_health ??= Entity.FindComponent<ComponentHealth>(true);
        public ComponentLocomotion ComponentLocomotion => m_locomotion ??= Entity.FindComponent<ComponentLocomotion>();
        public ComponentCreatureModel ComponentCreatureModel => m_model ??= Entity.FindComponent<ComponentCreatureModel>();
        public ComponentSpawn ComponentSpawn => m_spawn ??= Entity.FindComponent<ComponentSpawn>();
        public ComponentCreatureSounds ComponentCreatureSounds => m_sounds ??= Entity.FindComponent<ComponentCreatureSounds>();
        public string DisplayName { get; set; }
        public CreatureCategory Category { get; set; }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            DisplayName = valuesDictionary.GetValue("DisplayName", string.Empty);
            Category = valuesDictionary.GetValue("Category", CreatureCategory.LandOther);
        }
    }

    public class ComponentCreatureSounds : Component
    {
        public void PlayFootstepSound(float loudness)
        {
            ComponentCreature creature = Entity.FindComponent<ComponentCreature>(true);
            string material = Project.FindSubsystem<SubsystemSoundMaterials>(true).GetFootstepSoundMaterialName(creature);
            if (material != null)
                Project.FindSubsystem<SubsystemAudio>(true).PlayRandomSound("Audio/Footsteps/" + material, loudness, 0f, creature.ComponentBody.Position, 2f, true);
        }
    }

    public interface IInventory
    {
        int ActiveSlotIndex { get; set; }
        int SlotsCount { get; }
        int GetSlotValue(int slotIndex);
        int GetSlotCount(int slotIndex);
        void SetSlot(int slotIndex, int value, int count);
    }

    public class ComponentInventoryBase : Component
    {
        // Stacks onto slots holding the same value first, then fills empty slots; returns the count left over.
        public static int AcquireItems(IInventory inventory, int value, int count)
        {
            Block block = BlocksManager.Blocks?[Terrain.ExtractContents(value)];
            int max = Math.Max(block?.MaxStacking ?? 1, 1);
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < inventory.SlotsCount && count > 0; i++)
                {
                    int c = inventory.GetSlotCount(i);
                    if (pass == 0 ? (c > 0 && inventory.GetSlotValue(i) == value) : c == 0)
                    {
                        int n = Math.Min(count, max - c);
                        if (n > 0)
                        {
                            inventory.SetSlot(i, value, c + n);
                            count -= n;
                        }
                    }
                }
            }
            return count;
        }
    }

    public class ComponentInventory : ComponentInventoryBase, IInventory
    {
        int[] SlotValues = new int[0];
        int[] SlotCounts = new int[0];

        public int ActiveSlotIndex { get; set; }
        public int SlotsCount => SlotValues.Length;
        public int GetSlotValue(int slotIndex) => SlotCounts[slotIndex] > 0 ? SlotValues[slotIndex] : 0;
        public int GetSlotCount(int slotIndex) => SlotCounts[slotIndex];

        public void SetSlot(int slotIndex, int value, int count)
        {
            SlotValues[slotIndex] = count > 0 ? value : 0;
            SlotCounts[slotIndex] = value != 0 ? count : 0;
        }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            int n = valuesDictionary.GetValue("SlotsCount", 10);
            SlotValues = new int[n];
            SlotCounts = new int[n];
            ActiveSlotIndex = valuesDictionary.GetValue("ActiveSlotIndex", 0);
        }
    }

    public class ComponentMiner : Component
    {
        int m_activeBlockValue;

        public ComponentCreature ComponentCreature { get; private set; }
        public IInventory Inventory { get; private set; }
        public float AttackPower { get; set; }
        public float PokingPhase { get; set; }

        // The value in the inventory's active slot, or a plain value when the entity has no inventory.
        public int ActiveBlockValue
        {
            get => Inventory != null ? Inventory.GetSlotValue(Inventory.ActiveSlotIndex) : m_activeBlockValue;
            set
            {
                if (Inventory == null) m_activeBlockValue = value;
                else Inventory.SetSlot(Inventory.ActiveSlotIndex, value, Math.Max(Inventory.GetSlotCount(Inventory.ActiveSlotIndex), 1));
            }
        }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            ComponentCreature = Entity.FindComponent<ComponentCreature>(true);
            Inventory = Entity.FindComponent<IInventory>();
            AttackPower = valuesDictionary.GetValue("AttackPower", 1f);
        }

        // Wears the held tool; past its durability it turns into its destruction value.
        public void DamageActiveTool(int damageCount)
        {
            int value = ActiveBlockValue;
            Block block = BlocksManager.Blocks[Terrain.ExtractContents(value)];
            if (value == 0 || block.Durability < 0) return;
            int damage = block.GetDamage(value) + damageCount;
            ActiveBlockValue = damage > block.Durability ? block.GetDamageDestructionValue(value) : block.SetDamage(value, damage);
        }
    }

    public class ComponentVitalStats : Component
    {
        public float Wetness { get; set; }
        public float Temperature { get; set; }
        public float Sleep { get; set; }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            Wetness = valuesDictionary.GetValue("Wetness", 0f);
            Temperature = valuesDictionary.GetValue("Temperature", 12f);
            Sleep = valuesDictionary.GetValue("Sleep", 1f);
        }
    }

    public class ComponentSickness : Component
    {
        public float m_sicknessDuration;
        public bool IsSick => m_sicknessDuration > 0f;

        public void StartSickness()
        {
            if (m_sicknessDuration == 0f) m_sicknessDuration = 900f;
        }
    }

    public class ComponentPlayer : Component
    {
        public ComponentVitalStats ComponentVitalStats { get; private set; }
        public ComponentSickness ComponentSickness { get; private set; }
        public PlayerData PlayerData { get; private set; }
        public GameWidget GameWidget { get; private set; }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            ComponentVitalStats = Entity.FindComponent<ComponentVitalStats>(true);
            ComponentSickness = Entity.FindComponent<ComponentSickness>(true);
            PlayerData = new PlayerData { Level = valuesDictionary.GetValue("Level", 1f) };
            GameWidget = new GameWidget();
        }
    }

    public class ComponentDamage : Component
    {
        public float Hitpoints { get; set; }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            Hitpoints = valuesDictionary.GetValue("Hitpoints", 1f);
        }
    }

    public class ComponentOnFire : Component, IUpdateable
    {
        public ParticleSystemBase m_onFireParticleSystem;
        public float FireDuration { get; set; }
        public bool IsOnFire => FireDuration > 0f;
        public UpdateOrder UpdateOrder => UpdateOrder.Default;

        public void SetOnFire(ComponentCreature attacker, float duration)
        {
            FireDuration = MathUtils.Max(FireDuration, duration);
            SubsystemParticles particles = Project.FindSubsystem<SubsystemParticles>();
            if (IsOnFire && m_onFireParticleSystem == null && particles != null)
            {
                m_onFireParticleSystem = new ParticleSystemBase();
                particles.AddParticleSystem(m_onFireParticleSystem);
            }
        }

        public void Update(float dt)
        {
            if (!IsOnFire) return;
            FireDuration = MathUtils.Max(FireDuration - dt, 0f);
            if (!IsOnFire && m_onFireParticleSystem != null)
            {
                m_onFireParticleSystem.IsStopped = true;
                m_onFireParticleSystem = null;
            }
        }
    }

    public class ComponentSpawn : Component
    {
        public double SpawnTime { get; set; }
        public float SpawnDuration { get; set; }
        public double? DespawnTime { get; set; }
        public float DespawnDuration { get; set; }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            SpawnDuration = valuesDictionary.GetValue("SpawnDuration", 0f);
            DespawnDuration = valuesDictionary.GetValue("DespawnDuration", 2f);
        }

        public override void OnEntityAdded()
        {
            SpawnTime = Project.FindSubsystem<SubsystemGameInfo>(true).TotalElapsedGameTime;
        }
    }

    public class ComponentMount : Component
    {
        public ComponentRider Rider { get; internal set; }
    }

    public class ComponentRider : Component
    {
        ComponentMount m_mount;

        // Mounting makes the mount's body the rider body's parent; null dismounts.
        public ComponentMount Mount
        {
            get => m_mount;
            set
            {
                if (m_mount != null && m_mount.Rider == this) m_mount.Rider = null;
                m_mount = value;
                if (value != null) value.Rider = this;
                ComponentBody body = Entity.FindComponent<ComponentBody>();
                if (body != null) body.ParentBody = value?.Entity.FindComponent<ComponentBody>();
            }
        }
    }

    public class ComponentHerdBehavior : Component
    {
        public string HerdName { get; set; }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            HerdName = valuesDictionary.GetValue("HerdName", string.Empty);
        }
    }

    public class ComponentGui : Component { }

    public class ComponentInput : Component
    {
        public PlayerInput PlayerInput { get; set; }
    }

    public class ComponentModel : Component
    {
        protected SubsystemSky m_subsystemSky;
        protected ComponentFrame m_componentFrame;
        public Matrix?[] m_boneTransforms = new Matrix?[0];

        public Model Model { get; private set; }
        public float? Opacity { get; set; }
        public Vector3? DiffuseColor { get; set; }
        public ModelRenderingMode RenderingMode { get; set; }
        public Matrix[] AbsoluteBoneTransformsForCamera { get; private set; } = new Matrix[0];

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            m_subsystemSky = Project.FindSubsystem<SubsystemSky>(true);
            m_componentFrame = Entity.FindComponent<ComponentFrame>(true);
            string modelName = valuesDictionary.GetValue("ModelName", string.Empty);
            if (modelName.Length > 0) SetModel(ContentManager.Get<Model>(modelName));
        }

        public virtual void SetModel(Model model)
        {
            Model = model;
            int n = model != null ? model.Bones.Count : 0;
            m_boneTransforms = new Matrix?[n];
            AbsoluteBoneTransformsForCamera = new Matrix[n];
        }

        protected void SetBoneTransform(int boneIndex, Matrix? transformation)
        {
            m_boneTransforms[boneIndex] = transformation;
        }

        public virtual void Animate() { }

        public virtual void DrawExtras(Camera camera) { }

        // Each bone's set transform (else its model transform) times its parents', then into camera space.
        public void CalculateAbsoluteBonesTransforms(Camera camera)
        {
            if (Model == null) return;
            Matrix[] world = new Matrix[Model.Bones.Count];
            bool[] done = new bool[world.Length];
            Matrix Absolute(ModelBone bone)
            {
                if (!done[bone.Index])
                {
                    Matrix local = m_boneTransforms[bone.Index] ?? bone.Transform;
                    world[bone.Index] = bone.ParentBone != null ? local * Absolute(bone.ParentBone) : local;
                    done[bone.Index] = true;
                }
                return world[bone.Index];
            }
            foreach (ModelBone bone in Model.Bones) AbsoluteBoneTransformsForCamera[bone.Index] = Absolute(bone) * camera.ViewMatrix;
        }
    }

    public class ComponentCreatureModel : ComponentModel, IUpdateable
    {
        protected ComponentCreature m_componentCreature;
        protected SubsystemTime m_subsystemTime;
        protected SubsystemGameInfo m_subsystemGameInfo;
        protected Random m_random = new Random();
        protected float m_injuryColorFactor;

        public UpdateOrder UpdateOrder => UpdateOrder.CreatureModels;
        public float Bob { get; protected set; }
        public float MovementAnimationPhase { get; protected set; }
        public bool FeedOrder { get; set; }
        public bool AttackOrder { get; set; }
        public bool IsAttackHitMoment { get; protected set; }
        public float AimHandAngleOrder { get; set; }
        public Vector3 InHandItemOffsetOrder { get; set; }
        public Vector3 InHandItemRotationOrder { get; set; }
        public float DeathPhase { get; protected set; }
        public Vector3 DeathCauseOffset { get; protected set; }

        public Vector3 EyePosition
        {
            get
            {
                ComponentBody body = m_componentCreature.ComponentBody;
                return body.Position + body.Matrix.Up * (0.9f * body.BoxSize.Y);
            }
        }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            base.Load(valuesDictionary, idToEntityMap);
            m_componentCreature = Entity.FindComponent<ComponentCreature>(true);
            m_subsystemTime = Project.FindSubsystem<SubsystemTime>(true);
            m_subsystemGameInfo = Project.FindSubsystem<SubsystemGameInfo>(true);
            Entity.FindComponent<ComponentHealth>(true).Attacked += attacker =>
            {
                m_injuryColorFactor = 1f;
                if (m_componentCreature.ComponentHealth.Health == 0f)
                    DeathCauseOffset = attacker.ComponentBody.BoundingBox.Center() - m_componentCreature.ComponentBody.BoundingBox.Center();
            };
        }

        public virtual void Update(float dt)
        {
            m_injuryColorFactor = MathUtils.Max(m_injuryColorFactor - 3f * dt, 0f);
            if (m_componentCreature.ComponentHealth.DeathTime.HasValue) DeathPhase = MathUtils.Min(DeathPhase + 3f * dt, 1f);
        }
    }
}
