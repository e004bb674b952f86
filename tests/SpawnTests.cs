/*
 * Checks the seventeen spawn types the mod adds to the creature spawn subsystem: their order and
 * location kinds, the suitability weight each returns for a point on laid test terrain, the entity
 * each spawns there, and the box of cells some of them scan. Lay writes one ground cell under the
 * point and sets the climate of that column, Type looks a spawn type up by name, and Box moves a
 * single block through a range of offsets to map where a scan sees it. Each world comes from a
 * fresh load, and the shore line passed to LoadProject changes the weights a type returns at the
 * same point.
 */
using System;
using System.Linq;
using Engine;
using Game;
using GameEntitySystem;
using Mod;
using Xunit;

namespace Tests
{
    public class SpawnTests
    {
        /// <summary>
        /// Names are in the registration order the subsystem must keep, checked in
        /// TwoWorldsEachHoldTypesBoundToOwnTerrain.
        /// </summary>
        static readonly string[] Names = { "OptimusPrime", "BumbleBee", "Skywarp", "Arcee", "KnockOut", "Loongs", "WhiteTiger",
            "Rosefinch", "XuanWu", "Kylin", "Hydralisks", "ThunderLizards", "Spiders", "felhounds", "RedDragons", "Doomguards", "Claws" };
        /// <summary>
        /// One character per type in Names order: the first letter of that type's LocationType
        /// name.
        /// </summary>
        static readonly string Locs = "SSSSSWSSCSSCCCCCC";

        static SubsystemCreatureSpawn.CreatureType Type(Project w, string name) =>
            w.FindSubsystem<SubsystemCreatureSpawn>(true).m_creatureTypes.Single(t => t.Name == name);

        /// <summary>
        /// Writes the ground at y minus 1, z 0, and humidity and temperature for column (x,0); any
        /// further block is placed by the caller on the returned terrain.
        /// </summary>
        static Terrain Lay(Project w, int x, int y, int ground, int hum = 0, int temp = 0)
        {
            Terrain t = w.FindSubsystem<SubsystemTerrain>(true).Terrain;
            t.SetCellValueFast(x, y - 1, 0, ground);
            t.SetHumidity(x, 0, hum);
            t.SetTemperature(x, 0, temp);
            return t;
        }

        [Fact]
        public void OptimusPrimeWeighsAndSpawnsOnLaidPoint()
        {
            Project w = TestHost.World();
            Lay(w, 20, 50, 8, 3);
            var op = Type(w, "OptimusPrime");
            // Ground 8 with humidity 3 gives weight 0.25, and SpawnFunction reports one creature,
            // added at the cell centre (20.5,50,0.5).
            Assert.Equal(0.25f, op.SpawnSuitabilityFunction(op, new Point3(20, 50, 0)));
            Assert.Equal(1, op.SpawnFunction(op, new Point3(20, 50, 0)));
            Entity e = Assert.Single(w.Entities);
            Assert.True(e.IsAddedToProject);
            Assert.Equal("OptimusPrime", e.ValuesDictionary.DatabaseObject.Name);
            Assert.Equal(new Vector3(20.5f, 50, 0.5f), e.FindComponent<ComponentBody>(true).Position);
            Assert.Equal(100f, e.FindComponent<ComponentBody>(true).Mass);
            Assert.Equal("擎天柱", e.FindComponent<ComponentCreature>(true).DisplayName);
        }

