/*
 * Turns use of block 125 into a targeted lightning strike when the held item's crafting id is
 * "ThorsHammer". OnUse picks a body along the use ray between distance 0 and 20. If that body has
 * no health component or still has health, it asks SubsystemRemoteAttack to strike it with the
 * item's melee power and wears the tool by one point. Load must run first to resolve the
 * subsystems OnUse relies on.
 */
using Engine;
using Engine.Graphics;
using Game;
using GameEntitySystem;
using System;
using TemplatesDatabase;

namespace Mod
{
    public class SubsystemLightningBlockBehavior : SubsystemBlockBehavior
    {
        private PrimitivesRenderer3D m_primitivesRenderer3d = new PrimitivesRenderer3D();
        private Game.Random m_random = new Game.Random();
        public SubsystemAudio m_subsystemAudio;
        private SubsystemTime m_subsystemTime;
        private SubsystemGameInfo m_subsystemGameInfo;
        private SubsystemBodies m_subsystemBodies;
        private ComponentCreatureModel ComponentCreatureModel;
        private Vector3? m_lightningStrikePosition;
        private float m_lightningStrikeBrightness;
        private double m_lastLightningStrikeTime;
        public SubsystemRemoteAttack subsystemRemoteAttack;
        public SubsystemSky m_subsystemSky;

        public override int[] HandledBlocks
        {
            get { return new int[1] { 125 }; }
        }
        public override bool OnUse(Ray3 ray3, ComponentMiner componentMiner)
        {
            int activeBlockValue = componentMiner.ActiveBlockValue;
            // The block is looked up from the value's contents so that GetMeleePower below answers
            // for this exact value, including StarCreature variants.
            Block block = BlocksManager.Blocks[Terrain.ExtractContents(activeBlockValue)];
            if (StarCreature.GetCraftingIdByValue(activeBlockValue) == "ThorsHammer")
            {
                BodyRaycastResult? raycastResult = StarCreature.PickBody(componentMiner, ray3.Position, ray3.Direction, 0f, 20f);
                if (raycastResult.HasValue)
                {
                    ComponentHealth componentHealth = raycastResult.Value.ComponentBody.Entity.FindComponent<ComponentHealth>();
                    // A body with no ComponentHealth counts as a valid target; only a body already
                    // at zero health or below is skipped.
                    if(componentHealth == null || componentHealth.Health > 0f)
                    {
                        ComponentCreatureModel = componentMiner.ComponentCreature.ComponentCreatureModel;
                        subsystemRemoteAttack.MakeLightningStrike(raycastResult.Value.ComponentBody, componentMiner.ComponentCreature, block.GetMeleePower(activeBlockValue));
                        componentMiner.DamageActiveTool(1);
                        // Returning true reports the use as handled; every path that does not
                        // strike returns false.
                        return true;
                    }
                }
            }
            return false;
        }
        public override void Load(ValuesDictionary valuesDictionary)
        {
            base.Load(valuesDictionary);
            m_subsystemAudio = Project.FindSubsystem<SubsystemAudio>(throwOnError: true);
            m_subsystemTime = Project.FindSubsystem<SubsystemTime>(throwOnError: true);
            m_subsystemGameInfo = Project.FindSubsystem<SubsystemGameInfo>(throwOnError: true);
            subsystemRemoteAttack = Project.FindSubsystem<SubsystemRemoteAttack>();
            m_subsystemSky = Project.FindSubsystem<SubsystemSky>(throwOnError: true);
        }
    }
}
