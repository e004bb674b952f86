// Stand-in for the game host (not the game): written from the mod's callers only.
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using GameEntitySystem;
using TemplatesDatabase;

namespace Game;

// Value layout: contents in bits 0..9, light in 10..13, data in 14..31. Cells are kept per column, y in 0..255.
public class Terrain
{
    public const int Height = 256;

    class Column { public int[] Cells = new int[Height]; public int Humidity, Temperature; }

    readonly Dictionary<(int, int), Column> m_columns = new Dictionary<(int, int), Column>();

    Column Get(int x, int z, bool create)
    {
        if (!m_columns.TryGetValue((x, z), out Column c) && create) m_columns[(x, z)] = c = new Column();
        return c;
    }

    public static int ExtractContents(int value) => value & 0x3FF;
    public static int ExtractData(int value) => (value >> 14) & 0x3FFFF;
    public static int MakeBlockValue(int contents) => contents & 0x3FF;
    public static int MakeBlockValue(int contents, int light, int data) => (contents & 0x3FF) | ((light & 0xF) << 10) | ((data & 0x3FFFF) << 14);
    public static int ReplaceData(int value, int data) => (value & 0x3FFF) | ((data & 0x3FFFF) << 14);
    public static int ToCell(float x) => (int)MathF.Floor(x);

    public int GetCellValueFast(int x, int y, int z) => y >= 0 && y < Height ? Get(x, z, false)?.Cells[y] ?? 0 : 0;

    public void SetCellValueFast(int x, int y, int z, int value)
    {
        if (y >= 0 && y < Height) Get(x, z, true).Cells[y] = value;
    }

    public int GetHumidity(int x, int z) => Get(x, z, false)?.Humidity ?? 0;
    public void SetHumidity(int x, int z, int humidity) => Get(x, z, true).Humidity = humidity;
    public int GetTemperature(int x, int z) => Get(x, z, false)?.Temperature ?? 0;
    public void SetTemperature(int x, int z, int temperature) => Get(x, z, true).Temperature = temperature;

    // No lighting is simulated: every cell is in full light.
    public int GetCellLight(int x, int y, int z) => 15;

    // Highest non-air cell of the column (0 when the column is empty).
    public int GetTopHeight(int x, int z)
    {
        Column c = Get(x, z, false);
        for (int y = Height - 1; c != null && y >= 0; y--)
            if (ExtractContents(c.Cells[y]) != 0) return y;
        return 0;
    }
}

public class TerrainContentsGenerator
{
    public float ShoreLineX;

    // Positive inland (x beyond the shore line), negative out at sea.
    public float CalculateOceanShoreDistance(float x, float z) => x - ShoreLineX;
}

public struct CellFace
{
    public int X, Y, Z, Face; // Face: 0..2 = +X/+Y/+Z side, 3..5 = -X/-Y/-Z side, -1 = ray started inside
    public CellFace(int x, int y, int z, int face) { X = x; Y = y; Z = z; Face = face; }
}

public struct TerrainRaycastResult
{
    public CellFace CellFace;
    public int Value;
    public float Distance;
}

public struct BodyRaycastResult
{
    public ComponentBody ComponentBody;
    public float Distance;
}

public struct MovingBlocksRaycastResult
{
    public float Distance;
}

public class SubsystemTerrain : Subsystem
{
    public Terrain Terrain { get; } = new Terrain();
    public TerrainContentsGenerator TerrainContentsGenerator { get; } = new TerrainContentsGenerator();
    public float ShoreLineX { get => TerrainContentsGenerator.ShoreLineX; set => TerrainContentsGenerator.ShoreLineX = value; }

    public override void Load(ValuesDictionary valuesDictionary) => ShoreLineX = valuesDictionary.GetValue("ShoreLineX", 0f);

