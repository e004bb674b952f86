/*
 * Animates the skeleton of a creature driven by a ComponentVehicle. Load reads tuning values from
 * the entity template. Update turns the body's forward speed into walk, tail and wing phases.
 * Animate converts those phases, plus the vehicle's turn, move and fly orders and the
 * ShapeShiftOrder, into world-space bone transforms. SetModel must run before Animate can pose
 * anything, because it caches the named bones and decides whether the creature has wings. Eye
 * position and rotation are computed lazily and reused until the body's position or rotation
 * events, subscribed in OnEntityAdded, clear them.
 */
using Engine;
using Engine.Graphics;
using Game;
using GameEntitySystem;
using TemplatesDatabase;

namespace Mod
{
    /// <summary>
    /// Update only advances phases, and Animate only poses bones, when Load found a
    /// ComponentVehicle; the spawn fade in Animate runs independently of that.
    /// </summary>
    public class ComponentStarComboModel : ComponentModel, IUpdateable
    {
        public float? BendOrder;

        /// <summary>
        /// Read from HasVerticalTail only when the entity has a ComponentCreature; otherwise it
        /// keeps its default of false.
        /// </summary>
        public bool m_hasVerticalTail;

        /// <summary>
        /// Set by SetModel to true only when both the Wing1 and Wing2 bones exist; it gates
        /// FlyPhase advancement in Update and the wing transforms in Animate.
        /// </summary>
        public bool m_hasWings;

        public float DigInOrder;

        public float m_swimAnimationSpeed;

        public float m_flyAnimationSpeed;

        public float m_peckAnimationSpeed;

        /// <summary>
        /// Loaded from MaxDigInDepth only for creatures; while the body floats immersed without
        /// standing, Animate lowers the body bone by this amount instead of applying Bob.
        /// </summary>
        public float m_digInDepth;

        /// <summary>
        /// Opacity the model settles at once the spawn fade-in has finished.
        /// </summary>
        public float m_opacity;

        /// <summary>
        /// Matches MovementAnimationPhase while moving; when idle it keeps creeping forward and
        /// wraps at 1000 so it stays bounded.
        /// </summary>
        public float TailPhase;

        /// <summary>
        /// Wrapped into [0, 1) by Update at m_flyAnimationSpeed per second; Animate multiplies it
        /// by 2π to get the wing angle.
        /// </summary>
        public float FlyPhase;

        public float m_peckPhase;

        public Vector2 m_tailTurn;

        public ComponentBody ComponentBody
        {
            get;
            private set;
        }

        /// <summary>
        /// Accumulates signed forward speed × dt × m_walkAnimationSpeed, so reversing runs it
        /// backwards; Update resets it to 0 when nearly still, and Animate treats exactly 0 as not
        /// walking.
        /// </summary>
        public float MovementAnimationPhase
        {
            get;
            protected set;
        }

        /// <summary>
        /// Vertical offset added to the body bone in every case except floating immersed without
        /// standing.
        /// </summary>
        public float Bob
        {
            get;
            protected set;
        }

        /// <summary>
        /// The cached value is reused until the body's PositionChanged event clears it, so repeated
        /// reads within a frame compute it once.
        /// </summary>
        public Vector3 EyePosition
        {
            get
            {
                bool flag = this.m_eyePosition == null;
                if (flag)
                {
                    this.m_eyePosition = new Vector3?(this.CalculateEyePosition());
                }
                return this.m_eyePosition.Value;
            }
        }

        /// <summary>
        /// Cached like EyePosition, but cleared by the body's RotationChanged event.
        /// </summary>
        public Quaternion EyeRotation
        {
            get
            {
                bool flag = this.m_eyeRotation == null;
                if (flag)
                {
                    this.m_eyeRotation = new Quaternion?(this.CalculateEyeRotation());
                }
                return this.m_eyeRotation.Value;
            }
        }

        public Vector3? LookAtOrder
        {
            get;
            set;
        }

        public bool LookRandomOrder
        {
            get;
            set;
        }

        public float HeadShakeOrder
        {
            get;
            set;
        }

        public float ShapeShiftOrder
        {
            get;
            set;
        }

        /// <summary>
        /// The Attacked handler records a death cause only while this is 0.
        /// </summary>
        public float DeathPhase
        {
            get;
            private set;
        }

