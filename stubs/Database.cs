// Stand-in for the game host (not the game): written from the mod's callers only.
// The template database, the mods' files, and the value conversions they share.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Engine;
using Game;
using TemplatesDatabase;

namespace TemplatesDatabase
{
    public class DatabaseObjectType
    {
        public string Name;
        public DatabaseObjectType(string name) { Name = name; }
    }

    public class DatabaseObject
    {
        public string Name;
        public Guid Guid;
        public DatabaseObjectType Type;
        public string Value;
        internal string InheritanceParentRef;
        public DatabaseObject NestingParent;
        public DatabaseObject InheritanceParent;
        public List<DatabaseObject> Children = new List<DatabaseObject>();

        public DatabaseObject EffectiveInheritanceRoot
        {
            get
            {
                DatabaseObject o = this;
                while (o.InheritanceParent != null) o = o.InheritanceParent;
                return o;
            }
        }

        public T GetNestedValue<T>(string name)
        {
            for (DatabaseObject o = this; o != null; o = o.InheritanceParent)
            {
                DatabaseObject p = o.Children.FirstOrDefault(c => c.Type.Name == "Parameter" && c.Name == name);
                if (p != null) return HostConvert.FromString<T>(p.Value);
            }
            throw new InvalidOperationException($"Nested value \"{name}\" not found in \"{Name}\".");
        }

        public IEnumerable<DatabaseObject> GetExplicitNestingChildren(DatabaseObjectType type, bool directChildrenOnly)
        {
            foreach (DatabaseObject c in Children)
            {
                if (type == null || c.Type == type) yield return c;
                if (!directChildrenOnly)
                {
                    foreach (DatabaseObject d in c.GetExplicitNestingChildren(type, false)) yield return d;
                }
            }
        }
    }

    public class Database
    {
        public DatabaseObject Root;
        private Dictionary<string, DatabaseObjectType> Types = new Dictionary<string, DatabaseObjectType>();

        public Database()
        {
            Root = new DatabaseObject { Name = "Root", Type = FindType("Database") };
        }

        public DatabaseObjectType FindType(string name)
        {
            if (!Types.TryGetValue(name, out DatabaseObjectType t)) Types.Add(name, t = new DatabaseObjectType(name));
            return t;
        }

        public DatabaseObject FindDatabaseObject(string name, DatabaseObjectType type, bool throwIfNotFound)
        {
            DatabaseObject o = Root.GetExplicitNestingChildren(type, false).FirstOrDefault(c => c.Name == name);
            if (o == null && throwIfNotFound) throw new InvalidOperationException($"Database object \"{name}\" not found.");
            return o;
        }

        // Adds a file's objects; an object named like one of the same type at that level (or, for a
        // template, anywhere) is merged into it.
        public void Merge(XElement element, DatabaseObject target)
        {
            foreach (XElement x in element.Elements())
            {
                DatabaseObjectType type = FindType(x.Name.LocalName);
                string name = (string)x.Attribute("Name");
                DatabaseObject o = target.Children.FirstOrDefault(c => c.Type == type && c.Name == name && name != null);
                if (o == null && type.Name.EndsWith("Template")) o = FindDatabaseObject(name, type, false);
                if (o == null)
                {
                    string guid = (string)x.Attribute("Guid");
                    o = new DatabaseObject { Name = name, Type = type, NestingParent = target, Guid = guid != null ? new Guid(guid) : Guid.NewGuid() };
                    target.Children.Add(o);
                }
                o.Value = (string)x.Attribute("Value") ?? o.Value;
                o.InheritanceParentRef = (string)x.Attribute("InheritanceParent") ?? o.InheritanceParentRef;
                Merge(x, o);
            }
        }

        public void ResolveInheritance()
        {
            List<DatabaseObject> all = Root.GetExplicitNestingChildren(null, false).ToList();
            foreach (DatabaseObject o in all.Where(o => o.InheritanceParentRef != null))
            {
                o.InheritanceParent = Guid.TryParse(o.InheritanceParentRef, out Guid g)
                    ? all.FirstOrDefault(p => p.Guid == g)
                    : all.FirstOrDefault(p => p.Type == o.Type && p.Name == o.InheritanceParentRef);
                if (o.InheritanceParent == null) throw new InvalidOperationException($"Inheritance parent \"{o.InheritanceParentRef}\" of \"{o.Name}\" not found.");
            }
        }
    }

    public class ValuesDictionary
    {
        private Dictionary<string, object> m_values = new Dictionary<string, object>();

        public DatabaseObject DatabaseObject { get; set; }

        public IEnumerable<object> Values => m_values.Values;

        public T GetValue<T>(string name)
        {
            if (!m_values.TryGetValue(name, out object v)) throw new InvalidOperationException($"Required value \"{name}\" not found.");
            return v is string s && typeof(T) != typeof(string) && typeof(T) != typeof(object) ? HostConvert.FromString<T>(s) : (T)v;
        }

        public T GetValue<T>(string name, T defaultValue) => m_values.ContainsKey(name) ? GetValue<T>(name) : defaultValue;

