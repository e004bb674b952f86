/*
 * Keeps a fixed set of eight named, timed effects on one creature entity and applies them every
 * frame. Load caches the sibling components and records the template's mass, locomotion speeds,
 * breathing mode and fire resilience as baselines. It also fills the Buffs dictionary with
 * durations written by Save and, for players, hangs a vertical panel of labels on the HUD. Each
 * Update either applies an active buff's effect, draws its particles and label and counts its
 * duration down by dt, or, for a buff at zero, stops its particles and for some buffs writes the
 * baselines back. AddBuff and RemoveBuff only change durations, and every effect follows on the
 * next Update.
 */
using System.Collections.Generic;
using Engine;
using Engine.Graphics;
using Engine.Media;
using GameEntitySystem;
using Game;
using TemplatesDatabase;

namespace Mod
{
    /// <summary>
    /// Buff机制,管理玩家、动物的各种正面和负面Buff
    /// </summary>
    public class ComponentBuff : Component, IUpdateable
    {
        /// <summary>
        /// One timed effect whose entry in Buffs lasts for the component's lifetime. It is active
        /// while duration is above zero, and it owns a particle system only from its first active
        /// Update until it expires or OnEntityRemoved stops it.
        /// </summary>
        public class Buff
        {
            /// <summary>
            /// Creature credited for damage the buff deals, which is 冰冻 and 中毒 on non-players.
            /// AddBuff overwrites it on every call, and the inactive branch of Update clears it.
            /// </summary>
            public ComponentCreature fromCreature;
            /// <summary>
            /// Remaining seconds. Update subtracts dt each frame and clamps at 0, while AddBuff
            /// adds to it, so repeated applications stack: 3 s left plus AddBuff(name, 5) gives 8
            /// s.
            /// </summary>
            public float duration = 0;
            /// <summary>
            /// Created lazily by Update on the buff's first active frame and registered with the
            /// particle subsystem. It is set to null once stopped, so the next activation builds a
            /// fresh one.
            /// </summary>
            public BuffParticleSystem onBuffParticleSystem;
            /// <summary>
            /// HUD line showing the buff name and the whole seconds left. Load puts it in the stack
            /// panel and Update toggles its visibility.
            /// </summary>
            public LabelWidget labelWidget;

            public Buff()
            {
                // Created hidden so that a buff with no time left shows nothing until Update makes
                // it visible.
                labelWidget = new LabelWidget()
                {
                    Font = ContentManager.Get<BitmapFont>("Fonts/Pericles"),
                    IsVisible = false
                };
            }
        }

        /// <summary>
        /// 游戏时间
        /// </summary>
        private SubsystemTime m_subsystemTime;

        /// <summary>
        /// 音频
        /// </summary>
        private SubsystemAudio m_subsystemAudio;

        /// <summary>
        /// 粒子系统
        /// </summary>
        private SubsystemParticles m_subsystemParticles;

        /// <summary>
        /// Creature
        /// </summary>
        private ComponentCreature m_componentCreature;

        /// <summary>
        /// 刚体
        /// </summary>
        private ComponentBody m_componentBody;

        //质量
        private float oldMass;

        /// <summary>
        /// 移动速度
        /// </summary>
        private ComponentLocomotion m_componentLocomotion;

        //游泳速度
        private float oldSwimSpeed;

        //步行速度
        private float oldWalkSpeed;

        //转轴速度
        private float oldTrunSpeed;

        //飞行速度
        private float oldFlySpeed;

        //跳跃速度
        private float oldJumpSpeed;

        /// <summary>
        /// 健康信息
        /// </summary>
        private ComponentHealth m_componentHealth;

        //呼吸模式
        private BreathingMode oldBreathingMode;

        //耐火性
        private float oldFireResilience;

        /// <summary>
        /// 玩家信息
        /// </summary>
        private ComponentPlayer m_componentPlayer;

        /// <summary>
        /// 玩家HUD中的Buff标签面板
        /// </summary>
        private StackPanelWidget m_stackPanelWidget;

        /// <summary>
        /// 攻击行为
        /// </summary>
        private ComponentAttackBehavior m_componentAttackBehavior;

        /// <summary>
        /// Buff字典
        /// </summary>
        private Dictionary<string, Buff> Buffs = new Dictionary<string, Buff>();

        /// <summary>
        /// 更新顺序
        /// </summary>
        public UpdateOrder UpdateOrder
        {
            get { return UpdateOrder.Default; }
        }

