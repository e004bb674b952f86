/*
 * Exercises the creature model component: walking and gaits, fade-in, punches and hit timing,
 * attack chance, death poses, name tags of tamed creatures and the held starting item. World adds
 * four templates derived from OptimusPrime, each changing one model parameter. Walk reproduces
 * ground locomotion frame by frame. Bone matrices are read from the model and draw records from
 * the models renderer, and most tests draw after updating before reading either.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Game;
using GameEntitySystem;
using Mod;
using Xunit;

namespace Tests
{
    public class CreatureModelTests
    {
        internal static readonly Camera Cam = new Camera(new Vector3(0, 5, 20), -Vector3.UnitZ);

        internal static Matrix Bone(Entity e, string name)
        {
            var m = e.FindComponent<ComponentModel>();
            return m.m_boneTransforms[m.Model.FindBone(name).Index].Value;
        }

        /// <summary>
        /// Two matrices count as equal when they move the point (1, 2, 3) to places less than 0.001
        /// apart.
        /// </summary>
        internal static bool Same(Matrix a, Matrix b) =>
            Vector3.Distance(Vector3.Transform(new Vector3(1, 2, 3), a), Vector3.Transform(new Vector3(1, 2, 3), b)) < 1e-3f;

        /// <summary>
        /// Each template inherits OptimusPrime and sets one model parameter; Gallop also gets
        /// CanTrot, so it has both faster gaits.
        /// </summary>
        static string T(string name, string p, string v) => $"<EntityTemplate Name='{name}' InheritanceParent='OptimusPrime'>"
            + $"<Component Name='ComponentStarCreatureModel'><Parameter Name='{p}' Value='{v}'/>"
            + (name == "Gallop" ? "<Parameter Name='CanTrot' Value='true'/>" : "") + "</Component></EntityTemplate>";

        static Project World()
        {
            TestHost.Load(TestHost.TempMod("t.xdb", "<Database><Folder Name='T'>" + T("Gallop", "CanCanter", "true")
                + T("OptimusPrime_Tame_Tame", "Scale", "1") + T("HostItem", "Item", "diamond") + T("NumItem", "Item", "116") + "</Folder></Database>"));
            return GameManager.LoadProject(0f);
        }

        static ComponentStarCreatureModel Model(Entity e) => e.FindComponent<ComponentStarCreatureModel>();

        // Walks forward at the given speed on the ground as the host's locomotion would.
        static void Walk(Project p, Entity e, float speed, float seconds)
        {
            // StandingOnValue gives the body something to stand on, and velocity and walk order
            // are set anew on each step. The step count is seconds / 0.05 rounded, so 1 s is 20
            // frames.
            var b = e.FindComponent<ComponentBody>();
            b.StandingOnValue = 2;
            for (int i = 0; i < Math.Round(seconds / 0.05f); i++)
            {
                b.Velocity = new Vector3(0, 0, -speed);
                e.FindComponent<ComponentLocomotion>().LastWalkOrder = new Vector2(0, 1);
                p.Update(0.05f);
                p.Draw(Cam);
            }
        }

        [Fact]
        public void WalkingCreatureSwingsItsLegsAndCarriesItsBody()
        {
            Project p = TestHost.World();
            Entity e = TestHost.Spawn(p, "OptimusPrime", new Vector3(3, 0, 0));
            Walk(p, e, 1.5f, 1f);
            // Phase grows as rate × speed × time: walking at 1.5 for 1 s with rate 0.5 gives 0.75.
            // Leg1's M22 below 0.95 shows the leg has rotated from rest.
            Assert.Equal(0.75f, Model(e).MovementAnimationPhase, 3);
            Assert.True(Bone(e, "Leg1").M22 < 0.95f);
            Matrix body = Bone(e, "Body");
            Vector3 pos = e.FindComponent<ComponentBody>().Position;
            // The body bone's translation follows the body's X and Z, and the body has moved 1.5
            // along -Z.
            Assert.Equal((pos.X, pos.Z), (body.M41, body.M43));
            Assert.Equal(-1.5f, pos.Z, 3);
        }

        [Theory]
        [InlineData("Gallop", 3f, ComponentStarCreatureModel.Gait.Canter, 0.35f)]
        [InlineData("Gallop", 2.4f, ComponentStarCreatureModel.Gait.Trot, 0.5f)]
        [InlineData("OptimusPrime", 3f, ComponentStarCreatureModel.Gait.Walk, 0.5f)]
        [InlineData("OptimusPrime", 0.1f, ComponentStarCreatureModel.Gait.Walk, 0f)]
        public void GaitFollowsSpeed(string template, float speed, ComponentStarCreatureModel.Gait gait, float rate)
        {
            Project p = World();
            Entity e = TestHost.Spawn(p, template, Vector3.Zero);
            Walk(p, e, speed, 0.5f);
            var m = Model(e);
            // Gallop canters at speed 3 with rate 0.35, so its phase is 0.35 × 3 × 0.5 = 0.525,
            // and at 2.4 it trots with rate 0.5. OptimusPrime has neither gait: it walks at 3, and
            // at 0.1 its phase stays 0.
            Assert.Equal(gait, m.m_gait);
            Assert.Equal(rate * speed * 0.5f, m.MovementAnimationPhase, 3);
            // While moving, the tail follows the movement phase; standing still, it advances on
            // its own and reaches 0.075 after 0.5 s.
            Assert.Equal(rate == 0f ? 0.075f : m.MovementAnimationPhase, m.TailPhase, 3);
        }

        [Theory]
        [InlineData("OptimusPrime")]
        [InlineData("OptimusPrime_Vehicle")]
        public void SpawnedCreatureFadesIn(string template)
        {
            Project p = TestHost.World();
            var m = TestHost.Spawn(p, template, Vector3.Zero).FindComponent<ComponentModel>();
            p.Update(0.05f);
            p.Draw(Cam);
            // After one 0.05 s frame opacity is at most 0.1, and two seconds later it is 1, for
            // both the plain and the _Vehicle template.
            Assert.InRange(m.Opacity.Value, 0f, 0.1f);
            TestHost.Run(p, 2f);
            p.Draw(Cam);
            Assert.Equal(1f, m.Opacity);
        }

        [Fact]
        public void AttackHitsOncePerCycleAndPunchesAlternateHands()
        {
            Project p = TestHost.World();
            Entity e = TestHost.Spawn(p, "OptimusPrime", Vector3.Zero);
            // The player gets 1000 health so it survives the whole second of attacks.
            TestHost.Spawn(p, "Player", new Vector3(1, 0, 0)).FindComponent<ComponentHealth>().Health = 1000f;
            var m = Model(e);
            int hits = 0;
            float[] swing = new float[4];
            for (int i = 0; i < 100; i++)
            {
                p.Update(0.01f);
                p.Draw(Cam);
                if (m.IsAttackHitMoment) hits++;
                // For the first two punches, during the first half of each punch phase, the
                // largest bend (1 - M22) of Hand1 and Hand2 is kept at index punchCounter * 2 +
                // hand.
                for (int h = 0; h < 2 && m.m_punchCounter < 2 && m.m_punchPhase < 0.5f; h++)
                    swing[m.m_punchCounter * 2 + h] = Math.Max(swing[m.m_punchCounter * 2 + h], 1f - Bone(e, "Hand" + (h + 1)).M22);
            }
            // 100 frames of 0.01 s give five hit moments, one per attack cycle, and two punches.
            // The first punch bends only Hand1 and the second only Hand2.
            Assert.Equal((5, 2), (hits, m.m_punchCounter));
            Assert.True(swing[0] > 0.2f && swing[1] < 0.05f && swing[2] < 0.05f && swing[3] > 0.2f, string.Join(",", swing));
        }

        // The template's chance (0.3) is taken once for a creature in reach, not on every frame.
        [Fact]
        public void CreatureInReachIsAttackedAtTheChance()
        {
            Project p = TestHost.World();
            var attackers = new HashSet<ComponentCreature>();
            for (int i = 0; i < 200; i++)
                TestHost.Spawn(p, "OptimusPrime", new Vector3(i / 2 * 10, 0, i % 2)).FindComponent<ComponentHealth>().Attacked += a => attackers.Add(a);
            TestHost.Run(p, 2f);
            // With 200 creatures and a chance of 0.3, about 60 should attack. A chance taken on
            // every frame would push the count toward 200, past the bound of 100.
            Assert.InRange(attackers.Count, 30, 100);
        }

        [Theory]
        [InlineData(1f, CreatureCategory.LandOther, -1f, 0f, 0.2f)]
        [InlineData(-1f, CreatureCategory.LandOther, 1f, 0f, 0.2f)]
        [InlineData(1f, CreatureCategory.WaterOther, 0f, -1f, -1f)]
        public void DeadCreatureFallsAwayFromTheCauseOrSinks(float attackerX, CreatureCategory category, float upX, float upY, float dy)
        {
            Project p = TestHost.World();
            Entity e = TestHost.Spawn(p, "OptimusPrime", new Vector3(0, 5, 0));
            Entity a = TestHost.Spawn(p, "Player", new Vector3(attackerX, 5, 0));
            e.FindComponent<ComponentCreature>().Category = category;
            // A player one unit to the side at the same height kills the creature outright.
            e.FindComponent<ComponentHealth>().Injure(1f, a.FindComponent<ComponentCreature>(), false, "test");
            TestHost.Run(p, 0.5f);
            p.Draw(Cam);
            Assert.Equal(1f, Model(e).DeathPhase);
            Matrix body = Bone(e, "Body");
            Vector3 up = Vector3.TransformNormal(Vector3.UnitY, body);
            // After 0.5 s the death phase is complete. A land creature falls away from its
            // attacker, so its up axis points to -X when the attacker is at +X, and its body ends
            // 0.2 higher. A water creature turns upside down and sinks by 1.
            Assert.Equal((upX, upY), (MathF.Round(up.X, 3), MathF.Round(up.Y, 3)));
            Assert.Equal(5f + dy, body.M42, 3);
        }

        [Theory]
        [InlineData("OptimusPrime_Saddled", 5f, false, "[87%]擎天柱.群", 170)]
        [InlineData("OptimusPrime_Tame_Tame", 5f, false, "[87%]擎天柱.群", 85)]
        [InlineData("OptimusPrime_Saddled", 8f, false, null, 0)]
        [InlineData("OptimusPrime_Saddled", 5f, true, null, 0)]
        [InlineData("OptimusPrime", 5f, false, null, 0)]
        public void NameTagOfTameCreatures(string template, float distance, bool riderView, string text, int red)
        {
            Project p = World();
            Entity e = TestHost.Spawn(p, template, Vector3.Zero);
            // Health 0.876 must show as 87%, so the percentage is cut off, not rounded.
            e.FindComponent<ComponentHealth>().Health = 0.876f;
            e.FindComponent<ComponentHerdBehavior>().HerdName = "群";
            var cam = new Camera(new Vector3(0, 1.1f, distance), -Vector3.UnitZ);
            if (riderView)
            {
                Entity pl = TestHost.Spawn(p, "Player", Vector3.Zero);
                pl.FindComponent<ComponentRider>().Mount = e.FindComponent<ComponentMount>();
                cam.FirstPersonTarget = pl;
            }
            p.Draw(cam);
            var tags = p.FindSubsystem<SubsystemModelsRenderer>().PrimitivesRenderer.Draws.Where(d => d.Kind == "Text").ToList();
            Assert.Equal(text, tags.SingleOrDefault()?.Item);
            // Red is 170 for the saddled creature and 85 for Tame_Tame, and green and alpha are
            // 170 for both. No tag shows at 8 units, from the mounted rider's own view, or on an
            // untamed creature.
            if (text != null) Assert.Equal((red, 170, 170), (tags[0].Color.R, tags[0].Color.G, tags[0].Color.A));
        }

        [Theory]
        [InlineData("KnockOut", "YinQingZhiQiang")]
        [InlineData("HostItem", "diamond")]
        [InlineData("NumItem", "116")]
        [InlineData("OptimusPrime", "")]
        public void StartingItemGoesToTheMiner(string template, string item)
        {
            Project p = World();
            Entity e = TestHost.Spawn(p, template, Vector3.Zero);
            // KnockOut ships with YinQingZhiQiang, HostItem names the host CraftingId diamond and
            // NumItem uses "116". An empty item means no starting item at all.
            int value = item == "" ? 0 : StarCreature.MakeBlockValueByCraftingID(item);
            var inv = e.FindComponent<ComponentInventory>();
            Assert.Equal((value, value == 0 ? 0 : 1), (inv.GetSlotValue(0), inv.GetSlotCount(0)));
            p.Draw(Cam);
            // The held item is the only primitive the models renderer records here, so one draw
            // means the item is shown and none means there is no item.
            Assert.Equal(value == 0 ? 0 : 1, p.FindSubsystem<SubsystemModelsRenderer>().PrimitivesRenderer.Draws.Count);
        }
    }
}