        // type, x (= shore distance), y, ground below, humidity, temperature, block at (x, y+2), weight, template spawned
        static readonly (string T, int X, int Y, int G, int H, int C, int N, float W, string S)[] Rules =
        {
            ("OptimusPrime", 11, 99, 3, 3, 0, 0, 0.25f, "OptimusPrime"), ("OptimusPrime", 11, 50, 8, 2, 0, 0, 0.01f, null),
            ("BumbleBee", 21, 79, 7, 8, 0, 0, 0.25f, "BumbleBee"), ("BumbleBee", 20, 50, 3, 8, 0, 0, 0.01f, null),
            ("Skywarp", 41, 79, 7, 2, 9, 0, 0.1f, "Skywarp"), ("Skywarp", 41, 50, 7, 8, 9, 0, 0.01f, null),
            ("Arcee", 41, 50, 3, 4, 8, 0, 0.15f, "Arcee"), ("Arcee", 41, 50, 8, 4, 7, 0, 0.01f, null),
            ("KnockOut", 41, 50, 7, 4, 7, 0, 0.1f, "KnockOut"), ("KnockOut", 41, 50, 8, 4, 8, 0, 0.01f, null),
            ("Loongs", -101, 50, 0, 0, 0, 0, 0.05f, "Loong"), ("Loongs", -21, 50, 0, 0, 0, 0, 0.01f, null),
            ("Loongs", -20, 50, 0, 0, 0, 0, 0f, null),
            ("WhiteTiger", 301, 50, 62, 0, 5, 0, 0.125f, "WhiteTiger"), ("WhiteTiger", 301, 50, 61, 0, 6, 0, 0f, null),
            ("Rosefinch", 301, 50, 7, 0, 9, 0, 0.15f, "Rosefinch"), ("Rosefinch", 301, 50, 3, 0, 9, 1, 0f, null),
            ("XuanWu", 41, 50, 67, 0, 0, 0, 0.5f, "XuanWu"), ("XuanWu", 40, 50, 3, 0, 0, 0, 0f, null),
            ("Kylin", 401, 50, 8, 9, 9, 0, 0.15f, "Kylin"), ("Kylin", 401, 50, 8, 8, 9, 0, 0f, null),
            ("Hydralisks", 301, 50, 3, 8, 9, 0, 0.25f, "Hydralisk"), ("Hydralisks", 301, 50, 7, 8, 9, 0, 0.02f, null),
            ("ThunderLizards", 101, 50, 0, 0, 0, 41, 2f, "ThunderLizard"), ("ThunderLizards", 101, 50, 3, 0, 0, 0, 2f, null),
            ("ThunderLizards", 100, 50, 3, 0, 0, 41, 0f, null),
            ("Spiders", 101, 50, 66, 0, 0, 0, 1f, "Spider"), ("Spiders", 101, 50, 8, 0, 0, 0, 0f, null),
            ("felhounds", 101, 50, 0, 0, 0, 39, 2f, "felhound"), ("felhounds", 101, 50, 67, 0, 0, 0, 2f, null),
            ("felhounds", 101, 50, 3, 0, 0, 41, 0f, null),
            ("RedDragons", 101, 50, 0, 0, 0, 112, 2f, "RedDragon"), ("RedDragons", 101, 50, 67, 0, 0, 0, 2f, null),
            ("RedDragons", 101, 50, 1, 0, 0, 39, 0f, null),
            ("Doomguards", 101, 50, 0, 0, 0, 101, 2f, "Doomguard"), ("Doomguards", 101, 50, 1, 0, 0, 0, 2f, null),
            ("Doomguards", 101, 50, 4, 0, 0, 100, 0f, null),
            ("Claws", 101, 50, 0, 0, 0, 100, 2f, "Claw"), ("Claws", 101, 50, 4, 0, 0, 0, 2f, null),
            ("Claws", 101, 50, 1, 0, 0, 101, 0.02f, null),
        };

        [Fact]
        public void EachRuleMeetsAndMissesOnLaidTerrain()
        {
            // Compared as sorted lists, so each type must have exactly one spawning row; rows with
            // S null check only the weight.
            Assert.Equal(Names.OrderBy(n => n), Rules.Where(r => r.S != null).Select(r => r.T).OrderBy(n => n));
            foreach (var r in Rules)
            {
                // A new world per row keeps blocks laid for one row out of the next.
                Project w = TestHost.World();
                Lay(w, r.X, r.Y, r.G, r.H, r.C).SetCellValueFast(r.X, r.Y + 2, 0, r.N);
                var t = Type(w, r.T);
                var p = new Point3(r.X, r.Y, 0);
                // Exact float equality on the weight, with the row itself as the failure message.
                Assert.True(r.W == t.SpawnSuitabilityFunction(t, p), $"{r}");
                if (r.S == null) continue;
                Assert.Equal(1, t.SpawnFunction(t, p));
                Entity e = Assert.Single(w.Entities);
                // The template can differ from the type name, as Loongs spawns Loong.
                Assert.Equal(r.S, e.ValuesDictionary.DatabaseObject.Name);
                Assert.Equal(new Vector3(r.X + 0.5f, r.Y, 0.5f), e.FindComponent<ComponentBody>(true).Position);
            }
        }