        /// <summary>
        /// 组件更新
        /// </summary>
        /// <param name="dt"></param>
        public void Update(float dt)
        {
             // 检查实体是否已添加到项目中，若未添加则不进行更新
            if (!IsAddedToProject)
            {
                // Returning here also freezes every countdown and skips the restore branch for as
                // long as the entity is outside the project.
                return;
            }
            // 遍历Buffs字典中的所有Buff
            foreach (var keyValue in Buffs)
            {
                // 检查Buff的持续时间是否大于0
                if (keyValue.Value.duration > 0)
                {
                    // 根据Buff的名称执行不同的逻辑
                    // 处理“水下呼吸”Buff
                    if (keyValue.Key == "水下呼吸")
                    {
                        // 如果原呼吸模式为空气呼吸，将呼吸模式改为水中呼吸，否则改为空气呼吸
                        if (oldBreathingMode==BreathingMode.Air)
                        {
                            // The swap is chosen from the baseline read in Load, not the current
                            // mode, so setting it every frame gives the same result each time. A
                            // template with Air becomes Water, any other becomes Air, and the
                            // inactive branch later writes the baseline back.
                            m_componentHealth.BreathingMode = BreathingMode.Water;
                        }
                        else
                            m_componentHealth.BreathingMode = BreathingMode.Air;
                        //如果Buff的粒子系统为空
                        if (keyValue.Value.onBuffParticleSystem == null)
                        {
                            //创建Buff的粒子系统
                            keyValue.Value.onBuffParticleSystem = new BuffParticleSystem(10) { Texture = ContentManager.Get<Texture2D>("Textures/Moon5") };
                            // Registered once per activation. Without the null check above, a new
                            // system would be added every frame.
                            m_subsystemParticles.AddParticleSystem(keyValue.Value.onBuffParticleSystem);
                        }

                        //修改Buff粒子系统
                        BoundingBox bb = m_componentBody.BoundingBox;
                        // Centres the effect on the middle of the body's bounding box, recomputed
                        // each frame so that it follows the creature.
                        keyValue.Value.onBuffParticleSystem.Position = 0.5f * (bb.Min + bb.Max);
                        // Half of the narrower horizontal extent: a box 0.8 wide in X and 0.6 in Z
                        // gives a radius of 0.3.
                        keyValue.Value.onBuffParticleSystem.Radius = 0.5f * MathUtils.Min(bb.Max.X - bb.Min.X, bb.Max.Z - bb.Min.Z);
                        // The blend factor is (duration - AirCapacity) / duration, clamped to
                        // 0..1. With 10 s left and AirCapacity 5 it is 0.5, halfway between the
                        // two colors. The divisor can't be zero because this branch runs only
                        // while duration is above zero.
                        keyValue.Value.onBuffParticleSystem.Color = Color.Lerp(Color.LightBlue, Color.Blue, MathUtils.Saturate((keyValue.Value.duration - m_componentHealth.AirCapacity) / keyValue.Value.duration));
                        // Particle size follows the body's horizontal box size, so larger
                        // creatures get larger particles.
                        keyValue.Value.onBuffParticleSystem.Size = m_componentBody.BoxSize.XZ * 0.2f;
                    }
                    //处理“恢复”Buff
                    else if (keyValue.Key == "恢复")
                    {
                        //每帧持续增加生命值
                        m_componentHealth.Heal(0.001f);
                        // The sickness timer is reached through ComponentPlayer, so this part
                        // applies only to players. The Heal above adds a fixed 0.001 per Update
                        // call regardless of dt, while the sickness timer drops 100 per second, so
                        // 0.5 s of buff removes 50.
                        if (m_componentPlayer!=null)
                        {   
                            //减少玩家病症时间
                            m_componentPlayer.ComponentSickness.m_sicknessDuration = MathUtils.Max(m_componentPlayer.ComponentSickness.m_sicknessDuration - 100f * dt, 0f);
                        }
                        //创建Buff的粒子系统
                        if (keyValue.Value.onBuffParticleSystem == null)
                        {
                            keyValue.Value.onBuffParticleSystem = new BuffParticleSystem(10) { Texture = ContentManager.Get<Texture2D>("Textures/Star") };
                            m_subsystemParticles.AddParticleSystem(keyValue.Value.onBuffParticleSystem);
                        }

                        BoundingBox bb = m_componentBody.BoundingBox;
                        keyValue.Value.onBuffParticleSystem.Position = 0.5f * (bb.Min + bb.Max);
                        keyValue.Value.onBuffParticleSystem.Radius = 0.5f * MathUtils.Min(bb.Max.X - bb.Min.X, bb.Max.Z - bb.Min.Z);
                        // Uses the same duration-versus-AirCapacity blend as the other buffs, here
                        // from light green to green.
                        keyValue.Value.onBuffParticleSystem.Color = Color.Lerp(Color.LightGreen, Color.Green, MathUtils.Saturate((keyValue.Value.duration - m_componentHealth.AirCapacity) / keyValue.Value.duration));
                        keyValue.Value.onBuffParticleSystem.Size = m_componentBody.BoxSize.XZ * 0.1f;
                    }
                    //处理“御寒”Buff
                    else if (keyValue.Key == "御寒")
                    {   
                        //将玩家体温保持为15摄氏度
                        if (m_componentPlayer!=null)
                        {
                            // Temperature is overwritten with 15 on every active frame, so any
                            // change made elsewhere is undone on each Update. The inactive branch
                            // has no case for this buff, so the temperature is left as it is when
                            // the buff ends.
                            m_componentPlayer.ComponentVitalStats.Temperature = 15;
                        }
                        if (keyValue.Value.onBuffParticleSystem == null)
                        {
                            keyValue.Value.onBuffParticleSystem = new BuffParticleSystem(10) { Texture = ContentManager.Get<Texture2D>("Textures/Star") };
                            m_subsystemParticles.AddParticleSystem(keyValue.Value.onBuffParticleSystem);
                        }

                        BoundingBox bb = m_componentBody.BoundingBox;
                        keyValue.Value.onBuffParticleSystem.Position = 0.5f * (bb.Min + bb.Max);
                        keyValue.Value.onBuffParticleSystem.Radius = 0.5f * MathUtils.Min(bb.Max.X - bb.Min.X, bb.Max.Z - bb.Min.Z);
                        // Yellow-to-red with the same blend factor as the other buffs.
                        keyValue.Value.onBuffParticleSystem.Color= Color.Lerp(Color.Yellow, Color.Red, MathUtils.Saturate( (keyValue.Value.duration  -m_componentHealth.AirCapacity) /keyValue.Value.duration));
                        keyValue.Value.onBuffParticleSystem.Size = m_componentBody.BoxSize.XZ * 0.1f;
                    }
                    //处理“避火”Buff
                    else if(keyValue.Key == "避火")
                    {   
                        //设置耐火性为无穷大
                        m_componentHealth.FireResilience = float.PositiveInfinity;
                        //逐渐降低体温
                        if (m_componentPlayer!=null)
                        {
                            //体温高于15度时每帧下降1摄氏度，不高于15度时温度不变化
                            if (m_componentPlayer.ComponentVitalStats.Temperature > 15)
                            {
                                // Steps 1 degree per Update call rather than per second and stops
                                // at the first value not above 15. From 18 it takes three frames
                                // to reach 15.
                                m_componentPlayer.ComponentVitalStats.Temperature -= 1;
                            }
                        }

                        //每帧都将火焰组件的粒子效果停掉，并将粒子系统赋值为空
                        ComponentOnFire componentOnFire = m_componentBody.Entity.FindComponent<ComponentOnFire>();
                        // Checked every frame, so a flame particle system that reappears on the
                        // fire component is stopped and dropped again on the next Update while the
                        // buff lasts.
                        if (componentOnFire != null && componentOnFire.m_onFireParticleSystem != null)
                        {
                            componentOnFire.m_onFireParticleSystem.IsStopped = true;
                            componentOnFire.m_onFireParticleSystem = null;
                        }
                        //创建Buff的粒子系统
                        if (keyValue.Value.onBuffParticleSystem == null)
                        {
                            keyValue.Value.onBuffParticleSystem = new BuffParticleSystem(10) { Texture = ContentManager.Get<Texture2D>("Textures/Star") };
                            m_subsystemParticles.AddParticleSystem(keyValue.Value.onBuffParticleSystem);
                        }
                       
                        BoundingBox bb = m_componentBody.BoundingBox;
                        keyValue.Value.onBuffParticleSystem.Position = 0.5f * (bb.Min + bb.Max);
                        keyValue.Value.onBuffParticleSystem.Radius = 0.5f * MathUtils.Min(bb.Max.X - bb.Min.X, bb.Max.Z - bb.Min.Z);
                        // No Color is set for this buff, so the label below copies whatever color
                        // the particle system already has.
                        keyValue.Value.onBuffParticleSystem.Size = m_componentBody.BoxSize.XZ * 0.1f;
                    }
                    //处理“抗爆”Buff
                    else if(keyValue.Key == "抗爆")
                    {
                        //将生物质量设置为极其大的数，使其难以被炸飞
                        m_componentBody.Mass = 1e6f;
                        // The player case replaces the 1e6 set just above, so a Level of 3 gives
                        // 3e6. Mass is reapplied every frame and goes back to the Load baseline
                        // only in the inactive branch.
                        if (m_componentPlayer!=null)
                        {
                            //等级越高，玩家质量越大，玩家质量为等级*1e6
                            m_componentBody.Mass = m_componentPlayer.PlayerData.Level * 1e6f;
                        }
                        if (keyValue.Value.onBuffParticleSystem == null)
                        {
                            // Uses four particles instead of the ten used by the other buffs.
                            keyValue.Value.onBuffParticleSystem = new BuffParticleSystem(4) { Texture = ContentManager.Get<Texture2D>("Textures/Moon5") };
                            m_subsystemParticles.AddParticleSystem(keyValue.Value.onBuffParticleSystem);
                        }
                        BoundingBox bb = m_componentBody.BoundingBox;
                        keyValue.Value.onBuffParticleSystem.Position = 0.5f * (bb.Min + bb.Max);
                        // Twice the radius the other buffs use: the full narrower horizontal
                        // extent instead of half of it.
                        keyValue.Value.onBuffParticleSystem.Radius = 1f * MathUtils.Min(bb.Max.X - bb.Min.X, bb.Max.Z - bb.Min.Z);
                        keyValue.Value.onBuffParticleSystem.Color = Color.Lerp(Color.Gray, Color.DarkGray, MathUtils.Saturate((keyValue.Value.duration  -m_componentHealth.AirCapacity)/ keyValue.Value.duration));
                        // 1.5 times the horizontal box size, much larger than the other buffs'
                        // particles.
                        keyValue.Value.onBuffParticleSystem.Size =1.5f *m_componentBody.BoxSize.XZ ;
                        keyValue.Value.onBuffParticleSystem.MoveAble = false;//炸弹粒子不能移动
                    }
                    //处理“冰冻”Buff
                    else if(keyValue.Key == "冰冻")
                    {
                        //设置耐火性为无穷大，使其难以被火焰造成伤害
                        m_componentHealth.FireResilience = float.PositiveInfinity;
                        //每2秒玩家体温降低一度
                        if (m_subsystemTime.PeriodicGameTimeEvent(2, 0)) 
                        {
                            // Runs once per 2 s of game time through PeriodicGameTimeEvent(2, 0).
                            // Players lose 1 degree, floored at 0, so from 5 degrees the floor is
                            // reached after 10 s.
                            if (m_componentPlayer != null)
                            {
                                m_componentPlayer.ComponentVitalStats.Temperature= MathUtils.Max(m_componentPlayer.ComponentVitalStats.Temperature - 1, 0);
                            }
                            else//非玩家生物，如果存在生命值则每2秒伤害生物，生命值为0则生物死亡
                            {
                                // Non-players take 0.05 damage per tick, with fromCreature as the
                                // attacker and the given cause string. Twenty ticks, which is 40
                                // s, add up to 1.0 of damage.
                                m_componentCreature.ComponentHealth.Injure(0.05f, keyValue.Value.fromCreature, false, (object)"冻死");
                            }
                        }
                        //冰冻下每帧停掉火焰组件的粒子效果
                        ComponentOnFire componentOnFire = m_componentBody.Entity.FindComponent<ComponentOnFire>();
                        // Same flame suppression as in 避火, repeated here so it also works when
                        // only this buff is active.
                        if (componentOnFire != null && componentOnFire.m_onFireParticleSystem != null)
                        {
                            componentOnFire.m_onFireParticleSystem.IsStopped = true;
                            componentOnFire.m_onFireParticleSystem = null;
                        }
                        //眩晕状态时的速度都为0，不能叠加，检测到眩晕附加速度为0是保持原速矮化，不是的话都变为0
                        if (Buffs["眩晕"].duration == 0)
                        {
                            //速度变为原来的0.3倍
                            //速度
                            m_componentLocomotion.WalkSpeed = 0.3f * oldWalkSpeed;
                            // Speeds are set from the Load baselines, not multiplied from the
                            // current values, so repeating them each frame doesn't compound: a
                            // baseline WalkSpeed of 4 stays at 1.2. 眩晕 takes precedence, because
                            // its own branch sets all speeds to 0.
                            m_componentLocomotion.SwimSpeed= 0.3f * oldSwimSpeed;
                            m_componentLocomotion.FlySpeed= 0.3f * oldFlySpeed;
                            m_componentLocomotion.JumpSpeed= 0.3f * oldJumpSpeed;
                            m_componentLocomotion.TurnSpeed= 0.3f * oldTrunSpeed;
                        }
                        
                        //创建Buff的粒子系统
                        if (keyValue.Value.onBuffParticleSystem == null)
                        {
                            keyValue.Value.onBuffParticleSystem = new BuffParticleSystem(10) { Texture = ContentManager.Get<Texture2D>("Textures/Clouds") };
                            m_subsystemParticles.AddParticleSystem(keyValue.Value.onBuffParticleSystem);
                        }
                        BoundingBox bb = m_componentBody.BoundingBox;
                        keyValue.Value.onBuffParticleSystem.Position = 0.5f * (bb.Min + bb.Max);
                        keyValue.Value.onBuffParticleSystem.Radius = 0.5f * MathUtils.Min(bb.Max.X - bb.Min.X, bb.Max.Z - bb.Min.Z);
                        // No Color is set here either, so the label takes the particle system's
                        // current color.
                        keyValue.Value.onBuffParticleSystem.Size=m_componentBody.BoxSize.XZ*0.5f;
                    }
                    //处理“中毒”Buff
                    else if(keyValue.Key== "中毒")
                    {
                        //玩家进入生病状态
                        if (m_componentPlayer != null) 
                        {
                            if (m_componentPlayer.ComponentSickness.IsSick == false) //防止持续时间结束后任然判定为生病，而无法退出
                            {
                                // StartSickness is called only when the player isn't already sick,
                                // so the sickness isn't restarted on every frame of the buff.
                                m_componentPlayer.ComponentSickness.StartSickness();
                            }
                        }
                        else//非玩家生物，如果存在生命值则每2秒伤害生物，生命值为0则生物死亡
                        {
                            // Creatures without ComponentPlayer take 0.05 damage every 2 s of game
                            // time instead, credited to fromCreature.
                            if (m_subsystemTime.PeriodicGameTimeEvent(2, 0))
                            {
                                m_componentCreature.ComponentHealth.Injure(0.05f, keyValue.Value.fromCreature, false, (object)"毒死");
                            }
                        }
                        //眩晕状态时的速度都为0，不能叠加，检测到眩晕附加速度为0是保持原速矮化，不是的话都变为0
                        if (Buffs["眩晕"].duration == 0 && Buffs["冰冻"].duration == 0)
                        {
                            //速度变为原来的0.5倍
                            //速度
                            m_componentLocomotion.WalkSpeed = 0.5f * oldWalkSpeed;
                            // Poison slows to half speed only when neither 眩晕 nor 冰冻 is active.
                            // The strongest slowdown therefore wins: 眩晕 gives 0, 冰冻 gives 0.3x and
                            // 中毒 gives 0.5x.
                            m_componentLocomotion.SwimSpeed = 0.5f * oldSwimSpeed;
                            m_componentLocomotion.FlySpeed = 0.5f * oldFlySpeed;
                            m_componentLocomotion.JumpSpeed = 0.5f * oldJumpSpeed;
                            m_componentLocomotion.TurnSpeed = 0.5f * oldTrunSpeed;
                        }

                        //创建Buff的粒子系统
                        if (keyValue.Value.onBuffParticleSystem == null)
                        {
                            keyValue.Value.onBuffParticleSystem = new BuffParticleSystem(10) { Texture = ContentManager.Get<Texture2D>("Textures/PukeParticle") };
                            m_subsystemParticles.AddParticleSystem(keyValue.Value.onBuffParticleSystem);
                        }
                        BoundingBox bb = m_componentBody.BoundingBox;
                        keyValue.Value.onBuffParticleSystem.Position = 0.5f * (bb.Min + bb.Max);
                        keyValue.Value.onBuffParticleSystem.Radius = 0.5f * MathUtils.Min(bb.Max.X - bb.Min.X, bb.Max.Z - bb.Min.Z);
                        keyValue.Value.onBuffParticleSystem.Color = Color.Lerp(Color.DarkYellow, Color.DarkGreen, MathUtils.Saturate((keyValue.Value.duration - m_componentHealth.AirCapacity) / keyValue.Value.duration));
                        keyValue.Value.onBuffParticleSystem.Size = m_componentBody.BoxSize.XZ * 0.2f;
                        keyValue.Value.onBuffParticleSystem.TextureSlotsCount = 3;
                    }
                    //处理“眩晕”Buff
                    else if(keyValue.Key == "眩晕")
                    {
                        //设置每个速度为0
                        //速度
                        m_componentLocomotion.WalkSpeed = 0;
                        // All five speeds are zeroed without any condition. The 冰冻 and 中毒 branches
                        // check this buff's duration, so they never replace the zero.
                        m_componentLocomotion.TurnSpeed = 0;
                        m_componentLocomotion.FlySpeed = 0;
                        m_componentLocomotion.SwimSpeed =0;
                        m_componentLocomotion.JumpSpeed = 0;

                        //眩晕期间推迟攻击
                        if (m_componentAttackBehavior!=null)
                        {
                            // Refreshed every frame from the shrinking duration, so the delay
                            // always ends 2 s after the stun does. With 3.5 s left it is 5.5.
                            m_componentAttackBehavior.AttackDelay = keyValue.Value.duration+2;//加2隔昏后晃动一下再轮询
                        }
                        //玩家睡眠状态值降低
                        if (m_componentPlayer!=null && m_subsystemTime.PeriodicGameTimeEvent(2, 0))
                        {
                            // Players lose 1 Sleep every 2 s of game time while stunned. This code
                            // doesn't touch non-players' sleep.
                            m_componentPlayer.ComponentVitalStats.Sleep -= 1;
                        }
                         //创建Buff的粒子系统
                        if (keyValue.Value.onBuffParticleSystem==null)
                        {
                            keyValue.Value.onBuffParticleSystem = new BuffParticleSystem(10) { Texture = ContentManager.Get<Texture2D>("Textures/IntroShip") };
                            m_subsystemParticles.AddParticleSystem(keyValue.Value.onBuffParticleSystem);
                        }
                        BoundingBox bb = m_componentBody.BoundingBox;
                        // Unlike the other buffs, this effect sits at the eye position rather than
                        // at the centre of the box.
                        keyValue.Value.onBuffParticleSystem.Position = m_componentCreature.ComponentCreatureModel.EyePosition;
                        keyValue.Value.onBuffParticleSystem.Radius = 0.5f * MathUtils.Min(bb.Max.X - bb.Min.X, bb.Max.Z - bb.Min.Z);
                        keyValue.Value.onBuffParticleSystem.Color = Color.Lerp(Color.Yellow, Color.DarkYellow, MathUtils.Saturate((keyValue.Value.duration - m_componentHealth.AirCapacity) / keyValue.Value.duration));
                        keyValue.Value.onBuffParticleSystem.Size = m_componentBody.BoxSize.XZ * 0.05f;
                        keyValue.Value.onBuffParticleSystem.Speed = 0;
                    }
                    // 更新Buff信息标签的文本和颜色，并显示该标签
                    keyValue.Value.labelWidget.Text = keyValue.Key + ":" + ((int)keyValue.Value.duration ).ToString();
                    // The label color copies the particle system's color, which works because
                    // every branch above has created the system before this line. That holds for
                    // all eight keys Load adds.
                    keyValue.Value.labelWidget.Color = keyValue.Value.onBuffParticleSystem.Color;
                    // The text shows whole seconds with the fraction cut off, so 4.9 reads as 4.
                    // After this the duration drops by dt, clamped at zero. The change is made to
                    // the Buff object, not to the dictionary, so the foreach stays valid.
                    keyValue.Value.labelWidget.IsVisible = true;
                    //无论哪个Buff耐力都做减法
                    keyValue.Value.duration = MathUtils.Max(keyValue.Value.duration - dt, 0f);
                }
                else//耐力为0时关闭Buff
                {
                    //停止Buff粒子系统
                    if (keyValue.Value.onBuffParticleSystem != null)
                    {
                        // This branch runs every frame for every inactive buff, not just once at
                        // expiry, so the restores below keep forcing baselines for as long as the
                        // buff stays at zero. Setting the particle system to null makes the next
                        // activation create a new one.
                        keyValue.Value.onBuffParticleSystem.IsStopped = true;
                        keyValue.Value.onBuffParticleSystem = null;
                    }
                    //禁用Buff标签显示
                    keyValue.Value.labelWidget.IsVisible = false;
                    keyValue.Value.fromCreature = null; //并将Buff赋值的实体赋空
                    
                    //根据buff类型依次还原之前修改的默认参数
                    if (keyValue.Key == "水下呼吸")
                    {
                        // Writes the Load baseline on each inactive frame, so the breathing mode
                        // stays at the template value unless the buff is on.
                        m_componentHealth.BreathingMode = oldBreathingMode;
                    }
                    else if (keyValue.Key == "避火")
                    {
                        //处理“冰冻”Buff时也需要耐火不为无穷，先检测一下冰冻持续时间
                        if (Buffs["冰冻"].duration==0)
                        {
                            // Fire resilience goes back to the baseline only once 冰冻 is also over,
                            // because that buff also sets it to infinity.
                            m_componentHealth.FireResilience = oldFireResilience;
                        }
                        
                    }
                    else if (keyValue.Key == "冰冻")
                    {
                        //冰冻下结束，有三个Debuff相关：眩晕中毒，恢复原速直接改变变量，都不同时持续：眩晕0+中毒0：恢复，眩晕不为0：不动，中毒不为0：中毒改变
                        if (Buffs["眩晕"].duration == 0 && Buffs["中毒"].duration == 0)
                        {
                            //速度
                            m_componentLocomotion.WalkSpeed = oldWalkSpeed;
                            // Speeds come back only when neither 眩晕 nor 中毒 is active. Otherwise
                            // the active buff's branch keeps setting its own speeds.
                            m_componentLocomotion.SwimSpeed = oldSwimSpeed;
                            m_componentLocomotion.FlySpeed = oldFlySpeed;
                            m_componentLocomotion.JumpSpeed = oldJumpSpeed;
                            m_componentLocomotion.TurnSpeed = oldTrunSpeed;
                        }
                        //检测到避火持续时间为0才取消无限耐火性，否则避火火本来就没用不变
                        if (Buffs["避火"].duration==0)
                        {
                            // Mirror of the check in 避火: infinite fire resilience stays while 避火
                            // is still running.
                            m_componentHealth.FireResilience= oldFireResilience;
                        }
                    }
                    else if(keyValue.Key=="中毒")
                    {
                        //冰冻下结束，有三个Debuff相关：眩晕中毒，恢复原速直接改变变量，都不同时持续：眩晕0+中毒0：恢复，冰冻不为0：不动，眩晕不为0：眩晕改变
                        if (Buffs["眩晕"].duration == 0 && Buffs["冰冻"].duration == 0)
                        {
                            //速度
                            m_componentLocomotion.WalkSpeed = oldWalkSpeed;
                            // Same rule as for 冰冻: baseline speeds return only when neither 眩晕 nor
                            // 冰冻 is setting the speeds.
                            m_componentLocomotion.SwimSpeed = oldSwimSpeed;
                            m_componentLocomotion.FlySpeed = oldFlySpeed;
                            m_componentLocomotion.JumpSpeed = oldJumpSpeed;
                            m_componentLocomotion.TurnSpeed = oldTrunSpeed;
                        }
                    }
                    else if (keyValue.Key=="眩晕")
                    {
                        //眩晕下结束，有三个Debuff相关：眩晕中毒，恢复原速直接改变变量，都不同时持续：眩晕冰冻+中毒0：中毒改变速度，眩晕冰冻+中毒：冰冻效果速度，眩晕冰冻+中毒冰冻0：恢复
                        if (Buffs["冰冻"].duration == 0 && Buffs["中毒"].duration == 0)
                        {
                            //速度
                            m_componentLocomotion.WalkSpeed = oldWalkSpeed;
                            // When both 冰冻 and 中毒 are over, the speeds return to baseline. If
                            // either is still on, its branch applies 0.3x or 0.5x instead.
                            m_componentLocomotion.SwimSpeed = oldSwimSpeed;
                            m_componentLocomotion.FlySpeed = oldFlySpeed;
                            m_componentLocomotion.JumpSpeed = oldJumpSpeed;
                            m_componentLocomotion.TurnSpeed = oldTrunSpeed;
                        }
                        

                        //有轮询攻击间隔
                        if (m_componentAttackBehavior!=null)
                        {
                            // Duration is at most zero here, which is zero after the countdown or
                            // RemoveBuff. So AttackDelay is set to that value on every inactive
                            // frame for any creature that has the attack behavior.
                            m_componentAttackBehavior.AttackDelay = keyValue.Value.duration;
                        }
                    }
                    else if (keyValue.Key=="抗爆")
                    {
                        // Mass goes back to the template value read in Load on each frame the buff
                        // is inactive.
                        m_componentBody.Mass = oldMass;
                    }

                }
            }
        }

