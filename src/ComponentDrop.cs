/*
 * Drops item pickables from an entity once when it dies, using two loot tables from its template.
 * Load resolves the subsystems and body and parses the "Loot" and "LootOnFire" entries through
 * ParseLootList and ParseLoot. Update checks for death each frame and, the first time it finds it,
 * rolls each loot entry and spawns pickables at the body's centre. The m_lootDropped flag is the
 * only state saved, so a reloaded corpse does not drop loot again.
 */
using Engine;
using GameEntitySystem;
using System;
using System.Collections.Generic;
using TemplatesDatabase;
using Game;

namespace Mod
{
    public class ComponentDrop : Component, IUpdateable
    {
        public UpdateOrder UpdateOrder
        {
            get
            {
                return UpdateOrder.Default;
            }
        }

        /// <summary>
        /// Each value in the dictionary must be a string in ParseLoot's format, and any bad entry
        /// throws. The result is sorted ascending by block value.
        /// </summary>
        public static List<Loot> ParseLootList(ValuesDictionary lootVd)
        {
            List<Loot> lootList = new List<Loot>();
            foreach (object value in lootVd.Values)
            {
                string lootString = (string)value;
                lootList.Add(ParseLoot(lootString));
            }
            lootList.Sort((Loot l1, Loot l2) => (l1.Value - l2.Value));
            return lootList;
        }

        public void Update(float dt)
        {
            // Death by creature health counts only after the corpse time has passed: with
            // DeathTime 10 and CorpseDuration 5, loot waits until elapsed game time reaches 15.
            // Entities without ComponentCreature skip this test.
            bool readyToDropLoot = (!m_lootDropped && (m_componentCreature != null) && m_componentCreature.ComponentHealth.DeathTime != null)
                ? m_subsystemGameInfo.TotalElapsedGameTime >= m_componentCreature.ComponentHealth.DeathTime.Value + m_componentCreature.ComponentHealth.CorpseDuration
                : false;
            ComponentDamage componentDamage = Entity.FindComponent<ComponentDamage>();
            // A second trigger for entities with ComponentDamage: hitpoints at or below zero drop
            // loot at once, with no corpse delay.
            bool componentHealthExsit = (!m_lootDropped && (componentDamage != null) && componentDamage.Hitpoints <= 0);
            if (readyToDropLoot || componentHealthExsit)
            {
                ComponentOnFire componentOnFire = Entity.FindComponent<ComponentOnFire>();
                bool isComponentOnFireExsit = (componentOnFire != null && componentOnFire.IsOnFire);
                // Set before spawning so that later frames take neither branch; Save persists this
                // flag.
                m_lootDropped = true;

                // A burning entity uses the fire table instead of the normal one, never both.
                List<Loot> lootList = isComponentOnFireExsit ? m_lootOnFireList : m_lootList;
                foreach (Loot loot in lootList)
                {
                    // Each entry is rolled on its own, so several entries can drop together. An
                    // entry with Probability 0.25 drops about a quarter of the time.
                    bool isDrop = m_random.Float(0f, 1f) < loot.Probability;
                    if (isDrop)
                    {
                        int count = m_random.Int(loot.MinCount, loot.MaxCount);
                        for (int i = 0; i < count; i++)
                        {
                            // Each item of the rolled count becomes its own pickable at the centre
                            // of the bounding box.
                            Vector3 position = (m_componentBody.BoundingBox.Min + m_componentBody.BoundingBox.Max) / 2f;
                            m_subsystemPickables.AddPickable(loot.Value, 1, position, null, null);
                        }
                    }
                }
            }
        }