    // Walks the cells along the segment (voxel traversal); distances are from start, in world units.
    public TerrainRaycastResult? Raycast(Vector3 start, Vector3 end, bool useInteractionBoxes, bool skipAirBlocks, Func<int, float, bool> action)
    {
        // The useInteractionBoxes argument is never read in this stub. Each cell is treated as a
        // whole and only the callback decides a hit, whereas the game tests the blocks' own
        // interaction or collision boxes.
        float len = (end - start).Length();
        if (len <= 0f) return null;
        Vector3 dir = (end - start) / len;
        float[] o = { start.X, start.Y, start.Z }, d = { dir.X, dir.Y, dir.Z }, tMax = new float[3], tDelta = new float[3];
        int[] c = new int[3], s = new int[3];
        for (int i = 0; i < 3; i++)
        {
            c[i] = Terrain.ToCell(o[i]);
            s[i] = Math.Sign(d[i]);
            tDelta[i] = s[i] == 0 ? float.MaxValue : Math.Abs(1f / d[i]);
            tMax[i] = s[i] == 0 ? float.MaxValue : ((s[i] > 0 ? c[i] + 1 : c[i]) - o[i]) / d[i];
        }
        float t = 0f;
        int face = -1;
        while (t <= len)
        {
            int value = Terrain.GetCellValueFast(c[0], c[1], c[2]);
            if ((!skipAirBlocks || Terrain.ExtractContents(value) != 0) && action(value, t))
                return new TerrainRaycastResult { CellFace = new CellFace(c[0], c[1], c[2], face), Value = value, Distance = t };
            int a = tMax[0] < tMax[1] ? (tMax[0] < tMax[2] ? 0 : 2) : (tMax[1] < tMax[2] ? 1 : 2);
            c[a] += s[a];
            t = tMax[a];
            tMax[a] += tDelta[a];
            face = s[a] > 0 ? a + 3 : a;
        }
        return null;
    }
}

public class SubsystemBodies : Subsystem
{
    public IEnumerable<ComponentBody> Bodies => Project.Entities.Where(e => e.IsAddedToProject).SelectMany(e => e.Components.OfType<ComponentBody>());

    // Nearest body whose box, grown by radius, the segment meets and the filter accepts.
    public BodyRaycastResult? Raycast(Vector3 start, Vector3 end, float radius, Func<ComponentBody, float, bool> filter)
    {
        foreach (var hit in Bodies.Select(b => (b, t: RayBox(start, end, b.BoundingBox.Min - new Vector3(radius), b.BoundingBox.Max + new Vector3(radius))))
                                  .Where(h => h.t.HasValue).OrderBy(h => h.t.Value))
            if (filter(hit.b, hit.t.Value)) return new BodyRaycastResult { ComponentBody = hit.b, Distance = hit.t.Value };
        return null;
    }

    // Distance from start where the segment enters the box (0 if it starts inside), null if it misses.
    internal static float? RayBox(Vector3 start, Vector3 end, Vector3 min, Vector3 max)
    {
        float len = (end - start).Length();
        Vector3 dir = len > 0f ? (end - start) / len : Vector3.Zero;
        float[] o = { start.X, start.Y, start.Z }, d = { dir.X, dir.Y, dir.Z }, lo = { min.X, min.Y, min.Z }, hi = { max.X, max.Y, max.Z };
        float t0 = 0f, t1 = len;
        for (int i = 0; i < 3; i++)
        {
            if (d[i] == 0f)
            {
                if (o[i] < lo[i] || o[i] > hi[i]) return null;
                continue;
            }
            float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
            t0 = Math.Max(t0, Math.Min(a, b));
            t1 = Math.Min(t1, Math.Max(a, b));
            if (t0 > t1) return null;
        }
        return t0;
    }
}

public class SubsystemMovingBlocks : Subsystem
{
    public List<BoundingBox> MovingBlocks = new List<BoundingBox>();

    public MovingBlocksRaycastResult? Raycast(Vector3 start, Vector3 end, bool extendToFillCells)
    {
        // The extendToFillCells argument is ignored here. Each moving block is just the box in
        // MovingBlocks, not a set of blocks that the game can widen to whole cells.
        float? t = MovingBlocks.Select(b => SubsystemBodies.RayBox(start, end, b.Min, b.Max)).Where(h => h.HasValue).Min();
        return t.HasValue ? new MovingBlocksRaycastResult { Distance = t.Value } : null;
    }
}

