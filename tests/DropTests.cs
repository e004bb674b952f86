/*
 * Runs the drop component, which parses loot strings into values, counts and chances and spawns
 * pickables when a killed creature's corpse time ends. LootBot inherits OptimusPrime with a 2 s
 * corpse time, a Loot list and a LootOnFire list. Decode turns a dropped value back into a name,
 * so results compare as text.
 */
using System;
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
    public class DropTests
    {
        /// <summary>
        /// Loot entries read name;min;max;chance. BumbleBee balls always drop two, TransformGear
        /// drops one, and AFBall has chance 0 and never drops.
        /// </summary>
        const string Xdb = "<Database><EntityTemplate Name=\"LootBot\" InheritanceParent=\"OptimusPrime\">"
            + "<Component Name=\"ComponentHealth\"><Parameter Name=\"CorpseDuration\" Value=\"2\"/></Component><Component Name=\"ComponentDrop\">"
            + "<ParameterSet Name=\"Loot\"><Parameter Name=\"1\" Value=\"PokeBall:BumbleBee;2;2;1\"/><Parameter Name=\"2\" Value=\"TransformGear;1;1;1\"/><Parameter Name=\"3\" Value=\"AFBall;1;1;0\"/></ParameterSet>"
            + "<ParameterSet Name=\"LootOnFire\"><Parameter Name=\"1\" Value=\"RFGbladder;1;1;1\"/></ParameterSet></Component></EntityTemplate></Database>";

        // Reads a value back: ball template, mod CraftingId or host type name with data.
        static string Decode(int v)
        {
            int d = Terrain.ExtractData(v);
            // Ball values need the ball table, since type 2 on block 111 stores a ball index, not
            // a data entry.
            if (Terrain.ExtractContents(v) == 111 && StarCreature.GetBlockType(v) == 2)
                return "PokeBall:" + ((Mod.DiamondChunkBlock)BlocksManager.Blocks[111]).GetBallType(d).TemplateName;
            if (StarCreature.GetBlockType(v) == 1) return StarCreature.GetCraftingIdByValue(v);
            return BlocksManager.Blocks[Terrain.ExtractContents(v)].GetType().Name + ":" + d;
        }

        static System.Collections.Generic.List<ComponentDrop.Loot> Parse(params string[] s)
        {
            var vd = new ValuesDictionary();
            // Keys are the positions 0, 1, 2 and so on, used as parameter names.
            for (int i = 0; i < s.Length; i++) vd.SetValue(i.ToString(), s[i]);
            return ComponentDrop.ParseLootList(vd);
        }

        static Entity Bot(out Project p, out SubsystemPickables pk)
        {
            TestHost.Load(TestHost.TempMod("Loot.xdb", Xdb));
            p = GameManager.LoadProject();
            pk = p.FindSubsystem<SubsystemPickables>(true);
            return TestHost.Spawn(p, "LootBot", new Vector3(3, 1, 2));
        }

        [Fact]
        public void KilledCreatureDropsLootOnceWhenCorpseTimeIsUp()
        {
            Entity e = Bot(out Project p, out SubsystemPickables pk);
            TestHost.Run(p, 0.5f);
            e.FindComponent<ComponentHealth>(true).Injure(1f, null, false, "test");
            // Killed at 0.5 s, the creature has dropped nothing 1.9 s later. By 2.1 s the 2 s
            // corpse time has run out and the drop appears.
            TestHost.Run(p, 1.9f);
            Assert.Empty(pk.Pickables);
            TestHost.Run(p, 0.2f);
            Assert.Equal(new[] { "PokeBall:BumbleBee", "PokeBall:BumbleBee", "TransformGear" }, pk.Pickables.Select(x => Decode(x.Value)).OrderBy(s => s, StringComparer.Ordinal));
            Vector3 c = e.FindComponent<ComponentBody>(true).BoundingBox.Center();
            // Each dropped item is its own pickable of count 1 at the body's bounding-box centre,
            // so the two balls appear as two pickables.
            Assert.All(pk.Pickables, x => Assert.Equal((1, c), (x.Count, x.Position)));
            TestHost.Run(p, 3f);
            // Three more seconds add nothing, so the drop happens only once.
            Assert.Equal(3, pk.Pickables.Count);
        }

        [Fact]
        public void LootStringsResolveOrFail()
        {
            TestHost.Load();
            // A chance of 1.5 is kept as given, a missing chance defaults to 1, and a host block
            // can be named by type with its data after a colon.
            var ok = new (string s, string name, int min, int max, float chance)[]
            {
                ("PokeBall:Skywarp;1;1;1.5", "PokeBall:Skywarp", 1, 1, 1.5f),
                ("WaterBlock;1;3", "WaterBlock:0", 1, 3, 1f),
                ("TransformGear;0;2;0.25", "TransformGear", 0, 2, 0.25f),
                ("DiamondSpearBlock:12;2;2;0", "DiamondSpearBlock:12", 2, 2, 0f),
            };
            CultureInfo old = CultureInfo.CurrentCulture;
            // German culture uses a comma as decimal separator, so 0.25 and 1.5 parse correctly
            // only if parsing ignores the current culture; finally restores the culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                foreach (var r in ok)
                {
                    var l = Parse(r.s).Single();
                    Assert.Equal((r.name, r.min, r.max, r.chance), (Decode(l.Value), l.MinCount, l.MaxCount, l.Probability));
                }
                var all = Parse(ok.Select(r => r.s).ToArray()).Select(l => l.Value).ToList();
                // The parsed list comes back sorted by value, not in input order.
                Assert.Equal(all.OrderBy(v => v), all);
            }
            finally { CultureInfo.CurrentCulture = old; }
            // Unknown names, a missing max count, AirBlock and an unknown block type all throw the
            // same message.
            foreach (string bad in new[] { "NoSuchThing;1;1", "WaterBlock;1", "AirBlock;1;1", "NoSuchBlock:3;1;1" })
            {
                Assert.Equal("Invalid drop string.", Assert.Throws<InvalidOperationException>(() => Parse(bad)).Message);
            }
        }

        [Fact]
        public void BurningAtTheDropUsesLootOnFire()
        {
            Entity e = Bot(out Project p, out SubsystemPickables pk);
            e.FindComponent<ComponentHealth>(true).Injure(1f, null, false, "test");
            // Set alight after dying, the creature drops only the LootOnFire list when its corpse
            // time ends.
            e.FindComponent<ComponentOnFire>(true).SetOnFire(null, 10f);
            TestHost.Run(p, 2.5f);
            Assert.Equal(new[] { "RFGbladder" }, pk.Pickables.Select(x => Decode(x.Value)));
        }
    }
}
