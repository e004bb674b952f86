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
            // Registration is skipped once StarCreature.IsLoad is set, so creatures are not added
            // again on later world loads.
            if (!StarCreature.IsLoad)
            {
                StarCreature.AddEntity(Project.FindSubsystem<SubsystemCreatureSpawn>());
            }
        }
    }
}
