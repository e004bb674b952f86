/*
 * Fires mod items as projectiles in a world loaded with two test thrower templates and checks
 * flight and impact: launch and post-hit speed, buffs left on a target, trail particle systems,
 * pickables left behind, owner teleport and creatures spawned where balls land. Each test builds
 * its scene through Throw, advances the world with Fly until no projectile remains, and reads buff
 * timers through Buff. The constructor runs before every test, so each one gets a freshly loaded
 * project.
 */
using System.Linq;
using Engine;
using Game;
using GameEntitySystem;
using Mod;
using TemplatesDatabase;
using Xunit;

namespace Tests
{
    public class ProjectileTests
    {
        const string Xdb = "<Database><Folder Name=\"T\">{0}{1}</Folder></Database>";
        /// <summary>
        /// The format argument is used both as the name suffix and as ChaseNonPlayerProbability, so
        /// Thrower1 and Thrower0 differ only in that value; both have AttackPower 8.
        /// </summary>
        const string Tpl = "<EntityTemplate Name=\"Thrower{0}\" InheritanceParent=\"StarCreatureBase\"><Component Name=\"ComponentAttackBehavior\"><Parameter Name=\"ChaseNonPlayerProbability\" Value=\"{0}\" /></Component><Component Name=\"ComponentMiner\"><Parameter Name=\"AttackPower\" Value=\"8\" /></Component></EntityTemplate>";
        Project p;
        ComponentCreature owner;
        Entity target;

        public ProjectileTests()
        {
            // The temporary mod adds both throwers, and TestHost.Load deletes its folder once
            // read.
            TestHost.Load(TestHost.TempMod("T.xdb", string.Format(Xdb, string.Format(Tpl, 1), string.Format(Tpl, 0))));
            p = GameManager.LoadProject(0f);
        }

        /// <summary>
        /// Spawns a new owner five cells off the flight line, then either a target at x 10.5 or,
        /// when at is null, a terrain cell (10,0,0) of value 1 to strike; the item starts at
        /// (5.5,0.5,0.5) moving +x at 5 per second, so at unscaled speed it covers the 4.5 units in
        /// about 0.9 s.
        /// </summary>
        Projectile Throw(string item, int chance = 1, string at = "OptimusPrime")
        {
            owner = TestHost.Spawn(p, "Thrower" + chance, new Vector3(0.5f, 0f, 5.5f)).FindComponent<ComponentCreature>();
            if (at == null) p.FindSubsystem<SubsystemTerrain>().Terrain.SetCellValueFast(10, 0, 0, 1);
            else target = TestHost.Spawn(p, at, new Vector3(10.5f, 0f, 0.5f));
            return p.FindSubsystem<SubsystemProjectiles>().FireProjectile(StarCreature.MakeBlockValueByCraftingID(item), new Vector3(5.5f, 0.5f, 0.5f), new Vector3(5f, 0f, 0f), owner);
        }

        void Fly()
        {
            // At most 40 updates of 0.05 s, two seconds of game time, stopping early once the list
            // is empty; the assert fails if anything is still in flight.
            for (int i = 0; i < 40 && p.FindSubsystem<SubsystemProjectiles>().Projectiles.Count > 0; i++) p.Update(0.05f);
            Assert.Empty(p.FindSubsystem<SubsystemProjectiles>().Projectiles);
        }

        float Buff(string name)
        {
            ValuesDictionary d = new ValuesDictionary();
            // Timers are read back from what Save writes into a fresh dictionary, keyed by the
            // buff name.
            target.FindComponent<ComponentBuff>().Save(d, null);
            return d.GetValue<float>(name);
        }

        [Fact]
        public void AFBallFreezesForOwnersPower()
        {
            Throw("AFBall");
            Assert.Single(p.FindSubsystem<SubsystemParticles>().ParticleSystems.OfType<TrailParticleSystem>());
            Fly();
            // The expected 8 matches Thrower1's AttackPower of 8; the lower bound allows roughly
            // one 0.05 s tick to run down after the hit.
            Assert.InRange(Buff("冰冻"), 7.94f, 8f);
        }

        [Theory]
        [InlineData("YinQingZhiQiang", 2f, 2f)]
        [InlineData("LoongLance", 40f / 15f, 1f)]
        [InlineData("diamondspear", 1f, 1f)]
        public void SpearSpeedScaling(string item, float atLaunch, float afterHit)
        {
            Projectile pr = Throw(item);
            Vector3 o = owner.ComponentBody.Position;
            // The 5 unit throw speed is scaled: YinQingZhiQiang keeps double speed after the hit,
            // LoongLance starts at 40/15 (about 13.33) and drops back to 5, and diamondspear stays
            // at 5.
            Assert.Equal(5f * atLaunch, pr.Velocity.X, 3);
            Fly();
            Assert.Equal(5f * afterHit, pr.Velocity.X, 3);
            // Hitting a creature must leave the owner where it stood, unlike the terrain case in
            // LoongLanceTeleportsOwnerUnlessInWater.
            Assert.Equal(o, owner.ComponentBody.Position);
        }