public enum SpawnLocationType { Surface, Cave, Water }

public class SubsystemCreatureSpawn : Subsystem
{
    public class CreatureType
    {
        public string Name;
        public SpawnLocationType LocationType;
        public Func<CreatureType, Point3, float> SpawnSuitabilityFunction;
        public Func<CreatureType, Point3, int> SpawnFunction;

        /// <summary>
        /// The randomSpawn and constantSpawn arguments are dropped in this stub. The game keeps
        /// them on the creature type.
        /// </summary>
        public CreatureType(string name, SpawnLocationType locationType, bool randomSpawn, bool constantSpawn)
        {
            Name = name;
            LocationType = locationType;
        }
    }

    public SubsystemTerrain m_subsystemTerrain;
    public List<CreatureType> m_creatureTypes = new List<CreatureType>();

    public override void Load(ValuesDictionary valuesDictionary) => m_subsystemTerrain = Project.FindSubsystem<SubsystemTerrain>(true);

    // Makes count entities from the template, each centred on the cell at point, and adds them.
    public List<Entity> SpawnCreatures(CreatureType creatureType, string templateName, Point3 point, int count)
    {
        List<Entity> entities = new List<Entity>();
        for (int i = 0; i < count; i++)
        {
            Entity entity = Project.CreateEntity(templateName);
            ComponentBody body = entity.FindComponent<ComponentBody>();
            if (body != null) body.Position = new Vector3(point.X + 0.5f, point.Y, point.Z + 0.5f);
            Project.AddEntity(entity);
            entities.Add(entity);
        }
        return entities;
    }
}

public class SubsystemBlockBehavior : Subsystem
{
    public virtual int[] HandledBlocks => new int[0];
    public virtual bool OnUse(Ray3 ray3, ComponentMiner componentMiner) => false;
    public virtual void OnFiredAsProjectile(Projectile projectile) { }
    public virtual bool OnHitAsProjectile(CellFace? cellFace, ComponentBody componentBody, WorldItem worldItem) => false;
}

public class WorldItem
{
    public int Value;
    public Vector3 Position;
}

public enum ProjectileStoppedAction { TurnIntoPickable, Disappear }

public class Projectile : WorldItem
{
    public Vector3 Velocity;
    public bool IsIncendiary, IsInWater;
    public ProjectileStoppedAction ProjectileStoppedAction;
    public ComponentCreature Owner;
}

public class Pickable : WorldItem
{
    public int Count;
}

public class SubsystemPickables : Subsystem
{
    public List<Pickable> Pickables = new List<Pickable>();

    public Pickable AddPickable(int value, int count, Vector3 position, Vector3? velocity, Matrix? stuckMatrix)
    {
        // The velocity and stuckMatrix arguments are ignored. The pickable always starts at rest
        // and free, whereas in the game they set its initial motion or fix it in place.
        Pickable pickable = new Pickable { Value = value, Count = count, Position = position };
        Pickables.Add(pickable);
        return pickable;
    }
}

// Projectiles fly straight (no gravity) and stop on the first body or collidable cell.
public class SubsystemProjectiles : Subsystem, IUpdateable
{
    public List<Projectile> Projectiles = new List<Projectile>();
    readonly List<(Projectile Projectile, Vector3 Offset, ITrailParticleSystem Trail)> m_trails = new List<(Projectile, Vector3, ITrailParticleSystem)>();

    public UpdateOrder UpdateOrder => UpdateOrder.Default;

    IEnumerable<SubsystemBlockBehavior> Behaviors(int value) =>
        Project.Subsystems.OfType<SubsystemBlockBehavior>().Where(b => b.HandledBlocks.Contains(Terrain.ExtractContents(value))).ToList();

    public Projectile FireProjectile(int value, Vector3 position, Vector3 velocity, ComponentCreature owner)
    {
        Projectile projectile = new Projectile { Value = value, Position = position, Velocity = velocity, Owner = owner };
        Projectiles.Add(projectile);
        foreach (SubsystemBlockBehavior behavior in Behaviors(value)) behavior.OnFiredAsProjectile(projectile);
        return projectile;
    }

