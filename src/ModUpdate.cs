using Game;
using GameEntitySystem;
using TemplatesDatabase;

namespace Mod
{
    public class ModUpdate : Subsystem, IUpdateable
    {
        public UpdateOrder UpdateOrder
        {
            get
            {
                return UpdateOrder.Default;
            }
        }

        public void Update(float dt)
        {

        }

        public override void Load(ValuesDictionary valuesDictionary)
        {
            // Every world registers the creature types on its own spawner, bound to its own terrain.
            StarCreature.AddEntity(Project.FindSubsystem<SubsystemCreatureSpawn>());
        }
    }
}