        /// <summary>
        /// Lays ground at (200,49,0), then puts value at each offset around (200,50,0) in turn,
        /// expects hit inside the box and miss outside, and restores the old cell before the next
        /// offset so only one block is placed at a time. Offset (0,-1,0) overwrites the laid ground
        /// itself, which is one reason the restore is needed. The ranges reach past the box, e.g.
        /// dx -4..3 around -3..2, so cells just outside are checked as misses.
        /// </summary>
        static void Box(Func<int, int, int, bool> inside, string type, int ground, int value, float hit, float miss,
            int x0, int x1, int y0, int y1, int z0, int z1)
        {
            Project w = TestHost.World();
            Terrain tr = Lay(w, 200, 50, ground);
            var t = Type(w, type);
            for (int dx = x0; dx <= x1; dx++)
                for (int dy = y0; dy <= y1; dy++)
                    for (int dz = z0; dz <= z1; dz++)
                    {
                        int old = tr.GetCellValueFast(200 + dx, 50 + dy, dz);
                        tr.SetCellValueFast(200 + dx, 50 + dy, dz, value);
                        float got = t.SpawnSuitabilityFunction(t, new Point3(200, 50, 0));
                        Assert.True(got == (inside(dx, dy, dz) ? hit : miss), $"{dx},{dy},{dz}: {got}");
                        tr.SetCellValueFast(200 + dx, 50 + dy, dz, old);
                    }
        }

        /// <summary>
        /// ThunderLizards reaches weight 2 only with value 41 at x and z offsets -3..2 and at dy
        /// 2..4 above or dy -3..-1 below; dy 0 and 1 never count.
        /// </summary>
        [Fact]
        public void IsBlockNearbyScansSixBySixAboveFromY2AndBelowFromY1() =>
            Box((dx, dy, dz) => dx >= -3 && dx <= 2 && dz >= -3 && dz <= 2 && (dy >= 2 && dy <= 4 || dy >= -3 && dy <= -1),
                "ThunderLizards", 0, 41, 2f, 0f, -4, 3, -5, 6, -4, 3);

        /// <summary>
        /// For XuanWu any value 1 at x -1..1, z 0..1, y 0..2 drops the weight from 0.5 to 0; ground
        /// 3 alone at x 200 gives 0.5.
        /// </summary>
        [Fact]
        public void XuanWuNeedsOpenBoxAbovePoint() =>
            Box((dx, dy, dz) => dx >= -1 && dx <= 1 && dz >= 0 && dz <= 1 && dy >= 0 && dy <= 2,
                "XuanWu", 3, 1, 0f, 0.5f, -2, 2, 0, 3, -1, 2);

        [Fact]
        public void TwoWorldsEachHoldTypesBoundToOwnTerrain()
        {
            Project a = TestHost.World();
            // b is loaded without reloading the mod, so both worlds come from one load yet each
            // holds its own types.
            Project b = GameManager.LoadProject(-1000f);
            Lay(a, 20, 50, 8, 3);
            var p = new Point3(20, 50, 0);
            foreach (Project w in new[] { a, b })
            {
                var types = w.FindSubsystem<SubsystemCreatureSpawn>(true).m_creatureTypes;
                Assert.Equal(Names, types.Select(t => t.Name));
                Assert.Equal(Locs, string.Concat(types.Select(t => t.LocationType.ToString()[0])));
            }
            var ta = Type(a, "OptimusPrime"); var tb = Type(b, "OptimusPrime");
            Assert.Equal(0.25f, ta.SpawnSuitabilityFunction(ta, p));
            // The same point weighs 0.25 in a, where ground was laid, and 0.01 in b; the Loongs
            // point at x -101 weighs 0.05 in a but 0 in b, where the shore line is -1000.
            Assert.Equal(0.01f, tb.SpawnSuitabilityFunction(tb, p));
            var la = Type(a, "Loongs"); var lb = Type(b, "Loongs");
            Assert.Equal(0.05f, la.SpawnSuitabilityFunction(la, new Point3(-101, 50, 0)));
            Assert.Equal(0f, lb.SpawnSuitabilityFunction(lb, new Point3(-101, 50, 0)));
            // Spawning through b's type adds the entity to b only.
            Assert.Equal(1, tb.SpawnFunction(tb, p));
            Assert.Empty(a.Entities);
            Assert.Same(b, Assert.Single(b.Entities).Project);
        }
    }
}
