/*
 * Animates a configurable creature model: Update turns movement, swimming, flying, feeding and
 * attack orders into phases and smoothed factors, and Animate turns that state into bone
 * transforms for the body, head, neck, tail, legs, hands, jaw and wings, with a separate pose for
 * dying. Load reads the tuning values and looks up subsystems. SetModel finds the bones by name
 * and derives which limbs exist, and every bone use later is guarded by those lookups. DrawExtras
 * draws a block held in the second hand and a health and name label for tamed or saddled
 * creatures. Update clears its one-frame orders at its end, so callers must set them again every
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Engine;
using Engine.Graphics;
using Game;
using Engine.Media;
using GameEntitySystem;
using TemplatesDatabase;
using static Engine.MathUtils;


namespace Mod
{
    public class ComponentStarCreatureModel : ComponentCreatureModel
    {
        /// <summary>
        /// Gait is chosen anew in each Update from the forward speed. Canter and Trot are only
        /// picked when m_canCanter or m_canTrot is set.
        /// </summary>
        public enum Gait
        {
            Walk,
            Trot,
            Canter
        }

        private Game.SubsystemTerrain m_subsystemTerrain;

        private SubsystemModelsRenderer m_subsystemModelsRenderer;

        public Game.SubsystemAudio m_subsystemAudio;

        public Game.SubsystemSoundMaterials m_subsystemSoundMaterials;

        public Vector3 m_bodyColor;

        public ModelBone m_bodyBone;

        public ModelBone m_neckBone;

        public ModelBone m_headBone;

        public ModelBone m_leg1Bone;

        public ModelBone m_leg2Bone;

        public ModelBone m_leg3Bone;

        public ModelBone m_leg4Bone;

        public ModelBone m_wing1Bone;

        public ModelBone m_wing2Bone;

        public ModelBone m_tail1Bone;

        public ModelBone m_tail2Bone;

        public ModelBone m_jawBone;

        public ModelBone m_hand1Bone;

        public ModelBone m_hand2Bone;

        /// <summary>
        /// Scales how fast MovementAnimationPhase and the footstep phase advance per unit of
        /// forward speed.
        /// </summary>
        public float m_walkAnimationSpeed;

        /// <summary>
        /// Multiplies both front and hind leg swing amplitudes, but only while cantering.
        /// </summary>
        public float m_canterLegsAngleFactor;

        public float m_walkFrontLegsAngle;

        public float m_walkHindLegsAngle;

        /// <summary>
        /// Amplitude of the vertical body bob. Its sign and shape differ by gait in Update.
        /// </summary>
        public float m_walkBobHeight;

        public bool m_moveLegWhenFeeding;

        public bool m_canCanter;

        public bool m_canTrot;

        public bool m_useCanterSound;

        public Gait m_gait;

        /// <summary>
        /// Blend weight in [0,1] toward the feeding head pose. It ramps up or down at 2 per second.
        /// </summary>
        public float m_feedFactor;

        public float m_buttFactor;

        /// <summary>
        /// Cycles in [0,1). Passing 0.5 while attacking marks a hit.
        /// </summary>
        public float m_buttPhase;

        /// <summary>
        /// Unbounded phase. Each time it crosses a whole number going up, a footstep sound plays.
        /// </summary>
        public float m_footstepsPhase;

        public float m_bitingPhase;

        /// <summary>
        /// Grows by 20 times each increase in dig-in depth, so the tail wiggles while the creature
        /// digs in.
        /// </summary>
        public float m_digInTailPhase;
        
        public float m_bodyScale = 1f;

        public float m_punchFactor;

        public float m_punchPhase;

        /// <summary>
        /// Incremented on each punch hit. Its parity picks which hand punches next.
        /// </summary>
        public int m_punchCounter;

        public float m_legAngle3;

        public float m_legAngle4;

        public float m_headAngleY;

        public float m_aimHandAngle;

        /// <summary>
        /// Yaw offset that eases toward the walk order direction so the body turns toward sideways
        /// movement. It is zeroed while mounted.
        /// </summary>
        public float m_headingOffset;

        public Vector3 m_inHandItemOffset;

        public Vector3 m_inHandItemRotation;

        /// <summary>
        /// X is the leg swing and Y is a sideways sway. It is eased toward its targets in Animate.
        /// </summary>
        public Vector2 m_legAngle1;

        public Vector2 m_legAngle2;

        public Vector2 m_headAngles;

        public Vector2 m_handAngles1;

        public Vector2 m_handAngles2;

        /// <summary>
        /// Multiplies m_bodyScale in every body bone transform.
        /// </summary>
        public float GrowStage { get; set; } = 1f;

        /// <summary>
        /// One-frame order, cleared at the end of Update. While set, it replaces the eased tail
        /// turn.
        /// </summary>
        public float? BendOrder;

        public bool m_hasVerticalTail;

        public bool m_hasWings;

        public bool m_hasHands;

        /// <summary>
        /// One-frame target depth, reset to 0 at the end of each Update. m_digInDepth eases toward
        /// it.
        /// </summary>
        public float DigInOrder;

        public float m_swimAnimationSpeed;

        public float m_flyAnimationSpeed;

        public float m_peckAnimationSpeed;

        /// <summary>
        /// Rotates the body, tail, legs and wings by ShapeShiftOrder times 90 degrees, and lifts
        /// the body by BoxSize.Z times this value.
        /// </summary>
        public float ShapeShiftOrder;

        /// <summary>
        /// Starts at MaxDigInDepth from Load. With no new DigInOrder it eases back toward 0.
        /// </summary>
        public float m_digInDepth;

        public float m_opacity;

        /// <summary>
        /// Drives the tail swing. It follows MovementAnimationPhase while walking and is wrapped at
        /// 1000 when advanced on its own, which keeps float precision.
        /// </summary>
        public float TailPhase;

        /// <summary>
        /// Wing flap phase in [0,1]. It rests at 1, where the wing angle is zero.
        /// </summary>
        public float FlyPhase;

        public float m_peckPhase;

        /// <summary>
        /// X turns a horizontal tail and Y turns a vertical one. BendOrder sets them directly, and
        /// otherwise X eases toward the negated turn order.
        /// </summary>
        public Vector2 m_tailTurn;

        /// <summary>
        /// Nonzero only matters when a jaw bone exists. The creature then bites without the
        /// head-butt animation.
        /// </summary>
        public int m_attackMode = 0;

        /// <summary>
        /// Reused for every held-block draw; its fields are overwritten each time.
        /// </summary>
        private DrawBlockEnvironmentData m_drawBlockEnvironmentData = new DrawBlockEnvironmentData();

        public Vector3 HandItemOffset { get; set; }
        /// <summary>
        /// Crafting ID string; OnEntityAdded places one such item in the miner inventory.
        /// </summary>
        public string Item { get; set; }

        public ComponentMiner m_componentMiner;

        public ComponentRider m_componentRider;
        /// <summary>
        /// Runs once per frame before Animate and advances all animation state. Gait and phases
        /// come first, then bob, sounds, wings, tail, dig-in, feeding and attacks. The one-frame
        /// orders are cleared last, then base.Update runs.
        /// </summary>
        public override void Update(float dt)
        {
            // Previous footstep phase, kept so an integer crossing can be detected after the phase
            // advances.
            float x2 = m_footstepsPhase;
            // Forward speed: velocity projected on the body's forward axis. It is negative when
            // backing up.
            float x3 = Vector3.Dot(m_componentCreature.ComponentBody.Velocity, m_componentCreature.ComponentBody.Matrix.Forward);
            // With WalkSpeed 4, canter starts above 2.8 and trot above 2.0. Canter advances the
            // phases at 0.7 of the walk rate, a longer stride, and its footsteps at 0.7 instead of
            // 1.25.
            if (m_canCanter && x3 > 0.7f * m_componentCreature.ComponentLocomotion.WalkSpeed)
            {
                m_gait = Gait.Canter;
                MovementAnimationPhase += x3 * dt * 0.7f * m_walkAnimationSpeed;
                m_footstepsPhase += 0.7f * m_walkAnimationSpeed * x3*dt;
                TailPhase = MovementAnimationPhase;
            }
            else if (m_canTrot && x3 > 0.5f * m_componentCreature.ComponentLocomotion.WalkSpeed)
            {
                m_gait = Gait.Trot;
                MovementAnimationPhase += x3 * dt * m_walkAnimationSpeed;
                m_footstepsPhase +=  1.25f * m_walkAnimationSpeed*x3*dt;
                TailPhase = MovementAnimationPhase;
            }
            else if (MathUtils.Abs(x3) > 0.2f)
            {
                m_gait = Gait.Walk;
                MovementAnimationPhase += x3 * dt * m_walkAnimationSpeed;
                m_footstepsPhase += 1.25f * m_walkAnimationSpeed * x3 * dt;
                TailPhase = MovementAnimationPhase;
            }
            else
            {
                m_gait = Gait.Walk;
                m_footstepsPhase = 0f;
                MovementAnimationPhase = 0f;
                TailPhase = MathUtils.Remainder(TailPhase + 0.3f * m_walkAnimationSpeed * dt, 1000f);
            }
            // Off the ground, a nonzero swim or fly order drives the tail. A full-strength order,
            // with squared length over 0.99, swings it 1.75 times faster.
            if (!m_componentCreature.ComponentBody.StandingOnValue.HasValue)
            {
                if (m_componentCreature.ComponentLocomotion.LastSwimOrder.HasValue && m_componentCreature.ComponentLocomotion.LastSwimOrder.Value != Vector3.Zero)
                {
                    float scale = (m_componentCreature.ComponentLocomotion.LastSwimOrder.Value.LengthSquared() > 0.99f) ? 1.75f : 1f;
                    TailPhase = MathUtils.Remainder(TailPhase + m_swimAnimationSpeed * scale * dt, 1000f);
                    // Setting the order equal to the current depth means the dig-in easing below
                    // does nothing this frame.
                    DigInOrder = m_digInDepth;
                }
                else if (m_componentCreature.ComponentLocomotion.LastFlyOrder.HasValue && m_componentCreature.ComponentLocomotion.LastFlyOrder.Value != Vector3.Zero)
                {
                    float scale2 = (m_componentCreature.ComponentLocomotion.LastFlyOrder.Value.LengthSquared() > 0.99f) ? 1.75f : 1f;
                    TailPhase = MathUtils.Remainder(TailPhase + m_flyAnimationSpeed * scale2 * dt, 1000f);
                }
            }
            else
            {
                // A water breather on land with under half health flops. The noise is saturated to
                // [0,1], mapped to [-1,1] and doubled, so BendOrder lies in [-2,2].
                if (m_componentCreature.ComponentHealth.BreathingMode == BreathingMode.Water && m_componentCreature.ComponentHealth.Health < 0.5f)
                {
                    BendOrder = 2f * (2f * MathUtils.Saturate(SimplexNoise.OctavedNoise((float)MathUtils.Remainder(m_subsystemTime.GameTime, 1000.0), 1.2f * m_componentCreature.ComponentLocomotion.TurnSpeed, 1, 1f, 1f, false)) - 1f);
                }
            }
            // Target bob by gait. Canter uses a signed sine, so the body rises and dips. Trot bobs
            // up and walk bobs down, both squared. With a bob height of 0.1 at phase 0.25, walk
            // gives -0.1.
            float num3 = 0f;
            if (m_gait == Gait.Canter)
            {
                num3 = (0f - m_walkBobHeight) * 1.5f * MathUtils.Sin(6.28318548f * MovementAnimationPhase);
            }
            else if (m_gait == Gait.Trot)
            {
                num3 = m_walkBobHeight * 1.5f * MathUtils.Sqr(MathUtils.Sin(
                    6.28318548f * MovementAnimationPhase));
            }
            else if (m_gait == Gait.Walk)
            {
                num3 = (0f - m_walkBobHeight) * MathUtils.Sqr(MathUtils.Sin(
                    6.28318548f * MovementAnimationPhase));
            }
            float num4 = 0f;
            // A rider takes the mount's Bob so it moves with the mount. Its own heading offset is
            // cleared.
            if (m_componentRider?.Mount is ComponentMount componentMount)
            {
                ComponentCreatureModel componentModel = componentMount.Entity.FindComponent<ComponentCreatureModel>();
                if (componentModel != null)
                {
                    Bob = componentModel.Bob;
                    num4 = Bob;
                }
                m_headingOffset = 0f;
            }
            else
            {
                float scale3 = MathUtils.Sin(6.28318548f * MovementAnimationPhase);
                
                num4 = m_walkBobHeight * MathUtils.Sqr(scale3);
                float num5 = 0f;
                // This reduces to: a walk order exists and is nonzero. Otherwise the target
                // heading is 0.
                if (m_componentCreature.ComponentLocomotion.LastWalkOrder.HasValue &&
                    (!(m_componentCreature.ComponentLocomotion.LastWalkOrder != null) ||
                     !(m_componentCreature.ComponentLocomotion.LastWalkOrder.GetValueOrDefault() == Vector2.Zero)))
                {
                    num5 = Vector2.Angle(Vector2.UnitY, m_componentCreature.ComponentLocomotion.LastWalkOrder.Value);
                }
                // Eases at 8 per second. NormalizeAngle on the difference makes the offset turn
                // the short way round.
                m_headingOffset += MathUtils.NormalizeAngle(num5 - m_headingOffset) *
                                   MathUtils.Saturate(8f * m_subsystemTime.GameTimeDelta);
                m_headingOffset = MathUtils.NormalizeAngle(m_headingOffset);
            }
            // Exponential easing with a weight capped at 1; at 60 frames per second it is 0.2. For
            // a rider this runs after copying the mount's Bob, so Bob still moves toward its own
            // gait target.
            var y = MathUtils.Min(12f * m_subsystemTime.GameTimeDelta, 1f);
            Bob += y * (num3 - Bob);
            if (m_gait == Gait.Canter && m_useCanterSound)
            {
                // Example: the phase goes from 2.9 to 3.1. The floor is 3, 3.1 > 3 and 2.9 <= 3,
                // so one sound plays. Resetting to 0 at a stop never triggers one.
                float num7 = MathUtils.Floor(m_footstepsPhase);
                if (m_footstepsPhase > num7 && x2 <= num7)
                {
                    string footstepSoundMaterialName = m_subsystemSoundMaterials.GetFootstepSoundMaterialName(m_componentCreature);
                    // No canter sound when the footstep material is empty or is Water.
                    if (!string.IsNullOrEmpty(footstepSoundMaterialName) && footstepSoundMaterialName != "Water")
                    {
                        m_subsystemAudio.PlayRandomSound("Audio/Footsteps/CanterDirt", 0.75f, m_random.Float(-0.25f, 0f),
                            m_componentCreature.ComponentBody.Position, 3f, true);
                    }
                }
            }
            else
            {
                float num14 = MathUtils.Floor(m_footstepsPhase);
                if (m_footstepsPhase > num14 && x2 <= num14)
                {
                    m_componentCreature.ComponentCreatureSounds.PlayFootstepSound(1f);
                }
            }
            // While any fly order exists, the flap cycles in [0,1), 1.5 times faster for a full
            // order. A fast descent pins it at 0.72, which gives a wing angle of about 1.18 rad.
            // With no order the phase runs on and clamps at 1.
            if (m_hasWings)
            {
                if (m_componentCreature.ComponentLocomotion.LastFlyOrder.HasValue)
                {
                    float flapScale = (m_componentCreature.ComponentLocomotion.LastFlyOrder.Value.LengthSquared() > 0.99f) ? 1.5f : 1f;
                    FlyPhase = MathUtils.Remainder(FlyPhase + m_flyAnimationSpeed * flapScale * dt, 1f);
                    if (m_componentCreature.ComponentLocomotion.LastFlyOrder.Value.Y < -0.1f && m_componentCreature.ComponentBody.Velocity.Length() > 4f)
                    {
                        FlyPhase = 0.72f;
                    }
                }
                else if (FlyPhase != 1f)
                {
                    FlyPhase = MathUtils.Min(FlyPhase + m_flyAnimationSpeed * dt, 1f);
                }
            }
            // A set BendOrder goes fully to the axis the tail bends on. Otherwise the horizontal
            // turn eases toward the negated turn order at 2 times TurnSpeed.
            if (BendOrder.HasValue)
            {
                if (m_hasVerticalTail)
                {
                    m_tailTurn.X = 0f;
                    m_tailTurn.Y = BendOrder.Value;
                }
                else
                {
                    m_tailTurn.X = BendOrder.Value;
                    m_tailTurn.Y = 0f;
                }
            }
            else
            {
                m_tailTurn.X += MathUtils.Saturate(2f * m_componentCreature.ComponentLocomotion.TurnSpeed * dt) * (0f - m_componentCreature.ComponentLocomotion.LastTurnOrder.X - m_tailTurn.X);
            }
            // Digging in is slow, at 1.5 per second, and wiggles the tail. Rising is faster, at 5
            // per second, with no wiggle. Example: order 1, depth 0, dt 0.1 gives a step of 0.15,
            // so depth becomes 0.15 and the tail phase gains 3.
            if (DigInOrder > m_digInDepth)
            {
                float x4 = (DigInOrder - m_digInDepth) * MathUtils.Min(1.5f * dt, 1f);
                m_digInDepth += x4;
                m_digInTailPhase += 20f * x4;
            }
            else if (DigInOrder < m_digInDepth)
            {
                m_digInDepth += (DigInOrder - m_digInDepth) * MathUtils.Min(5f * dt, 1f);
            }
            // While feeding, the peck phase loops between 0.25 and 0.75. After feeding stops it
            // runs on to 1 and wraps to 0. Only then does the feed factor start to decay.
            if (FeedOrder)
            {
                m_feedFactor = MathUtils.Min(m_feedFactor + 2f * dt, 1f);
                m_peckPhase += m_peckAnimationSpeed * dt;
                if (m_peckPhase > 0.75f)
                {
                    m_peckPhase -= 0.5f;
                }
            }
            else if (m_peckPhase != 0f)
            {
                m_peckPhase = MathUtils.Remainder(MathUtils.Min(m_peckPhase + m_peckAnimationSpeed * dt, 1f), 1f);
            }
            else
            {
                m_feedFactor = MathUtils.Max(m_feedFactor - 2f * dt, 0f);
            }
            // False unless a bite, punch or butt crosses phase 0.5 during this frame.
            IsAttackHitMoment = false;
            // The bite runs at 0.75 TurnSpeed cycles per second.
            float num15 = 0.75f * m_componentCreature.ComponentLocomotion.TurnSpeed;
            // The jaw bites while attacking or feeding, but only an attack can mark a hit.
            if ((AttackOrder || FeedOrder) && m_jawBone != null)
            {
                float bitingPhase = m_bitingPhase;
                m_bitingPhase = MathUtils.Remainder(m_bitingPhase + num15 * dt, 1f);
                if (AttackOrder && bitingPhase < 0.5f && m_bitingPhase >= 0.5f)
                {
                    IsAttackHitMoment = true;
                }
            }
            else if (m_bitingPhase != 0f)
            {
                m_bitingPhase = MathUtils.Remainder(MathUtils.Min(m_bitingPhase + num15 * dt, 1f), 1f);
            }
            // Creatures with hands punch. The others head-butt unless they have a jaw and a
            // nonzero attack mode. Both cycles run at 2 per second.
            if (AttackOrder)
            {
                if (m_hasHands)
                {
                    m_punchFactor = MathUtils.Min(m_punchFactor + 4f * dt, 1f);
                    float punchPhase = m_punchPhase;
                    m_punchPhase = MathUtils.Remainder(m_punchPhase + dt * 2f, 1f);
                    if (punchPhase < 0.5f && m_punchPhase >= 0.5f)
                    {
                        IsAttackHitMoment = true;
                        m_punchCounter++;
                    }
                }
                else if (m_jawBone == null || m_attackMode == 0)
                {
                    m_buttFactor = MathUtils.Min(m_buttFactor + 4f * dt, 1f);
                    float buttPhase = m_buttPhase;
                    m_buttPhase = MathUtils.Remainder(m_buttPhase + dt * 2f, 1f);
                    if (buttPhase < 0.5f && m_buttPhase >= 0.5f)
                    {
                        IsAttackHitMoment = true;
                    }
                }
            }
            else
            {
                if (m_hasHands)
                {
                    m_punchFactor = MathUtils.Max(m_punchFactor - 4f * dt, 0f);
                    if (m_punchPhase != 0f)
                    {
                        if (m_punchPhase > 0.5f)
                        {
                            m_punchPhase = MathUtils.Remainder(MathUtils.Min(m_punchPhase + dt * 2f, 1f), 1f);
                        }
                        else if (m_punchPhase > 0f)
                        {
                            m_punchPhase = MathUtils.Max(m_punchPhase - dt * m_punchPhase, 0f);
                        }
                    }
                }
                else if (m_jawBone == null || m_attackMode == 0)
                {
                    m_buttFactor = MathUtils.Max(m_buttFactor - 4f * dt, 0f);
                    if (m_buttPhase != 0f)
                    {
                        if (m_buttPhase > 0.5f)
                        {
                            m_buttPhase = MathUtils.Remainder(MathUtils.Min(m_buttPhase + dt * 2f, 1f), 1f);
                        }
                        else if (m_buttPhase > 0f)
                        {
                            m_buttPhase = MathUtils.Max(m_buttPhase - dt * 2f, 0f);
                        }
                    }
                }
            }
            // The aim angle is taken directly. The held-item offset and rotation ease toward their
            // orders at 10 per second.
            m_aimHandAngle = AimHandAngleOrder;
            m_inHandItemOffset = Vector3.Lerp(m_inHandItemOffset, InHandItemOffsetOrder, 10f * dt);
            m_inHandItemRotation = Vector3.Lerp(m_inHandItemRotation, InHandItemRotationOrder, 10f * dt);
            // FeedOrder, BendOrder and DigInOrder last one frame. AttackOrder stays set until a
            // hit moment, so an attack runs until it lands.
            FeedOrder = false;
            if (IsAttackHitMoment)
            {
                AttackOrder = false;
            }
            BendOrder = null;
            DigInOrder = 0f;
            base.Update(dt);
        }
        /// <summary>
        /// Builds every bone transform from the state left by Update. There is one branch for
        /// living creatures and one for the death pose. Opacity, diffuse color and rendering mode
        /// follow.
        /// </summary>
        public override void Animate()
        {
            float num5 = 0f;
            Vector3 position = m_componentCreature.ComponentBody.Position;
            // Only the yaw, v.X, is used below.
            Vector3 v = m_componentCreature.ComponentBody.Rotation.ToYawPitchRoll();

            if (m_componentCreature.ComponentHealth.Health > 0f)
            {
                var mount = m_componentRider?.Mount;
                v.X += m_headingOffset;
                float num6 = 0f;
                float num7 = 0f;
                float num8 = 0f;
                float num9 = 0f;
                float num10 = 0f;
                float num11 = 0f;
                float num12 = 0f;
                float handAngleY2 = 0f;
                float num13 = 0f;
                float handAngleZ = 0f;
                float num14 = 0f;
                // Shared noise time. The low 16 bits of the hash shift each creature's idle motion
                // apart. It is wrapped at 10000.
                float num15 = (float)MathUtils.Remainder(0.75 * m_subsystemGameInfo.TotalElapsedGameTime + (GetHashCode() & 65535), 10000.0);
                // Head target yaw and pitch: noise of up to 0.3 rad plus the look angles. Yaw also
                // adds the turn order and the heading offset. They are clamped to 80 and 45
                // degrees.
                float y = MathUtils.Clamp(MathUtils.Lerp(-0.3f, 0.3f, SimplexNoise.Noise(1.02f * num15 - 100f)) + m_componentCreature.ComponentLocomotion.LookAngles.X + 1f * m_componentCreature.ComponentLocomotion.LastTurnOrder.X + m_headingOffset, 0f - MathUtils.DegToRad(80f), MathUtils.DegToRad(80f));
                float y2 = MathUtils.Clamp(MathUtils.Lerp(-0.3f, 0.3f, SimplexNoise.Noise(0.96f * num15 - 200f)) + m_componentCreature.ComponentLocomotion.LookAngles.Y, 0f - MathUtils.DegToRad(45f), MathUtils.DegToRad(45f));
                
                
                // Wing angle is 1.2·sin(2π(FlyPhase+0.5)), which is zero at rest phase 1. Standing
                // creatures add a small flutter tied to the walk cycle.
                if (m_hasWings)
                {
                    num5 += 1.2f * MathUtils.Sin(6.28318548f * (FlyPhase + 0.5f));
                    
                    if (m_componentCreature.ComponentBody.StandingOnValue.HasValue)
                    {
                        num5 += 0.3f * MathUtils.Sin(6.28318548f * MovementAnimationPhase);
                    }
                }
                
                // A vertical tail sums a swing from TailPhase, turned by m_tailTurn.Y, with a
                // dig-in swing from m_digInTailPhase, turned by m_tailTurn.X. In each pair one
                // term lags a quarter cycle; Max(...,0) keeps the lagged term at 0 until the phase
                // passes 0.25. Example: TailPhase 0.25 with no turn gives 0.5, which is 12.5
                // degrees at 25.
                if (m_hasVerticalTail)
                {
                    var digInTail = DegToRad(25) * Clamp(0.5f * Sin(2 * 3.14159274f * m_digInTailPhase) - m_tailTurn.X, -1f, 1f);
                    var digInTail1 = DegToRad(30) * Clamp(
                        0.5f * Sin(2 * 3.14159274f * Max(m_digInTailPhase - 0.25f, 0)) - m_tailTurn.X, -1f, 1f);

                    var tailAngle2X = DegToRad(25f) * MathUtils.Clamp(0.5f * MathUtils.Sin(6.28318548f * this.TailPhase) - this.m_tailTurn.Y, -1f, 1f);
                    var tailAngle1X = DegToRad(30f) * MathUtils.Clamp(0.5f * MathUtils.Sin(6.28318548f * Max(this.TailPhase - 0.25f,0)) - this.m_tailTurn.Y, -1f, 1f);
                    
                    tailAngle1X += digInTail;
                    tailAngle2X += digInTail1;
                    
                    var tailAngle1Y = DegToRad(25f) * MathUtils.Clamp(0f - this.m_tailTurn.Y, -1f, 1f);
                    var tailAngle2Y = DegToRad(30f) * MathUtils.Clamp(0f - this.m_tailTurn.Y, -1f, 1f);
                    
                    var matrix = Matrix.Identity;
                    var matrix1 = Matrix.Identity;

                    // Zero angles are skipped. The first segment also counter-rotates by
                    // ShapeShiftOrder times 90 degrees about X.
                    if (tailAngle1X != 0f)
                    {
                        matrix *= Matrix.CreateRotationZ(tailAngle1X);
                    }
                    if (tailAngle1Y != 0f)
                    {
                        matrix *= Matrix.CreateRotationX(tailAngle1Y);
                    }
                    matrix *= Matrix.CreateRotationX((0f - ShapeShiftOrder) * 3.14159274f / 2f);

                    if (tailAngle2X != 0f)
                    {
                        matrix1 *= Matrix.CreateRotationZ(tailAngle2X);
                    }
                    if (tailAngle2Y != 0f)
                    {
                        matrix1 *= Matrix.CreateRotationX(tailAngle2Y);
                    }

                    // The second segment is set only when the first exists.
                    if (m_tail1Bone != null)
                    {
                        SetBoneTransform(m_tail1Bone.Index, matrix);
                        if (m_tail2Bone != null)
                        {
                            SetBoneTransform(m_tail2Bone.Index, matrix1);
                        }
                    }
                }
                else
                {
                    // A horizontal tail adds the dig-in phase to TailPhase inside one sine.
                    // m_tailTurn.X shifts the swing and Y tilts it.
                    float tailAngleZ = DegToRad(25f) *  Clamp(0.5f * Sin(2 * 3.14159274f * (TailPhase + m_digInTailPhase)) - m_tailTurn.X, -1f, 1f);
                    float tailAngleZ2 = DegToRad(30f) *  Clamp(0.5f * Sin(2 * 3.14159274f * Max(TailPhase + m_digInTailPhase - 0.25f, 0)) - m_tailTurn.X, -1f, 1f);

                    float tailAngle1Y = DegToRad(25f) * Clamp(0f - m_tailTurn.Y, -1f, 1f);
                    float tailAngle2Y = DegToRad(30f) * Clamp(0f - m_tailTurn.Y, -1f, 1f);
                    Matrix matrix = Matrix.Identity;
                    Matrix matrix2 = Matrix.Identity;
                    if (tailAngleZ != 0f)
                    {
                        matrix *= Matrix.CreateRotationZ(tailAngleZ);
                    }
                    if (tailAngle1Y != 0f)
                    {
                        matrix *= Matrix.CreateRotationX(tailAngle1Y);
                    }
                    matrix *= Matrix.CreateRotationX((0f - ShapeShiftOrder) * 3.14159274f / 2f);
                    if (tailAngleZ2 != 0f)
                    {
                        matrix2 *= Matrix.CreateRotationZ(tailAngleZ2);
                    }
                    if (tailAngle2Y != 0f)
                    {
                        matrix2 *= Matrix.CreateRotationX(tailAngle2Y);
                    }
                    if (m_tail1Bone != null)
                    {
                        SetBoneTransform(m_tail1Bone.Index, matrix);
                        if (m_tail2Bone != null)
                        {
                            SetBoneTransform(m_tail2Bone.Index, matrix2);
                        }
                    }
                }
                // Shared walk sine, used for hand swing, two-legged steps and canter sway.
                float num29 = MathUtils.Sin(6.28318548f * MovementAnimationPhase);
                

                // Mounted creatures get fixed seated leg and hand angles. In a boat the body is
                // also lowered by 0.2 and its yaw turned by 180 degrees.
                if (mount != null)
                {
                    if (mount.Entity.ValuesDictionary.DatabaseObject.Name == "Boat")
                    {
                        position.Y -= 0.2f;
                        v.X += 3.14159274f;
                        num13 = 0.4f;
                        num8 = 0.4f;
                        num12 = 0.2f;
                        num11 = -0.2f;
                        num7 = 1.1f;
                        num9 = 0.2f;
                        num10 = -0.2f;
                    }
                    else
                    {
                        num13 = 0.5f;
                        num8 = 0.5f;
                        num12 = 0.15f;
                        num11 = -0.15f;
                        num9 = 0.55f;
                        num10 = -0.55f;
                    }
                }
                else if (MovementAnimationPhase != 0f && (m_componentCreature.ComponentBody.StandingOnValue.HasValue || m_componentCreature.ComponentBody.ImmersionFactor > 0f))
                {
                    // Canter sets the front legs a quarter cycle apart and the hind legs at 0.15
                    // and 0.4, scaled by the canter factor, with an 8 degree sway.
                    if (m_gait == Gait.Canter)
                    {
                        float x = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0f));
                        float x2 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0.25f));
                        float x3 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0.15f));
                        float x4 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0.4f));
                        num6 = m_walkFrontLegsAngle * m_canterLegsAngleFactor * x;
                        num7 = m_walkFrontLegsAngle * m_canterLegsAngleFactor * x2;
                        num8 = m_walkHindLegsAngle * m_canterLegsAngleFactor * x3;
                        num9 = m_walkHindLegsAngle * m_canterLegsAngleFactor * x4;
                        num10 = MathUtils.DegToRad(8f) * num29;
                    }
                    else if (m_gait == Gait.Trot)
                    {
                        float x5 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0f));
                        float x6 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0.5f));
                        float x7 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0.5f));
                        float x8 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0f));
                        num6 = m_walkFrontLegsAngle * x5;
                        num7 = m_walkFrontLegsAngle * x6;
                        num8 = m_walkHindLegsAngle * x7;
                        num9 = m_walkHindLegsAngle * x8;
                        num10 = MathUtils.DegToRad(3f) * MathUtils.Sin(12.56637f * MovementAnimationPhase);
                    }
                    else
                    {
                        float x9 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0f));
                        float x10 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0.5f));
                        float x11 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0.25f));
                        float x12 = MathUtils.Sin(6.28318548f * (MovementAnimationPhase + 0.75f));
                        num6 = m_walkFrontLegsAngle * x9;
                        num7 = m_walkFrontLegsAngle * x10;
                        num8 = m_walkHindLegsAngle * x11;
                        num9 = m_walkHindLegsAngle * x12;
                        num10 = MathUtils.DegToRad(3f) * MathUtils.Sin(12.56637f * MovementAnimationPhase);
                    }
                    // The hands swing opposite each other with the stride.
                    num11 = -0.5f * num29;
                    num13 = 0.5f * num29;
                }
                float num16 = 0f;
                if (m_componentMiner != null)
                {
                    // The mining poke peaks early: sin(sqrt(p)·π) reaches 1 at p 0.25. Holding a
                    // block raises the arm by 0.3 more.
                    float scale4 = MathUtils.Sin(MathUtils.Sqrt(m_componentMiner.PokingPhase) * 3.14159274f);
                    num16 = ((m_componentMiner.ActiveBlockValue == 0) ? (1f * scale4) : (0.3f + 1f * scale4));
                }
                // Punch swing is -90 degrees times a sine of the sigmoid-shaped phase. An even
                // counter sends it to the first hand, an odd one to the second.
                float num17 = (m_punchPhase != 0f) ? ((0f - MathUtils.DegToRad(90f)) * MathUtils.Sin(6.28318548f * MathUtils.Sigmoid(m_punchPhase, 4f))) : 0f;
                float num18 = ((m_punchCounter & 1) == 0) ? num17 : 0f;
                float num19 = ((m_punchCounter & 1) != 0) ? num17 : 0f;
                float num20 = 0f;
                float num21 = 0f;
                float num22 = 0f;
                float num23 = 0f;
                float num24 = 0f;
                float num25 = 0f;
                float num26 = 0f;
                float num27 = 0f;
                // Aiming raises and turns the arms into a fixed aiming pose plus the aim angle.
                if (m_aimHandAngle != 0f)
                {
                    num24 = 1.5f;
                    num25 = -0.7f;
                    num26 = m_aimHandAngle * 1f;
                    num27 = 0f;
                }
                // Creative flying allows four times the idle hand drift.
                float num28 = (!m_componentCreature.ComponentLocomotion.IsCreativeFlyEnabled) ? 1 : 4;
                num11 += MathUtils.Lerp(-0.1f, 0.1f, SimplexNoise.Noise(num15)) + num18 + num20 + num24;
                num12 += MathUtils.Lerp(0f, num28 * 0.15f, SimplexNoise.Noise(1.1f * num15 + 100f)) + num21 + num25;
                num13 += num16 + MathUtils.Lerp(-0.1f, 0.1f, SimplexNoise.Noise(0.9f * num15 + 200f)) + num19 + num22 + num26;
                num14 += (0f - MathUtils.Lerp(0f, num28 * 0.15f, SimplexNoise.Noise(1.05f * num15 + 300f))) + num23 + num27;
                // Every limb target eases with the same capped weight as Bob.
                float scale5 = MathUtils.Min(12f * m_subsystemTime.GameTimeDelta, 1f);
                m_handAngles1 += scale5 * (new Vector2(num11, num12) - m_handAngles1);
                m_handAngles2 += scale5 * (new Vector2(num13, num14) - m_handAngles2);
                m_legAngle1 += scale5 * (new Vector2(num6, num10) - m_legAngle1);
                m_legAngle2 += scale5 * (new Vector2(num7, num8) - m_legAngle2);
                m_legAngle3 += scale5 * (num8 - m_legAngle3);
                m_legAngle4 += scale5 * (num9 - m_legAngle4);
                // Two-legged models, with Leg1 but no Leg3, skip the easing. On ground or in
                // water, or without flight, the legs swing opposite each other directly. Airborne
                // fliers tuck both legs at -80 degrees.
                if (m_leg3Bone == null && m_leg1Bone != null)
                {
                    if (!(!m_componentCreature.ComponentBody.StandingOnValue.HasValue && !(m_componentCreature.ComponentBody.ImmersionFactor > 0f)) || m_componentCreature.ComponentLocomotion.FlySpeed == 0f)
                    {
                        m_legAngle1 = new Vector2(m_walkFrontLegsAngle * num29, num10);
                        m_legAngle2 = -m_legAngle1;
                    }
                    else
                    {
                        m_legAngle2 = (m_legAngle1 = new Vector2(0f - MathUtils.DegToRad(80f), 0f));
                    }
                }
                m_headAngles += scale5 * (new Vector2(y, y2) - m_headAngles);
                m_headAngleY += scale5 * (num7 - m_headAngleY);
                // Head and neck use the raw look angles clamped to 65 degrees of yaw and 55 of
                // pitch. With a neck bone, 60 percent goes to the neck and 40 to the head.
                Vector2 headAngles = m_componentCreature.ComponentLocomotion.LookAngles;
                headAngles.X = MathUtils.Clamp(headAngles.X, -MathUtils.DegToRad(65f), MathUtils.DegToRad(65f));
                headAngles.Y = MathUtils.Clamp(headAngles.Y, -MathUtils.DegToRad(55f), MathUtils.DegToRad(55f));
                
                Vector2 neckAngles = Vector2.Zero;
                if (m_neckBone != null)
                {
                    neckAngles = 0.6f * headAngles;
                    headAngles = 0.4f * headAngles;
                }
                // Feeding lowers the head by 25 degrees plus a noise-driven amount up to 45 more,
                // blended in by the feed factor.
                if (m_feedFactor > 0f)
                {
                    float y3 = (0f - MathUtils.DegToRad(25f)) - MathUtils.DegToRad(45f) * SimplexNoise.OctavedNoise((float)m_subsystemTime.GameTime, 3f, 2, 2f, 0.75f, false);
                    Vector2 value = new Vector2(0f, y3);
                    headAngles = Vector2.Lerp(headAngles, value, m_feedFactor);
                }
                // The butt dips the head up to 40 degrees over the sigmoid-shaped phase, blended
                // by the butt factor.
                if (m_buttFactor != 0f)
                {
                    float y4 = (0f - MathUtils.DegToRad(40f)) * MathUtils.Sin(6.28318548f * MathUtils.Sigmoid(m_buttPhase, 4f));
                    Vector2 value2 = new Vector2(0f, y4);
                    headAngles = Vector2.Lerp(headAngles, value2, m_buttFactor);
                }

                float pi90Rad = 3.14159274f / 2f;
                // ShapeShiftOrder 1 pitches the body by 90 degrees.
                float bodyAngleX = ShapeShiftOrder * pi90Rad;
                // Models with hands keep zero pitch and flip the lift. Example: BoxSize.Z 0.8 with
                // ShapeShiftOrder 1 raises a handless body by 0.8 and lowers a handed one by 0.8.
                if (m_bodyBone != null)
                {
                    float num31 = bodyAngleX;
                    float upVecMulti = m_componentCreature.ComponentBody.BoxSize.Z;
                    if (m_hasHands)
                    {
                        num31 = 0f;
                        upVecMulti = - upVecMulti;
                    }
                    // Swimming while airborne sinks the body by the dig-in depth. Otherwise it
                    // carries the eased Bob.
                    if (m_componentCreature.ComponentLocomotion.LastSwimOrder.HasValue && !m_componentCreature.ComponentBody.StandingOnValue.HasValue)
                    {
                        SetBoneTransform(m_bodyBone.Index, Matrix.CreateFromYawPitchRoll(v.X, num31, 0f) * Matrix.CreateScale(m_bodyScale * GrowStage) * Matrix.CreateTranslation(position + new Vector3(0f, upVecMulti, 0f) * ShapeShiftOrder + new Vector3(0f, 0f - m_digInDepth, 0f)));
                    }
                    else
                    {
                        SetBoneTransform(m_bodyBone.Index, Matrix.CreateFromYawPitchRoll(v.X, num31, 0f) * Matrix.CreateScale(m_bodyScale * GrowStage) * Matrix.CreateTranslation(position + new Vector3(0f, upVecMulti, 0f) * ShapeShiftOrder + new Vector3(0f, Bob, 0f)));
                    }
                }
                if (m_headBone != null)
                {
                    // The neck pitches by 60 degrees per unit of ShapeShiftOrder.
                    float x13 = -ShapeShiftOrder * 3.14159274f / 3f;
                    if (m_hasHands)
                    {
                        // Handed models pitch the head with twice the body angle and yaw it about
                        // Z.
                        SetBoneTransform(m_headBone.Index, Matrix.CreateRotationX(headAngles.Y + bodyAngleX * 2f) * Matrix.CreateRotationZ(0f - headAngles.X));
                    }
                    else
                    {
                        // Other models offset the pitch by the body angle. Whenever
                        // ShapeShiftOrder is nonzero, yaw goes about Y instead of Z.
                        SetBoneTransform(m_headBone.Index, Matrix.CreateRotationX(headAngles.Y - bodyAngleX) * ((!(ShapeShiftOrder == 0f)) ? Matrix.CreateRotationY(0f - headAngles.X) : Matrix.CreateRotationZ(0f - headAngles.X)));
                    }
                    if (m_neckBone != null)
                    {
                        SetBoneTransform(m_neckBone.Index, Matrix.CreateRotationX(neckAngles.Y - x13) * ((!(ShapeShiftOrder == 0f)) ? Matrix.CreateRotationY(0f - neckAngles.X) : Matrix.CreateRotationZ(0f - neckAngles.X)));
                    }
                }
                // m_hasHands guarantees both hand bones. They roll oppositely by twice the body
                // angle.
                if (m_hasHands)
                {
                    SetBoneTransform(m_hand1Bone.Index, Matrix.CreateRotationY(m_handAngles1.Y) * Matrix.CreateRotationX(m_handAngles1.X) * Matrix.CreateRotationZ(bodyAngleX * 2f));
                    SetBoneTransform(m_hand2Bone.Index, Matrix.CreateRotationY(m_handAngles2.Y) * Matrix.CreateRotationX(m_handAngles2.X) * Matrix.CreateRotationZ((0f - bodyAngleX) * 2f));
                }
                // Leg2 is used whenever Leg1 exists, and Leg4 whenever Leg3 exists, so models must
                // pair these bones.
                if (m_leg1Bone != null)
                {
                    SetBoneTransform(m_leg1Bone.Index, Matrix.CreateRotationY(m_legAngle1.Y) * Matrix.CreateRotationX(m_legAngle1.X - bodyAngleX));
                    SetBoneTransform(m_leg2Bone.Index, Matrix.CreateRotationY(m_legAngle2.Y) * Matrix.CreateRotationX(m_legAngle2.X - bodyAngleX));
                    if (m_leg3Bone != null)
                    {
                        SetBoneTransform(m_leg3Bone.Index, Matrix.CreateRotationX(m_legAngle3 - ShapeShiftOrder * pi90Rad));
                        SetBoneTransform(m_leg4Bone.Index, Matrix.CreateRotationX(m_legAngle4 - ShapeShiftOrder * pi90Rad));
                    }
                }
                if (m_jawBone != null)
                {
                    float x15 = 0f;
                    if (m_bitingPhase > 0f)
                    {
                        // The jaw opens most, 30 degrees, at phase 0.5, where the sine reaches 1.
                        x15 = (0f - MathUtils.DegToRad(30f)) * MathUtils.Sin(3.14159274f * m_bitingPhase);
                    }
                    SetBoneTransform(m_jawBone.Index, Matrix.CreateRotationX(x15));
                }
                if (m_hasWings)
                {
                    // Wings mirror each other. The shape shift folds both by the same amount.
                    SetBoneTransform(m_wing1Bone.Index, Matrix.CreateRotationY(num5 - ShapeShiftOrder * pi90Rad));
                    SetBoneTransform(m_wing2Bone.Index, Matrix.CreateRotationY(0f - ShapeShiftOrder * pi90Rad - num5));
                }
            }
            
            else
            {
                // The tenth power rolls a fish belly-up early in the death and keeps it there.
                var rollFactor = 1f - (float)Math.Pow(1.0 - DeathPhase, 10.0);
                // The limb poses fade linearly to rest as DeathPhase goes from 0 to 1.
                float num18 = 1f - DeathPhase;
                // The roll direction comes from which side of the creature's frame
                // DeathCauseOffset lies on.
                float num19 = (Vector3.Dot(m_componentFrame.Matrix.Right, DeathCauseOffset) > 0f) ? 1 : (-1);
                float num20 = m_componentCreature.ComponentBody.BoundingBox.Max.Y - m_componentCreature.ComponentBody.BoundingBox.Min.Y;
                if (m_bodyBone != null)
                {
                    // Water creatures sink by their full box height over the death and roll toward
                    // upside down.
                    if (this.m_componentCreature.Category.Equals(CreatureCategory.WaterOther) || this.m_componentCreature.Category.Equals(CreatureCategory.WaterPredator))
                    {
                        float num21 = m_componentCreature.ComponentBody.BoundingBox.Max.Y - m_componentCreature.ComponentBody.BoundingBox.Min.Y;
                        Vector3 translation = m_componentCreature.ComponentBody.Position + -1f * num21 * base.DeathPhase * Vector3.UnitY;
                        base.SetBoneTransform(this.m_bodyBone.Index, new Matrix?(Matrix.CreateFromYawPitchRoll(v.X, 0f, 3.14159274f * rollFactor) * Matrix.CreateScale(m_bodyScale* GrowStage) * Matrix.CreateTranslation(translation)));
                    }
                    else
                    {
                        // Land creatures are shifted down half their height, rolled up to 90
                        // degrees, then raised 0.2 of their height. They tip over around a point
                        // near their middle.
                        base.SetBoneTransform(this.m_bodyBone.Index, new Matrix?(Matrix.CreateTranslation(-0.5f * num20 * Vector3.UnitY * DeathPhase) * Matrix.CreateScale(m_bodyScale * GrowStage) * Matrix.CreateFromYawPitchRoll(v.X, 0f, 1.57079637f * DeathPhase * num19) * Matrix.CreateTranslation(0.2f * num20 * Vector3.UnitY * DeathPhase) * Matrix.CreateTranslation(position)));
                    }
                }
                
                if (m_tail1Bone != null)
                {
                    SetBoneTransform(m_tail1Bone.Index, Matrix.Identity);
                    if (m_tail2Bone != null)
                    {
                        SetBoneTransform(m_tail2Bone.Index, Matrix.Identity);
                    }
                }
                if (m_headBone != null)
                {
                    if (m_neckBone != null)
                    {
                        SetBoneTransform(m_neckBone.Index, Matrix.Identity);
                    }
                    SetBoneTransform(m_headBone.Index, Matrix.CreateRotationX(MathUtils.DegToRad(50f) * DeathPhase));
                }
                if (m_hasHands)
                {
                    SetBoneTransform(m_hand1Bone.Index, Matrix.CreateRotationY(m_handAngles1.Y* num18) * Matrix.CreateRotationX(m_handAngles1.X* num18));
                    SetBoneTransform(m_hand2Bone.Index, Matrix.CreateRotationY(m_handAngles2.Y* num18) * Matrix.CreateRotationX(m_handAngles2.X* num18));
                }
                if (m_leg1Bone != null)
                {
                    SetBoneTransform(m_leg1Bone.Index, Matrix.CreateRotationX(m_legAngle1.X* num18));
                    SetBoneTransform(m_leg2Bone.Index, Matrix.CreateRotationX(m_legAngle2.X* num18));
                    if (m_leg3Bone != null)
                    {
                        SetBoneTransform(m_leg3Bone.Index, Matrix.CreateRotationX(m_legAngle3 * num18));
                        SetBoneTransform(m_leg4Bone.Index, Matrix.CreateRotationX(m_legAngle4 * num18));
                    }
                }
                if (m_jawBone != null)
                {
                    SetBoneTransform(m_jawBone.Index, Matrix.Identity);
                }
                // num5 is only set in the living branch, so here both wings go to zero rotation.
                if (m_hasWings)
                {
                    SetBoneTransform(m_wing1Bone.Index, Matrix.CreateRotationY(num5 * num18));
                    SetBoneTransform(m_wing2Bone.Index, Matrix.CreateRotationY((0f - num5) * num18));
                }
            }
            // During spawn, opacity rises linearly: 0.5 s into a 2 s spawn gives 0.25. Afterwards
            // it is the configured m_opacity.
            Opacity = ((m_subsystemGameInfo.TotalElapsedGameTime - m_componentCreature.ComponentSpawn.SpawnTime < (double)m_componentCreature.ComponentSpawn.SpawnDuration) ? (float)MathUtils.Saturate((m_subsystemGameInfo.TotalElapsedGameTime - m_componentCreature.ComponentSpawn.SpawnTime) / m_componentCreature.ComponentSpawn.SpawnDuration) : m_opacity);
            if (m_componentCreature.ComponentSpawn.DespawnTime.HasValue)
            {
                // A despawn fades the opacity down over DespawnDuration, and the lower of the two
                // values wins.
                Opacity = MathUtils.Min(Opacity.Value, (float)MathUtils.Saturate(1.0 - (m_subsystemGameInfo.TotalElapsedGameTime - m_componentCreature.ComponentSpawn.DespawnTime.Value) / m_componentCreature.ComponentSpawn.DespawnDuration));
            }
            DiffuseColor = m_bodyColor;
            // Injury tints the color toward red by m_injuryColorFactor.
            DiffuseColor *= Vector3.Lerp(Vector3.One, new Vector3(1f, 0f, 0f), m_injuryColorFactor);
            if (!Opacity.HasValue || Opacity.Value >= 1f)
            {
                RenderingMode = ModelRenderingMode.Opaque;
                return;
            }
            // A transparent creature draws after water when its underwater state, meaning full
            // immersion, matches the camera's. Otherwise it draws before water.
            var isHead = m_componentCreature.ComponentBody.ImmersionFactor >= 1f;
            var isCamera = m_subsystemSky.ViewUnderWaterDepth > 0f;
            if (isHead == isCamera)
            {
                RenderingMode = ModelRenderingMode.TransparentAfterWater;
            }
            else
                RenderingMode = ModelRenderingMode.TransparentBeforeWater;
        }
        /// <summary>
        /// Draws the held block in the second hand, then a label above tamed or saddled creatures,
        /// then the base extras.
        /// </summary>
        public override void DrawExtras(Camera camera)
        {
            // A model with a miner holding a block must have a Hand2 bone.
            if (m_componentCreature.ComponentHealth.Health > 0f && m_componentMiner != null && m_componentMiner.ActiveBlockValue != 0)
            {
                int num = Terrain.ExtractContents(m_componentMiner.ActiveBlockValue);
                Block block = BlocksManager.Blocks[num];
                // The bone's camera-space transform times the inverted view gives world space.
                // Renormalizing the axes removes bone scale, so the block uses only its
                // InHandScale.
                Matrix matrix = AbsoluteBoneTransformsForCamera[m_hand2Bone.Index];
                matrix *= camera.InvertedViewMatrix;
                matrix.Right = Vector3.Normalize(matrix.Right);
                matrix.Up = Vector3.Normalize(matrix.Up);
                matrix.Forward = Vector3.Normalize(matrix.Forward);
                // Degrees from the block plus the eased item rotation, then offsets. The fixed
                // grip offset scales with body height: at BoxSize.Y 1.77 it is exactly (0.05,
                // 0.05, -0.56).
                Matrix matrix2 = Matrix.CreateRotationY(MathUtils.DegToRad(block.InHandRotation.Y) + m_inHandItemRotation.Y) * Matrix.CreateRotationZ(MathUtils.DegToRad(block.InHandRotation.Z) + m_inHandItemRotation.Z) * Matrix.CreateRotationX(MathUtils.DegToRad(block.InHandRotation.X) + m_inHandItemRotation.X) * Matrix.CreateTranslation(block.InHandOffset + m_inHandItemOffset + HandItemOffset) * Matrix.CreateTranslation(new Vector3(0.05f, 0.05f, -0.56f) * (m_componentCreature.ComponentBody.BoxSize.Y / 1.77f)) * matrix;
                // The cell at the item's world position supplies its light, humidity and
                // temperature.
                int x = Terrain.ToCell(matrix2.Translation.X);
                int y2 = Terrain.ToCell(matrix2.Translation.Y);
                int z = Terrain.ToCell(matrix2.Translation.Z);
                m_drawBlockEnvironmentData.InWorldMatrix = matrix2;
                m_drawBlockEnvironmentData.Humidity = m_subsystemTerrain.Terrain.GetHumidity(x, z);
                m_drawBlockEnvironmentData.Temperature = m_subsystemTerrain.Terrain.GetTemperature(x, z);
                m_drawBlockEnvironmentData.Light = m_subsystemTerrain.Terrain.GetCellLight(x, y2, z);
                m_drawBlockEnvironmentData.BillboardDirection = -Vector3.UnitZ;
                m_drawBlockEnvironmentData.SubsystemTerrain = m_subsystemTerrain;
                // DrawBlock takes the item's view-space matrix.
                Matrix matrix3 = matrix2 * camera.ViewMatrix;
                block.DrawBlock(m_subsystemModelsRenderer.PrimitivesRenderer, m_componentMiner.ActiveBlockValue, Color.White, block.InHandScale, ref matrix3, m_drawBlockEnvironmentData);
            }
            // The label depends on the entity template name. Each "Tame" segment adds green:
            // "Wolf_Tame_Tame" has 2, a half blend.
            string name = Entity.ValuesDictionary.DatabaseObject.Name;
            if (name.Contains("_Tame") || name.Contains("_Saddled"))
            {
                // A saddled creature's rider is found so the label can be hidden from that rider's
                // first-person view.
                ComponentRider rider = null;
                if (name.Contains("_Saddled"))
                {
                    ComponentMount componentMount = Entity.FindComponent<ComponentMount>();
                    if (componentMount != null && componentMount.Rider != null)
                    {
                        rider = componentMount.Rider;
                    }
                }
                string[] array = name.Split('_');
                int num2 = 0;
                for (int i = 0; i < array.Length; i++)
                {
                    string a = array[i];
                    if (a == "Tame")
                    {
                        num2++;
                    }
                }
                // The anchor sits 1.1 box heights above the feet, in view space. Z < 0 means it is
                // in front of the camera.
                Vector3 viewPos = Vector3.Transform(m_componentCreature.ComponentBody.Position + 1.1f * Vector3.UnitY * m_componentCreature.ComponentBody.BoxSize.Y, camera.ViewMatrix);
                if (viewPos.Z < 0f && (rider == null || !camera.GameWidget.IsEntityFirstPersonTarget(rider.Entity)))
                {
                    // Fades out between 4 and 7 units away; at 5.5 it is half transparent. Labels
                    // with alpha 8 or less are skipped.
                    Color color = Color.Lerp(Color.Lerp(Color.White, Color.Green, num2 / 4f), Color.Transparent, MathUtils.Saturate((Vector3.Distance(viewPos, Vector3.Zero) - 4f) / 3f));
                    if (color.A > 8)
                    {
                        string herdName = Entity.FindComponent<ComponentHerdBehavior>()?.HerdName;
                        string name2 = m_componentCreature.DisplayName;
                        // Health is shown as a truncated percentage, as in "[85%]Name.Herd". This
                        // requires a ComponentHealth.
                        int num3 = (int)(Entity.FindComponent<ComponentHealth>().Health * 100f);
                        // The 0.005 scale on the right and up vectors sets the text size in view
                        // space.
                        Vector3 right = Vector3.TransformNormal(0.005f * Vector3.Normalize(Vector3.Cross(camera.ViewDirection, camera.ViewUp)), camera.ViewMatrix);
                        Vector3 up = Vector3.TransformNormal(-0.005f * Vector3.UnitY, camera.ViewMatrix);
                        BitmapFont font = ContentManager.Get<BitmapFont>("Fonts/Pericles");
                        m_subsystemModelsRenderer.PrimitivesRenderer.FontBatch(font, 1, DepthStencilState.DepthRead, RasterizerState.CullNoneScissor, BlendState.AlphaBlend, SamplerState.LinearClamp).QueueText("[" + num3 + "%]" + name2 + "." + herdName, viewPos, right, up, color, TextAnchor.HorizontalCenter | TextAnchor.Bottom);
                    }
                }
            }
            base.DrawExtras(camera);
        }

        /// <summary>
        /// Scale and color are read before base.Load. Missing subsystems throw; the miner and rider
        /// may be null. Bool and float settings without defaults fall back to the dictionary's own
        /// behavior.
        /// </summary>
        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            m_bodyScale = valuesDictionary.GetValue<float>("Scale", 1f);
            m_bodyColor = valuesDictionary.GetValue("Color", Vector3.One);
            base.Load(valuesDictionary, idToEntityMap);
            m_subsystemTerrain = base.Project.FindSubsystem<SubsystemTerrain>(throwOnError: true);
            m_subsystemModelsRenderer = base.Project.FindSubsystem<SubsystemModelsRenderer>(throwOnError: true);
            m_subsystemAudio = base.Project.FindSubsystem<SubsystemAudio>(throwOnError: true);
            m_subsystemSoundMaterials = base.Project.FindSubsystem<SubsystemSoundMaterials>(throwOnError: true);
            m_componentMiner = base.Entity.FindComponent<ComponentMiner>();
            m_componentRider = base.Entity.FindComponent<ComponentRider>();
            m_walkAnimationSpeed = valuesDictionary.GetValue<float>("WalkAnimationSpeed");
            m_walkFrontLegsAngle = valuesDictionary.GetValue<float>("WalkFrontLegsAngle");
            m_walkHindLegsAngle = valuesDictionary.GetValue<float>("WalkHindLegsAngle");
            m_walkBobHeight = valuesDictionary.GetValue<float>("WalkBobHeight");
            m_canCanter = valuesDictionary.GetValue<bool>("CanCanter");
            m_canterLegsAngleFactor = valuesDictionary.GetValue<float>("CanterLegsAngleFactor");
            m_useCanterSound = valuesDictionary.GetValue<bool>("UseCanterSound");
            m_canTrot = valuesDictionary.GetValue<bool>("CanTrot");
            m_moveLegWhenFeeding = valuesDictionary.GetValue<bool>("MoveLegWhenFeeding");
            m_attackMode = valuesDictionary.GetValue<int>("AttackMode", 0);
            m_hasVerticalTail = valuesDictionary.GetValue<bool>("HasVerticalTail");
            m_swimAnimationSpeed = valuesDictionary.GetValue<float>("SwimAnimationSpeed");
            // Starting at MaxDigInDepth, the creature begins dug in and rises unless DigInOrder
            // keeps it down.
            m_digInDepth = valuesDictionary.GetValue<float>("MaxDigInDepth");
            m_flyAnimationSpeed = valuesDictionary.GetValue<float>("FlyAnimationSpeed");
            m_peckAnimationSpeed = valuesDictionary.GetValue<float>("PeckAnimationSpeed");
            ShapeShiftOrder = valuesDictionary.GetValue("ShapeShiftOrder", 0f);
            m_opacity = valuesDictionary.GetValue("Opacity", 1f);
            HandItemOffset = valuesDictionary.GetValue("HandItemOffset", Vector3.Zero);
            // Only a starting value; Update eases it toward InHandItemRotationOrder.
            m_inHandItemRotation = valuesDictionary.GetValue("HandItemRotation", Vector3.Zero);
            Item = valuesDictionary.GetValue<string>("Item", string.Empty);
        }
        /// <summary>
        /// Looks up bones by name without throwing, so missing bones become null. A null model
        /// clears them all. Wings and hands count only when both bones of the pair exist.
        /// </summary>
        public override void SetModel(Model model)
        {
            base.SetModel(model);

            if (base.Model != null)
            {
                m_bodyBone = base.Model.FindBone("Body", false);
                m_neckBone = base.Model.FindBone("Neck", false);
                m_headBone = base.Model.FindBone("Head", false);
                m_jawBone = base.Model.FindBone("Jaw", false);
                m_wing1Bone = base.Model.FindBone("Wing1", false);
                m_wing2Bone = base.Model.FindBone("Wing2", false);
                m_leg1Bone = base.Model.FindBone("Leg1", false);
                m_leg2Bone = base.Model.FindBone("Leg2", false);
                m_leg3Bone = base.Model.FindBone("Leg3", false);
                m_leg4Bone = base.Model.FindBone("Leg4", false);
                m_tail1Bone = base.Model.FindBone("Tail1", false);
                m_tail2Bone = base.Model.FindBone("Tail2", false);
                m_hand1Bone = base.Model.FindBone("Hand1", false);
                m_hand2Bone = base.Model.FindBone("Hand2", false);
            }
            else
            {
                m_bodyBone = null;
                m_neckBone = null;
                m_headBone = null;
                m_jawBone = null;
                m_wing1Bone = null;
                m_wing2Bone = null;
                m_leg1Bone = null;
                m_leg2Bone = null;
                m_leg3Bone = null;
                m_leg4Bone = null;
                m_tail1Bone = null;
                m_tail2Bone = null;
                m_hand1Bone = null;
                m_hand2Bone = null;
            }
            m_hasWings = (m_wing1Bone != null && m_wing2Bone != null);
            m_hasHands = (m_hand1Bone != null && m_hand2Bone != null);
        }
        /// <summary>
        /// Gives one item, once, when the entity has a miner inventory and a nonempty Item. The
        /// item is the block value StarCreature.MakeBlockValueByCraftingID returns for that ID.
        /// </summary>
        public override void OnEntityAdded()
        {
            var inventory = m_componentMiner?.Inventory;
            if (inventory != null && !string.IsNullOrEmpty(Item))
            {
                var item = 0;
                
                item = StarCreature.MakeBlockValueByCraftingID(Item);

                ComponentInventoryBase.AcquireItems(inventory, item, 1);
            }
        }
    }
}