        /// <summary>
        /// Adds time to a known buff and makes fromCreature its source, replacing any earlier
        /// source, even with null. Unknown names are ignored without error, because only the eight
        /// keys from Load exist. The effect starts on the next Update. Example: AddBuff("中毒") on an
        /// idle buff gives 5 s, and calling it again 2 s later gives 3 + 5 = 8 s.
        /// </summary>
        public void AddBuff(string buffName, float duration = 5f, ComponentCreature fromCreature =null)
        {
            if (Buffs.TryGetValue(buffName, out Buff buff))
            {
                buff.duration += duration;
                buff.fromCreature=fromCreature;
            }
        }

        /// <summary>
        /// Ending is deferred. Zeroing the duration makes the next Update take the inactive branch,
        /// which stops the particles, hides the label and restores stats.
        /// </summary>
        public void RemoveBuff(string buffName)
        {
            if (Buffs.TryGetValue(buffName, out Buff buff))
            {
                buff.duration = 0;
            }
        }

        /// <summary>
        /// Must run before Update, which looks up Buffs by key and uses these cached components
        /// without null checks. Dictionary.Add throws on a duplicate key, so a second Load on the
        /// same instance throws.
        /// </summary>
        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            // Missing subsystems and required components throw here. The player and attack
            // behavior lookups below are optional and stay null for creatures that lack them.
            m_subsystemTime = Project.FindSubsystem<SubsystemTime>(throwOnError: true);
            m_subsystemAudio = Project.FindSubsystem<SubsystemAudio>(throwOnError: true);
            m_subsystemParticles = Project.FindSubsystem<SubsystemParticles>(throwOnError: true);
            m_componentBody = Entity.FindComponent<ComponentBody>(throwOnError: true);
            // Baselines come from the component's configured values rather than its live
            // properties, so every restore returns to those configured defaults.
            oldMass=m_componentBody.ValuesDictionary.GetValue<float>("Mass");

