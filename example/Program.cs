using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Game;
using GameEntitySystem;
using Mod;

// The host's part, and no more: load the mod from the build output, initialise the blocks, make a
// world with a small terrain, ask the spawner for creatures at a few points, run some updates.
ModsManager.Initialize(AppContext.BaseDirectory);
DatabaseManager.Initialize();
BlocksManager.Initialize();
Project world = GameManager.LoadProject(shoreLineX: 0f);

SubsystemCreatureSpawn spawner = world.FindSubsystem<SubsystemCreatureSpawn>(true);
Console.WriteLine($"Creature types registered ({spawner.m_creatureTypes.Count}): " + string.Join(", ", spawner.m_creatureTypes.Select(t => t.Name)));

// A strip of land east of the shore line (x = 0): surface y = 60, moist and warm.
Terrain terrain = world.FindSubsystem<SubsystemTerrain>(true).Terrain;
for (int x = -20; x <= 160; x++)
{
    for (int z = -8; z <= 8; z++)
    {
        terrain.SetHumidity(x, z, 10);
        terrain.SetTemperature(x, z, 10);
        for (int y = 50; y <= 60; y++) terrain.SetCellValueFast(x, y, z, Terrain.MakeBlockValue(x < 0 ? 18 : 8));
    }
}
terrain.SetCellValueFast(150, 60, 0, Terrain.MakeBlockValue(2));  // a patch of another ground far inland
terrain.SetCellValueFast(120, 60, 4, Terrain.MakeBlockValue(5));
terrain.SetCellValueFast(121, 59, 5, Terrain.MakeBlockValue(112)); // a hot block near that patch

Game.Random random = new Game.Random(7);
foreach (Point3 point in new[] { new Point3(30, 61, 0), new Point3(150, 61, 0), new Point3(120, 61, 4) })
{
    List<(SubsystemCreatureSpawn.CreatureType Type, float Weight)> weights = spawner.m_creatureTypes
        .Select(t => (t, t.SpawnSuitabilityFunction(t, point))).Where(p => p.Item2 > 0f).ToList();
    float pick = random.Float(0f, weights.Sum(p => p.Weight));
    SubsystemCreatureSpawn.CreatureType chosen = weights.First(p => (pick -= p.Weight) <= 0f || p == weights.Last()).Type;
    Console.WriteLine($"At ({point.X}, {point.Y}, {point.Z}): " + string.Join(", ", weights.OrderByDescending(p => p.Weight).Take(3).Select(p => $"{p.Type.Name} {p.Weight}")) + $" -> {chosen.Name}");
    chosen.SpawnFunction(chosen, point);
}

for (int i = 0; i < 40; i++) world.Update(0.05f);
foreach (Entity entity in world.Entities)
{
    Console.WriteLine($"Spawned {entity.ValuesDictionary.DatabaseObject.Name} at {entity.FindComponent<ComponentBody>(true).Position}");
}

foreach (int index in new[] { 111, 125, 116 })
{
    Block block = BlocksManager.Blocks[index];
    Console.WriteLine($"Block {index}: " + string.Join(", ", block.GetCreativeValues().Select(v => block.GetDisplayName(null, v))));
}
