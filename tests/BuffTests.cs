/*
 * Drives the buff component on spawned creatures and a player through TestHost frames. It checks
 * what each effect changes while it runs and what comes back when it ends. Speeds reads the live
 * locomotion values and Template scales the template's own values, so a ratio such as 0.3 is
 * checked against all five speeds at once. Later tests cover the player's HUD labels and
 * particles, Save output reloaded as template parameters, and the stun's hold on attacks.
 */
using System.Globalization;
using System.Linq;
using Engine;
using Game;
using GameEntitySystem;
using Mod;
using TemplatesDatabase;
using Xunit;

namespace Tests
{
    public class BuffTests
    {
        /// <summary>
        /// The save test reads every one of these names back after Save, so Save must write a key
        /// for each.
        /// </summary>
        static readonly string[] Names = { "水下呼吸", "恢复", "御寒", "避火", "抗爆", "冰冻", "眩晕", "中毒" };

        static float[] Speeds(Entity e)
        {
            var l = e.FindComponent<ComponentLocomotion>(true);
            return new[] { l.WalkSpeed, l.SwimSpeed, l.FlySpeed, l.JumpSpeed, l.TurnSpeed };
        }

        static float[] Template(Entity e, float f)
        {
            var vd = e.FindComponent<ComponentLocomotion>(true).ValuesDictionary;
            return new[] { "WalkSpeed", "SwimSpeed", "FlySpeed", "JumpSpeed", "TurnSpeed" }.Select(n => f * vd.GetValue<float>(n)).ToArray();
        }

        static Entity Creature(out Project p, out ComponentBuff b)
        {
            p = TestHost.World();
            Entity e = TestHost.Spawn(p, "OptimusPrime", Vector3.Zero);
            b = e.FindComponent<ComponentBuff>(true);
            return e;
        }

        [Fact]
        public void FreezeSlowsCreatureWhileItLasts()
        {
            Entity e = Creature(out Project p, out ComponentBuff b);
            // One second into a 3 s 冰冻 all speeds are 0.3 of the template; at 3.5 s they are back
            // to the template.
            b.AddBuff("冰冻", 3f);
            TestHost.Run(p, 1f);
            Assert.Equal(Template(e, 0.3f), Speeds(e));
            TestHost.Run(p, 2.5f);
            Assert.Equal(Template(e, 1f), Speeds(e));
        }

        // held: <0 fire resilience infinite, else speed factor of the effect still on
        [Theory]
        [InlineData("冰冻", "避火", -1f)]
        [InlineData("避火", "冰冻", -1f)]
        [InlineData("眩晕", "冰冻", 0.3f)]
        [InlineData("中毒", "冰冻", 0.3f)]
        [InlineData("中毒", "眩晕", 0f)]
        [InlineData("冰冻", "中毒", 0.5f)]
        public void EndRestoresOnlyWhatNoOtherEffectHolds(string first, string last, float held)
        {
            Entity e = Creature(out Project p, out ComponentBuff b);
            var h = e.FindComponent<ComponentHealth>(true);
            b.AddBuff(first, 2f);
            b.AddBuff(last, 4f);
            // At 3 s the 2 s effect has ended and the 4 s one still runs. The rows show 冰冻 holding
            // speeds at 0.3, 眩晕 at 0 and 中毒 at 0.5, and 避火 making fire resilience infinite. Ending
            // one effect must not undo the other.
            TestHost.Run(p, 3f);
            if (held < 0) Assert.Equal(float.PositiveInfinity, h.FireResilience);
            else Assert.Equal(Template(e, held), Speeds(e));
            TestHost.Run(p, 2f);
            Assert.Equal(h.ValuesDictionary.GetValue<float>("FireResilience"), h.FireResilience);
            Assert.Equal(Template(e, 1f), Speeds(e));
        }

        [Fact]
        public void PlayerLabelShowsNameSecondsColourInHudPanelUntilRemoved()
        {
            Project p = TestHost.World();
            Entity e = TestHost.Spawn(p, "Player", Vector3.Zero);
            var b = e.FindComponent<ComponentBuff>(true);
            var c = e.FindComponent<ComponentPlayer>(true).GameWidget.Children.Find<CanvasWidget>("ControlsContainer");
            var panel = c.Children.OfType<StackPanelWidget>().Single();
            Assert.Equal(new Vector2(4, 200), c.WidgetPositions[panel]);
            var labels = panel.Children.OfType<LabelWidget>().ToList();
            Assert.Equal(8, labels.Count);
            b.AddBuff("中毒", 2.5f);
            // An unknown effect name adds nothing: only the 中毒 label becomes visible.
            b.AddBuff("无此效果", 5f);
            p.Update(0.05f);
            var ps = p.FindSubsystem<SubsystemParticles>().ParticleSystems.OfType<BuffParticleSystem>().Single();
            var l = labels.Single(w => w.IsVisible);
            // Remaining time shows in whole seconds (2.45 s left reads 2, 1.45 s reads 1), and the
            // label takes the particle system's colour.
            Assert.Equal(("中毒:2", ps.Color), (l.Text, l.Color));
            TestHost.Run(p, 1f);
            Assert.Equal("中毒:1", l.Text);
            b.RemoveBuff("中毒");
            p.Update(0.05f);
            // Removal hides the label and stops the particles by the next update.
            Assert.False(l.IsVisible);
            Assert.True(ps.IsStopped);
        }

        [Fact]
        public void SaveThenLoadOnNewEntityKeepsRemainingTimes()
        {
            Creature(out Project p, out ComponentBuff b);
            b.AddBuff("冰冻", 3f);
            b.AddBuff("眩晕", 1.5f);
            TestHost.Run(p, 0.5f);
            var saved = new ValuesDictionary();
            b.Save(saved, null);
            Assert.Equal(2.5f, saved.GetValue<float>("冰冻"), 3);
            // Each saved remaining time becomes a parameter of a new template that inherits
            // OptimusPrime. It is written with invariant culture so the decimal point survives
            // parsing.
            string ps = string.Concat(Names.Select(n => $"<Parameter Name=\"{n}\" Value=\"{saved.GetValue<float>(n).ToString(CultureInfo.InvariantCulture)}\"/>"));
            TestHost.Load(TestHost.TempMod("Saved.xdb", $"<Database><EntityTemplate Name=\"Saved\" InheritanceParent=\"OptimusPrime\"><Component Name=\"ComponentBuff\">{ps}</Component></EntityTemplate></Database>"));
            var again = new ValuesDictionary();
            TestHost.Spawn(GameManager.LoadProject(), "Saved", Vector3.Zero).FindComponent<ComponentBuff>(true).Save(again, null);
            // Spawning that template and saving again must give the same eight values, including
            // 2.5 for 冰冻 and 1 for 眩晕.
            Assert.Equal(Names.Select(n => saved.GetValue<float>(n)), Names.Select(n => again.GetValue<float>(n)));
        }

        [Fact]
        public void StunnedCreatureHoldsAttackOnPlayerForStunPlusTwoSeconds()
        {
            Creature(out Project p, out ComponentBuff b);
            var player = TestHost.Spawn(p, "Player", new Vector3(1, 0, 0)).FindComponent<ComponentHealth>(true);
            b.AddBuff("眩晕", 2f);
            // With a 2 s 眩晕 the player one unit away is still unhurt at 3.9 s and is hurt by 5.4
            // s, which brackets the 4 s named by the test.
            TestHost.Run(p, 3.9f);
            Assert.Equal(1f, player.Health);
            TestHost.Run(p, 1.5f);
            Assert.True(player.Health < 1f);
        }
    }
}
