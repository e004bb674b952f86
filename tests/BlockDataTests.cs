/*
 * These tests check the mod's block data registry against the stub host. StarCreature.SBdictionary
 * maps block index to a list of entries, which the loader fills from host defaults and any .scb
 * rows written to a temporary mod file. The tests cover the packing helpers that read a type and
 * an index from a block value's data, item damage against each entry's durability, and the meshes
 * built from a model's texture slots. The last test builds a small world and checks body and cell
 * picking for a rider and its mount. Each test first calls TestHost.Load or TestHost.World, and
 * the assertions rely on the state that call sets up.
 */
using System;
using System.Linq;
using Engine;
using Engine.Graphics;
using Game;
using GameEntitySystem;
using Mod;
using Xunit;

namespace Tests
{
    public class BlockDataTests
    {
        /// <summary>
        /// Scb wraps the rows in a StarBlocks root element and writes them to a temporary mod file
        /// named t.scb. It returns what TestHost.Load accepts as an extra mod.
        /// </summary>
        static string Scb(string body) => TestHost.TempMod("t.scb", "<StarBlocks>" + body + "</StarBlocks>");
        /// <summary>
        /// Get uses Single, so it throws when the id is missing at that index or appears there
        /// twice.
        /// </summary>
        static BlockData Get(int index, string id) => StarCreature.SBdictionary[index].Single(b => b.CraftingId == id);
        /// <summary>
        /// W builds a value with contents 125, light 0 and the given data. With the stub's layout,
        /// the data goes into bits 14 and up.
        /// </summary>
        static int W(int data) => Terrain.MakeBlockValue(125, 0, data);

        [Fact]
        public void BlockInitIndexesEntriesWithHostDefaults()
        {
            // With no extra mod, index 125 holds just the two host entries, and their Index
            // matches their list position.
            TestHost.Load();
            var list = StarCreature.SBdictionary[125];
            Assert.Equal(new[] { "ThorsHammer", "DwarfHammer" }, list.Select(b => b.CraftingId));
            Assert.Equal(new[] { 0, 1 }, list.Select(b => b.Index));
            Assert.Equal((10f, 250, 4f), (list[0].MeleePower, list[0].Durability, list[0].HackPower));
        }

        [Fact]
        public void ValueHelpersRoundTripEveryVariant()
        {
            TestHost.Load();
            // For every entry, the value made from its crafting id must map back to the same
            // index, the same entry object and the same id.
            foreach (var (index, list) in StarCreature.SBdictionary)
                foreach (BlockData b in list)
                {
                    int v = StarCreature.MakeBlockValueByCraftingID(b.CraftingId);
                    Assert.Equal(index, Terrain.ExtractContents(v));
                    Assert.Same(b, StarCreature.GetBlockData(v));
                    Assert.Equal(b.CraftingId, StarCreature.GetCraftingIdByValue(v));
                }
        }

        /// <summary>
        /// Each failing row must throw InvalidOperationException with exactly the message given.
        /// The last two rows sit on the allowed limits (65535, and -1 with ShadowStrength -1) and
        /// must load, so the new entry becomes Index 2 after the two host entries.
        /// </summary>
        [Theory]
        [InlineData("CraftingId=\"A\" Durability=\"65536\"", "Block A has ToolDurability < -1 or > 65535.")]
        [InlineData("CraftingId=\"A\" Durability=\"-2\"", "Block A has ToolDurability < -1 or > 65535.")]
        [InlineData("CraftingId=\"A\" IsTransparent=\"false\"", "Block A has ShadowStrength >= 0 when IsTransparent == false. ShadowStrength must be -1 for non-transparent blocks.")]
        [InlineData("CraftingId=\"\"", "Missing Block's CraftingId in DisplayOrder 2.")]
        [InlineData("CraftingId=\"A\" Durability=\"65535\"", null)]
        [InlineData("CraftingId=\"A\" Durability=\"-1\" IsTransparent=\"false\" ShadowStrength=\"-1\"", null)]
        public void BlockInitLoadErrors(string attrs, string message)
        {
            string mod = Scb("<WeaponData " + attrs + " />");
            if (message == null) { TestHost.Load(mod); Assert.Equal(2, Get(125, "A").Index); }
            else Assert.Equal(message, Assert.Throws<InvalidOperationException>(() => TestHost.Load(mod)).Message);
        }

