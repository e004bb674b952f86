// Stand-in for the game host (not the game): written from the mod's callers only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Engine;
using Engine.Graphics;

namespace Game;

public enum FoodType { None }

public enum BlockDigMethod { None }

public class Block
{
    public int BlockIndex;
    public string DefaultDisplayName, DefaultDescription = "";
    public int DisplayOrder;
    public string DefaultCategory = "Terrain";
    public int DefaultTextureSlot;
    public string DefaultSoundMaterialName = "";
    public int ToolLevel, RequiredToolLevel, PlayerLevelRequired = 1;
    public string Behaviors = "";
    public bool IsEditable, DefaultIsInteractive, IsTransparent, IsDiggingTransparent, IsPlaceable = true, IsPlacementTransparent;
    public int DefaultShadowStrength = -1; // -1 for non-transparent blocks
    public float DefaultNutritionalValue;
    public int DefaultRotPeriod;
    public float DefaultSicknessProbability;
    public float DefaultMeleePower = 1f, DefaultMeleeHitProbability = 0.66f;
    public bool IsAimable, IsStickable;
    public float ProjectileStickProbability;
    public float DefaultProjectilePower = 1f, ProjectileSpeed = 15f;
    public bool AlignToVelocity;
    public float ProjectileTipOffset, ProjectileDamping = 0.8f;
    public bool DisintegratesOnHit;
    public int MaxStacking = 40;
    public float FuelFireDuration, FuelHeatLevel, ProjectileResilience = 0.3f;
    public bool IsCollidable = true, HasCollisionBehavior;
    public float FireDuration, DefaultHeat, DefaultExplosionPressure;
    public bool DefaultExplosionIncendiary;
    public float ExplosionResilience;
    public Vector3 DefaultIconBlockOffset, DefaultIconViewOffset = new Vector3(1f);
    public float DefaultIconViewScale = 1f;
    public Vector3 FirstPersonRotation, FirstPersonOffset;
    public float FirstPersonScale = 1f;
    public Vector3 InHandRotation, InHandOffset;
    public float InHandScale = 1f, DestructionDebrisScale = 1f;
    public int DefaultEmittedLightAmount;
    public float ShovelPower = 1f, QuarryPower = 1f, HackPower = 1f;
    public BlockDigMethod DigMethod;
    public float DigResilience = 1f;
    public int DefaultDropContent;
    public float DefaultDropCount = 1f, DefaultExperienceCount;
    public int Durability = -1; // -1: never wears
    public float Density = 1f, FrictionFactor = 1f;
    public string CraftingId = "";
    public int DefaultCreativeData;

    public Block()
    {
        string n = GetType().Name;
        DefaultDisplayName = n.EndsWith("Block") && n.Length > 5 ? n.Substring(0, n.Length - 5) : n;
    }

    public virtual void Initialize() { }

    public virtual IEnumerable<int> GetCreativeValues()
    {
        if (DefaultCreativeData >= 0) yield return Terrain.MakeBlockValue(BlockIndex, 0, DefaultCreativeData);
    }

    public virtual string GetDisplayName(SubsystemTerrain subsystemTerrain, int value) => DefaultDisplayName;
    public virtual string GetDescription(int value) => DefaultDescription;
    public virtual string GetCategory(int value) => DefaultCategory;

    public virtual void DrawBlock(PrimitivesRenderer3D primitivesRenderer, int value, Color color, float size, ref Matrix matrix, DrawBlockEnvironmentData environmentData)
        => BlocksManager.DrawCubeBlock(primitivesRenderer, value, new Vector3(size), ref matrix, color, color, environmentData);

    // Host damage: data bits 4..15 (0..4095); bits 0..3 are left alone.
    public virtual int GetDamage(int value) => (Terrain.ExtractData(value) >> 4) & 0xFFF;

    public virtual int SetDamage(int value, int damage)
    {
        int data = Terrain.ExtractData(value) & ~(0xFFF << 4);
        return Terrain.ReplaceData(value, data | (Math.Clamp(damage, 0, 0xFFF) << 4));
    }

