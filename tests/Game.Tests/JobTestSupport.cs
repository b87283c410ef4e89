using System;
using System.IO;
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