            m_componentLocomotion = Entity.FindComponent<ComponentLocomotion>(throwOnError: true);
            // Speed baselines used by the 冰冻, 中毒 and 眩晕 slowdowns and restores.
            oldWalkSpeed=m_componentLocomotion.ValuesDictionary.GetValue<float>("WalkSpeed");
            oldSwimSpeed=m_componentLocomotion.ValuesDictionary.GetValue<float>("SwimSpeed");
            oldTrunSpeed=m_componentLocomotion.ValuesDictionary.GetValue<float>("TurnSpeed");
            oldFlySpeed=m_componentLocomotion.ValuesDictionary.GetValue<float>("FlySpeed");
            oldJumpSpeed=m_componentLocomotion.ValuesDictionary.GetValue<float>("JumpSpeed");

            m_componentHealth = Entity.FindComponent<ComponentHealth>(throwOnError: true);
            // The breathing mode and fire resilience baselines drive the 水下呼吸 swap and the 避火 and
            // 冰冻 restores.
            oldBreathingMode=m_componentHealth.ValuesDictionary.GetValue<BreathingMode>("BreathingMode");
            oldFireResilience=m_componentHealth.ValuesDictionary.GetValue<float>("FireResilience");
            m_componentCreature=Entity.FindComponent<ComponentCreature>(throwOnError: true);