    public virtual int GetDamageDestructionValue(int value) => 0;
    public virtual float GetMeleePower(int value) => DefaultMeleePower;
    public virtual float GetMeleeHitProbability(int value) => DefaultMeleeHitProbability;
    public virtual float GetProjectilePower(int value) => DefaultProjectilePower;
    public virtual Vector3 GetIconBlockOffset(int value, DrawBlockEnvironmentData environmentData) => DefaultIconBlockOffset;
    public virtual Vector3 GetIconViewOffset(int value, DrawBlockEnvironmentData environmentData) => DefaultIconViewOffset;
    public virtual float GetIconViewScale(int value, DrawBlockEnvironmentData environmentData) => DefaultIconViewScale;

    public virtual BlockDebrisParticleSystem CreateDebrisParticleSystem(SubsystemTerrain subsystemTerrain, Vector3 position, int value, float strength)
        => new BlockDebrisParticleSystem(subsystemTerrain, position, strength, DestructionDebrisScale, Color.White, GetFaceTextureSlot(4, value));

    public virtual int GetFaceTextureSlot(int face, int value) => DefaultTextureSlot;
    public virtual IEnumerable<CraftingRecipe> GetProceduralCraftingRecipes() => new CraftingRecipe[0];
    /// <summary>
    /// Produces no geometry here, while in the game each block type emits its terrain vertices
    /// through this method.
    /// </summary>
    public virtual void GenerateTerrainVertices(BlockGeometryGenerator generator, TerrainGeometry geometry, int value, int x, int y, int z) { }
}

public class AirBlock : Block
{
    public const int Index = 0;
    public AirBlock() { IsCollidable = false; IsTransparent = true; IsPlaceable = false; DefaultShadowStrength = 0; DefaultCreativeData = -1; }
}

public class WaterBlock : Block
{
    public const int Index = 18;
    public WaterBlock() { IsCollidable = false; IsTransparent = true; DefaultShadowStrength = 0; CraftingId = "water"; }
}

public class DiamondChunkBlock : Block
{
    public const int Index = 111;
    protected BlockMesh m_standaloneBlockMesh = BlockMesh.Box(new Vector3(-0.1f), new Vector3(0.1f));

    public DiamondChunkBlock()
    {
        DefaultDisplayName = "Diamond Chunk"; DefaultDescription = "A small piece of diamond.";
        DefaultCategory = "Items"; CraftingId = "diamond"; DefaultTextureSlot = 10;
        IsPlaceable = false; IsTransparent = true; DefaultShadowStrength = 0;
    }

    public override void DrawBlock(PrimitivesRenderer3D primitivesRenderer, int value, Color color, float size, ref Matrix matrix, DrawBlockEnvironmentData environmentData)
        => BlocksManager.DrawMeshBlock(primitivesRenderer, m_standaloneBlockMesh, color, size, ref matrix, environmentData);
}

public class DiamondSpearBlock : Block
{
    public const int Index = 116;
    protected BlockMesh m_standaloneBlockMesh = BlockMesh.Box(new Vector3(-0.02f, -0.02f, -0.5f), new Vector3(0.02f, 0.02f, 0.5f));

    public DiamondSpearBlock()
    {
        DefaultDisplayName = "Diamond Spear"; DefaultDescription = "A spear with a diamond tip, for thrusting or throwing.";
        DefaultCategory = "Tools"; CraftingId = "diamondspear"; DefaultTextureSlot = 11;
        IsPlaceable = false; IsTransparent = true; DefaultShadowStrength = 0; MaxStacking = 1;
        Durability = 200; DefaultMeleePower = 10f; DefaultMeleeHitProbability = 0.9f;
        IsAimable = true; IsStickable = true; AlignToVelocity = true; ProjectileSpeed = 15f; DefaultProjectilePower = 20f;
    }

    public override void DrawBlock(PrimitivesRenderer3D primitivesRenderer, int value, Color color, float size, ref Matrix matrix, DrawBlockEnvironmentData environmentData)
        => BlocksManager.DrawMeshBlock(primitivesRenderer, m_standaloneBlockMesh, color, size, ref matrix, environmentData);
}

public class DiamondMacheteBlock : Block
{
    public const int Index = 125;
    protected BlockMesh m_standaloneBlockMesh = BlockMesh.Box(new Vector3(-0.02f, 0f, -0.05f), new Vector3(0.02f, 0.5f, 0.05f));

