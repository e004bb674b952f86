/*
 * Loads the mod into a fresh world and checks what it registered: seventeen creature spawn types,
 * the crafting ids held in the variant table under three block indices, and the ball types of
 * block 111, of which at least one must be a vehicle and each must name a template that exists in
 * the game database.
 */
using System.Linq;
using Game;
using GameEntitySystem;
using Mod;
using Xunit;

namespace Tests
{
    public class LoadingTests
    {
        [Fact]
        public void ModLoadsVariantsAndSpawnBallTemplates()
        {
            Project world = TestHost.World();
            Assert.Equal(17, world.FindSubsystem<SubsystemCreatureSpawn>(true).m_creatureTypes.Count);
            // Assert.Subset takes the superset first, so every id in each space-separated list
            // must appear in the table at that index, and the table may hold more.
            foreach (var (index, ids) in new[] { (111, "YinQingZhiXin TransformGear RFGbladder AWBall AFBall XWShield"), (125, "ThorsHammer DwarfHammer"), (116, "YinQingZhiQiang LoongLance") })
                Assert.Subset(StarCreature.SBdictionary[index].Select(b => b.CraftingId).ToHashSet(), ids.Split(' ').ToHashSet());
            var balls = ((Mod.DiamondChunkBlock)BlocksManager.Blocks[111]).BallTypes.ToList();
            string spawned = "OptimusPrime BumbleBee Skywarp Arcee KnockOut Loong WhiteTiger Rosefinch XuanWu Kylin Hydralisk ThunderLizard Spider felhound RedDragon Doomguard Claw";
            // As above, every listed template name must be among the ball types, which may include
            // others such as the vehicle.
            Assert.Subset(balls.Select(b => b.TemplateName).ToHashSet(), spawned.Split(' ').ToHashSet());
            Assert.Contains(balls, b => b.IsVehicle);
            GameDatabase db = DatabaseManager.GameDatabase;
            foreach (var b in balls) Assert.NotNull(db.Database.FindDatabaseObject(b.TemplateName, db.EntityTemplateType, false));
        }
    }
}