        public override void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap)
        {
            // The true arguments make these lookups required. ComponentCreature is looked up
            // without it and may be null, which Update allows.
            m_subsystemGameInfo = Project.FindSubsystem<SubsystemGameInfo>(true);
            m_subsystemPickables = Project.FindSubsystem<SubsystemPickables>(true);
            m_componentCreature = Entity.FindComponent<ComponentCreature>();
            m_componentBody = Entity.FindComponent<ComponentBody>(true);
            m_lootDropped = valuesDictionary.GetValue<bool>("LootDropped");
            // Both tables are parsed at load, so a malformed entry fails loading rather than the
            // drop.
            m_lootList = ParseLootList(valuesDictionary.GetValue<ValuesDictionary>("Loot"));
            m_lootOnFireList = ParseLootList(valuesDictionary.GetValue<ValuesDictionary>("LootOnFire"));
        }

        public override void Save(ValuesDictionary valuesDictionary, EntityToIdMap entityToIdMap)
        {
            valuesDictionary.SetValue("LootDropped", m_lootDropped);
        }

        /// <summary>
        /// Expects "name;min;max" with an optional fourth probability field, and parses the numbers
        /// with invariant culture. For example, "name;1;2" gives counts 1 and 2 and probability 1.
        /// The name is tried first as a block type name, then as a crafting ID through
        /// StarCreature, then as "type:data" with integer data, and finally as "PokeBall:" followed
        /// by a creature template name.
        /// </summary>
        static Loot ParseLoot(string lootString)
        {
            string[] array = lootString.Split(new char[]
            {
                ';'
            });
            if (array.Length >= 3)
            {
                int num = 0;
                Block block = BlocksManager.FindBlockByTypeName(array[0], false);

                if (null == block)
                {
                    BlockData blockData = StarCreature.GetBlockDataByCraftingID(array[0], out int blockID);
                    if (blockData != null)
                    {
                        num = Terrain.MakeBlockValue(blockID, 0, StarCreature.SetBlockData(StarCreature.SetBlockType(0, 1, 2), blockData.Index, EntityDatabase.EntityType.item));
                    }
                    else
                    {
                        DiamondChunkBlock diamondChunkBlock = (DiamondChunkBlock)BlocksManager.Blocks[111];
                        string[] str = array[0].Split(new char[] { ':' });
                        if (str.Length >= 2)
                        {
                            if ((block = BlocksManager.FindBlockByTypeName(str[0], false)) != null && int.TryParse(str[1], out int data))
                            {
                                num = Terrain.MakeBlockValue(block.BlockIndex, 0, data);
                            }
                            else if (str[0] == "PokeBall")
                            {
                                num = Terrain.MakeBlockValue(111, 0, DiamondChunkBlock.SetBallType(StarCreature.SetBlockType(0, 2, 2),
                                    diamondChunkBlock.GetBallTypeByCreatureTemplateName(str[1]).Index));
                            }
                        }
                    }
                }
                else
                {
                    // A plain type name gives the bare block index with data 0.
                    num = block.BlockIndex;
                }

                // A value of 0 counts as unresolved, as does a line with fewer than three fields,
                // and both throw below.
                if (num != 0)
                {
                    return new Loot()
                    {
                        Value = num,
                        MinCount = int.Parse(array[1], global::System.Globalization.CultureInfo.InvariantCulture),
                        MaxCount = int.Parse(array[2], global::System.Globalization.CultureInfo.InvariantCulture),
                        Probability = (array.Length >= 4) ? float.Parse(array[3], global::System.Globalization.CultureInfo.InvariantCulture):1f
                    };
                }
            }
            throw new InvalidOperationException("Invalid drop string.");
        }

        SubsystemGameInfo m_subsystemGameInfo;
        SubsystemPickables m_subsystemPickables;
        ComponentCreature m_componentCreature;
        ComponentBody m_componentBody;
        List<Loot> m_lootList;
        List<Loot> m_lootOnFireList;
        bool m_lootDropped;
        readonly Game.Random m_random = new Game.Random();

        public struct Loot
        {
            public int Value;

            public int MinCount;

            public int MaxCount;

            public float Probability;
        }
    }
}