    public DiamondMacheteBlock()
    {
        DefaultDisplayName = "Diamond Machete"; DefaultDescription = "A machete with a diamond blade.";
        DefaultCategory = "Tools"; CraftingId = "diamondmachete"; DefaultTextureSlot = 12;
        IsPlaceable = false; IsTransparent = true; DefaultShadowStrength = 0; MaxStacking = 1;
        Durability = 150; DefaultMeleePower = 8f; DefaultMeleeHitProbability = 0.8f; HackPower = 4f;
    }

    public override void DrawBlock(PrimitivesRenderer3D primitivesRenderer, int value, Color color, float size, ref Matrix matrix, DrawBlockEnvironmentData environmentData)
        => BlocksManager.DrawMeshBlock(primitivesRenderer, m_standaloneBlockMesh, color, size, ref matrix, environmentData);
}

public static class BlocksManager
{
    public static Block[] Blocks = new Block[1024];

    // Plain blocks everywhere, host blocks at their Index, then each mod assembly's blocks; then Initialize on all.
    public static void Initialize()
    {
        for (int i = 0; i < Blocks.Length; i++) Blocks[i] = new Block { BlockIndex = i };
        IEnumerable<Type> types = new[] { typeof(AirBlock), typeof(WaterBlock), typeof(DiamondChunkBlock), typeof(DiamondSpearBlock), typeof(DiamondMacheteBlock) }
            .Concat(ModsManager.ModAssemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && typeof(Block).IsAssignableFrom(t)));
        foreach (Type t in types)
        {
            FieldInfo f = t.GetField("Index", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
            if (f == null || !f.IsLiteral) continue;
            int index = (int)f.GetRawConstantValue();
            Block block = (Block)Activator.CreateInstance(t);
            block.BlockIndex = index;
            Blocks[index] = block;
        }
        foreach (Block block in Blocks) block.Initialize();
    }

    public static Block FindBlockByTypeName(string typeName, bool throwIfNotFound)
    {
        Block block = Blocks.FirstOrDefault(b => b != null && b.GetType().Name == typeName);
        if (block == null && throwIfNotFound) throw new InvalidOperationException("Block type \"" + typeName + "\" not found.");
        return block;
    }

    public static Block[] FindBlocksByCraftingId(string craftingId) => Blocks.Where(b => b != null && b.CraftingId == craftingId).ToArray();

    /// <summary>
    /// Only adds a Mesh entry to the renderer's Draws list and draws nothing, unlike the game,
    /// where this renders the mesh's geometry through the primitives renderer; the environment data
    /// goes unused.
    /// </summary>
    public static void DrawMeshBlock(PrimitivesRenderer3D primitivesRenderer, BlockMesh blockMesh, Color color, float size, ref Matrix matrix, DrawBlockEnvironmentData environmentData)
        => primitivesRenderer.Draws.Add(new DrawRecord { Kind = "Mesh", Item = blockMesh, Color = color, Size = size, Matrix = matrix });

    /// <summary>
    /// Also only records the call, with the texture stored on the record, where the game draws the
    /// textured mesh.
    /// </summary>
    public static void DrawMeshBlock(PrimitivesRenderer3D primitivesRenderer, BlockMesh blockMesh, Texture2D texture, Color color, float size, ref Matrix matrix, DrawBlockEnvironmentData environmentData)
        => primitivesRenderer.Draws.Add(new DrawRecord { Kind = "Mesh", Item = blockMesh, Color = color, Size = size, Matrix = matrix, Texture = texture });

    /// <summary>
    /// Records a Cube entry that keeps only size.X and ignores topColor and environmentData,
    /// whereas the game builds and renders the cube's faces.
    /// </summary>
    public static void DrawCubeBlock(PrimitivesRenderer3D primitivesRenderer, int value, Vector3 size, ref Matrix matrix, Color color, Color topColor, DrawBlockEnvironmentData environmentData)
        => primitivesRenderer.Draws.Add(new DrawRecord { Kind = "Cube", Item = value, Color = color, Size = size.X, Matrix = matrix });

    /// <summary>
    /// Records a Flat entry and ignores isEmissive and environmentData instead of drawing the flat
    /// sprite as the game does.
    /// </summary>
    public static void DrawFlatBlock(PrimitivesRenderer3D primitivesRenderer, int value, float size, ref Matrix matrix, Texture2D texture, Color color, bool isEmissive, DrawBlockEnvironmentData environmentData)
        => primitivesRenderer.Draws.Add(new DrawRecord { Kind = "Flat", Item = value, Color = color, Size = size, Matrix = matrix, Texture = texture });
}

