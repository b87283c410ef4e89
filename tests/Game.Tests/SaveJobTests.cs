using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Jobs 7, 6, 5: saving, loading and the campaign world map, typed as a player gives them. HOME points at a temp
    /// folder, so the saves go there.</summary>
    [Collection("Engine")]
    public class SaveJobTests : TempHome
    {
        static readonly string[] Skirmish = { "invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200", "key space", "frames 100" };

        /// <summary>The map's tiles, the saved objects (settlers among them) where they stand, and the money.</summary>
        static string State() => string.Join(",", TileManager.tiles.Cast<Tile>().Select(t => t.type.name)) + "|" + Resolve<GlobalInfo>().Money + "|" +
            string.Join(",", Resolve<TagRepo>().ALLTHEOBJECTS.Where(go => go != null && go.Meta().type.baseInfo.Serializable)
                .Select(go => $"{go.Meta().type.name}@{go.transform.position.x:0.00};{go.transform.position.z:0.00}").OrderBy(s => s));

        /// <summary>Jobs 7 and 6: after an Outpost is built, a paused game is quick-saved (.save and .save.desc), played on, then quick-loaded: the same map,
        /// objects, settlers and money are back.</summary>
        [Fact]
        public void QuickSaveThenQuickLoadRestoresMapObjectsSettlersAndMoney()
        {
            Host.Engine.Boot();
            Run(Skirmish);
            Build("Outpost", 12, 2); // built at once
            var start = Object.FindObjectsOfType<ActorCC>().Select(a => a.transform.position).ToList();
            Run("frames 100", "key Pause", "key QuickSave");
            Assert.NotEqual(start, Object.FindObjectsOfType<ActorCC>().Select(a => a.transform.position).ToList()); // the settlers moved
            var desc = JsonUtility.FromJson<SaveFileDesc>(System.IO.File.ReadAllText(UserFile("quicksave.save.desc")));
            Assert.Equal(("Quick save", false), (desc.name, desc.worldMapSave));
            var saved = State();
            Assert.Contains("Outpost@", saved);
            Run("key Pause", "frames 100");
            Assert.NotEqual(saved, State());
            Run("key QuickLoad", "invoke ConfirmationController.Yes", "frames 200");
            Assert.Equal((SceneNames.MainScene, true, saved), (ActiveScene, Resolve<WorldController>().loadedFromFile, State()));
        }

        /// <summary>Jobs 7 and 6: the menu's save screen with no save to select loads nothing and leaves the menu unfaded; the save
        /// screen saves under the proposed name (Save on, Load and Delete off while no such file exists); after a later quick save,
        /// the menu's resume (on) loads the newest, the menu's save screen (the latest save picked, no Save) loads the chosen one,
        /// and deletes it once confirmed.</summary>
        [Fact]
        public void SaveScreenSavesLoadsAndDeletesAChosenGameAndResumeTakesTheLatest()
        {
            Host.Engine.Boot();
            var cover = Object.FindObjectOfType<MainMenuController>().loadingscreen.gameObject;
            cover.SetActive(false); // hidden, as a scene holds it until a fade
            Run("invoke SaveScreenController.ActivatePanel", "invoke SaveScreenController.Load", "frames 60", "invoke SaveScreenController.Deactivate");
            Assert.False(cover.activeSelf);
            Run(Skirmish);
            Run("invoke SaveScreenController.ActivatePanel");
            var screen = Object.FindObjectOfType<SaveScreenController>();
            Assert.Equal((true, false, false), (screen.saveButton.enabled, screen.loadButton.enabled, screen.deleteButton.enabled));
            Run("invoke SaveScreenController.Save");
            var game1 = State();
            Run("frames 60", "key Pause", "key QuickSave");
            var quick = State();
            Assert.True(System.IO.File.Exists(UserFile("game_1.save")) && System.IO.File.Exists(UserFile("game_1.save.desc")));
            Host.Engine.Boot();
            Assert.True(Object.FindObjectOfType<MainMenuController>().resumeButton.enabled);
            Run("invoke MainMenuController.ResumeGame", "frames 200");
            Assert.Equal((SceneNames.MainScene, quick), (ActiveScene, State()));
            Host.Engine.Boot();
            Run("invoke SaveScreenController.ActivatePanel");
            screen = Object.FindObjectOfType<SaveScreenController>(); // the menu's: it loads, so Save is off and the latest save (the quick save) is preselected
            Assert.Equal((false, true), (screen.saveButton.enabled, screen.loadButton.enabled));
            Run("invoke SaveScreenController.SelectSaveGame game_1", "invoke SaveScreenController.Load", "frames 200");
            Assert.Equal((SceneNames.MainScene, game1), (ActiveScene, State()));
            Host.Engine.Boot();
            Run("invoke SaveScreenController.ActivatePanel", "invoke SaveScreenController.SelectSaveGame game_1", "invoke SaveScreenController.Delete");
            Assert.True(System.IO.File.Exists(UserFile("game_1.save"))); // asked first
            Run("invoke ConfirmationController.Yes");
            Assert.False(System.IO.File.Exists(UserFile("game_1.save")) || System.IO.File.Exists(UserFile("game_1.save.desc")));
        }

        /// <summary>Job 5: the smallest campaign with the second loadout; the world map's islands and links; island 0 is played
        /// on a map made from its modifiers, won, and left with its cargo and colonists; the world map auto-saves, and
        /// its cargo screen lists the goods; resuming that save brings the world map back with island 0 visited, and the island
        /// linked to it is played.</summary>
        [Fact]
        public void CampaignIslandIsPlayedFromItsModifiersAndItsCargoComesBackToTheWorldMap()
        {
            Host.Engine.Boot();
            Run("invoke CampaignSettingsScreen.ActivatePanel", "frames 2");
            var info = Resolve<GlobalInfo>();
            Assert.Same(Resolve<CampaignLoadoutRepo>().Loadouts.First(), info.SelectedLoadout); // the loadout shown selected is the one a start takes
            Run("click Tiny campaign", "click 8", "invoke CampaignSettingsScreen.StartCampaign", "frames 100");
            Assert.Equal((SceneNames.WorldMap, "2*SettlerMale,8*Wood", 7), (ActiveScene, info.SelectedLoadout.Content, info.worldMap.islands.Count));
            Assert.All(info.worldMap.islands, i => Assert.NotEmpty(i.linkedIslands));
            Assert.Equal(new[] { true, false }, info.worldMap.islands.Take(2).Select(i => i.CanBeReached()));
            var island = info.worldMap.islands[0];
            Run("point -9 -3.5", "frames 2", "key Mouse0", "frames 200", "key space", "frames 100");
            Assert.Equal(SceneNames.MainScene, ActiveScene);
            var map = Resolve<MapInfo>();
            Assert.Same(island.CreateMap(), map);
            Assert.Subset(map.elements.OfType<ModifierInfo>().Select(m => m.Description).ToHashSet(), new[] { "Modifier.ShapeFlat", "Modifier.ResourcesBasic", "Modifier.MapGoalEarnMoney" }.ToHashSet());
            Assert.Equal(48 * 48, TileManager.tiles.Length);
            var wood = Resolve<TagRepo>().Items.Count(i => i.GetObjectType().name == "Wood");
            var settlers = Object.FindObjectsOfType<ActorCC>().Count(a => a.faction == Faction.Player);
            Run("click Leave map", "click VictoryScreenController/Leave map", "frames 100");
            Assert.Equal((SceneNames.WorldMap, true), (ActiveScene, island.visited));
            Assert.True(info.GetCargo().Count(t => t.name == "Wood") >= wood && wood > 0);
            Assert.Equal(settlers, info.colonistData.Count);
            Assert.True(JsonUtility.FromJson<SaveFileDesc>(System.IO.File.ReadAllText(UserFile("worldmapautosave.save.desc"))).worldMapSave);
            Run("invoke WorldMapInventoryScreen.ActivatePanel", "frames 1"); // the cargo screen's pager shows its page: the item types, in rows of 12
            Assert.Equal(0, Object.FindObjectOfType<WorldMapInventoryScreen>().Container.transform.childCount % 12);
            Assert.NotEqual(0, Object.FindObjectOfType<WorldMapInventoryScreen>().Container.transform.childCount);
            Assert.Contains($"{info.GetCargo().Count(t => t.name == "Wood")}", Object.FindObjectOfType<WorldMapInventoryScreen>().Container.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));
            Host.Engine.Boot();
            Run("invoke MainMenuController.ResumeGame", "frames 100");
            var islands = Resolve<GlobalInfo>().worldMap.islands;
            Assert.Equal((SceneNames.WorldMap, 7, true, true), (ActiveScene, islands.Count, islands[0].visited, islands[1].CanBeReached()));
            Run("point -9 3.5", "frames 2", "key Mouse0", "frames 200", "key space", "frames 100"); // island 1, linked to island 0
            Assert.Equal(SceneNames.MainScene, ActiveScene);
            Assert.Same(islands[1].CreateMap(), Resolve<MapInfo>());
            Assert.Equal(48 * 48, TileManager.tiles.Length);
        }
    }
}