            // Null for non-players. Every player-only effect in Update checks this first.
            m_componentPlayer = Entity.FindComponent<ComponentPlayer>();

            // Null when the creature has no attack behavior. The 眩晕 code checks for that.
            m_componentAttackBehavior=Entity.FindComponent<ComponentAttackBehavior>();

            //给Buff字典赋值
            Buffs.Add("水下呼吸", new Buff() { duration = valuesDictionary.GetValue<float>("水下呼吸", 0)});
            // Each of the eight keys gets an entry holding its saved duration or 0, so direct
            // lookups in Update such as Buffs["眩晕"] always find one. These keys must match the
            // strings Update compares against and Save writes.
            Buffs.Add("恢复", new Buff() { duration = valuesDictionary.GetValue<float>("恢复", 0) });
            Buffs.Add("御寒", new Buff() { duration = valuesDictionary.GetValue<float>("御寒", 0) });
            Buffs.Add("避火", new Buff() { duration = valuesDictionary.GetValue<float>("避火", 0) });
            Buffs.Add("抗爆", new Buff() { duration = valuesDictionary.GetValue<float>("抗爆", 0) });
            Buffs.Add("冰冻", new Buff() { duration = valuesDictionary.GetValue<float>("冰冻", 0) });
            Buffs.Add("眩晕", new Buff() { duration = valuesDictionary.GetValue<float>("眩晕",0) }); ;
            Buffs.Add("中毒", new Buff() { duration = valuesDictionary.GetValue<float>("中毒", 0) });


