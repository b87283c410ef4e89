using System;
using System.IO;
using System.Linq;
using _base.Base.engine.Localization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Jobs 1-4, 8, 9, 11, 12, 14, 15: the main menu, new maps, settings and session control, typed as a player
    /// gives them. HOME points at a temp folder, so settings.ini and CompletedTutorials.dat start fresh.</summary>
    [Collection("Engine")]
    public class MenuJobTests : TempHome
    {
        /// <summary>Jobs 1, 11, 12: the menu loads its queue, builds the diorama from its DioramaInfo, shows the newest patch
        /// note and knows the tips; F7 builds the diorama again.</summary>
        [Fact]
        public void BootBuildsTheMenuWithDioramaPatchNotesAndTips()
        {
            Host.Engine.Boot();
            Assert.Null(Object.FindObjectOfType<LoadingScreenController>());
            Assert.Equal("0.1", Object.FindObjectOfType<VersionInfoDisplay>().VersionNumberDisplay.text);
            Assert.Equal(new[] { "Tip: Pause the game to plan your next steps.", "Tip: A faster game speed makes the day pass sooner." }, Resolve<TipOfTheDayGenerator>().AllTips);
            var tile = TileManager.tiles[0, 0];
            Assert.Equal("floor_grass", tile.type.name.ToLower()); // the diorama's one tile
            Run("key f7", "frames 5");
            Assert.NotSame(tile, TileManager.tiles[0, 0]); // built again
            Assert.Equal(tile.type, TileManager.tiles[0, 0].type);
        }

        /// <summary>Job 2: a preset, the map-size group button, a random seed, then Start: the map has the chosen size, seed,
        /// terrain and the settlers' spawn, where nothing else may spawn.</summary>
        [Fact]
        public void SkirmishMapIsBuiltFromTheChosenModifiersAndSeed()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "frames 1");
            var groups = Object.FindObjectOfType<SkirmishSettingsScreenModifiers>().PanelModifiers.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text);
            Assert.Contains(groups, t => t.StartsWith("<b>Flat land</b>")); // the terrain-shape group shows its default, not "?"
            Run("click PanelPresets/Islet", "click PanelModifiers/Tiny map", "click PanelSeed/Randomize");
            var settings = Resolve<SkirmishSettings>();
            int seed = settings.MapSeed;
            Assert.NotEqual(7, seed); // Islet's own seed, replaced
            Assert.Equal(new[] { "TerrainGrassland", "SpawnSettlers", "MapSizeSmall" }, settings.modifiers.Select(m => m.name));
            Run("click PanelControls/Start", "frames 150");
            Assert.Equal(SceneNames.MainScene, ActiveScene);
            var map = Resolve<MapInfo>();
            Assert.Equal((32, seed), (map.CINN<MapSizeInfo>().Size, map.MapSeed));
            Assert.Equal(32 * 32, TileManager.tiles.Cast<Tile>().Count(t => t.type.name == "Floor_Grass"));
            Assert.Contains(Object.FindObjectsOfType<ActorCC>(), a => a.faction == Faction.Player);
            var settler = TileManager.Get(Object.FindObjectsOfType<ActorCC>().First(a => a.faction == Faction.Player).gameObject);
            Assert.False(Resolve<MapSpawner>().isPositionValid(settler.x, settler.y, 1, new SpawnerInfo { CanSpawnOnOtherItems = true })); // nothing spawns on a settler
        }

        /// <summary>Job 2: a seed typed into the seed field becomes the seed of the map started (the text's hash, the same in every run).</summary>
        [Fact]
        public void TypedSeedIsTheMapsSeed()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "frames 1", "type Seed 42");
            Assert.Equal('4' * 31 + '2', Resolve<SkirmishSettings>().MapSeed);
            Run("click PanelControls/Start", "frames 150");
            Assert.Equal('4' * 31 + '2', Resolve<MapInfo>().MapSeed);
        }

        /// <summary>Job 12: in a map, the Stockpile tool dragged over 8x8 tiles with Ctrl held saves them as a diorama
        /// (diorama1.xml in the user's data, one serialized tile each) instead of making a stockpile.</summary>
        [Fact]
        public void CtrlDragWithTheStockpileToolCapturesADiorama()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200", "key space", "frames 150", "key Stockpile");
            var bonfire = TileManager.Get(Object.FindObjectsOfType<ClaimCC>().Single(c => c.GetObjectType().name == "bonfire").gameObject);
            int x = Math.Clamp(bonfire.x - 3, 0, 24), z = Math.Clamp(bonfire.y - 3, 0, 24); // 8x8 tiles around it, in view of the zoomed-out camera
            Run($"drag {x} {z} {x + 7} {z + 7} LeftControl");
            var content = File.ReadAllText(UserFile("diorama1.xml"));
            Assert.Equal(64, content.Split("<Content>")[1].Split("</Content>")[0].Split(';').Length);
            Assert.Empty(Object.FindObjectsOfType<StockpileZoneCC>());
        }

        /// <summary>The Randomize button makes a random scenario of normal size with settlers and one terrain.</summary>
        [Fact]
        public void RandomizeMakesANormalSizedScenarioWithSettlersAndATerrain()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "frames 1", "click PanelControls/Randomize");
            var names = Resolve<SkirmishSettings>().modifiers.Select(m => m.name).ToList();
            Assert.Contains("MapSizeNormal", names);
            Assert.Contains("SpawnSettlers", names);
            Assert.Contains("TerrainGrassland", names);
            Assert.DoesNotContain("MapSizeSmall", names);
        }

        /// <summary>Job 3: the tutorial from the tutorial screen; its objective (scroll all four ways) is not met until the
        /// player scrolls, then the map is won and the tutorial is recorded complete.</summary>
        [Fact]
        public void TutorialIsMarkedCompleteWhenItsObjectiveIsMet()
        {
            Host.Engine.Boot();
            Run("invoke TutorialSelectionScreen.ActivatePanel", "click Moving the camera", "frames 100", "key space", "frames 180");
            Assert.Equal(GlobalInfo.GameType.Tutorial, Resolve<GlobalInfo>().gameType);
            Assert.False(System.IO.File.Exists(UserFile("CompletedTutorials.dat")));
            Run("key ScrollUp", "key ScrollDown", "key ScrollLeft", "key ScrollRight", "frames 180");
            Assert.Equal(new[] { "Tutorial1" }, System.IO.File.ReadAllLines(UserFile("CompletedTutorials.dat")));
        }

        /// <summary>Job 4: "one big map" starts the AllTheBiomes scenario.</summary>
        [Fact]
        public void OneBigMapStartsAllTheBiomes()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.PlayOneBigMap", "frames 100");
            Assert.Equal(48, Resolve<MapInfo>().CINN<MapSizeInfo>().Size);
            Assert.Equal(48 * 48, TileManager.tiles.Length);
        }

        /// <summary>Job 8: a setting's arrow changes it, it is saved to settings.ini and applied (UI scale on the canvas);
        /// the language arrows switch the language, which falls back to English where it lacks a key.</summary>
        [Fact]
        public void SettingIsSavedAndAppliedAndLanguageSwitches()
        {
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllText(UserFile("settings.ini"), "UIScale=large\n"); // a line that does not parse is skipped, and the menu starts
            Host.Engine.Boot();
            Run("invoke SettingsScreenController.ActivatePanel", "frames 1", "click Interface size/ImageRight");
            Assert.Contains("UIScale=11", System.IO.File.ReadAllLines(UserFile("settings.ini")));
            Assert.Equal(1920f * 10 / 11, Object.FindObjectOfType<UnityEngine.UI.CanvasScaler>().referenceResolution.x, 2);
            bool englishFirst = Resolve<LocalizationRepo>().AvailableLanguages.IndexOf("English") == 0;
            var warnings = new System.Collections.Generic.List<string>();
            void Warned(LogType type, string text) { if (type == LogType.Warning) warnings.Add(text); }
            Debug.OnLog += Warned;
            try { Run("click Language/" + (englishFirst ? "ImageRight" : "ImageLeft")); } finally { Debug.OnLog -= Warned; }
            Assert.Contains("Language=Deutsch", System.IO.File.ReadAllLines(UserFile("settings.ini")));
            Assert.Equal("Starten", Resolve<Localization>().Get("UI.Start"));
            Assert.DoesNotContain("No fallback dictionary specified.", warnings); // German names English as its fallback for the keys it lacks
        }

        /// <summary>Jobs 9, 11: the credits show the backers in order in place of BACKERS; patch notes page; quit ends.</summary>
        [Fact]
        public void CreditsPatchNotesAndQuit()
        {
            Host.Engine.Boot();
            var notes = Object.FindObjectOfType<VersionInfoDisplay>();
            Assert.Equal("0.1\nminimal", notes.patchnoteDisplay.text); // the newest
            Run("click VersionInfo/LeftButton");
            Assert.Equal(("0.0\nfirst", "1 / 2"), (notes.patchnoteDisplay.text, notes.GetComponent<PageSelectionController>().Text.text));
            Run("invoke CreditsScreenController.ActivatePanel", "click WebLink");
            Assert.Equal("Made by the team.\n\nBackers: <nobr>Ada</nobr>, <nobr>Bo</nobr>\n", Object.FindObjectOfType<CreditsScreenController>().textMesh.text);
            Assert.False(Host.Engine.Run("invoke MainMenuController.Quit"));
        }

        /// <summary>Job 14: in a map, restart (confirmed) builds the same map again; main menu (confirmed) returns to a
        /// loaded menu; quit (confirmed) ends the program.</summary>
        [Fact]
        public void RestartReturnToMenuAndQuitFromAGame()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "frames 1", "click PanelPresets/Islet", "click PanelControls/Start", "frames 100", "key space");
            var first = Object.FindObjectOfType<Zenject.SceneContext>();
            Run("invoke GameController.RestartMap", "invoke ConfirmationController.Yes", "frames 100");
            Assert.Equal(SceneNames.MainScene, ActiveScene);
            Assert.True(first == null); // a new scene
            Assert.Equal((24, 7, 4, 4), (Resolve<MapInfo>().CINN<MapSizeInfo>().Size, Resolve<MapInfo>().MapSeed, Objects("SettlerMale").Length, Objects("SettlerFemale").Length)); // the Islet's tiny map holds the default 4 + 4 settlers
            Assert.All(new[] { "Tree", "Rock" }, type => Assert.NotEmpty(Objects(type))); // and its forced trees and rocks
            Run("key space", "invoke GameController.GoToMainMenu", "invoke ConfirmationController.Yes", "frames 300");
            Assert.Equal(SceneNames.MainMenu, ActiveScene);
            Assert.Null(Object.FindObjectOfType<LoadingScreenController>());
            Run("invoke MainMenuController.StartMap", "frames 1", "click PanelPresets/Islet", "click PanelControls/Start", "frames 100", "key space", "invoke GameController.QuitGame");
            Assert.False(Host.Engine.Run("invoke ConfirmationController.Yes"));
        }

        /// <summary>Job 15: speed keys and buttons set Time.timeScale; Pause toggles back to the speed before. Job 11: tips.</summary>
        [Fact]
        public void SpeedKeysAndButtonsSetTheTimeScale()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "frames 1", "click PanelPresets/Islet", "click PanelControls/Start", "frames 100", "key space", "frames 5");
            float Speed(string command) { Run(command); return Time.timeScale; }
            Assert.Equal(new[] { 2f, 0f, 2f, 4f, 1f, 0f, 4f, 0f, 1f },
                new[] { "key Speed2", "key Pause", "key Pause", "key Speed4", "key Speed1", "key Speed0", "click Speed4", "click Speed0", "click Speed1" }.Select(Speed));
            Run("invoke TipOfTheDayDisplay.Open", "frames 1"); // job 11: the game menu's tips page
            Assert.Equal("Tip: Pause the game to plan your next steps.", Object.FindObjectOfType<TipOfTheDayDisplay>().text.text);
            Run("click TipOfTheDay/RightButton");
            Assert.Equal("Tip: A faster game speed makes the day pass sooner.", Object.FindObjectOfType<TipOfTheDayDisplay>().text.text);
        }
    }
}