        [Fact]
        public void RepeatedCraftingIdKeepsIndexTakesLaterData()
        {
            // A row that reuses an existing id stays in its old slot (Index 0), while a new id is
            // appended as Index 2. The old entry takes the new name and MeleePower 3, and its
            // Durability becomes 150 instead of the 250 it had before.
            TestHost.Load(Scb("<WeaponData CraftingId=\"ThorsHammer\" DisplayName=\"新锤\" MeleePower=\"3\" /><WeaponData CraftingId=\"Extra\" DisplayName=\"额外\" />"));
            var list = StarCreature.SBdictionary[125];
            Assert.Equal(new[] { "ThorsHammer", "DwarfHammer", "Extra" }, list.Select(b => b.CraftingId));
            Assert.Equal(new[] { 0, 1, 2 }, list.Select(b => b.Index));
            Assert.Equal((3f, 150, "新锤"), (list[0].MeleePower, list[0].Durability, list[0].DisplayName));
            Assert.Equal("Extra", StarCreature.GetCraftingIdByValue(StarCreature.MakeBlockValueByCraftingID("Extra")));
        }

        [Fact]
        public void MeshesTakeTheirTextureSlotCell()
        {
            TestHost.Load(Scb("<ItemData CraftingId=\"P\" ModelName=\"Models/PokeBall\" TextureSlot=\"37,256\" IsPlaceable=\"true\" /><ItemData CraftingId=\"Q\" ModelName=\"Models/PokeBall\" TextureSlot=\"3,256\" />"));
            Model model = ContentManager.Get<Model>("Models/PokeBall");
            static string Key(Vector3 p, Vector2 uv) => $"{p.X:F3} {p.Y:F3} {p.Z:F3} {uv.X:F4} {uv.Y:F4}";
            // Expected vertices are taken from each model mesh i in turn. Positions are shifted by
            // dx on X and Z, and UVs are moved to the slot's cell of a 16 by 16 grid. For example,
            // slot 37 adds (37 % 16 / 16, 37 / 16 / 16) = (0.3125, 0.125). A slot of 256 after the
            // first mesh leaves that mesh out.
            void Check(BlockMesh mesh, float dx, params int[] slots) => Assert.Equal(
                slots.SelectMany((s, i) => i > 0 && s == 256 ? Enumerable.Empty<string>() : model.Meshes[i].MeshParts[0].Vertices
                    .Select(v => Key(v.Position + new Vector3(dx, 0f, dx), v.TextureCoordinate + new Vector2(s % 16 / 16f, s / 16 / 16f)))),
                mesh.Vertices.Select(v => Key(v.Position, v.TextureCoordinates)));
            // The standalone mesh keeps the model's coordinates, while the placed mesh (checked
            // next) is shifted by 0.5 on X and Z.
            Check(Get(111, "P").m_standaloneBlockMeshes[0], 0f, 37, 256);
            Check(Get(111, "P").m_blockMeshes[0], 0.5f, 37, 256);
            Check(Get(111, "Q").m_standaloneBlockMeshes[0], 0f, 3, 256);
            Check(Get(111, "YinQingZhiXin").m_standaloneBlockMeshes[0], 0f, 5, 37);
        }

        [Fact]
        public void ValueHelperEdges()
        {
            TestHost.Load(Scb("<WeaponData CraftingId=\"LoongLance\" Durability=\"-1\" />"));
            int v = W(0x1E);
            // Data 0x1E is 11110 in binary. The default call yields its low 2 bits (2), a width of
            // 4 yields 14, and a width of 1 yields 0.
            Assert.Equal((2, 14, 0), (StarCreature.GetBlockType(v), StarCreature.GetBlockType(v, 4), StarCreature.GetBlockType(v, 1)));
            // SetBlockType keeps the bits above the type field and puts the type into the low
            // bits. For example, 0x25 with its low 2 bits replaced by 3 gives 0x27. A 4-bit field
            // gives 0x20 | 3 = 0x23, and 5 is cut to 2 bits, giving 1.
            Assert.Equal((0x27, 0x23, 1), (StarCreature.SetBlockType(0x25, 3), StarCreature.SetBlockType(0x25, 3, 4), StarCreature.SetBlockType(0, 5)));
            // With the default 2-bit type, SetBlockData writes 65 & 63 = 1 into bits 2..7. It
            // keeps the low bits 3 and the bits 0xF00 above, so the result is 0xF07.
            Assert.Equal((0xF07, 0xD0), (StarCreature.SetBlockData(0xFFF, 65), StarCreature.SetBlockData(0, 40, 1)));
            Assert.Equal("DwarfHammer", StarCreature.GetBlockData(W(StarCreature.SetBlockData(0, 1, 1)), 1).CraftingId);
            Assert.Equal("ThorsHammer", StarCreature.GetBlockData(W(StarCreature.SetBlockData(1, 63))).CraftingId);
            // An unknown id gives null and sets the out value to 0.
            Assert.Null(StarCreature.GetBlockDataByCraftingID("Nope", out int c));
            Assert.Equal(0, c);
            StarCreature.GetBlockDataByCraftingID("LoongLance", out c);
            Assert.Equal(116, c);
            Assert.Equal(("DwarfHammer", "diamondmachete", "diamondmachete"), (StarCreature.GetCraftingIdByValue(W(5)), StarCreature.GetCraftingIdByValue(W(4)), StarCreature.GetCraftingIdByValue(W(6))));
            // The ids "42" and "diamondspear" are passed to MakeBlockValueByCraftingID directly,
            // giving 42 and 116.
            Assert.Equal((42, 116), (StarCreature.MakeBlockValueByCraftingID("42"), StarCreature.MakeBlockValueByCraftingID("diamondspear")));
            Block m = BlocksManager.Blocks[125];
            int thor = StarCreature.MakeBlockValueByCraftingID("ThorsHammer"), lance = W(StarCreature.SetBlockData(1, 2));
            // ThorsHammer has durability 250, so 200 damage is stored on the value. At 251 the
            // item breaks and the value becomes 0.
            Assert.Equal(200, m.GetDamage(StarCreature.DamageItem(thor, 200)));
            Assert.Equal(0, StarCreature.DamageItem(thor, 251));
            // The lance row has Durability -1, so even 1000 damage returns the value unchanged.
            Assert.Equal(lance, StarCreature.DamageItem(lance, 1000));
            // The value with contents 125 and data 0 keeps 150 damage and breaks at 151.
            Assert.Equal(150, m.GetDamage(StarCreature.DamageItem(W(0), 150)));
            Assert.Equal(0, StarCreature.DamageItem(W(0), 151));
        }