        /// <summary>
        /// Vector from this creature's bounding-box center to its attacker's, captured when an
        /// attack leaves health at exactly 0.
        /// </summary>
        public Vector3 DeathCauseOffset
        {
            get;
            private set;
        }

        public bool FeedOrder
        {
            get;
            set;
        }

        public bool AttackOrder
        {
            get;
            set;
        }

        public bool IsAttackHitMoment
        {
            get;
            protected set;
        }

        /// <summary>
        /// Components looked up with false are optional and may stay null; the creature-only
        /// settings below keep their defaults when no ComponentCreature exists.
        /// </summary>
        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            base.Load(valuesDictionary, idToEntityMap);
            this.m_subsystemGameInfo = base.Project.FindSubsystem<SubsystemGameInfo>(true);
            this.m_subsystemTime = base.Project.FindSubsystem<SubsystemTime>(true);
            this.m_componentSpawn = base.Entity.FindComponent<ComponentSpawn>(false);
            this.ComponentBody = base.Entity.FindComponent<ComponentBody>(true);
            this.m_subsystemAudio = base.Project.FindSubsystem<SubsystemAudio>(true);
            this.m_componentCreature = base.Entity.FindComponent<ComponentCreature>(false);
            bool flag = this.m_componentCreature != null;
            if (flag)
            {
                // Runs on every attack; the condition below records an offset only for the blow
                // that brings health to 0 while DeathPhase is still 0.
                this.m_componentCreature.ComponentHealth.Attacked += delegate (ComponentCreature attacker)
                {
                    bool flag2 = this.DeathPhase == 0f && this.m_componentCreature.ComponentHealth.Health == 0f;
                    if (flag2)
                    {
                        Vector3 v = attacker.ComponentBody.BoundingBox.Center();
                        this.DeathCauseOffset = v - this.m_componentCreature.ComponentBody.BoundingBox.Center();
                    }
                };
                this.m_subsystemSoundMaterials = base.Project.FindSubsystem<SubsystemSoundMaterials>(true);
                this.m_walkHindLegsAngle = valuesDictionary.GetValue<float>("WalkHindLegsAngle");
                this.m_canCanter = valuesDictionary.GetValue<bool>("CanCanter");
                this.m_canterLegsAngleFactor = valuesDictionary.GetValue<float>("CanterLegsAngleFactor");
                this.m_useCanterSound = valuesDictionary.GetValue<bool>("UseCanterSound");
                this.m_canTrot = valuesDictionary.GetValue<bool>("CanTrot");
                this.m_moveLegWhenFeeding = valuesDictionary.GetValue<bool>("MoveLegWhenFeeding");
                // The fallback of 0 applies when the template has no AttackMode value.
                this.m_attackMode = valuesDictionary.GetValue<int>("AttackMode", 0);
                this.m_hasVerticalTail = valuesDictionary.GetValue<bool>("HasVerticalTail");
                this.m_swimAnimationSpeed = valuesDictionary.GetValue<float>("SwimAnimationSpeed");
                this.m_digInDepth = valuesDictionary.GetValue<float>("MaxDigInDepth");
                this.m_peckAnimationSpeed = valuesDictionary.GetValue<float>("PeckAnimationSpeed");
            }
            // A null ComponentVehicle disables both the phase updates in Update and the whole
            // posing branch of Animate.
            this.ComponentVehicle = base.Entity.FindComponent<ComponentVehicle>(false);
            // These defaults apply to every entity, with or without a creature component; for
            // example, the walk animation speed falls back to 0.3.
            this.m_walkBobHeight = valuesDictionary.GetValue<float>("WalkBobHeight", 0f);
            this.m_walkFrontLegsAngle = valuesDictionary.GetValue<float>("WalkFrontLegsAngle", 0.5f);
            this.m_walkAnimationSpeed = valuesDictionary.GetValue<float>("WalkAnimationSpeed", 0.3f);
            this.m_flyAnimationSpeed = valuesDictionary.GetValue<float>("FlyAnimationSpeed", 0.5f);
            this.m_opacity = valuesDictionary.GetValue<float>("Opacity", 1f);
            this.m_bodyScale = valuesDictionary.GetValue<float>("Scale", 1f);
            this.m_bodyColor = valuesDictionary.GetValue<Vector3>("Color", Vector3.One);
        }

