namespace Mod
{
    public class EntityDatabase
    {
        public static class EntityType
        {
            // The bit offset ComponentDrop passes to StarCreature.SetBlockData for an item variant.
            public const int item = 2;
        }
    }
}