        [Theory]
        [InlineData("AFBall", 0, "OptimusPrime", "冰冻", 0f)]
        [InlineData("AWBall", 1, "Player", "水下呼吸", 8f)]
        [InlineData("229620", 1, "OptimusPrime", "中毒", 8f)]
        [InlineData("XWShield", 1, "OptimusPrime", "眩晕", 4f)]
        public void BallBuffs(string item, int chance, string at, string buff, float duration)
        {
            Throw(item, chance, at);
            Fly();
            // Duration minus 0.06 allows about one tick to elapse; the AFBall row uses Thrower0
            // and expects a zero timer, against 8 for Thrower1 in AFBallFreezesForOwnersPower.
            Assert.InRange(Buff(buff), duration - 0.06f, duration);
            // Only the Player row checks wetness, which must be exactly 1.
            if (at == "Player") Assert.Equal(1f, target.FindComponent<ComponentVitalStats>().Wetness);
        }

        [Theory]
        [InlineData("RFGbladder", null, 0)]
        [InlineData("AWBall", null, 1)]
        [InlineData("AFBall", "Textures/SnowParticle", 4)]
        [InlineData("229620", "Textures/PukeParticle", 3)]
        [InlineData("XWShield", "Textures/Clouds", 1)]
        [InlineData("diamondspear", null, -1)]
        public void TrailsAndStopOnTerrain(string item, string tex, int slots)
        {
            Projectile pr = Throw(item, at: null);
            var ps = p.FindSubsystem<SubsystemParticles>().ParticleSystems;
            // A negative slots means no particle system and one pickable left after landing, zero
            // means one smoke trail of colour (255,140,192) on an incendiary projectile, and a
            // positive value means one textured trail with that texture and slot count; every row
            // with a trail leaves no pickable.
            if (slots < 0) Assert.Empty(ps);
            else if (slots == 0)
            {
                Assert.Equal(new Color(255, 140, 192), Assert.IsType<SmokeTrailParticleSystem>(Assert.Single(ps)).Color);
                Assert.True(pr.IsIncendiary);
            }
            else
            {
                TrailParticleSystem t = Assert.IsType<TrailParticleSystem>(Assert.Single(ps));
                Assert.Equal(tex, t.Texture?.Name);
                Assert.Equal(slots, t.TextureSlotsCount);
            }
            Fly();
            Assert.Equal(slots < 0 ? 1 : 0, p.FindSubsystem<SubsystemPickables>().Pickables.Count);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoongLanceTeleportsOwnerUnlessInWater(bool water)
        {
            Terrain t = p.FindSubsystem<SubsystemTerrain>().Terrain;
            t.SetCellValueFast(20, 0, 0, 1);
            if (water) t.SetCellValueFast(20, 1, 0, 18);
            owner = TestHost.Spawn(p, "Thrower1", new Vector3(0.5f, 0f, 5.5f)).FindComponent<ComponentCreature>();
            Vector3 o = owner.ComponentBody.Position;
            p.FindSubsystem<SubsystemProjectiles>().FireProjectile(StarCreature.MakeBlockValueByCraftingID("LoongLance"), new Vector3(20.5f, 3.5f, 0.5f), new Vector3(0f, -3.75f, 0f), owner);
            Fly();
            // The lance falls from y 3.5 onto the cell at (20,0,0); dry, the owner lands at
            // (20.5,1,0.5) and the throw sound plays, while value 18 in the cell above leaves the
            // owner in place and silent.
            Assert.Equal(water ? o : new Vector3(20.5f, 1f, 0.5f), owner.ComponentBody.Position);
            Assert.Equal(!water, p.FindSubsystem<SubsystemAudio>().Sounds.Contains("Audio/Throw"));
        }

        [Fact]
        public void ThrownBallsMakeTheirCreaturesWhereTheyLand()
        {
            foreach (int ball in new[] { 1, 17, 19 })
            {
                p.FindSubsystem<SubsystemTerrain>().Terrain.SetCellValueFast(ball, 0, 0, 1);
                // Each ball index is both the x of its landing cell and the variant packed into
                // the data as 2 | ball << 4, so ball 17 gives 272 | 2 = 274; no owner is passed.
                p.FindSubsystem<SubsystemProjectiles>().FireProjectile(Terrain.MakeBlockValue(111, 0, 2 | ball << 4), new Vector3(ball + 0.5f, 3.5f, 0.5f), new Vector3(0f, -5f, 0f), null);
            }
            Fly();
            // The sequence compare is ordered, so entities must appear in firing order: ball 1
            // gives BumbleBee, 17 the vehicle template and 19 OptimusPrime, each centred on its
            // cell.
            Assert.Equal(new[] { ("BumbleBee", 1.5f), ("OptimusPrime_Vehicle", 17.5f), ("OptimusPrime", 19.5f) },
                p.Entities.Select(e => (e.ValuesDictionary.DatabaseObject.Name, e.FindComponent<ComponentBody>().Position.X)));
            Assert.All(p.Entities, e => Assert.Equal(1f, e.FindComponent<ComponentBody>().Position.Y));
            Assert.Empty(p.FindSubsystem<SubsystemPickables>().Pickables);
        }

        [Fact]
        public void TrailEndsAfterItsParticles()
        {
            Throw("XWShield");
            var ps = p.FindSubsystem<SubsystemParticles>().ParticleSystems;
            TrailParticleSystem trail = ps.OfType<TrailParticleSystem>().Single();
            Fly();
            // Once the projectile is gone the trail is stopped but stays registered for another
            // 0.5 s, and is removed by 3.5 s after landing.
            Assert.True(trail.IsStopped);
            TestHost.Run(p, 0.5f);
            Assert.Contains(trail, ps);
            TestHost.Run(p, 3f);
            Assert.DoesNotContain(trail, ps);
        }
    }
}
