using System;
using System.IO;
using Game;
using GameEntitySystem;
using Mod;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Does the host's part for the tests: loads the mod from the build output (plus any extra mod
    // folders), initialises the blocks and makes worlds. The mod's variant table is static, so a new
    // load starts it afresh, as a new start of the game would.
    public static class TestHost
    {
        public static string ModFolder => AppContext.BaseDirectory;

        // The extra folders are temporary mods: once the host has read them they are removed.
        public static void Load(params string[] extraModFolders)
        {
            StarCreature.SBdictionary.Clear();
            string[] folders = new string[extraModFolders.Length + 1];
            folders[0] = ModFolder;
            extraModFolders.CopyTo(folders, 1);
            try
            {
                ModsManager.Initialize(folders);
                DatabaseManager.Initialize();
                BlocksManager.Initialize();
            }
            finally
            {
                foreach (string folder in extraModFolders) Directory.Delete(folder, true);
            }
        }

        public static Project World(float shoreLineX = 0f)
        {
            Load();
            return GameManager.LoadProject(shoreLineX);
        }

        // A temporary mod folder holding one file.
        public static string TempMod(string fileName, string content)
        {
            string dir = Path.Combine(Path.GetTempPath(), "starcreature-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, fileName), content);
            return dir;
        }

        public static Entity Spawn(Project project, string template, Engine.Vector3 position)
        {
            Entity e = project.CreateEntity(template);
            e.FindComponent<ComponentBody>(true).Position = position;
            project.AddEntity(e);
            return e;
        }

        public static void Run(Project project, float seconds, float dt = 0.05f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += dt) project.Update(dt);
        }
    }
}