        /// <summary>
        /// When the body is carried by a parent that has a ComponentCreatureModel, this model runs
        /// one order after it, so the parent has been updated first. For example, a parent at
        /// CreatureModels puts this model at CreatureModels + 1. Otherwise it uses CreatureModels.
        /// </summary>
        public UpdateOrder UpdateOrder
        {
            get
            {
                bool flag = this.ComponentBody.ParentBody != null;
                UpdateOrder result;
                if (flag)
                {
                    ComponentCreatureModel componentCreatureModel = this.ComponentBody.ParentBody.Entity.FindComponent<ComponentCreatureModel>();
                    bool flag2 = componentCreatureModel != null;
                    if (flag2)
                    {
                        result = (UpdateOrder)(componentCreatureModel.UpdateOrder + 1);
                        return result;
                    }
                }
                result = UpdateOrder.CreatureModels;
                return result;
            }
        }

        /// <summary>
        /// m_gait is set to Walk on both branches, so it never changes from Walk here.
        /// </summary>
        public virtual void Update(float dt)
        {
            // Velocity projected onto the facing direction: positive when moving forward, negative
            // when reversing.
            float num = Vector3.Dot(this.ComponentBody.Velocity, this.ComponentBody.Matrix.Forward);
            bool flag = this.ComponentVehicle != null;
            if (flag)
            {
                // Below 0.2 the vehicle counts as stopped. For example, num = 3 with dt = 0.05 and
                // walk speed 0.3 advances the phase by 0.045.
                bool flag2 = MathUtils.Abs(num) > 0.2f;
                if (flag2)
                {
                    this.m_gait = ComponentStarComboModel.Gait.Walk;
                    this.MovementAnimationPhase += num * dt * this.m_walkAnimationSpeed;
                    this.TailPhase = this.MovementAnimationPhase;
                }
                else
                {
                    this.m_gait = ComponentStarComboModel.Gait.Walk;
                    this.MovementAnimationPhase = 0f;
                    // With walk speed 0.3 and dt = 0.05, the idle tail advances 0.3 × 0.3 × 0.05 =
                    // 0.0045 per update.
                    this.TailPhase = MathUtils.Remainder(this.TailPhase + 0.3f * this.m_walkAnimationSpeed * dt, 1000f);
                }
                bool hasWings = this.m_hasWings;
                if (hasWings)
                {
                    this.FlyPhase = MathUtils.Remainder(this.FlyPhase + this.m_flyAnimationSpeed * dt, 1f);
                }
            }
        }

        /// <summary>
        /// These handlers drop the cached eye values so the next read of EyePosition or EyeRotation
        /// recomputes them.
        /// </summary>
        public override void OnEntityAdded()
        {
            this.ComponentBody.PositionChanged += delegate (ComponentFrame p0)
            {
                this.m_eyePosition = null;
            };
            this.ComponentBody.RotationChanged += delegate (ComponentFrame p0)
            {
                this.m_eyeRotation = null;
            };
        }

