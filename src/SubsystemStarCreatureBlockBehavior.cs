/*
 * Adds projectile behavior for blocks 111, 125, 244 and the spear at index 116. On firing,
 * StarCreature spear variants have their velocity rescaled to the variant's speed. Items chosen by
 * crafting id, or the exact value 229620, get a particle trail and disappear when they stop. On a
 * hit, the owner's miner and attack behavior decide how long a buff lasts and how likely it is.
 * Spawn balls, the "LoongLance" and each ball kind then take their own branch. Load must run
 * before either callback.
 */
using Engine;
using Engine.Graphics;
using Game;
using GameEntitySystem;
using System;
using TemplatesDatabase;

namespace Mod
{
    public class SubsystemStarCreatureBlockBehavior : SubsystemBlockBehavior
    {
        public Game.Random m_random = new Game.Random();
        public SubsystemAudio m_subsystemAudio;
        public SubsystemProjectiles m_subsystemProjectiles;
        public override int[] HandledBlocks
        {
            get => new int[] { 111, 125, DiamondSpearBlock.Index, 244 };
        }
        public override void Load(ValuesDictionary valuesDictionary)
        {
            base.Load(valuesDictionary);
            m_subsystemAudio = Project.FindSubsystem<SubsystemAudio>(throwOnError: true);
            m_subsystemProjectiles = Project.FindSubsystem<SubsystemProjectiles>(throwOnError: true);
        }

