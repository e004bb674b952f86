/*
 * Calls the lightning behaviour's OnUse with a held item aimed at a creature on the X axis. It
 * checks damage, fire, sound, item durability and the drawn bolt. Each test gets its own instance
 * and so its own world. Setup places the player and the target, and Lines redraws the scene and
 * keeps only line primitives.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;
using Engine.Graphics;
using Game;
using GameEntitySystem;
using Mod;
using Xunit;

namespace Tests
{
    public class LightningTests
    {
        Project p = TestHost.World();
        Entity player, target;
        ComponentMiner miner;
        ComponentHealth health;

        Vector3 Setup(string item, float dist)
        {
            player = TestHost.Spawn(p, "Player", new Vector3(0.5f, 0f, 0.5f));
            target = TestHost.Spawn(p, "OptimusPrime", new Vector3(0.5f + dist, 0f, 0.5f));
            health = target.FindComponent<ComponentHealth>();
            miner = player.FindComponent<ComponentMiner>();
            miner.ActiveBlockValue = StarCreature.MakeBlockValueByCraftingID(item);
            return target.FindComponent<ComponentBody>().Position;
        }

        bool Use()
        {
            Vector3 eye = player.FindComponent<ComponentCreatureModel>().EyePosition;
            // The ray aims at (10.5, 0.5, 0.5), where the target stands when dist is 10.
            Vector3 aim = new Vector3(10.5f, 0.5f, 0.5f) - eye;
            return p.Subsystems.OfType<SubsystemLightningBlockBehavior>().Single().OnUse(new Ray3(eye, Vector3.Normalize(aim)), miner);
        }

        List<DrawRecord> Lines()
        {
            List<DrawRecord> d = p.FindSubsystem<SubsystemModelsRenderer>().PrimitivesRenderer.Draws;
            // Clearing first keeps lines from earlier draws out of the result.
            d.Clear();
            p.Draw(new Camera(new Vector3(0f, 2f, 10f), new Vector3(0f, 0f, -1f)));
            return d.Where(r => r.Kind == "Line").ToList();
        }

        [Fact]
        public void ThorsHammerStrikesAimedCreature()
        {
            Vector3 at = Setup("ThorsHammer", 10f);
            int v = miner.ActiveBlockValue;
            Block b = BlocksManager.Blocks[125];
            ComponentCreature by = null;
            health.Attacked += a => by = a;
            Assert.True(Use());
            // Health drops by melee power over attack resilience, the player is reported as
            // attacker, and a single bolt comes from above and ends at the target's position.
            Assert.Equal(1f - b.GetMeleePower(v) / health.AttackResilience, health.Health, 4);
            Assert.Same(player.FindComponent<ComponentCreature>(), by);
            DrawRecord bolt = Assert.Single(Lines());
            Assert.Equal(at, bolt.End);
            Assert.True(bolt.Position.Y > at.Y);
            Assert.Contains(p.FindSubsystem<SubsystemAudio>().Sounds, s => s.Contains("Thunder"));
            Assert.True(target.FindComponent<ComponentOnFire>().IsOnFire);
            // Each strike adds one point of damage to the held item.
            Assert.Equal(b.GetDamage(v) + 1, b.GetDamage(miner.ActiveBlockValue));
        }

        [Theory]
        [InlineData("ThorsHammer", -10f, 1f)] // nothing aimed at
        [InlineData("ThorsHammer", 25f, 1f)]
        [InlineData("ThorsHammer", 10f, 0f)]
        [InlineData("diamondmachete", 10f, 1f)]
        [InlineData("DwarfHammer", 10f, 1f)]
        public void MissesChangeNothing(string item, float dist, float h)
        {
            Setup(item, dist);
            health.Health = h;
            int v = miner.ActiveBlockValue;
            Assert.False(Use());
            Assert.Equal(h, health.Health);
            Assert.Equal(v, miner.ActiveBlockValue);
            Assert.Empty(p.FindSubsystem<SubsystemAudio>().Sounds);
            Assert.Empty(Lines());
            Assert.False(target.FindComponent<ComponentOnFire>().IsOnFire);
        }

        [Fact]
        public void StrikeFadesOut()
        {
            Setup("ThorsHammer", 10f);
            Assert.True(Use());
            byte c0 = Assert.Single(Lines()).Color.A;
            p.Update(0.1f);
            byte c1 = Assert.Single(Lines()).Color.A;
            // After 0.1 s the bolt's alpha has dropped but not reached zero, and within another
            // second the line is gone.
            Assert.InRange(c1, 1, c0 - 1);
            TestHost.Run(p, 1f);
            Assert.Empty(Lines());
        }
    }
}