        /// <summary>
        /// Bone matrices are built in world space from the body's position and yaw, so the body
        /// bone carries the full placement of the model.
        /// </summary>
        public override void Animate()
        {
            this.DiffuseColor = new Vector3?(this.m_bodyColor);
            bool flag = this.ComponentVehicle != null;
            if (flag)
            {
                Vector3 position = this.ComponentBody.Position;
                Vector3 vector = this.ComponentBody.Rotation.ToYawPitchRoll();
                float angleFactor = 0f;
                // Smoothing factor for the head angle. At dt ≈ 1/60 it is 0.2, so the head closes
                // 20% of the gap each frame; any dt of 1/12 or more snaps it straight to the
                // target.
                float num = MathUtils.Min(12f * this.m_subsystemTime.GameTimeDelta, 1f);
                // Walk motion is applied only when the phase is nonzero and the body is either
                // standing on something or in liquid.
                bool flag2 = this.MovementAnimationPhase != 0f && (this.ComponentBody.StandingOnValue != null || this.ComponentBody.ImmersionFactor > 0f);
                if (flag2)
                {
                    // The bob height is given in degrees; sin(4π·phase) completes two head-nod
                    // cycles per unit of phase.
                    angleFactor = MathUtils.DegToRad(this.m_walkBobHeight) * MathUtils.Sin(12.566371f * this.MovementAnimationPhase);
                    // All four legs swing by the same angle, one full turn per unit of phase. When
                    // not walking, they keep the last angle they had.
                    this.m_legAngle1 = -6.2831855f * this.MovementAnimationPhase;
                    ComponentStarComboModel componentStarComboModel = this;
                    ComponentStarComboModel componentStarComboModel2 = this;
                    float legAngle = this.m_legAngle1;
                    componentStarComboModel2.m_legAngle3 = componentStarComboModel2.m_legAngle2 = legAngle;
                    componentStarComboModel.m_legAngle4 = legAngle;
                }
                this.m_headAngleY += num * (angleFactor - this.m_headAngleY);
                // Only Y ever receives a value (the smoothed head nod); X stays 0 and is clamped
                // to ±65°, while Y is clamped to ±55°.
                Vector2 vector2 = default(Vector2);
                vector2.Y += this.m_headAngleY;
                vector2.X = MathUtils.Clamp(vector2.X, -MathUtils.DegToRad(65f), MathUtils.DegToRad(65f));
                vector2.Y = MathUtils.Clamp(vector2.Y, -MathUtils.DegToRad(55f), MathUtils.DegToRad(55f));
                Vector2 vector3 = Vector2.Zero;
                bool flag3 = this.m_neckBone != null;
                // When a neck bone exists, it takes 60% of the head rotation and the head keeps
                // the remaining 40%.
                if (flag3)
                {
                    vector3 = 0.6f * vector2;
                    vector2 *= 0.4f;
                }
                bool flag4 = this.m_bodyBone != null;
                if (flag4)
                {
                    // Floating in liquid without support sinks the body by m_digInDepth; otherwise
                    // Bob lifts it.
                    bool flag5 = this.ComponentBody.ImmersionFactor > 0f && this.ComponentBody.StandingOnValue == null;
                    if (flag5)
                    {
                        // ShapeShiftOrder pitches the body by ShapeShiftOrder × 90° and lifts it
                        // by ShapeShiftOrder × the box depth. For example, 1 gives 90° and a lift
                        // of BoxSize.Z.
                        base.SetBoneTransform(this.m_bodyBone.Index, new Matrix?(Matrix.CreateFromYawPitchRoll(vector.X, this.ShapeShiftOrder * 3.1415927f / 2f, 0f) * Matrix.CreateScale(this.m_bodyScale) * Matrix.CreateTranslation(position + new Vector3(0f, this.ComponentBody.BoxSize.Z, 0f) * this.ShapeShiftOrder + new Vector3(0f, 0f - this.m_digInDepth, 0f))));
                    }
                    else
                    {
                        base.SetBoneTransform(this.m_bodyBone.Index, new Matrix?(Matrix.CreateFromYawPitchRoll(vector.X, this.ShapeShiftOrder * 3.1415927f / 2f, 0f) * Matrix.CreateScale(this.m_bodyScale) * Matrix.CreateTranslation(position + new Vector3(0f, this.ComponentBody.BoxSize.Z, 0f) * this.ShapeShiftOrder + new Vector3(0f, this.Bob, 0f))));
                    }
                }
                bool flag6 = this.m_neckBone != null;
                if (flag6)
                {
                    // The neck rolls against the turn order, scaled by m_walkFrontLegsAngle (for
                    // example, TurnOrder 1 with 0.5 gives −0.5 rad), and shifts down by a quarter
                    // of the box depth times ShapeShiftOrder.
                    base.SetBoneTransform(this.m_neckBone.Index, new Matrix?(Matrix.CreateRotationX((float)vector3.Y - this.ShapeShiftOrder * 3.1415927f / 2f) * Matrix.CreateRotationZ((float)(-1) * (float)this.m_walkFrontLegsAngle * this.ComponentVehicle.TurnOrder) * Matrix.CreateTranslation(new Vector3(0f, -this.ComponentBody.BoxSize.Z / 4f, 0f) * this.ShapeShiftOrder)));
                }
                bool flag7 = this.m_headBone != null;
                if (flag7)
                {
                    // The head yaws toward the turn with the same scale that the neck uses for its
                    // opposite roll.
                    base.SetBoneTransform(this.m_headBone.Index, new Matrix?(Matrix.CreateRotationX((float)vector2.Y - this.ShapeShiftOrder * 3.1415927f / 2f) * Matrix.CreateRotationZ(0f - (float)vector2.X) * Matrix.CreateRotationY((float)this.m_walkFrontLegsAngle * this.ComponentVehicle.TurnOrder) * Matrix.CreateTranslation(new Vector3(0f, -this.ComponentBody.BoxSize.Z / 4f, 0f) * this.ShapeShiftOrder)));
                }
                // In the air, or in liquid, with flying enabled, the front legs fold to −80° for
                // this frame, overriding the walk angle; the hind legs keep theirs.
                bool flag8 = (this.ComponentBody.StandingOnValue == null || this.ComponentBody.ImmersionFactor > 0f) && this.ComponentVehicle.FlyEnable;
                if (flag8)
                {
                    ComponentStarComboModel componentStarComboModel3 = this;
                    float num2 = this.m_legAngle2 = 0f - MathUtils.DegToRad(80f);
                    componentStarComboModel3.m_legAngle1 = num2;
                }
                // Leg2 is posed only when Leg1 exists, and Leg3 and Leg4 only inside that same
                // check. Leg1 and Leg3 yaw by −ShapeShiftOrder × 90°, and Leg2 and Leg4 by
                // +ShapeShiftOrder × 90°.
                bool flag9 = this.m_leg1Bone != null;
                if (flag9)
                {
                    base.SetBoneTransform(this.m_leg1Bone.Index, new Matrix?(Matrix.CreateRotationX(this.m_legAngle1) * Matrix.CreateFromYawPitchRoll((float)(-1) * this.ShapeShiftOrder * 3.1415927f / 2f, 0f, (float)(-1) * (float)this.m_walkFrontLegsAngle * this.ComponentVehicle.TurnOrder)));
                    bool flag10 = this.m_leg2Bone != null;
                    if (flag10)
                    {
                        base.SetBoneTransform(this.m_leg2Bone.Index, new Matrix?(Matrix.CreateRotationX(this.m_legAngle2) * Matrix.CreateFromYawPitchRoll(this.ShapeShiftOrder * 3.1415927f / 2f, 0f, (float)(-1) * (float)this.m_walkFrontLegsAngle * this.ComponentVehicle.TurnOrder)));
                    }
                    bool flag11 = this.m_leg3Bone != null;
                    if (flag11)
                    {
                        base.SetBoneTransform(this.m_leg3Bone.Index, new Matrix?(Matrix.CreateRotationX(this.m_legAngle3) * Matrix.CreateFromYawPitchRoll((float)(-1) * this.ShapeShiftOrder * 3.1415927f / 2f, 0f, 0f)));
                        bool flag12 = this.m_leg4Bone != null;
                        if (flag12)
                        {
                            base.SetBoneTransform(this.m_leg4Bone.Index, new Matrix?(Matrix.CreateRotationX(this.m_legAngle4) * Matrix.CreateFromYawPitchRoll(this.ShapeShiftOrder * 3.1415927f / 2f, 0f, 0f)));
                        }
                    }
                }
                bool hasWings = this.m_hasWings;
                if (hasWings)
                {
                    // Without a rider, flapPhase stays 0 and both wings sit at the shape-shift
                    // angle only.
                    float flapPhase = 0f;
                    ComponentMount componentMount = base.Entity.FindComponent<ComponentMount>();
                    bool flag13 = componentMount.Rider != null;
                    if (flag13)
                    {
                        flapPhase = this.FlyPhase;
                        bool flag14 = this.ComponentVehicle.MoveOrder != 0f;
                        if (flag14)
                        {
                            // Moving triples the phase and takes the sign of the move order. For
                            // example, FlyPhase 0.25 with MoveOrder −1 gives (0.25 + 0.5) × −1 =
                            // −0.75.
                            flapPhase += 2f * this.FlyPhase;
                            flapPhase *= MathUtils.Sign(this.ComponentVehicle.MoveOrder);
                        }
                        bool flag15 = this.ComponentBody.StandingOnValue == null && this.ComponentVehicle.FlyOrder != null;
                        if (flag15)
                        {
                            // While airborne with a fly order, descending holds the wings still at
                            // 0, and ascending adds another 2 × FlyPhase.
                            bool flag16 = this.ComponentVehicle.FlyOrder.Value.Y < 0f;
                            if (flag16)
                            {
                                flapPhase = 0f;
                            }
                            else
                            {
                                bool flag17 = this.ComponentVehicle.FlyOrder.Value.Y > 0f;
                                if (flag17)
                                {
                                    flapPhase += 2f * this.FlyPhase;
                                }
                            }
                        }
                    }
                    // Both wings receive the identical rotation: flapPhase full turns about Y,
                    // minus ShapeShiftOrder × 90°.
                    base.SetBoneTransform(this.m_wing1Bone.Index, new Matrix?(Matrix.CreateRotationY(flapPhase * 2f * 3.1415927f - this.ShapeShiftOrder * 3.1415927f / 2f)));
                    base.SetBoneTransform(this.m_wing2Bone.Index, new Matrix?(Matrix.CreateRotationY(flapPhase * 2f * 3.1415927f - this.ShapeShiftOrder * 3.1415927f / 2f)));
                }
            }
            bool flag18 = this.m_componentSpawn != null;
            if (flag18)
            {
                // During the spawn duration, opacity ramps from 0 to 1 with elapsed time; for
                // example, 0.5 s into a 2 s spawn gives 0.25. After that it holds m_opacity.
                // Without a ComponentSpawn, neither Opacity nor RenderingMode is set here.
                this.Opacity = ((this.m_subsystemGameInfo.TotalElapsedGameTime - this.m_componentSpawn.SpawnTime < this.m_componentSpawn.SpawnDuration) ? new float?((float)MathUtils.Saturate((float)((this.m_subsystemGameInfo.TotalElapsedGameTime - this.m_componentSpawn.SpawnTime) / (double)this.m_componentSpawn.SpawnDuration))) : new float?(this.m_opacity));
                bool flag19 = this.m_componentSpawn.DespawnTime != null;
                if (flag19)
                {
                    // The despawn fade is 1 − elapsed / DespawnDuration, and the smaller of it and
                    // the current opacity is kept; for example, 0.5 s into a 2 s despawn caps
                    // opacity at 0.75.
                    this.Opacity = new float?(MathUtils.Min(this.Opacity.Value, (float)MathUtils.Saturate(1.0 - (this.m_subsystemGameInfo.TotalElapsedGameTime - this.m_componentSpawn.DespawnTime.GetValueOrDefault()) / this.m_componentSpawn.DespawnDuration)));
                }
                // Transparent models use TransparentBeforeWater when the body and the camera are
                // on opposite sides of the water surface, that is, when the body is only partly
                // immersed with the camera under water, or fully immersed with the camera above;
                // otherwise they use TransparentAfterWater.
                bool flag20 = this.Opacity != null && this.Opacity.Value < 1f;
                if (flag20)
                {
                    bool flag21 = (double)this.ComponentBody.ImmersionFactor < 1.0;
                    if (flag21)
                    {
                        bool flag22 = (double)this.m_subsystemSky.ViewUnderWaterDepth > 0.0;
                        if (flag22)
                        {
                            this.RenderingMode = ModelRenderingMode.TransparentBeforeWater;
                        }
                        else
                        {
                            this.RenderingMode = ModelRenderingMode.TransparentAfterWater;
                        }
                    }
                    else
                    {
                        bool flag23 = (double)this.m_subsystemSky.ViewUnderWaterDepth <= 0.0;
                        if (flag23)
                        {
                            this.RenderingMode = ModelRenderingMode.TransparentBeforeWater;
                        }
                        else
                        {
                            this.RenderingMode = ModelRenderingMode.TransparentAfterWater;
                        }
                    }
                }
                else
                {
                    // At opacity 1 or more the model renders as solid.
                    this.RenderingMode = ModelRenderingMode.Solid;
                }
            }
        }