            //对于玩家实体,玩家是唯一会拥有此组件的玩家类型实体
            StackPanelWidget stackPanelWidget = new StackPanelWidget()
            {
                Direction=LayoutDirection.Vertical,
                IsHitTestVisible =false
            };
            // The panel is built for every creature but attached to the HUD only for players. For
            // non-players it stays a local that isn't attached anywhere.
            if (m_componentPlayer!=null)
            {
                //添加到 ControlsContainer中，创建以下的结构图
                //Canvas->CanvasWidget->ControlsContainer->StackPanel
                CanvasWidget gameWidget =(CanvasWidget)m_componentPlayer.GameWidget.Children.Find<CanvasWidget>("ControlsContainer", throwOnError: true);
                gameWidget.Children.Add(stackPanelWidget);
                // Kept so that OnEntityRemoved can detach the panel again.
                m_stackPanelWidget = stackPanelWidget;
                // Places the panel at (4, 200) inside the container, and the labels stack
                // vertically from there.
                gameWidget.SetWidgetPosition(stackPanelWidget,new Vector2(4,200) );
            }
            //把BuffLabels添加到StackPanel的渲染列表
            foreach (KeyValuePair<string,Buff> keyValue in Buffs)
            {
                // Labels are added in the order the dictionary is walked, which sets their order
                // in the panel.
                stackPanelWidget.Children.Add(keyValue.Value.labelWidget);
            }
        }