    public void AddTrail(Projectile projectile, Vector3 offset, ITrailParticleSystem particleSystem)
    {
        particleSystem.Position = projectile.Position + offset;
        m_trails.Add((projectile, offset, particleSystem));
        if (particleSystem is ParticleSystemBase p) Project.FindSubsystem<SubsystemParticles>()?.AddParticleSystem(p);
    }

    public void Update(float dt)
    {
        SubsystemTerrain terrain = Project.FindSubsystem<SubsystemTerrain>();
        SubsystemBodies bodies = Project.FindSubsystem<SubsystemBodies>();
        foreach (Projectile p in Projectiles.ToList())
        {
            Vector3 start = p.Position, end = start + p.Velocity * dt;
            BodyRaycastResult? body = bodies?.Raycast(start, end, 0.1f, (b, d) => p.Owner == null || b != p.Owner.ComponentBody);
            TerrainRaycastResult? cell = terrain?.Raycast(start, end, false, true, (v, d) => BlocksManager.Blocks[Terrain.ExtractContents(v)].IsCollidable);
            if (body.HasValue && cell.HasValue && cell.Value.Distance < body.Value.Distance) body = null;
            else if (body.HasValue) cell = null;
            float len = (end - start).Length();
            p.Position = body.HasValue || cell.HasValue ? start + (end - start) * ((body?.Distance ?? cell.Value.Distance) / len) : end;
            if (terrain != null)
                p.IsInWater = BlocksManager.Blocks[Terrain.ExtractContents(terrain.Terrain.GetCellValueFast(Terrain.ToCell(p.Position.X), Terrain.ToCell(p.Position.Y), Terrain.ToCell(p.Position.Z)))] is WaterBlock;
            foreach (var t in m_trails.Where(t => t.Projectile == p)) t.Trail.Position = p.Position + t.Offset;
            if (!body.HasValue && !cell.HasValue) continue;
            bool consumed = false;
            foreach (SubsystemBlockBehavior behavior in Behaviors(p.Value))
                consumed |= behavior.OnHitAsProjectile(cell?.CellFace, body?.ComponentBody, p);
            Projectiles.Remove(p);
            foreach (var t in m_trails.Where(t => t.Projectile == p)) t.Trail.IsStopped = true;
            m_trails.RemoveAll(t => t.Projectile == p);
            if (!consumed && p.ProjectileStoppedAction == ProjectileStoppedAction.TurnIntoPickable)
                Project.FindSubsystem<SubsystemPickables>()?.AddPickable(p.Value, 1, p.Position, null, null);
        }
    }
}

public interface ITrailParticleSystem
{
    Vector3 Position { get; set; }
    bool IsStopped { get; set; }
}

public class ParticleSystemBase
{
    public bool IsStopped { get; set; }

    // Returns true when the system has finished.
    public virtual bool Simulate(float dt) => IsStopped;
}

public class SmokeTrailParticleSystem : ParticleSystemBase, ITrailParticleSystem
{
    public Vector3 Position { get; set; }
    public Color Color;

    /// <summary>
    /// The particlesCount, size and maxDuration arguments are ignored, and no particles are ever
    /// made. Simulate is inherited, so the system only reports finished once IsStopped is set, not
    /// after a duration as in the game.
    /// </summary>
    public SmokeTrailParticleSystem(int particlesCount, float size, float maxDuration, Color color) => Color = color;
}

public class SubsystemParticles : Subsystem, IUpdateable
{
    public List<ParticleSystemBase> ParticleSystems = new List<ParticleSystemBase>();

    public UpdateOrder UpdateOrder => UpdateOrder.Default;

    public void AddParticleSystem(ParticleSystemBase particleSystem) => ParticleSystems.Add(particleSystem);

    public void Update(float dt) => ParticleSystems.RemoveAll(p => p.Simulate(dt));
}
