using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Engine;
using Engine.Graphics;
using Game;
using XmlUtilities;

namespace Mod
{
    //获取插件
    [PluginLoader("StarCreature", "星际生物 Edit by BRAREVIO.", 0U)]
    //以StarCreature为名的插件
    public class StarCreature
    {
        public enum PartBit { Space = 2 }
        /// <summary>
        /// Appends spawn rules to the spawner's m_creatureTypes list; the lambdas capture the
        /// spawner, its terrain subsystem and one shared Game.Random, so they read live terrain
        /// each time a point is evaluated. Each suitability lambda returns a weight, 0 where its
        /// conditions rule the point out, and each spawn lambda returns the Count of the list
        /// SpawnCreatures gives back.
        /// </summary>
        public static void AddEntity(SubsystemCreatureSpawn subsystemCreatureSpawn)
        {
            // Captured once here; most lambdas read terrain through this local, while a few go
            // through subsystemCreatureSpawn.m_subsystemTerrain at call time.
            SubsystemTerrain subsystemTerrain = subsystemCreatureSpawn.m_subsystemTerrain;
            // One Random instance is shared by every spawn lambda below that asks it for a count.
            Game.Random random = new Game.Random();
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("OptimusPrime", SpawnLocationType.Surface, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);//求离海边距离
                    int num2 = subsystemTerrain.Terrain.GetHumidity(point.X, point.Z);//求潮湿度
                    // Contents of the cell directly under the candidate point, the block the
                    // creature would stand on; each surface rule below tests this against a small
                    // set of content ids.
                    int num3 = Terrain.ExtractContents(subsystemCreatureSpawn.m_subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                    // Weight 0.25 needs shore distance above 10, humidity above 2, height below
                    // 100 and content 8 or 3 beneath. Example: shore 15, humidity 5, Y 70, content
                    // 3 below gives 0.25; the same spot at Y 120 gives 0.01, so this type keeps a
                    // small weight even where the tests fail.
                    bool flag = num > 10f && num2 > 2 && point.Y < 100 && (num3 == 8 || num3 == 3);
                    float result;
                    if (flag)
                    {
                        result = 0.25f;
                    }
                    else
                    {
                        result = 0.01f;                             
                    }
                    return result;
                }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "OptimusPrime", point, random.Int(1, 1)).Count;
                })
            });

            // Stricter than the previous rule: shore distance above 20, humidity of at least 8,
            // height below 80 and content 7 or 3 beneath give 0.25. Humidity exactly 8 passes
            // because the test is >=, and the fallback weight is again 0.01.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("BumbleBee", SpawnLocationType.Surface, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num2 = subsystemTerrain.Terrain.GetHumidity(point.X, point.Z);
                        int num3 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        bool flag = num > 20f && num2 >= 8 && point.Y < 80 && (num3 == 7||num3 == 3);
                        float result;
                        if (flag)
                        {
                           result = 0.25f;
                            
                        }
                        else
                        {
                            result = 0.01f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "BumbleBee", point, random.Int(1, 1)).Count;
                })
            });

            // Adds a temperature test: weight 0.1 needs shore distance above 40, temperature above
            // 8, humidity from 2 up to 7, height below 80 and content 7 beneath; every other point
            // gets 0.01.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("Skywarp", SpawnLocationType.Surface, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                    int num2 = subsystemTerrain.Terrain.GetHumidity(point.X, point.Z);
                    int num3 = subsystemTerrain.Terrain.GetTemperature(point.X, point.Z);
                    int num4 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                    bool flag = num > 40f && num3 > 8 && num2 < 8 && num2 >= 2 && point.Y < 80 && num4 == 7;
                    float result;
                    if (flag)
                    {
                        result = 0.1f;

                    }
                    else
                    {
                        result = 0.01f;
                    }
                    return result;
                }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "Skywarp", point, random.Int(1, 1)).Count;
                })
            });

            // No height limit. This rule and the next share shore, humidity and ground tests and
            // split on temperature: 8 or more gives 0.15 here, below 8 gives 0.1 to KnockOut, so
            // temperature exactly 8 only qualifies for this one.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("Arcee", SpawnLocationType.Surface, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num2 = subsystemTerrain.Terrain.GetTemperature(point.X, point.Z);
                        int num3 = subsystemTerrain.Terrain.GetHumidity(point.X, point.Z);
                        int num4 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        bool flag = num > 40f && num3 >= 4 && num2 >= 8 && (num4 == 8 || num4 == 7 || num4 == 3);
                        float result;
                        if (flag)
                        {
                            result = 0.15f;

                        }
                        else
                        {
                            result = 0.01f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "Arcee", point, random.Int(1, 1)).Count;
                })
            });

            // Mirror of the previous rule for temperatures below 8, with weight 0.1 and a 0.01
            // fallback.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("KnockOut", SpawnLocationType.Surface, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                    int num2 = subsystemTerrain.Terrain.GetTemperature(point.X, point.Z);
                    int num3 = subsystemTerrain.Terrain.GetHumidity(point.X, point.Z);
                    int num4 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                    bool flag = num > 40f && num3 >= 4 && num2 < 8 && (num4 == 8 || num4 == 7 || num4 == 3);
                    float result;
                    if (flag)
                    {
                        result = 0.1f;

                    }
                    else
                    {
                        result = 0.01f;
                    }
                    return result;
                }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "KnockOut", point, random.Int(1, 1)).Count;
                })
            });

            // Water rule scored only by shore distance, accepting negative values. Example: −150
            // gives 0.05, −50 gives 0.01, exactly −100 fails the first test and falls to 0.01, and
            // −10 or any positive distance gives 0.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("Loongs", SpawnLocationType.Water, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemCreatureSpawn.m_subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        if (num < -100f)
                        {
                            return 0.05f;
                        }
                        if (num < -20f)
                        {
                            return 0.01f;
                        }
                        return 0f;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {

                    // The template passed to SpawnCreatures is "Loong", not the registered type
                    // name "Loongs"; several rules below also pass a singular name, and the two
                    // strings are not derived from each other.
                    string subCreatureType = "Loong";
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, subCreatureType, point, 1).Count;
                })
            });
 
            // Far-inland cold rule: shore distance above 300, temperature below 6 and content 8,
            // 61 or 62 beneath give 0.125. The fallback is 0, so unlike the earlier surface rules
            // it never spawns where a test fails.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("WhiteTiger", SpawnLocationType.Surface, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                    int num2 = subsystemTerrain.Terrain.GetTemperature(point.X, point.Z);
                    int num3 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                    bool flag = num > 300f && num2 < 6 && (num3 == 8 || num3 == 61 || num3 == 62);
                    float result;
                    if (flag)
                    {
                        result = 0.125f;
                    }
                    else
                    {
                        result = 0f;
                    }
                    return result;
                }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "WhiteTiger", point, random.Int(1, 1)).Count;
                })
            });

            // Weight 0.15 needs shore distance above 300, temperature above 8, content 3 or 7
            // beneath and a point at or above the column's top height; fallback 0.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("Rosefinch", SpawnLocationType.Surface, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                    int num2 = subsystemTerrain.Terrain.GetTemperature(point.X, point.Z);
                    int num3 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                    // Top height of the X,Z column; comparing point.Y >= this keeps the rule to
                    // points at or above it.
                    int num4 = subsystemCreatureSpawn.m_subsystemTerrain.Terrain.GetTopHeight(point.X, point.Z);
                    bool flag = num > 300f && num2 > 8 && point.Y >= num4 && (num3 == 3 ||num3 == 7);
                    float result;
                    if (flag)
                    {
                        result = 0.15f;
                    }
                    else
                    {
                        result = 0f;
                    }
                    return result;
                }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "Rosefinch", point, 1).Count;
                })
            });

            // Cave rule that first requires open space: every cell in a box three wide on X (X−1
            // to X+1), two deep on Z (Z to Z+1) and three high (Y to Y+2) must have content 0.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("XuanWu", SpawnLocationType.Cave, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        bool flag = true;
                        for (int i = point.X - 1; i < point.X + 2; i++)
                        {
                            for (int j = point.Z; j < point.Z + 2; j++)
                            {
                                for (int k = point.Y; k < point.Y + 3; k++)
                                {
                                    // Any nonzero cell clears flag; the loops keep running, but
                                    // once false it stays false for this call.
                                    bool flag2 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(i, k, j)) != 0;
                                    if (flag2)
                                    {
                                        flag = false;
                                    }
                                }
                            }
                        }
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num4 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        // Weight 0.5 when the box is empty, shore distance exceeds 40 and content
                        // 3, 6, 4 or 67 lies beneath; otherwise 0.
                        bool flag3 = num > 40f && flag && (num4 == 3 || num4 == 6 || num4 == 4 || num4 == 67);
                        float result;
                        if (flag3)
                        {
                            result = 0.5f;
                     
                        }
                        else
                        {
                            result = 0f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "XuanWu", point, 1).Count;
                })
            });

            // Weight 0.15 needs shore distance above 400, temperature above 8, humidity above 8
            // and content 8 beneath; fallback 0.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("Kylin", SpawnLocationType.Surface, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num2 = subsystemTerrain.Terrain.GetTemperature(point.X, point.Z);
                        int num3 = subsystemTerrain.Terrain.GetHumidity(point.X, point.Z);
                        int num4 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        bool flag = num > 400f && num2 > 8 && num3 > 8 && num4 == 8;
                        float result;
                        if (flag)
                        {
                            result = 0.15f;
                        }
                        else
                        {
                            result = 0f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "Kylin", point, random.Int(1, 1)).Count;
                })
            });

            // Weight 0.25 needs shore distance above 300, temperature above 8, humidity above 7
            // and content 8 or 3 beneath; every other surface point still gets 0.02.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("Hydralisks", SpawnLocationType.Surface, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num2 = subsystemTerrain.Terrain.GetTemperature(point.X, point.Z);
                        int num3 = subsystemTerrain.Terrain.GetHumidity(point.X, point.Z);
                        int num4 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        bool flag = num > 300f && num2 > 8 && num3 > 7 && (num4 == 8 || num4 == 3);
                        float result;
                        if (flag)
                        {
                            result = 0.25f;
                        }
                        else
                        {
                            result = 0.02f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "Hydralisk", point, 1).Count;
                })
            });

            // The cave rules from here on return 2 (or 1 for spiders) on a match, well above the
            // surface weights. This one needs shore distance above 100 plus either content 41
            // found by IsBlockNearby within range 3 or content 3 beneath.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("ThunderLizards", SpawnLocationType.Cave, false, false)
            {
                  SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num2 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        // && short-circuits, so the block scan, up to 216 cells for range 3, runs
                        // only after the shore test passes; here it also runs before the cheap
                        // check of the block beneath.
                        bool flag = num > 100f && (IsBlockNearby(subsystemTerrain, point, 41, 3) || num2 == 3);
                        float result;
                        if (flag)
                        {
                            result = 2f;
                        }
                        else
                        {
                            result = 0f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "ThunderLizard", point, 1).Count;
                })
});

            // Matches on the block beneath alone, any of seven content ids, with weight 1 once
            // shore distance exceeds 100.
            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("Spiders", SpawnLocationType.Cave, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num2 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        bool flag = num > 100f && (num2 == 67 || num2== 2 || num2 == 3 || num2 == 4 || num2 == 66 || num2 == 7 || num2 == 1);
                        float result;
                        if (flag)
                        {
                            result = 1f;
                        }
                        else
                        {
                            result = 0f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "Spider", point, 1).Count;
                })
            });

            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("felhounds", SpawnLocationType.Cave, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num2 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        // The check of the block beneath comes first here, so the scan for content
                        // 39 is skipped whenever it already matches.
                        bool flag = num > 100f && (num2==67|| IsBlockNearby(subsystemTerrain, point, 39, 3));
                        float result;
                        if (flag)
                        {
                            result = 2f;
                        }
                        else
                        {
                            result = 0f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "felhound", point, 1).Count;
                })
            });

            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("RedDragons", SpawnLocationType.Cave, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num2 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        // Content 112 within range 3, or content 67 beneath, with shore distance
                        // above 100 gives 2.
                        bool flag = num > 100f && (IsBlockNearby(subsystemTerrain, point, 112, 3) || num2== 67);
                        float result;
                        if (flag)
                        {
                            result = 2f;
                        }
                        else
                        {
                            result = 0f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "RedDragon", point, 1).Count;
                })
            });

            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("Doomguards", SpawnLocationType.Cave, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num2 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        // Content 101 within range 3, or content 1 beneath, with shore distance
                        // above 100 gives 2.
                        bool flag = num > 100f && (IsBlockNearby(subsystemTerrain, point, 101, 3) || num2== 1);
                        float result;
                        if (flag)
                        {
                            result = 2f;
                        }
                        else
                        {
                            result = 0f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "Doomguard", point, 1).Count;
                })
            });

            subsystemCreatureSpawn.m_creatureTypes.Add(new SubsystemCreatureSpawn.CreatureType("Claws", SpawnLocationType.Cave, false, false)
            {
                SpawnSuitabilityFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                    {
                        float num = subsystemTerrain.TerrainContentsGenerator.CalculateOceanShoreDistance((float)point.X, (float)point.Z);
                        int num2 = Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(point.X, point.Y - 1, point.Z));
                        // Content 100 within range 3, or content 4 beneath, with shore distance
                        // above 100 gives 2; unlike the other cave rules the fallback is 0.02, not
                        // 0.
                        bool flag = num > 100f && (IsBlockNearby(subsystemTerrain, point, 100, 3) || num2 == 4);
                        float result;
                        if (flag)
                        {
                            result = 2f;
                        }
                        else
                        {
                            result = 0.02f;
                        }
                        return result;
                    }),
                SpawnFunction = ((SubsystemCreatureSpawn.CreatureType creatureType, Point3 point) =>
                {
                    return subsystemCreatureSpawn.SpawnCreatures(creatureType, "Claw", point, 1).Count;
                })
            });
            // Set only after every rule above has been appended.
            IsLoad = true;
 
        }

        //在上方和下方范围内查找指定方块
        private static bool IsBlockNearby(SubsystemTerrain subsystemTerrain, Point3 point, int value, int range)
        {
            // Scans two slabs of range layers each, skipping the point's own row and the row above
            // it: Y+2 up to Y+1+range, then Y−1 down to Y−range. X and Z run from coordinate−range
            // to coordinate+range−1. Example, range 3 at (10,20,10): y 22–24 then 19–17, x and z
            // 7–12, 216 cells at most; the first cell whose content equals value returns true.
            for (int y = point.Y + 2; y < point.Y + 2 + range; y++)
            {
                for (int x = point.X - range; x < point.X + range; x++)
                {
                    for (int z = point.Z - range; z < point.Z + range; z++)
                    {
                        if (Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(x, y, z)) == value)
                        {
                            return true;
                        }
                    }
                }
            }
            // Lower slab starts at the cell under the point and walks downward.
            for (int y = point.Y - 1; y > point.Y - 1 - range; y--)
            {
                for (int x = point.X - range; x < point.X + range; x++)
                {
                    for (int z = point.Z - range; z < point.Z + range; z++)
                    {
                        if (Terrain.ExtractContents(subsystemTerrain.Terrain.GetCellValueFast(x, y, z)) == value)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a block content index to its SCB entries, filled only by BlockInit; list position
        /// is the six-bit number stored in block values and read back by GetBlockData.
        /// </summary>
        public static Dictionary<int, List<BlockData>> SBdictionary = new Dictionary<int, List<BlockData>>();
        /// <summary>
        /// Becomes true at the end of AddEntity.
        /// </summary>
        public static bool IsLoad = false;

        /// <summary>
        /// Builds the SCB entries for one content index from elements named m_dataName across all
        /// .scb files merged by ModsManager.CombineXml; absent attributes fall back to the host
        /// block's defaults or fixed constants. Entries are validated, given meshes, stored in
        /// SBdictionary under index and returned. Dictionary.Add throws for an index already
        /// present, so each index can be initialised once.
        /// </summary>
        public static List<BlockData> BlockInit(int index, string m_dataName)
        {
            // The host block supplies the defaults for most attributes read below.
            Block block = BlocksManager.Blocks[index];
            List<BlockData> list = new List<BlockData>();
            Dictionary<string, BlockData> dic = new Dictionary<string, BlockData>();
            foreach (XElement xelement in ModsManager.CombineXml(new XElement("StarBlocks"), ModsManager.GetEntries(".scb"), "CraftingId", "DisplayName", "StarBlocks").Descendants(m_dataName))
            {
                // Index is the number of distinct CraftingIds seen so far, so new ids are numbered
                // 0, 1, 2 in file order.
                BlockData blockData = new BlockData
                {
                    Index = dic.Count,
                    DisplayOrder = XmlUtils.GetAttributeValue<int>(xelement, "DisplayOrder", block.DisplayOrder),
                    DisplayName = XmlUtils.GetAttributeValue<string>(xelement, "DisplayName", string.Empty),
                    Description = XmlUtils.GetAttributeValue<string>(xelement, "Description", string.Empty),
                    Category = XmlUtils.GetAttributeValue<string>(xelement, "Category", block.DefaultCategory),
                    ModelName = XmlUtils.GetAttributeValue<string>(xelement, "ModelName", ""),
                    Texture = XmlUtils.GetAttributeValue<string>(xelement, "TextureName", ""),
                    TextureSlot = XmlUtils.GetAttributeValue<string>(xelement, "TextureSlot", block.DefaultTextureSlot.ToString()),
                    SoundMaterialName = XmlUtils.GetAttributeValue<string>(xelement, "SoundMaterialName", block.DefaultSoundMaterialName),
                    EmissiveType=XmlUtils.GetAttributeValue<int>(xelement, "EmissiveType",0),
                    Color = XmlUtils.GetAttributeValue<Color>(xelement, "Color", Color.White),
                    ScaleUV = XmlUtils.GetAttributeValue<Vector2>(xelement, "ScaleUV", new Vector2(1f, 1f)),
                    Scale = XmlUtils.GetAttributeValue<float>(xelement, "Scale", 2f),
                    BoxSize = XmlUtils.GetAttributeValue<Vector3>(xelement, "BoxSize", new Vector3(1f, 1f, 1f)),
                    Transform = XmlUtils.GetAttributeValue<Vector3>(xelement, "Transform", new Vector3(0f, 0f, 0f)),
                    tcTransform = XmlUtils.GetAttributeValue<Vector3>(xelement, "tcTransform", new Vector3(0f, 0f, 0f)),
                    ToolLevel = XmlUtils.GetAttributeValue<int>(xelement, "ToolLevel", block.ToolLevel),
                    RequiredToolLevel = XmlUtils.GetAttributeValue<int>(xelement, "RequiredToolLevel", block.RequiredToolLevel),
                    PlayerLevelRequired = XmlUtils.GetAttributeValue<int>(xelement, "PlayerLevelRequired", block.PlayerLevelRequired),
                    Behaviors = XmlUtils.GetAttributeValue<string>(xelement, "Behaviors", block.Behaviors),
                    IsFluidBlocker = XmlUtils.GetAttributeValue<bool>(xelement, "IsFluidBlocker", true),
                    IsEditable = XmlUtils.GetAttributeValue<bool>(xelement, "IsEditable", block.IsEditable),
                    IsInteractive = XmlUtils.GetAttributeValue<bool>(xelement, "IsInteractive", block.DefaultIsInteractive),
                    IsTransparent = XmlUtils.GetAttributeValue<bool>(xelement, "IsTransparent", block.IsTransparent),
                    IsDiggingTransparent = XmlUtils.GetAttributeValue<bool>(xelement, "IsDiggingTransparent", block.IsDiggingTransparent),
                    IsPlaceable = XmlUtils.GetAttributeValue<bool>(xelement, "IsPlaceable", block.IsPlaceable),
                    IsPlacementTransparent = XmlUtils.GetAttributeValue<bool>(xelement, "IsPlacementTransparent", block.IsPlacementTransparent),
                    ShadowStrength = XmlUtils.GetAttributeValue<int>(xelement, "ShadowStrength", block.DefaultShadowStrength),
                    Type = XmlUtils.GetAttributeValue<int>(xelement, "Type", -1),
                    SeedType = XmlUtils.GetAttributeValue<string>(xelement, "SeedType", ""),
                    NutritionalValue = XmlUtils.GetAttributeValue<float>(xelement, "NutritionalValue", block.DefaultNutritionalValue),
                    RottenValue = XmlUtils.GetAttributeValue<string>(xelement, "RottenValue", ""),
                    RotPeriod = XmlUtils.GetAttributeValue<int>(xelement, "RotPeriod", block.DefaultRotPeriod),
                    RipePeriod = XmlUtils.GetAttributeValue<double>(xelement, "RipePeriod", 30.0),
                    SicknessProbability = XmlUtils.GetAttributeValue<float>(xelement, "SicknessProbability", block.DefaultSicknessProbability),
                    foodType = XmlUtils.GetAttributeValue<FoodType>(xelement, "FoodType", FoodType.None),
                    MeleePower = XmlUtils.GetAttributeValue<float>(xelement, "MeleePower", block.DefaultMeleePower),
                    MeleeHitProbability = XmlUtils.GetAttributeValue<float>(xelement, "MeleeHitProbability", block.DefaultMeleeHitProbability),
                    IsAimable = XmlUtils.GetAttributeValue<bool>(xelement, "IsAimable", block.IsAimable),
                    IsStickable = XmlUtils.GetAttributeValue<bool>(xelement, "IsStickable", block.IsStickable),
                    ProjectileStickProbability = XmlUtils.GetAttributeValue<float>(xelement, "ProjectileStickProbability", block.ProjectileStickProbability),
                    ProjectilePower = XmlUtils.GetAttributeValue<float>(xelement, "ProjectilePower", block.DefaultProjectilePower),
                    ProjectileSpeed = XmlUtils.GetAttributeValue<float>(xelement, "ProjectileSpeed", block.ProjectileSpeed),
                    AlignToVelocity = XmlUtils.GetAttributeValue<bool>(xelement, "AlignToVelocity", block.AlignToVelocity),
                    ProjectileTipOffset = XmlUtils.GetAttributeValue<float>(xelement, "ProjectileTipOffset", block.ProjectileTipOffset),
                    ProjectileDamping = XmlUtils.GetAttributeValue<float>(xelement, "ProjectileDamping", block.ProjectileDamping),
                    DisintegratesOnHit = XmlUtils.GetAttributeValue<bool>(xelement, "DisintegratesOnHit", block.DisintegratesOnHit),
                    MaxStacking = XmlUtils.GetAttributeValue<int>(xelement, "MaxStacking", block.MaxStacking),
                    FuelFireDuration = XmlUtils.GetAttributeValue<float>(xelement, "FuelFireDuration", block.FuelFireDuration),
                    FuelHeatLevel = XmlUtils.GetAttributeValue<float>(xelement, "FuelHeatLevel", block.FuelHeatLevel),
                    ProjectileResilience = XmlUtils.GetAttributeValue<float>(xelement, "ProjectileResilience", block.ProjectileResilience),
                    IsCollidable = XmlUtils.GetAttributeValue<bool>(xelement, "IsCollidable", block.IsCollidable),
                    HasCollisionBehavior = XmlUtils.GetAttributeValue<bool>(xelement, "HasCollisionBehavior", block.HasCollisionBehavior),
                    FireDuration = XmlUtils.GetAttributeValue<float>(xelement, "FireDuration", block.FireDuration),
                    Heat = XmlUtils.GetAttributeValue<float>(xelement, "Heat", block.DefaultHeat),
                    ExplosionPressure = XmlUtils.GetAttributeValue<float>(xelement, "ExplosionPressure", block.DefaultExplosionPressure),
                    ExplosionIncendiary = XmlUtils.GetAttributeValue<bool>(xelement, "ExplosionIncendiary", block.DefaultExplosionIncendiary),
                    ExplosionResilience = XmlUtils.GetAttributeValue<float>(xelement, "ExplosionResilience", block.ExplosionResilience),
                    IconBlockOffset = XmlUtils.GetAttributeValue<Vector3>(xelement, "IconBlockOffset", block.DefaultIconBlockOffset),
                    IconViewOffset = XmlUtils.GetAttributeValue<Vector3>(xelement, "IconViewOffset", block.DefaultIconViewOffset),
                    IconViewScale = XmlUtils.GetAttributeValue<float>(xelement, "IconViewScale", block.DefaultIconViewScale),
                    FirstPersonRotation = XmlUtils.GetAttributeValue<Vector3>(xelement, "FirstPersonRotation", block.FirstPersonRotation),
                    FirstPersonOffset = XmlUtils.GetAttributeValue<Vector3>(xelement, "FirstPersonOffset", block.FirstPersonOffset),
                    FirstPersonScale = XmlUtils.GetAttributeValue<float>(xelement, "FirstPersonScale", block.FirstPersonScale),
                    InHandRotation = XmlUtils.GetAttributeValue<Vector3>(xelement, "InHandRotation", block.InHandRotation),
                    InHandOffset = XmlUtils.GetAttributeValue<Vector3>(xelement, "InHandOffset", block.InHandOffset),
                    InHandScale = XmlUtils.GetAttributeValue<float>(xelement, "InHandScale", block.InHandScale),
                    DestructionDebrisScale = XmlUtils.GetAttributeValue<float>(xelement, "DestructionDebrisScale", block.DestructionDebrisScale),
                    EmittedLightAmount = XmlUtils.GetAttributeValue<int>(xelement, "EmittedLightAmount", block.DefaultEmittedLightAmount),
                    Avoid = XmlUtils.GetAttributeValue<bool>(xelement, "Avoid", false),
                    ShovelPower = XmlUtils.GetAttributeValue<float>(xelement, "ShovelPower", block.ShovelPower),
                    QuarryPower = XmlUtils.GetAttributeValue<float>(xelement, "QuarryPower", block.QuarryPower),
                    HackPower = XmlUtils.GetAttributeValue<float>(xelement, "HackPower", block.HackPower),
                    DigMethod = XmlUtils.GetAttributeValue<BlockDigMethod>(xelement, "DigMethod", block.DigMethod),
                    DigResilience = XmlUtils.GetAttributeValue<float>(xelement, "DigResilience", block.DigResilience),
                    DropContent = XmlUtils.GetAttributeValue<string>(xelement, "DropContent", block.DefaultDropContent.ToString()),
                    DropCount = XmlUtils.GetAttributeValue<float>(xelement, "DropCount", block.DefaultDropCount),
                    ExperienceCount = XmlUtils.GetAttributeValue<float>(xelement, "ExperienceCount", block.DefaultExperienceCount),
                    Durability = XmlUtils.GetAttributeValue<int>(xelement, "Durability", block.Durability),
                    Density = XmlUtils.GetAttributeValue<float>(xelement, "Density", block.Density),
                    FrictionFactor = XmlUtils.GetAttributeValue<float>(xelement, "FrictionFactor", block.FrictionFactor),
                    CraftingId = XmlUtils.GetAttributeValue<string>(xelement, "CraftingId", block.CraftingId),
                    CreativeData = XmlUtils.GetAttributeValue<int>(xelement, "CreativeData", block.DefaultCreativeData)
                };
                BlockData blockData2;
                // A repeated CraftingId keeps the index of its first occurrence while the later
                // element's data replaces it. Example: A, B, A, C gives A=0 with the second A's
                // data, B=1, C=2.
                if (dic.TryGetValue(blockData.CraftingId, out blockData2))
                {
                    blockData.Index = blockData2.Index;
                }
                dic[blockData.CraftingId] = blockData;
            }
            // Validation runs after merging, so only the surviving entry per CraftingId is
            // checked; any failure throws and SBdictionary is left without this index.
            foreach (string key in dic.Keys)
            {
                BlockData b = default(BlockData);
                // The key comes from dic.Keys, so this lookup always succeeds.
                dic.TryGetValue(key, out b);
                // Durability −1 is allowed, and DamageItem treats any negative durability as no
                // wear; the upper limit is 65535.
                if (b.Durability < -1 || b.Durability > 65535)
                {
                    throw new InvalidOperationException("Block " + b.CraftingId + " has ToolDurability < -1 or > 65535.");
                }
                // Non-transparent entries must keep ShadowStrength negative.
                if (b.ShadowStrength >= 0 && !b.IsTransparent)
                {
                    throw new InvalidOperationException("Block " + b.CraftingId + " has ShadowStrength >= 0 when IsTransparent == false. ShadowStrength must be -1 for non-transparent blocks.");
                }
                // An empty CraftingId is rejected; when the attribute is absent the host block's
                // CraftingId is used instead.
                if (b.CraftingId == "")
                {
                    throw new InvalidOperationException(string.Format("Missing Block's CraftingId in DisplayOrder {0}.", b.Index));
                }
                // List order follows dic.Keys, and GetBlockData selects from this list by position
                // using the number stored in a block value.
                list.Add(b);
            }
            // Every entry gets exactly one standalone mesh, left empty when ModelName is empty;
            // placeable entries with a model also get one m_blockMeshes mesh.
            foreach (BlockData blockData3 in list)
            {
                // EmissiveType 1 sets the flag passed as the third argument of every
                // AppendModelMeshPart call below; any other value clears it.
                bool transparent = blockData3.EmissiveType == 1 ? true : false;
                blockData3.m_standaloneBlockMeshes = new BlockMesh[1];
                blockData3.m_standaloneBlockMeshes[0] = new BlockMesh();
                if (blockData3.ModelName != "")
                {
                    Model model = ContentManager.Get<Model>(blockData3.ModelName);

                    BlockMesh[] array = new BlockMesh[model.Meshes.Count];
                    BlockMesh[] array2 = new BlockMesh[model.Meshes.Count];
                    // TextureSlot is a comma-separated list with one atlas slot per model mesh in
                    // mesh order, for example "3,35,256".
                    string[] TextureSlots = blockData3.TextureSlot.Split(new char[]
                         {
                            ','
                        });
                    // Sized to the larger of mesh count and slot count so array3[i] exists for
                    // every mesh; CopyTo fills from index 0 and positions past the listed slots
                    // stay null.
                    string[] array3 = new string[(model.Meshes.Count > TextureSlots.Length) ? model.Meshes.Count : TextureSlots.Length];
                    TextureSlots.CopyTo(array3,0);


                    // Placeable entries build both an in-world mesh (array2, shifted 0.5 on X and
                    // Z to sit in the middle of its cell) and a standalone mesh (array, no shift),
                    // appending each into the entry's single mesh.
                    if (blockData3.IsPlaceable)
                    {
                        blockData3.m_blockMeshes = new BlockMesh[1];
                        blockData3.m_blockMeshes[0] = new BlockMesh();
                        for (int i = 0; i < model.Meshes.Count; i++)
                        {

                            // Missing or empty slot text becomes "0" so int.Parse below always has
                            // digits to read.
                            if (array3[i] == null || array3[i] == "")
                            {
                                array3[i] = "0";
                            }

                            Matrix identity = Matrix.Identity;
                            // The bone transform is applied first so each part keeps its place
                            // within the model before entry rotation and the cell shift.
                            Matrix boneAbsoluteTransform = BlockMesh.GetBoneAbsoluteTransform(model.Meshes[i].ParentBone);

                            array[i] = new BlockMesh();
                            array2[i] = new BlockMesh();
                            // Only mesh 0 takes the entry's rotation, Color and tcTransform; the
                            // rotation is Transform.X, Y, Z composed as X·Y·Z.
                            if (i == 0)
                            {
                                identity *= Matrix.CreateTranslation(blockData3.tcTransform);
                                Matrix m = Matrix.CreateRotationX(blockData3.Transform.X) * Matrix.CreateRotationY(blockData3.Transform.Y) * Matrix.CreateRotationZ(blockData3.Transform.Z);
                                array2[i].AppendModelMeshPart(model.Meshes[i].MeshParts[0], boneAbsoluteTransform * m * Matrix.CreateTranslation(0.5f, 0f, 0.5f), transparent, false, false, false, blockData3.Color);
                                array[i].AppendModelMeshPart(model.Meshes[i].MeshParts[0], boneAbsoluteTransform * m * Matrix.CreateTranslation(0f, 0f, 0f), transparent, false, false, false, blockData3.Color);
                            }
                            else if (array3[i] != "256")
                            {
                                
                                // Other meshes are appended in white, except those whose slot is
                                // "256", whose BlockMesh stays empty yet is still appended below.
                                array2[i].AppendModelMeshPart(model.Meshes[i].MeshParts[0], boneAbsoluteTransform * Matrix.CreateTranslation(0.5f, 0f, 0.5f), transparent, false, false, false, Color.White);
                                array[i].AppendModelMeshPart(model.Meshes[i].MeshParts[0], boneAbsoluteTransform * Matrix.CreateTranslation(0f, 0f, 0f), transparent, false, false, false, Color.White);
                                
                            }

                            // UV matrix is the tcTransform shift (mesh 0 only), then ScaleUV, then
                            // the cell offset in a 16×16 grid. Example, slot "35": 35 % 16 = 3
                            // gives u offset 3/16 = 0.1875, 35 / 16 = 2 gives v offset 2/16 =
                            // 0.125. Slot text must parse as an int or int.Parse throws.
                            if (!string.IsNullOrEmpty(blockData3.TextureSlot))
                            {
                                identity *= Matrix.CreateScale(1f * blockData3.ScaleUV.X, 1f * blockData3.ScaleUV.Y, 1f);
                                identity *= Matrix.CreateTranslation(int.Parse(array3[i]) % 16 / 16f, int.Parse(array3[i]) / 16 / 16f, 0f);
                                array2[i].TransformTextureCoordinates(identity, -1);
                                array[i].TransformTextureCoordinates(identity, -1);
                            }
                            // Parts are merged so each entry renders from one mesh per form.
                            blockData3.m_blockMeshes[0].AppendBlockMesh(array2[i]);
                            blockData3.m_standaloneBlockMeshes[0].AppendBlockMesh(array[i]);

                        }
                    }
                    else
                    {
                        // Non-placeable entries only get the standalone mesh, without the 0.5 cell
                        // shift; m_blockMeshes is not assigned in this branch.
                        for (int j = 0; j < model.Meshes.Count; j++)
                        {
                            if (array3[j] == null || array3[j] == "")
                            {
                                array3[j] = "0";
                            }

                            Matrix identity = Matrix.Identity;
                            Matrix boneAbsoluteTransform = BlockMesh.GetBoneAbsoluteTransform(model.Meshes[j].ParentBone);
                            array[j] = new BlockMesh();

                            // Same rules as the placeable branch: mesh 0 carries rotation, Color
                            // and tcTransform, and later meshes with slot "256" stay empty.
                            if (j == 0)
                            {
                                identity *= Matrix.CreateTranslation(blockData3.tcTransform);
                                Matrix m = Matrix.CreateRotationX(blockData3.Transform.X) * Matrix.CreateRotationY(blockData3.Transform.Y) * Matrix.CreateRotationZ(blockData3.Transform.Z);
                                array[j].AppendModelMeshPart(model.Meshes[j].MeshParts[0], boneAbsoluteTransform * m, transparent, false, false, false, blockData3.Color);
                            }
                            else if (array3[j] != "256")
                            {
                                
                                array[j].AppendModelMeshPart(model.Meshes[j].MeshParts[0], boneAbsoluteTransform, transparent, false, false, false, Color.White);
                                
                            }

                            if (!string.IsNullOrEmpty(blockData3.TextureSlot))
                            {
                                identity *= Matrix.CreateScale(1f * blockData3.ScaleUV.X, 1f * blockData3.ScaleUV.Y, 1f);
                                identity *= Matrix.CreateTranslation(int.Parse(array3[j]) % 16 / 16f, int.Parse(array3[j]) / 16 / 16f, 0f);
                                array[j].TransformTextureCoordinates(identity, -1);
                            }
                            blockData3.m_standaloneBlockMeshes[0].AppendBlockMesh(array[j]);

                        }
                    }
                }

            }
            // Reached only after every entry was validated and meshed.
            SBdictionary.Add(index, list);
            return list;
        }

        /// <summary>
        /// Writes Index into the low bits of data: 4 bits when bit is 4 (mask −16 is ~15),
        /// otherwise 2 bits (mask −4 is ~3); higher bits are kept and extra Index bits dropped.
        /// Example: SetBlockType(0, 1) = 1, the tag that marks an SCB entry. bit 1 falls into the
        /// 2-bit case here, while GetBlockType reads one bit for it.
        /// </summary>
        public static int SetBlockType(int data, int Index, int bit = 2)
        {
            if (bit == 4)
            {
                data &= -16;
                data |= (Index & 15);
            }
            else
            {
                data &= -4;
                data |= (Index & 3);
            }
            return data;
        }

        /// <summary>
        /// Reads the type tag from the data part of a full block value: 4, 1 or, by default, 2 low
        /// bits. Callers in this class compare the 2-bit result with 1 to decide whether a value
        /// names an SCB entry.
        /// </summary>
        public static int GetBlockType(int value, int bit = 2)
        {
            if (bit == 4)
            {
                return Terrain.ExtractData(value) & 15;
            }
            else if(bit == 1)
            {
                return Terrain.ExtractData(value) & 1;
            }
            else
            {
                return Terrain.ExtractData(value) & 3;
            }
        }

        /// <summary>
        /// Takes the six data bits starting at bit as a list position in the content's SBdictionary
        /// entry; a position past the end falls back to entry 0. Example with bit 2: data 21 gives
        /// 21 &gt;&gt; 2 = 5, entry 5. An unregistered content makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public static BlockData GetBlockData(int value, int bit = 2)
        {
            int num = Terrain.ExtractContents(value);
            int num2 = (Terrain.ExtractData(value) >> bit) & 0x3F;
            return (num2 < SBdictionary[num].Count) ? SBdictionary[num][num2] : SBdictionary[num][0];
        }//BlockValue中取出数据
        /// <summary>
        /// Clears bits 2–7 (−253 is ~252) and writes index there, keeping the type tag in bits 0–1.
        /// Example: SetBlockData(1, 5) = 1 | 5 &lt;&lt; 2 = 21. With bit 1 it then also clears bits
        /// 1–6 (−127 is ~126) and writes index starting at bit 1.
        /// </summary>
        public static int SetBlockData(int data, int index, int bit=2)
        {
            data &= -253;
            data |= (index & 0x3F) << 2;
            if (bit == 1)
            {
                data &= -127;
                data |= (index & 0x3F) << 1;
            }
            return data;
        }//改变BlockValue
        /// <summary>
        /// Linear search over every registered content's list; returns the first entry whose
        /// CraftingId matches exactly and sets content to that list's key, or returns null with
        /// content 0. Dictionary enumeration order decides which content wins if two lists share an
        /// id.
        /// </summary>
        public static BlockData GetBlockDataByCraftingID(string craftingId, out int content)
        {
            BlockData blockData = null;
            content = 0;
            foreach (KeyValuePair<int, List<BlockData>> keyValuePair in SBdictionary)
            {
                blockData = keyValuePair.Value.FirstOrDefault((BlockData e) => e.CraftingId == craftingId);
                if (blockData != null)
                {
                    content = keyValuePair.Key;
                    break;
                }
            }
            return blockData;
        }

        /// <summary>
        /// A 2-bit type tag of 1 means the value names an SCB entry, so that entry's CraftingId is
        /// returned; otherwise the host block's.
        /// </summary>
        public static string GetCraftingIdByValue(int value)
        {
            Block block = BlocksManager.Blocks[Terrain.ExtractContents(value)];
            if (GetBlockType(value) == 1)
            {
                return GetBlockData(value).CraftingId;
            }
            return block.CraftingId;
        }
        public static int MakeBlockValueByCraftingID(string craftingID)//返回scb方块的BlockValue值
        {          
            int result;
            // A numeric string is returned as a ready block value. Otherwise SCB entries are
            // searched first, then regular blocks, whose first match's BlockIndex becomes the
            // value.
            if (!int.TryParse(craftingID, out result))
            {
                BlockData blockData =GetBlockDataByCraftingID(craftingID, out int m_value);
                if (blockData == null)
                {
                    Block[] array = BlocksManager.FindBlocksByCraftingId(craftingID);
                    return array[0].BlockIndex ;
                }
                else
                {
                    // Builds the value with light 0 and data tagged as SCB type 1 plus the entry
                    // index. Example: Index 5 on content c gives MakeBlockValue(c, 0, 21).
                    return Terrain.MakeBlockValue(m_value, 0, StarCreature.SetBlockData(StarCreature.SetBlockType(0, 1), blockData.Index));
                } 
            }
            return result;
        }

        /// <summary>
        /// Durability comes from the SCB entry when the value carries type tag 1, otherwise from
        /// the host block; current damage is read and written through the host block's GetDamage
        /// and SetDamage in both cases.
        /// </summary>
        public static int DamageItem(int value, int damageCount)
        {
            Block block = BlocksManager.Blocks[Terrain.ExtractContents(value)];
            int num = block.Durability;
            //处理SCB微方块
            if (StarCreature.GetBlockType(value) == 1)
            {
                BlockData blockData = StarCreature.GetBlockData(value);
                num = blockData.Durability;
            }
            // Negative durability returns the value unchanged, so such items never wear.
            if (num < 0)
            {
                return value;
            }
            int num2 = block.GetDamage(value) + damageCount;
            // Breaks only when new damage exceeds durability. Example, durability 10 and damage 9:
            // adding 1 stores 10, adding 2 gives 11 and returns the block's destruction value.
            if (num2 > num)
            {
                return block.GetDamageDestructionValue(value);
            }
            return block.SetDamage(value, num2);
        }

        /// <summary>
        /// Casts a 0.35-radius ray from position along direction for max units and accepts a body
        /// only if the hit point lies between min and max from the miner creature's eye position,
        /// the body is not the miner's own entity, and neither body is a child of the other.
        /// </summary>
        public static BodyRaycastResult? PickBody(ComponentMiner componentMiner, Vector3 position, Vector3 direction, float min=0f, float max=5f)
        {
            SubsystemBodies subsystemBodies = componentMiner.Project.FindSubsystem<SubsystemBodies>(true);
            // Normalising makes the end point exactly max away from position.
            direction = Vector3.Normalize(direction);
            // The band is measured from the eyes, not from position, so the two differ whenever
            // the ray starts elsewhere.
            Vector3 creaturePosition = componentMiner.ComponentCreature.ComponentCreatureModel.EyePosition;
            Vector3 end = position + direction * max;
            return subsystemBodies.Raycast(position, end, 0.35f, (ComponentBody body, float distance) => Vector3.Distance(position + distance * direction, creaturePosition) >= min && Vector3.Distance(position + distance * direction, creaturePosition) <= max && body.Entity != componentMiner.Entity && !body.IsChildOfBody(componentMiner.ComponentCreature.ComponentBody) && !componentMiner.ComponentCreature.ComponentBody.IsChildOfBody(body));
        }


        /// <summary>
        /// Raycasts terrain up to max along direction and accepts only collidable cells that are
        /// not behind a moving-blocks hit and whose point lies within min to max of the eye
        /// position.
        /// </summary>
        public static TerrainRaycastResult? PickTerrainForInteraction(ComponentMiner componentMiner, Vector3 position, Vector3 direction, float min = 0f, float max = 5f)
        {
            direction = Vector3.Normalize(direction);
            Vector3 creaturePosition = componentMiner.ComponentCreature.ComponentCreatureModel.EyePosition;
            Vector3 end = position + direction * max;
            SubsystemMovingBlocks subsystemMovingBlocks = componentMiner.Project.FindSubsystem<SubsystemMovingBlocks>(true);
            // Moving blocks are cast first so terrain beyond their nearest hit can be rejected in
            // the callback.
            MovingBlocksRaycastResult? movingBlocksResult = subsystemMovingBlocks.Raycast(position, end, true);
            SubsystemTerrain subsystemTerrain = componentMiner.Project.FindSubsystem<SubsystemTerrain>(true);
            return subsystemTerrain.Raycast(position, end, true, true, delegate (int value, float distance)
            {
                // Terrain farther than the moving-block hit is treated as hidden behind it.
                if (movingBlocksResult != null && distance > movingBlocksResult.Value.Distance)
                {
                    return false;
                }
                // Same eye-based distance band as PickBody.
                if (Vector3.Distance(position + distance * direction, creaturePosition) > max || Vector3.Distance(position + distance * direction, creaturePosition) < min)
                {
                    return false;
                }
                Block block = BlocksManager.Blocks[Terrain.ExtractContents(value)];
                // Non-collidable blocks do not stop the ray.
                return block.IsCollidable;
            });
        }
    }
}