        /// <summary>
        /// 保存组件数据
        /// </summary>
        /// <param name="valuesDictionary">数据字典</param>
        /// <param name="entityToIdMap">实体到标识的映射</param>
        public override void Save(ValuesDictionary valuesDictionary, EntityToIdMap entityToIdMap)
        {
            //遍历Buffs存储持续时间
            foreach (KeyValuePair<string, Buff> keyValue in Buffs)
            {
                // Writes every duration under its key, zero included, so that Load can read all
                // eight back. Particle systems, fromCreature and modified stats are not saved.
                valuesDictionary.SetValue<float>(keyValue.Key, keyValue.Value.duration);
            }
        }

        /// <summary>
        /// 实体被移除时调用
        /// </summary>
        public override void OnEntityRemoved()
        {
            // The player's panel leaves the HUD with its entity, so a respawned player's panel
            // is the only one.
            m_componentPlayer?.GameWidget.Children.Find<CanvasWidget>("ControlsContainer").Children.Remove(m_stackPanelWidget);
            //遍历结束buff效果
            foreach (KeyValuePair<string, Buff> keyValue in Buffs)
            {
                // Only buffs that currently own a particle system are touched here, meaning those
                // active on an Update since their last expiry. A buff with time left that never
                // reached Update keeps its duration.
                if (keyValue.Value.onBuffParticleSystem != null)
                {
                    keyValue.Value.onBuffParticleSystem.IsStopped = true;
                    keyValue.Value.onBuffParticleSystem = null;
                    //关闭Buff标签显示
                    keyValue.Value.labelWidget.IsVisible = false;
                    // Zeroes the duration through RemoveBuff, so the buff now counts as inactive.
                    RemoveBuff(keyValue.Key);
                }
            }
        }

    }
}