public struct BlockMeshVertex
{
    public Vector3 Position;
    public Vector2 TextureCoordinates;
    public Color Color;
}

public class BlockMesh
{
    public List<BlockMeshVertex> Vertices = new List<BlockMeshVertex>();

    /// <summary>
    /// Copies only each vertex's transformed position and texture coordinate, with the given
    /// colour, and ignores makeEmissive, flipWindingOrder, doubleSided, flipNormals and the part's
    /// indices; the game's version also builds triangle indices and applies those flags.
    /// </summary>
    public void AppendModelMeshPart(ModelMeshPart meshPart, Matrix matrix, bool makeEmissive, bool flipWindingOrder, bool doubleSided, bool flipNormals, Color color)
    {
        foreach (ModelVertex v in meshPart.Vertices)
            Vertices.Add(new BlockMeshVertex { Position = Vector3.Transform(v.Position, matrix), TextureCoordinates = v.TextureCoordinate, Color = color });
    }

    public void TransformTextureCoordinates(Matrix matrix, int mask = -1)
    {
        for (int i = 0; i < Vertices.Count; i++)
        {
            BlockMeshVertex v = Vertices[i];
            Vector3 uv = Vector3.Transform(new Vector3(v.TextureCoordinates.X, v.TextureCoordinates.Y, 0f), matrix);
            v.TextureCoordinates = new Vector2(uv.X, uv.Y);
            Vertices[i] = v;
        }
    }

    public void AppendBlockMesh(BlockMesh blockMesh) => Vertices.AddRange(blockMesh.Vertices);

    public static Matrix GetBoneAbsoluteTransform(ModelBone modelBone)
    {
        Matrix m = modelBone.Transform;
        for (ModelBone b = modelBone.ParentBone; b != null; b = b.ParentBone) m *= b.Transform;
        return m;
    }

    // A box of 12 triangles from min to max (the host blocks' own small meshes).
    internal static BlockMesh Box(Vector3 min, Vector3 max)
    {
        BlockMesh mesh = new BlockMesh();
        int[] faces = { 0, 2, 3, 1, 4, 5, 7, 6, 0, 1, 5, 4, 2, 6, 7, 3, 0, 4, 6, 2, 1, 3, 7, 5 }, tri = { 0, 1, 2, 0, 2, 3 };
        for (int i = 0; i < 36; i++)
        {
            int k = tri[i % 6], c = faces[i / 6 * 4 + k];
            mesh.Vertices.Add(new BlockMeshVertex
            {
                Position = new Vector3((c & 1) != 0 ? max.X : min.X, (c & 2) != 0 ? max.Y : min.Y, (c & 4) != 0 ? max.Z : min.Z),
                TextureCoordinates = new Vector2(k == 1 || k == 2 ? 1f : 0f, k >= 2 ? 1f : 0f),
                Color = Color.White
            });
        }
        return mesh;
    }
}

public class BlockDebrisParticleSystem : ParticleSystemBase
{
    public Vector3 Position;
    public float Scale;
    public Color Color;
    public int TextureSlot;

    /// <summary>
    /// Stores its arguments and ignores terrain and strength, so no debris particles are ever
    /// created, unlike the game, where this system spawns debris particles for a destroyed block.
    /// </summary>
    public BlockDebrisParticleSystem(SubsystemTerrain terrain, Vector3 position, float strength, float scale, Color color, int textureSlot)
    {
        Position = position; Scale = scale; Color = color; TextureSlot = textureSlot;
    }
}

public class BlockGeometryGenerator { }

public class TerrainGeometry { }

public class DrawBlockEnvironmentData
{
    public Matrix InWorldMatrix = Matrix.Identity;
    public int Humidity, Temperature, Light = 15;
    public Vector3 BillboardDirection;
    public SubsystemTerrain SubsystemTerrain;
}

public class CraftingRecipe
{
    public int ResultCount, ResultValue, RemainsCount, RemainsValue;
    public float RequiredHeatLevel;
    public string Description;
    public string[] Ingredients = new string[9];
}