        /// <summary>
        /// Bones are looked up by name with false, so any bone missing from the model stays null
        /// and its transform is skipped in Animate. A null model clears every cached bone.
        /// </summary>
        public override void SetModel(Model model)
        {
            base.SetModel(model);
            bool flag = base.Model != null;
            if (flag)
            {
                this.m_bodyBone = base.Model.FindBone("Body", false);
                this.m_neckBone = base.Model.FindBone("Neck", false);
                this.m_headBone = base.Model.FindBone("Head", false);
                this.m_jawBone = base.Model.FindBone("Jaw", false);
                this.m_wing1Bone = base.Model.FindBone("Wing1", false);
                this.m_wing2Bone = base.Model.FindBone("Wing2", false);
                this.m_leg1Bone = base.Model.FindBone("Leg1", false);
                this.m_leg2Bone = base.Model.FindBone("Leg2", false);
                this.m_leg3Bone = base.Model.FindBone("Leg3", false);
                this.m_leg4Bone = base.Model.FindBone("Leg4", false);
                this.m_tail1Bone = base.Model.FindBone("Tail1", false);
                this.m_tail2Bone = base.Model.FindBone("Tail2", false);
            }
            else
            {
                this.m_bodyBone = null;
                this.m_neckBone = null;
                this.m_headBone = null;
                this.m_jawBone = null;
                this.m_wing1Bone = null;
                this.m_wing2Bone = null;
                this.m_leg1Bone = null;
                this.m_leg2Bone = null;
                this.m_leg3Bone = null;
                this.m_leg4Bone = null;
                this.m_tail1Bone = null;
                this.m_tail2Bone = null;
            }
            // Wings count only as a pair; a model with only one wing bone gets no flapping.
            this.m_hasWings = (this.m_wing1Bone != null && this.m_wing2Bone != null);
        }

