// Stand-in for the game host (not the game): written from the mod's callers only.
// Projects, entities made from templates, their components and subsystems, and the update step.
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using GameEntitySystem;
using TemplatesDatabase;

namespace GameEntitySystem
{
    public class IdToEntityMap { }

    public class EntityToIdMap { }

    public class Component
    {
        public Entity Entity { get; internal set; }
        public Project Project => Entity.Project;
        public ValuesDictionary ValuesDictionary { get; internal set; }
        public bool IsAddedToProject => Entity.IsAddedToProject;
        public virtual void Load(ValuesDictionary valuesDictionary, IdToEntityMap idToEntityMap) { }
        public virtual void Save(ValuesDictionary valuesDictionary, EntityToIdMap entityToIdMap) { }
        public virtual void OnEntityAdded() { }
        public virtual void OnEntityRemoved() { }
    }

    public class Subsystem
    {
        public Project Project { get; internal set; }
        public ValuesDictionary ValuesDictionary { get; internal set; }
        public virtual void Load(ValuesDictionary valuesDictionary) { }
        public virtual void OnEntityAdded(Entity entity) { }
        public virtual void OnEntityRemoved(Entity entity) { }
    }

    public class Entity
    {
        internal List<Component> m_components = new List<Component>();
        public Project Project { get; internal set; }
        public ValuesDictionary ValuesDictionary { get; internal set; }
        public IEnumerable<Component> Components => m_components;
        public bool IsAddedToProject { get; internal set; }

        public T FindComponent<T>(bool throwOnError = false) where T : class
        {
            T c = m_components.OfType<T>().FirstOrDefault();
            if (c == null && throwOnError) throw new InvalidOperationException($"Component {typeof(T).Name} not found in {ValuesDictionary.DatabaseObject.Name}.");
            return c;
        }
    }

    public class Project
    {
        private List<Subsystem> m_subsystems = new List<Subsystem>();
        private List<Entity> m_entities = new List<Entity>();

        public IEnumerable<Subsystem> Subsystems => m_subsystems;
        public IEnumerable<Entity> Entities => m_entities;

        // Creates the project's subsystems from a project template, in template order, then loads them.
        public Project(string templateName, Action<string, ValuesDictionary> settings = null)
        {
            Database db = DatabaseManager.GameDatabase.Database;
            DatabaseObject template = db.FindDatabaseObject(templateName, DatabaseManager.GameDatabase.ProjectTemplateType, true);
            foreach (DatabaseObject s in template.Children.Where(c => c.Type.Name == "Subsystem"))
            {
                ValuesDictionary vd = new ValuesDictionary { DatabaseObject = s };
                vd.PopulateFromDatabaseObject(s);
                settings?.Invoke(s.Name, vd);
                Subsystem subsystem = (Subsystem)Activator.CreateInstance(ModsManager.FindType(s.Name));
                subsystem.Project = this;
                subsystem.ValuesDictionary = vd;
                m_subsystems.Add(subsystem);
            }
            foreach (Subsystem subsystem in m_subsystems) subsystem.Load(subsystem.ValuesDictionary);
        }

        public T FindSubsystem<T>(bool throwOnError = false) where T : class
        {
            T s = m_subsystems.OfType<T>().FirstOrDefault();
            if (s == null && throwOnError) throw new InvalidOperationException($"Subsystem {typeof(T).Name} not found.");
            return s;
        }