        public override void OnFiredAsProjectile(Projectile projectile)
        {
            int value = projectile.Value;
            // Scales by variant speed over base speed: with a variant speed of 30 and a base speed
            // of 20, the launch velocity grows by a factor of 1.5.
            if (StarCreature.GetBlockType(value, 2) == 1 && BlocksManager.Blocks[Terrain.ExtractContents(value)] is DiamondSpearBlock block)
            {
                // 速度根据 StarCreature 设置修改
                projectile.Velocity = projectile.Velocity * block.GetProjectileSpeed(value) / block.ProjectileSpeed;
            }
            // Only the first matching branch runs, and each one attaches a trail and makes the
            // projectile disappear when it stops.
            if (StarCreature.GetCraftingIdByValue(value) == "RFGbladder")
            {
                // This trail is smoke, and the projectile is also made incendiary.
                m_subsystemProjectiles.AddTrail(projectile, Vector3.Zero, new SmokeTrailParticleSystem(15, m_random.Float(0.75f, 1.5f), 3f, new Color(255, 140, 192)));
                projectile.IsIncendiary = true;
                projectile.ProjectileStoppedAction = ProjectileStoppedAction.Disappear;
            }
            else if (StarCreature.GetCraftingIdByValue(value) == "AWBall")
            {
                TrailParticleSystem trailParticleSystem = new TrailParticleSystem(15, m_random.Float(0.75f, 1.5f), 3f, new Color(255, 255, 255));
                m_subsystemProjectiles.AddTrail(projectile, Vector3.Zero, trailParticleSystem);
                projectile.ProjectileStoppedAction = ProjectileStoppedAction.Disappear;
            }
            else if (StarCreature.GetCraftingIdByValue(value) == "AFBall")
            {
                TrailParticleSystem trailParticleSystem = new TrailParticleSystem(15, m_random.Float(0.75f, 1.5f), 3f, new Color(255, 255, 255));
                m_subsystemProjectiles.AddTrail(projectile, Vector3.Zero, trailParticleSystem);
                // The texture and slot count are set after AddTrail on the same trail object, so
                // they apply to the trail already attached.
                trailParticleSystem.Texture = ContentManager.Get<Texture2D>("Textures/SnowParticle");
                trailParticleSystem.TextureSlotsCount = 4;
                projectile.ProjectileStoppedAction = ProjectileStoppedAction.Disappear;
            }
            else if (value == 229620)
            {
                // The exact value 229620 uses a smaller random range, 0.25 to 0.5 instead of 0.75
                // to 1.5, for the trail's second argument.
                TrailParticleSystem trailParticleSystem = new TrailParticleSystem(15, m_random.Float(0.25f, 0.5f), 3f, new Color(255, 255, 255));
                m_subsystemProjectiles.AddTrail(projectile, Vector3.Zero, trailParticleSystem);
                trailParticleSystem.Texture = ContentManager.Get<Texture2D>("Textures/PukeParticle");
                trailParticleSystem.TextureSlotsCount = 3;
                projectile.ProjectileStoppedAction = ProjectileStoppedAction.Disappear;
            }
            else if (StarCreature.GetCraftingIdByValue(value) == "XWShield")
            {
                TrailParticleSystem trailParticleSystem=new TrailParticleSystem(15, m_random.Float(0.75f, 1.5f), 3f, new Color(90, 80, 100));
                m_subsystemProjectiles.AddTrail(projectile, Vector3.Zero, trailParticleSystem);
                trailParticleSystem.Texture = ContentManager.Get<Texture2D>("Textures/Clouds");
                trailParticleSystem.TextureSlotsCount = 1;
                projectile.ProjectileStoppedAction = ProjectileStoppedAction.Disappear;
            }
        }
        public override bool OnHitAsProjectile(CellFace? cellFace, ComponentBody componentBody, WorldItem worldItem)
        {
            int value = worldItem.Value;
            string id = StarCreature.GetCraftingIdByValue(value);
            Projectile projectile = worldItem as Projectile;
            // These defaults apply when there is no owner or the owner lacks the component: a buff
            // lasts 5 and lands with probability 0.3.
            float duration = 5f;
            float buffProb = 0.3f;
            if (projectile.Owner != null)
            {
                ComponentMiner componentMiner = projectile.Owner.Entity.FindComponent<ComponentMiner>();
                if (componentMiner != null)
                {
                    // The owner's attack power becomes the buff duration, so an owner with attack
                    // power 8 gives buffs of 8, and 4 for the halved XWShield buff.
                    duration = componentMiner.AttackPower;
                }
                ComponentAttackBehavior attackBehavior = projectile.Owner.Entity.FindComponent<ComponentAttackBehavior>();
                if (attackBehavior != null)
                {
                    // The owner's chance of chasing non-players is reused as the buff chance. Each
                    // roll below tests Float(0, 1) < buffProb, so 0.3 lands about 30% of the time.
                    buffProb = attackBehavior.m_chaseNonPlayerProbability;
                }
            }
            // A spawn ball makes one creature of its template in the cell where it lands and is
            // used up.
            if (Terrain.ExtractContents(value) == DiamondChunkBlock.Index && StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 2)
            {
                // The ball's template comes from the value's data, and the cell is the one holding
                // the item: position (10.7, 64.2, 3.4) gives cell (10, 64, 3).
                DiamondChunkBlock.BallType ballType = ((DiamondChunkBlock)BlocksManager.Blocks[DiamondChunkBlock.Index]).GetBallType(Terrain.ExtractData(value));
                Point3 point = new Point3(Terrain.ToCell(worldItem.Position.X), Terrain.ToCell(worldItem.Position.Y), Terrain.ToCell(worldItem.Position.Z));
                Project.FindSubsystem<SubsystemCreatureSpawn>(throwOnError: true).SpawnCreatures(new SubsystemCreatureSpawn.CreatureType(ballType.TemplateName, SpawnLocationType.Surface, false, false), ballType.TemplateName, point, 1);
                return true;
            }
            if (StarCreature.GetCraftingIdByValue(value) == "LoongLance")
            {
                if (componentBody == null)
                {
                    // On terrain, the owner's body moves to the lance's position and a throw sound
                    // plays there. In water, or with no owner, nothing happens. Both cases return
                    // false.
                    if (projectile.Owner != null && !projectile.IsInWater)
                    {
                        projectile.Owner.ComponentBody.Position = worldItem.Position;
                        m_subsystemAudio.PlaySound("Audio/Throw", 1f, 0f, worldItem.Position, 3f, true);
                        return false;
                    }
                }
                else
                {
                    // 命中实体时矫正速度
                    DiamondSpearBlock block1 = BlocksManager.Blocks[Terrain.ExtractContents(value)] as DiamondSpearBlock;
                    // Undoes the launch scaling: with variant speed 30 and base speed 20, the
                    // earlier factor of 1.5 is cancelled by 20/30, bringing the velocity back to
                    // the base spear's scale.
                    projectile.Velocity *= block1.ProjectileSpeed / block1.GetProjectileSpeed(value);
                }
            }
            else if (id == "AWBall")
            {
                // Each ball branch acts only on a struck body and then returns true; hitting
                // terrain falls through to false.
                if (componentBody != null)
                {
                    ComponentHealth componentHealth1 = componentBody.Entity.FindComponent<ComponentHealth>();
                    ComponentBuff buff = componentBody.Entity.FindComponent<ComponentBuff>();
                    if(buff != null)
                    {
                        // This buff is added with no owner, while the "冰冻" and "中毒" buffs below
                        // pass the projectile owner.
                        if(m_random.Float(0f, 1f) < buffProb)
                            buff.AddBuff("水下呼吸", duration, null);
                    }
                    ComponentPlayer componentPlayer = componentBody.Entity.FindComponent<ComponentPlayer>();
                    if (componentPlayer != null)
                    {
                        // A struck player also gains 1 wetness, whether or not the buff roll
                        // succeeds.
                        componentPlayer.ComponentVitalStats.Wetness += 1f;
                    }
                    return true;
                }                
            }
            else if(id == "AFBall")
            {
                if (componentBody != null)
                {
                    ComponentHealth componentHealth = componentBody.Entity.FindComponent<ComponentHealth>();
                    ComponentBuff buff = componentBody.Entity.FindComponent<ComponentBuff>();
                    if (buff != null)
                    {
                        if (m_random.Float(0f, 1f) < buffProb)
                            buff.AddBuff("冰冻", duration, projectile.Owner);
                    }
                    return true;
                }
            }
            else if(value == 229620)
            {
                if (componentBody != null)
                {
                    ComponentHealth componentHealth = componentBody.Entity.FindComponent<ComponentHealth>();
                    ComponentBuff buff = componentBody.Entity.FindComponent<ComponentBuff>();
                    if (buff != null)
                    {
                        if (m_random.Float(0f, 1f) < buffProb)
                            buff.AddBuff("中毒", duration, projectile.Owner);
                    }
                    return true;
                }
            }
            else if(id == "XWShield")
            {
                if (componentBody != null)
                {
                    ComponentHealth componentHealth = componentBody.Entity.FindComponent<ComponentHealth>();
                    ComponentBuff buff = componentBody.Entity.FindComponent<ComponentBuff>();
                    if (buff != null)
                    {
                        // This buff lasts half the computed duration, for example 2.5 with the
                        // default of 5.
                        if (m_random.Float(0f, 1f) < buffProb)
                            buff.AddBuff("眩晕", duration/2, null);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