        public void SetValue<T>(string name, T value) { m_values[name] = value; }

        // Fills this dictionary from a template object: parameters as strings, parameter sets nested.
        public void PopulateFromDatabaseObject(DatabaseObject o)
        {
            foreach (DatabaseObject c in o.Children)
            {
                if (c.Type.Name == "Parameter") m_values[c.Name] = c.Value;
                else if (c.Type.Name == "ParameterSet")
                {
                    if (!(m_values.TryGetValue(c.Name, out object v) && v is ValuesDictionary nested))
                    {
                        m_values[c.Name] = nested = new ValuesDictionary { DatabaseObject = c };
                    }
                    nested.PopulateFromDatabaseObject(c);
                }
            }
        }
    }
}

namespace XmlUtilities
{
    public static class XmlUtils
    {
        public static T GetAttributeValue<T>(XElement node, string attributeName, T defaultValue)
        {
            XAttribute a = node.Attribute(attributeName);
            return a != null ? HostConvert.FromString<T>(a.Value) : defaultValue;
        }
    }
}

namespace Game
{
    public static class HostConvert
    {
        public static T FromString<T>(string s) => (T)FromString(typeof(T), s);

        public static object FromString(Type t, string s)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(int)) return int.Parse(s, c);
            if (t == typeof(float)) return float.Parse(s, c);
            if (t == typeof(double)) return double.Parse(s, c);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t == typeof(Guid)) return new Guid(s);
            float[] f = s.Split(',').Select(p => float.Parse(p, c)).ToArray();
            if (t == typeof(Vector2)) return new Vector2(f[0], f[1]);
            if (t == typeof(Vector3)) return new Vector3(f[0], f[1], f[2]);
            if (t == typeof(Color)) return new Color((int)f[0], (int)f[1], (int)f[2], f.Length > 3 ? (int)f[3] : 255);
            throw new InvalidOperationException($"Cannot convert \"{s}\" to {t.Name}.");
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginLoaderAttribute : Attribute
    {
        public PluginLoaderAttribute(string name, string description, uint version) { }
    }

    public class ModEntry
    {
        public string Path;
        public XElement Load() => XElement.Load(Path);
    }

    public static class ModsManager
    {
        public static List<string> ModDirectories = new List<string>();
        public static List<Assembly> ModAssemblies = new List<Assembly>();

        // Forgets the loaded mods and loads these folders, in order.
        public static void Initialize(params string[] folders)
        {
            ModDirectories.Clear();
            ModAssemblies.Clear();
            foreach (string folder in folders) LoadMod(folder);
        }

        // A mod is a folder of data files; its assembly is the one holding a [PluginLoader] class.
        public static void LoadMod(string folder)
        {
            ModDirectories.Add(folder);
            foreach (string path in Directory.GetFiles(folder, "*.dll"))
            {
                Assembly a;
                try { a = Assembly.Load(AssemblyName.GetAssemblyName(path)); }
                catch (Exception) { continue; }
                if (!ModAssemblies.Contains(a) && a.GetTypes().Any(t => t.GetCustomAttribute<PluginLoaderAttribute>() != null)) ModAssemblies.Add(a);
            }
        }

        public static List<ModEntry> GetEntries(string extension)
        {
            return ModDirectories.SelectMany(d => Directory.GetFiles(d, "*" + extension).OrderBy(p => p, StringComparer.Ordinal)).Select(p => new ModEntry { Path = p }).ToList();
        }

        // Puts the children of every file whose root is named `type` under `node`, in file order.
        public static XElement CombineXml(XElement node, IEnumerable<ModEntry> files, string attr1, string attr2, string type)
        {
            foreach (ModEntry entry in files)
            {
                XElement root = entry.Load();
                if (root.Name.LocalName == type) node.Add(root.Elements());
            }
            return node;
        }

        public static Type FindType(string name)
        {
            return ModAssemblies.Prepend(typeof(ModsManager).Assembly).Select(a => a.GetTypes().FirstOrDefault(t => t.Name == name)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException($"Class \"{name}\" not found.");
        }
    }

    public class GameDatabase
    {
        public Database Database = new Database();
        public DatabaseObjectType ParameterSetType => Database.FindType("ParameterSet");
        public DatabaseObjectType EntityTemplateType => Database.FindType("EntityTemplate");
        public DatabaseObjectType ProjectTemplateType => Database.FindType("ProjectTemplate");
    }

    public static class DatabaseManager
    {
        public static GameDatabase GameDatabase { get; private set; }

        // The host's own database first, then each mod's .xdb merged into it by name.
        public static void Initialize()
        {
            GameDatabase = new GameDatabase();
            using (Stream s = typeof(DatabaseManager).Assembly.GetManifestResourceStream("Host.xdb"))
            {
                GameDatabase.Database.Merge(XElement.Load(s), GameDatabase.Database.Root);
            }
            foreach (ModEntry entry in ModsManager.GetEntries(".xdb")) GameDatabase.Database.Merge(entry.Load(), GameDatabase.Database.Root);
            GameDatabase.Database.ResolveInheritance();
        }
    }
}