        // Makes an entity from a template (its inheritance parents' components first), creates every
        // component, then loads each with its template values. The entity is not added yet.
        public Entity CreateEntity(string templateName)
        {
            GameDatabase gdb = DatabaseManager.GameDatabase;
            DatabaseObject template = gdb.Database.FindDatabaseObject(templateName, gdb.EntityTemplateType, true);
            List<DatabaseObject> chain = new List<DatabaseObject>();
            for (DatabaseObject o = template; o != null; o = o.InheritanceParent) chain.Insert(0, o);
            ValuesDictionary entityValues = new ValuesDictionary { DatabaseObject = template };
            List<string> names = new List<string>();
            foreach (DatabaseObject o in chain)
            {
                foreach (DatabaseObject c in o.Children.Where(c => c.Type.Name == "Component"))
                {
                    if (!names.Contains(c.Name))
                    {
                        names.Add(c.Name);
                        entityValues.SetValue(c.Name, new ValuesDictionary { DatabaseObject = c });
                    }
                    entityValues.GetValue<ValuesDictionary>(c.Name).PopulateFromDatabaseObject(c);
                }
            }
            Entity entity = new Entity { Project = this, ValuesDictionary = entityValues };
            foreach (string name in names)
            {
                Component component = (Component)Activator.CreateInstance(ModsManager.FindType(name));
                component.Entity = entity;
                component.ValuesDictionary = entityValues.GetValue<ValuesDictionary>(name);
                entity.m_components.Add(component);
            }
            // Each component gets a fresh, empty IdToEntityMap, so a Load that would resolve
            // references to other saved entities finds nothing here, unlike a real project load.
            foreach (Component component in entity.m_components) component.Load(component.ValuesDictionary, new IdToEntityMap());
            return entity;
        }

        public void AddEntity(Entity entity)
        {
            m_entities.Add(entity);
            entity.IsAddedToProject = true;
            foreach (Subsystem s in m_subsystems) s.OnEntityAdded(entity);
            foreach (Component c in entity.m_components) c.OnEntityAdded();
        }

        public void RemoveEntity(Entity entity)
        {
            foreach (Component c in entity.m_components) c.OnEntityRemoved();
            foreach (Subsystem s in m_subsystems) s.OnEntityRemoved(entity);
            entity.IsAddedToProject = false;
            m_entities.Remove(entity);
        }

        // One host frame: advances the clocks, then updates every updateable in UpdateOrder.
        public void Update(float dt)
        {
            FindSubsystem<SubsystemTime>()?.Advance(dt);
            SubsystemGameInfo gameInfo = FindSubsystem<SubsystemGameInfo>();
            if (gameInfo != null) gameInfo.TotalElapsedGameTime += dt;
            List<IUpdateable> updateables = m_subsystems.OfType<IUpdateable>()
                .Concat(m_entities.SelectMany(e => e.m_components).OfType<IUpdateable>())
                .OrderBy(u => (int)u.UpdateOrder).ToList();
            foreach (IUpdateable u in updateables) u.Update(dt);
        }

        public void Draw(Camera camera)
        {
            IEnumerable<IDrawable> drawables = m_subsystems.OfType<IDrawable>().Concat(m_entities.SelectMany(e => e.m_components).OfType<IDrawable>());
            foreach (var d in drawables.SelectMany(d => d.DrawOrders.Select(o => (d, o))).OrderBy(p => p.o).ToList()) d.d.Draw(camera, d.o);
        }
    }
}

namespace Game
{
    public enum UpdateOrder
    {
        Default = 0,
        Body = 8,
        CreatureModels = 10
    }

    public interface IUpdateable
    {
        UpdateOrder UpdateOrder { get; }
        void Update(float dt);
    }

    public interface IDrawable
    {
        int[] DrawOrders { get; }
        void Draw(Camera camera, int drawOrder);
    }

    public class SubsystemTime : Subsystem
    {
        public double GameTime { get; private set; }
        public float GameTimeDelta { get; private set; }

        internal void Advance(float dt)
        {
            GameTime += dt;
            GameTimeDelta = dt;
        }

        // True in the frame in which game time passes a multiple of the period (shifted by offset).
        public bool PeriodicGameTimeEvent(double period, double offset)
        {
            return Math.Floor((GameTime - offset) / period) > Math.Floor((GameTime - GameTimeDelta - offset) / period);
        }
    }

    public class SubsystemGameInfo : Subsystem
    {
        public double TotalElapsedGameTime { get; set; }
    }

    public static class GameManager
    {
        // Loads a world from the database's project template; the shore line is the world's setting
        // that the terrain generator measures shore distance from.
        public static Project LoadProject(float shoreLineX = 0f)
        {
            return new Project("GameProject", (name, vd) =>
            {
                if (name == "SubsystemTerrain") vd.SetValue("ShoreLineX", shoreLineX);
            });
        }
    }
}