        [Fact]
        public void PicksSkipSelfRiderMountAndOutOfReach()
        {
            Project w = TestHost.World();
            Entity p = TestHost.Spawn(w, "Player", Vector3.Zero), s = TestHost.Spawn(w, "OptimusPrime_Saddled", new Vector3(3f, 0f, 0f));
            ComponentMiner pm = p.FindComponent<ComponentMiner>(true), sm = s.FindComponent<ComponentMiner>(true);
            ComponentBody pb = p.FindComponent<ComponentBody>(true), sb = s.FindComponent<ComponentBody>(true);
            Vector3 x = new Vector3(1f, 0f, 0f), eye = new Vector3(0f, 0.9f, 0f);
            ComponentBody Body(ComponentMiner m, Vector3 at, Vector3 d, float max = 5f) => StarCreature.PickBody(m, at, d, 0f, max)?.ComponentBody;
            // The player at the origin and the saddled creature 3 units along X each pick the
            // other along the line joining them.
            Assert.Same(sb, Body(pm, eye, x));
            Assert.Same(pb, Body(sm, eye + 3f * x, -x));
            sb.Position = new Vector3(7f, 0f, 0f);
            // With the creature moved to 7, the cast from 4 finds nothing with a maximum of 5 but
            // reaches it with 6.5.
            Assert.Null(Body(pm, eye + 4f * x, x));
            Assert.Same(sb, Body(pm, eye + 4f * x, x, 6.5f));
            sb.Position = new Vector3(3f, 0f, 0f);
            // Once the player rides the creature, neither picks the other along the same rays that
            // hit before.
            p.FindComponent<ComponentRider>(true).Mount = s.FindComponent<ComponentMount>(true);
            Assert.Null(Body(pm, eye, x));
            Assert.Null(Body(sm, eye + 3f * x, -x));

            Terrain t = w.FindSubsystem<SubsystemTerrain>(true).Terrain;
            // The cell with value 18 at x = 2 is passed over, and the cast stops at the cell with
            // value 1 at x = 3.
            t.SetCellValueFast(2, 0, 0, 18);
            t.SetCellValueFast(3, 0, 0, 1);
            t.SetCellValueFast(7, 0, 0, 1);
            int? Cell(Vector3 at, float max = 5f) => StarCreature.PickTerrainForInteraction(pm, at, x, 0f, max)?.CellFace.X;
            Assert.Equal(3, Cell(eye));
            // From x = 4, the cell at 7 is missed with a maximum of 5 and hit with 7.5.
            Assert.Null(Cell(eye + 4f * x));
            Assert.Equal(7, Cell(eye + 4f * x, 7.5f));
            var moving = w.FindSubsystem<SubsystemMovingBlocks>(true).MovingBlocks;
            // A moving block behind the cell at x = 3 leaves that hit unchanged.
            moving.Add(new BoundingBox(new Vector3(4.5f, 0f, -0.5f), new Vector3(5.5f, 2f, 0.5f)));
            Assert.Equal(3, Cell(eye));
            // A moving block in front of that cell, spanning x 1.5 to 2.5, makes the pick return
            // null.
            moving.Add(new BoundingBox(new Vector3(1.5f, 0f, -0.5f), new Vector3(2.5f, 2f, 0.5f)));
            Assert.Null(Cell(eye));
        }
    }
}