        /// <summary>
        /// The eye sits 95% of the box height up and 45% of the box depth forward; for example, a
        /// box with Y = 2 and Z = 1 puts it 1.9 up and 0.45 ahead of Position.
        /// </summary>
        protected virtual Vector3 CalculateEyePosition()
        {
            Matrix matrix = this.ComponentBody.Matrix;
            return this.ComponentBody.Position + matrix.Up * 0.95f * this.ComponentBody.BoxSize.Y + matrix.Forward * 0.45f * this.ComponentBody.BoxSize.Z;
        }

        /// <summary>
        /// Applies the locomotion look angles on top of the body rotation, with the yaw negated and
        /// the pitch taken as is, and no roll.
        /// </summary>
        protected virtual Quaternion CalculateEyeRotation()
        {
            return this.ComponentBody.Rotation * Quaternion.CreateFromYawPitchRoll(0f - this.m_componentCreature.ComponentLocomotion.LookAngles.X, this.m_componentCreature.ComponentLocomotion.LookAngles.Y, 0f);
        }

        public ComponentStarComboModel()
        {
        }

        private SubsystemGameInfo m_subsystemGameInfo;

        protected SubsystemTime m_subsystemTime;

        protected ComponentCreature m_componentCreature;

        /// <summary>
        /// When null, Update does nothing and Animate skips all bone posing.
        /// </summary>
        protected ComponentVehicle ComponentVehicle;

