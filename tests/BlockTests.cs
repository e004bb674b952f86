/*
 * Checks the mod's three data-driven blocks (111, 125 and 116) against a temporary mod that adds
 * test entries and one extra spawn ball. A block value keeps a variant type in the two low data
 * bits. Data entries put their index from bit 2, and on block 111 type 2 is a spawn ball whose
 * index sits at bits 4 to 15. The helpers load the mod, build values, find entry indices by
 * CraftingId and render a value once. S flattens a value's visible properties into one string, so
 * a single assertion compares them all.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Engine;
using Engine.Graphics;
using Game;
using Mod;
using Xunit;
using Chunk = Mod.DiamondChunkBlock;

namespace Tests
{
    public class BlockTests
    {
        /// <summary>
        /// Holds every attribute an entry can carry, including a TextureSlot whose first part is
        /// not a number and a CreativeData of -1. The T entries use it so that each getter that
        /// reads data shows these exact values in S.
        /// </summary>
        const string A = " Description=\"D\" Category=\"C\" TextureName=\"tex\" TextureSlot=\"x,3\" IsPlaceable=\"true\" Type=\"0\" Scale=\"3\" IconBlockOffset=\"1,2,3\" IconViewOffset=\"4,5,6\" IconViewScale=\"7\" DestructionDebrisScale=\"0.5\" Color=\"10,20,30\" MeleePower=\"2\" MeleeHitProbability=\"0.25\" ProjectilePower=\"4\" ProjectileSpeed=\"9\" CreativeData=\"-1\"";

        static string P(string n, string v) => $"<Parameter Name=\"{n}\" Value=\"{v}\"/>";

        // Shipped data plus per data name: T (all attributes, hidden), P (placeable cube), M/N (model with/without texture); one ball more.
        static void Load(string ball = "18")
        {
            // The CraftingIds are the data name plus T, P, M or N. M and N use the same model and
            // differ only in texture. The .xdb adds creature template "Extra", whose ball Index
            // comes from the ball argument; BallIndexErrors passes bad indices through it.
            string d = TestHost.TempMod("x.scb", "<StarBlocks>" + string.Concat(new[] { "ItemData", "WeaponData", "LongWeaponData" }.Select(n =>
                $"<{n} CraftingId=\"{n}T\" DisplayName=\"{n}T\"{A}/><{n} CraftingId=\"{n}P\" IsPlaceable=\"true\" Type=\"1\"/><{n} CraftingId=\"{n}M\" ModelName=\"Models/PokeBall\" TextureName=\"tex\"/><{n} CraftingId=\"{n}N\" ModelName=\"Models/PokeBall\"/>")) + "</StarBlocks>");
            File.WriteAllText(Path.Combine(d, "x.xdb"), "<Database><EntityTemplate Name=\"Extra\"><ParameterSet Name=\"PokeBall\" InheritanceParent=\"fba0000f-0000-0000-0001-000000000000\">"
                + P("Index", ball) + P("Show", "false") + P("DisplayName", "X球") + P("Color", "1,2,3") + P("ScaleUV", "0.5,0.5") + P("Scale", "3") + P("TextureSlot", "37,256") + "</ParameterSet></EntityTemplate></Database>");
            TestHost.Load(d);
        }

        static Block B(int i) => BlocksManager.Blocks[i];
        /// <summary>
        /// The variant type sits in bits 0 and 1 and the entry index starts at bit 2, so V(111, 1,
        /// 3) has data 1 | 12 = 13.
        /// </summary>
        static int V(int b, int t, int i) => Terrain.MakeBlockValue(b, 0, t | i << 2);
        static int I(int b, string id) => StarCreature.SBdictionary[b].First(d => d.CraftingId == id).Index;

        /// <summary>
        /// Renders at size 0.5 with white colour and the identity matrix. Single fails unless the
        /// block issues exactly one draw, so every caller also checks that the block draws once.
        /// </summary>
        static DrawRecord Draw(int v)
        {
            var r = new PrimitivesRenderer3D();
            Matrix m = Matrix.Identity;
            B(Terrain.ExtractContents(v)).DrawBlock(r, v, Color.White, .5f, ref m, new DrawBlockEnvironmentData());
            return r.Draws.Single();
        }

        /// <summary>
        /// Fields are joined with '|' under invariant formatting, so 0.25 keeps its point whatever
        /// the current culture. The last three fields come from the debris particle system that the
        /// value creates.
        /// </summary>
        static string S(Block b, int v)
        {
            var e = new DrawBlockEnvironmentData();
            var p = b.CreateDebrisParticleSystem(null, Vector3.Zero, v, 1f);
            return FormattableString.Invariant($"{b.GetDisplayName(null, v)}|{b.GetDescription(v)}|{b.GetCategory(v)}|{b.GetMeleePower(v)}|{b.GetMeleeHitProbability(v)}|{b.GetProjectilePower(v)}|{b.GetIconBlockOffset(v, e)}|{b.GetIconViewOffset(v, e)}|{b.GetIconViewScale(v, e)}|{p.Scale}|{p.Color}|{p.TextureSlot}");
        }

        [Fact]
        public void ItemChunkVariants()
        {
            Load();
            Block b = B(111);
            Assert.Equal("Diamond Chunk", b.GetDisplayName(null, 111));
            // For the item chunk, category, melee power and hit probability (物品, 1, 0.66) do not
            // follow the entry's C, 2 and 0.25. Description, projectile power, icon values, debris
            // scale and colour do follow it. The debris slot is 10.
            Assert.Equal("ItemDataT|D|物品|1|0.66|4|1,2,3|4,5,6|7|0.5|10,20,30,255|10", S(b, V(111, 1, I(111, "ItemDataT"))));
            Assert.Equal(5, b.CreateDebrisParticleSystem(null, Vector3.Zero, V(111, 1, I(111, "YinQingZhiXin")), 1f).TextureSlot);
            // Type 3 is not a data type: it is named 未知物品 and draws plain chunk 111's mesh in
            // light cyan at 1.25.
            int v3 = V(111, 3, 0);
            DrawRecord r = Draw(v3);
            Assert.Equal(("未知物品", "Mesh", Color.LightCyan, 1.25f), (b.GetDisplayName(null, v3), r.Kind, r.Color, r.Size));
            Assert.Same(Draw(111).Item, r.Item);
            // Creative values start with the bare block, then type-1 entries in index order; index
            // 6 is left out of the first ten.
            Assert.Equal(new[] { 111 }.Concat(new[] { 0, 1, 2, 3, 4, 5, 7, 8, 9 }.Select(i => V(111, 1, i))), b.GetCreativeValues().Take(10));
        }

        [Fact]
        public void SpawnBalls()
        {
            Load();
            var c = (Chunk)B(111);
            var balls = c.BallTypes.ToList();
            Chunk.BallType x = balls[18], o = balls[0];
            // The extra ball comes after the 18 shipped balls, at position 18, so the count is 19
            // and the first ball is OptimusPrime.
            Assert.Equal("19|Extra|X球|OptimusPrime|擎天柱", $"{balls.Count}|{x.TemplateName}|{x.DisplayName}|{o.TemplateName}|{o.DisplayName}");
            Assert.Equal(Enumerable.Repeat(new Color(200, 40, 40), 4).Concat(Enumerable.Repeat(Color.White, 3)), o.BlockMesh.Vertices.Select(w => w.Color));
            Assert.Equal(Enumerable.Repeat(new Color(1, 2, 3), 4), x.BlockMesh.Vertices.Select(w => w.Color));
            Assert.Equal(new Vector2(0.8125f, 0.625f), x.BlockMesh.Vertices[2].TextureCoordinates);
            // SetBallType replaces only bits 4 to 15. The 0xFFF0 filler is cleared and 18 << 4 is
            // written in its place, while type 2 and bit 16 stay.
            Assert.Equal(2 | 18 << 4 | 1 << 16, Chunk.SetBallType(2 | 0xFFF0 | 1 << 16, 18));
            // Index 19 is past the last ball (there are 19, numbered 0 to 18), and it returns the
            // first ball instead of failing.
            Assert.Same(o, c.GetBallType(2 | 19 << 4));
            int v = Terrain.MakeBlockValue(111, 0, 2 | 18 << 4);
            Assert.Equal("X球|X球|刷怪蛋", $"{c.GetDisplayName(null, v)}|{c.GetDescription(v)}|{c.GetCategory(v)}");
            // Ball values create no debris, and they draw the ball's own mesh at 1.5.
            Assert.Null(c.CreateDebrisParticleSystem(null, Vector3.Zero, v, 1f));
            DrawRecord r = Draw(v);
            Assert.Equal(("Mesh", 1.5f), (r.Kind, r.Size));
            Assert.Same(x.BlockMesh, r.Item);
            // Show=false keeps the extra ball out of the creative list, which holds only balls 0
            // to 17.
            Assert.Equal(Enumerable.Range(0, 18).Select(i => Terrain.MakeBlockValue(111, 0, 2 | i << 4)), c.GetCreativeValues().Where(w => (Terrain.ExtractData(w) & 3) == 2));
            Assert.Same(x, c.GetBallTypeByCreatureTemplateName("Extra"));
            Assert.Null(c.GetBallTypeByCreatureTemplateName("Nope"));
        }

        /// <summary>
        /// Shared checks for weapon blocks 125 and 116. h is a fresh instance of the base type, so
        /// its defaults serve as the expected host values.
        /// </summary>
        static Block Weapon(int i, string n)
        {
            Load();
            Block b = B(i), h = (Block)Activator.CreateInstance(b.GetType().BaseType);
            int t = I(i, n + "T"), v2 = V(i, 2, t);
            // Type 0 ignores the index bits: a value carrying the T index still reads exactly like
            // the host block.
            Assert.Equal(S(h, V(i, 0, t)), S(b, V(i, 0, t)));
            // Unlike the item chunk, melee power and hit probability here follow the entry (2 and
            // 0.25), and the debris slot falls back to the host's default.
            Assert.Equal($"{n}T|D|C|2|0.25|4|1,2,3|4,5,6|7|0.5|10,20,30,255|{h.DefaultTextureSlot}", S(b, V(i, 1, t)));
            // Type 2 keeps the entry's name and category but takes the host's description.
            Assert.Equal($"{n}T|{h.DefaultDescription}|C", $"{b.GetDisplayName(null, v2)}|{b.GetDescription(v2)}|{b.GetCategory(v2)}");
            DrawRecord r = Draw(V(i, 0, t));
            Assert.Equal(("Mesh", 1f), (r.Kind, r.Size));
            // Creative values are the bare block, then type-1 indices 0, 1, 3, 4 and 5; index 2 is
            // absent.
            Assert.Equal(new[] { i, V(i, 1, 0), V(i, 1, 1), V(i, 1, 3), V(i, 1, 4), V(i, 1, 5) }, b.GetCreativeValues());
            return b;
        }

        [Fact]
        public void MacheteVariants() =>
            Assert.Equal("使用时召唤闪电劈向瞄准的生物。", Weapon(125, "WeaponData").GetDescription(V(125, 1, I(125, "ThorsHammer"))));

        [Fact]
        public void SpearVariants() =>
            Assert.Equal(9f, ((Mod.DiamondSpearBlock)Weapon(116, "LongWeaponData")).GetProjectileSpeed(V(116, 1, I(116, "LongWeaponDataT"))));

        [Theory]
        [InlineData(111, "YinQingZhiXin", "Mesh", 1f, null)]
        [InlineData(111, "ItemDataM", "Mesh", 1f, "tex")]
        [InlineData(111, "ItemDataP", "Cube", .5f, null)]
        [InlineData(111, "ItemDataT", "Flat", 1.5f, "tex")]
        [InlineData(111, "TransformGear", "Flat", 1f, null)]
        [InlineData(125, "WeaponDataN", "Mesh", 1f, null)]
        [InlineData(125, "WeaponDataM", "Mesh", 1f, "tex")]
        [InlineData(125, "WeaponDataP", "Cube", .5f, null)]
        [InlineData(125, "WeaponDataT", "Flat", 1.5f, "tex")]
        [InlineData(125, "DwarfHammer", "Flat", 1f, null)]
        [InlineData(116, "LongWeaponDataN", "Mesh", 1f, null)]
        [InlineData(116, "LongWeaponDataM", "Mesh", 1f, "tex")]
        [InlineData(116, "LongWeaponDataP", "Cube", .5f, null)]
        [InlineData(116, "LongWeaponDataT", "Flat", 1.5f, "tex")]
        [InlineData(116, "LoongLance", "Flat", 1f, null)]
        public void VariantDrawing(int i, string id, string kind, float size, string tex)
        {
            Load();
            var d = StarCreature.SBdictionary[i].First(e => e.CraftingId == id);
            int v = V(i, 1, d.Index);
            DrawRecord r = Draw(v);
            // Entries with a model draw as Mesh carrying the entry's first standalone mesh.
            // Placeable entries draw as Cube at the 0.5 passed in, and the rest draw as Flat
            // carrying the value. The T rows' 1.5 equals their Scale of 3 times 0.5, and only they
            // are tinted with their Color.
            Assert.Equal((kind, size, tex, id.EndsWith("T") ? new Color(10, 20, 30) : Color.White), (r.Kind, r.Size, r.Texture?.Name, r.Color));
            Assert.Equal(kind == "Mesh" ? d.m_standaloneBlockMeshes[0] : (object)v, r.Item);
        }

        // Start data: type, index 1, bit 16 set.
        [Theory]
        [InlineData(111, 1, 17, 1, 66565, 0)]
        [InlineData(111, 0, 2, 0, 4, 246)]
        [InlineData(125, 1, 300, 255, 261125, -1)]
        [InlineData(125, 1, -4, 0, 5, -1)]
        [InlineData(125, 0, 3, 3, 65588, -1)]
        [InlineData(116, 1, 600, 511, 261637, -1)]
        [InlineData(116, 1, -3, 0, 5, -1)]
        [InlineData(116, 0, 3, 3, 65588, -1)]
        public void DamageBits(int i, int t, int damage, int get, int data, int destroyed)
        {
            TestHost.Load();
            Block b = B(i);
            // The expected data shows different damage layouts. On 111 type 1 the damage sits at
            // bit 10 and 17 reads back as 1: 66565 = 65536 + 1024 + 5. On 125 type 1 it is clamped
            // to 0..255 at bits 10 to 17, so 300 gives 255 << 10 | 5 = 261125 and bit 16 is
            // overwritten. On 116 it spans 0..511 from bit 9 (511 << 9 | 5 = 261637). Weapon type
            // 0 puts 3 at bit 4: 65536 + 48 + 4 = 65588.
            int v = b.SetDamage(Terrain.MakeBlockValue(i, 0, t | 4 | 1 << 16), damage);
            Assert.Equal((get, data), (b.GetDamage(v), Terrain.ExtractData(v)));
            // A destroyed value of -1 skips this check; only the item chunk rows give one.
            if (destroyed >= 0) Assert.Equal(destroyed, b.GetDamageDestructionValue(v));
        }

        [Theory]
        [InlineData("-3", null)]
        [InlineData("5", "Duplicate creature PokeBall data Index (5).")]
        [InlineData("19", "Missing creature PokeBall data Index value 18.")]
        public void BallIndexErrors(string index, string message)
        {
            // Record.Exception returns null when Load succeeds, and the as cast also gives null
            // for any other exception type. An index of 5 collides with a shipped index, 19 leaves
            // index 18 empty, and -3 fails nothing while the 18 shipped balls remain.
            Assert.Equal(message, (Record.Exception(() => Load(index)) as InvalidOperationException)?.Message);
            if (message == null) Assert.Equal(18, ((Chunk)B(111)).BallTypes.Count(e => e.TemplateName != "Extra"));
        }

        [Fact]
        public void RecipeIngredientsDecode()
        {
            TestHost.Load();
            // D names a value by its ball template when it is a type-2 chunk and by CraftingId
            // otherwise. Ing turns an ingredient of the form CraftingId:data into a value of that
            // block.
            string D(int v) => Terrain.ExtractContents(v) == 111 && (Terrain.ExtractData(v) & 3) == 2
                ? ((Chunk)B(111)).GetBallType(Terrain.ExtractData(v)).TemplateName : StarCreature.GetBlockData(v).CraftingId;
            string Ing(string s)
            {
                string[] p = s.Split(':');
                return D(Terrain.MakeBlockValue(BlocksManager.FindBlocksByCraftingId(p[0]).Single().BlockIndex, 0, int.Parse(p[1], CultureInfo.InvariantCulture)));
            }
            // Empty ingredient slots are dropped. Each recipe is written as
            // result=ingredients@heat/remains, so the three recipes of blocks 111 and 125 are
            // compared in order.
            Assert.Equal(new[] { "YinQingZhiXin=YinQingZhiQiang@1/195", "OptimusPrime_Vehicle=OptimusPrime+TransformGear@0/0", "ThorsHammer=DwarfHammer+YinQingZhiXin@1/0" },
                new[] { 111, 125 }.SelectMany(i => B(i).GetProceduralCraftingRecipes())
                    .Select(r => $"{D(r.ResultValue)}={string.Join("+", r.Ingredients.Where(s => s != null).Select(Ing))}@{r.RequiredHeatLevel}/{r.RemainsValue}"));
        }
    }
}
