// Stand-in for Unity's UnityEngine.Application, SystemLanguage and RuntimePlatform (the engine is not rebuilt here).
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = Hugarian
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath =>
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName)).FullName;
        /// <summary>
        /// Unity reads the company and product names from the player settings. Here both are always
        /// "Game", so persistentDataPath always ends in .config/unity3d/Game/Game.
        /// </summary>
        public static string companyName => "Game";
        public static string productName => "Game";
        public static string version { get; set; } = "1.0";
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static void Quit() => EngineLoop.QuitRequested = true;
        /// <summary>
        /// The exit code is ignored, unlike Unity, which passes it to the process. Here Quit only
        /// raises EngineLoop.QuitRequested.
        /// </summary>
        public static void Quit(int exitCode) => Quit();
        /// <summary>
        /// The URL is only logged; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
    }
}
