using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>The player's typed input and the running scene, shared by the job tests.</summary>
    static class Play
    {
        public static void Run(params string[] commands) { foreach (var c in commands) Assert.True(Host.Engine.Run(c), c); }
        public static T Resolve<T>() => Object.FindObjectOfType<Zenject.SceneContext>().Container.Resolve<T>();
        public static string ActiveScene => SceneManager.GetActiveScene().name;
        public static string UserFile(string name) => Path.Combine(Application.persistentDataPath, name);

        /// <summary>Boots like the host and starts a skirmish map from the main menu past its loading screen, then types <paramref name="then"/>.</summary>
        public static void StartSkirmish(params string[] then)
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200", "key space");
            Run(then);
        }

        /// <summary>Runs frames in steps of <paramref name="step"/> until the condition holds or the frames run out; tells whether it holds.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames, int step = 100)
        {
            for (int n = 0; n < maxFrames && !done(); n += step) Run("frames " + step);
            return done();
        }

        /// <summary>Places <paramref name="type"/> from the build panel on tile (x, z), or dragged along to (x, z2), turned by
        /// <paramref name="rotation"/> degrees (RotateRight, 90 a press).</summary>
        public static void Build(string type, int x, int z, int z2 = -1, int rotation = 0)
        {
            if (!Object.FindObjectsOfType<BuildPanel>(true).First().gameObject.activeSelf) Run("invoke BuildPanel.ActivatePanel", "frames 1"); // the button toggles the panel
            Run($"invoke BuildPanel.OnClickBuildingType {type}");
            for (int r = 0; r < rotation; r += 90) Run("key RotateRight");
            if (z2 >= 0) Run($"drag {x} {z} {x} {z2}", "frames 2");
            // A settler walking over the tile refuses the click; the player clicks again.
            for (int i = 0; i < 5 && !TileManager.Get(x, z).stuffOnTile.Any(o => o.GetObjectType().name == type); i++) Run($"point {x} {z}", "frames 10", "key Mouse0", "frames 1");
            Run("key Cancel", "frames 1");
            Assert.Contains(TileManager.Get(x, z).stuffOnTile, o => o.GetObjectType().name == type);
        }

        /// <summary>Clicks tile (x, z) until <paramref name="target"/> is selected (a settler walking over it takes the click).</summary>
        public static void Select(Component target, int x, int z)
        {
            for (int i = 0; i < 5 && Resolve<SelectionController>().SelectedObject != target.gameObject; i++) Run($"point {x} {z}", "frames 10", "key Mouse0", "frames 3");
            Assert.Equal(target.gameObject, Resolve<SelectionController>().SelectedObject);
        }

        /// <summary>The registered objects of the named type.</summary>
        public static GameObject[] Objects(string type) => MetaRepository.Dict.Where(kv => kv.Key != null && kv.Value.type.name == type).Select(kv => kv.Key).ToArray();
    }

    /// <summary>HOME points at a temp folder for the test, so the user's data (settings, saves, mods) starts fresh.</summary>
    public abstract class TempHome : IDisposable
    {
        protected readonly string home = Directory.CreateTempSubdirectory("jobtest").FullName;
        readonly string oldHome = Environment.GetEnvironmentVariable("HOME");
        protected TempHome() => Environment.SetEnvironmentVariable("HOME", home);
        public void Dispose() { Environment.SetEnvironmentVariable("HOME", oldHome); Directory.Delete(home, true); }
    }
}
