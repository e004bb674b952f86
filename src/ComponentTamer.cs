/*
 * Passes a rider's input on to the vehicle it sits on. On each Update, if the entity's body has a
 * parent body whose entity has both a ComponentMount and a ComponentVehicle, the player's move,
 * fly and jump input become that vehicle's orders. The look input becomes this entity's own look
 * order. Without such a mount, Update does nothing. Load resolves every collaborator and must run
 * before Update, and Name is the only value saved and restored.
 */
using Game;
using Engine;
using GameEntitySystem;
using Engine.Graphics;
using TemplatesDatabase;

namespace Mod
{
	public class ComponentTamer : Component, IUpdateable
	{
		public SubsystemTerrain m_subsystemTerrain;

		public ComponentMiner ComponentMiner;

		public string Name;

		public ComponentGui ComponentGui;

		private SubsystemGameInfo m_subsystemGameInfo;

		private SubsystemTime m_subsystemTime;

		private SubsystemAudio m_subsystemAudio;

		public ComponentInput ComponentInput
		{
			get;
			private set;
		}

		public ComponentBody ComponentBody
		{
			get;
			private set;
		}

		public ComponentHealth ComponentHealth
		{
			get;
			private set;
		}

		/// <summary>
		/// This is null both when the body has no parent and when the parent's entity has no
		/// ComponentMount.
		/// </summary>
		public ComponentMount Mount => ComponentBody.ParentBody != null ?
		ComponentBody.ParentBody.Entity.FindComponent<ComponentMount>() : null;

		public ComponentLocomotion ComponentLocomotion
		{
			get;
			private set;
		}

		public ComponentPlayer ComponentPlayer;

		public void Update(float dt)
		{
			PlayerInput playerInput = ComponentInput.PlayerInput;
			ComponentVehicle componentVehicle = null;
			if (Mount != null)
			{
				componentVehicle = Mount.Entity.FindComponent<ComponentVehicle>();
			}
			if (componentVehicle != null)
			{
				componentVehicle.TurnOrder = playerInput.Move.X;
				componentVehicle.MoveOrder = playerInput.Move.Z;
				componentVehicle.FlyOrder = new Vector3(0f, playerInput.Move.Y, 0f);
				// Takes the larger of the jump button (1 or 0) and the locomotion's own jump
				// order, so either source can make the vehicle jump.
				componentVehicle.JumpOrder = MathUtils.Max((float)(playerInput.Jump ? 1 : 0), ComponentLocomotion.JumpOrder);
				ComponentLocomotion.LookOrder = new Vector2(playerInput.Look.X, 0f);
				// Together with the line above, the result is (Look.X, ±Look.Y). For Look (0.2,
				// 0.5) it is (0.2, 0.5), or (0.2, -0.5) when the vertical axis is flipped.
				ComponentLocomotion.LookOrder += playerInput.Look * (SettingsManager.FlipVerticalAxis ? new Vector2(0f, -1f) : new Vector2(0f, 1f));
			}
		}

		public UpdateOrder UpdateOrder => UpdateOrder.Default;

		public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
		{
			base.Load(valuesDictionary, idToEntityMap);
			Name = valuesDictionary.GetValue<string>("Name");
			// Each lookup here throws if the entity or project lacks that component or subsystem,
			// so a missing part makes loading fail rather than leave Update with a null.
			ComponentHealth = Entity.FindComponent<ComponentHealth>(throwOnError: true);
			ComponentBody = Entity.FindComponent<ComponentBody>(throwOnError: true);
			ComponentPlayer = Entity.FindComponent<ComponentPlayer>(throwOnError: true);
			ComponentLocomotion = base.Entity.FindComponent<ComponentLocomotion>(throwOnError: true);
			m_subsystemGameInfo = base.Project.FindSubsystem<SubsystemGameInfo>(throwOnError: true);
			m_subsystemTime = base.Project.FindSubsystem<SubsystemTime>(throwOnError: true);
			m_subsystemAudio = base.Project.FindSubsystem<SubsystemAudio>(throwOnError: true);
			m_subsystemTerrain = base.Project.FindSubsystem<SubsystemTerrain>(throwOnError: true);
			ComponentGui = base.Entity.FindComponent<ComponentGui>(throwOnError: true);
			ComponentInput = Entity.FindComponent<ComponentInput>(throwOnError: true);
			ComponentMiner = Entity.FindComponent<ComponentMiner>(throwOnError: true);
		}

		public override void Save(ValuesDictionary valuesDictionary, EntityToIdMap entityToIdMap)
		{
			base.Save(valuesDictionary, entityToIdMap);
			valuesDictionary.SetValue("Name", Name);
		}
	}
}