        private ComponentSpawn m_componentSpawn;

        public SubsystemAudio m_subsystemAudio;

        public SubsystemSoundMaterials m_subsystemSoundMaterials;

        private Vector3? m_eyePosition;

        private Quaternion? m_eyeRotation;

        /// <summary>
        /// Initial value only; Load replaces it with the template's Scale, which also defaults to
        /// 1.
        /// </summary>
        public float m_bodyScale = 1f;

        public int m_attackMode = 0;

        /// <summary>
        /// Applied as DiffuseColor at the start of every Animate; Load defaults it to white.
        /// </summary>
        public Vector3 m_bodyColor;

        /// <summary>
        /// Bone references are cached by SetModel and are null whenever the current model lacks
        /// that name.
        /// </summary>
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

        public float m_walkAnimationSpeed;

        public float m_canterLegsAngleFactor;

        public float m_walkFrontLegsAngle;

        public float m_walkHindLegsAngle;

        public float m_walkBobHeight;

        public Random m_random = new Random();

        public bool m_moveLegWhenFeeding;

        public bool m_canCanter;

        public bool m_canTrot;

        public bool m_useCanterSound;

        public ComponentStarComboModel.Gait m_gait;

        public float m_feedFactor;

        public float m_buttFactor;

        public float m_buttPhase;

        public float m_footstepsPhase;

        public float m_bitingPhase;

        public float m_digInTailPhase;

        /// <summary>
        /// Leg angles persist between frames: each frame Animate sets them from the walk phase
        /// while walking, and overrides legs 1 and 2 in the flying pose.
        /// </summary>
        public float m_legAngle1;

        public float m_legAngle2;

        public float m_legAngle3;

        public float m_legAngle4;

        /// <summary>
        /// Smoothed toward the walk bob angle each frame, so it eases back to 0 once walking stops.
        /// </summary>
        public float m_headAngleY;

        /// <summary>
        /// Update only ever assigns Walk to m_gait.
        /// </summary>
        public enum Gait
        {
            Walk,
            Trot,
            Canter
        }
    }
}
