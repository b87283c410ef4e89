using System.Linq;
using UnityEngine;
using Xunit;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Input, camera, selection, objectives and the game's panels and the settler screen (job 22), from typed input.</summary>
    [Collection("Engine")]
    public class PanelJobTests
    {
        static void StartMap() => StartSkirmish("frames 3");

        static Vector3 CameraTarget => Object.FindObjectOfType<CameraTarget>().transform.position;

        /// <summary>Jobs 16 and 19: tutorial 2, reached by tutorial 1's "Next tutorial", locks the Mine key; scrolling completes the
        /// first objective group, the next one starts and unlocks it, so the key starts its tool (were the group left a bonus, the
        /// map would count as won already); zooming completes the last group and the map is won, with its own victory screen
        /// although tutorial 1 was won before it.</summary>
        [Fact]
        public void ObjectivesUnlockTheMineToolAndWinTheMap()
        {
            Host.Engine.Boot();
            Run("invoke TutorialSelectionScreen.ActivatePanel", "click Moving the camera", "frames 100", "key space", "frames 180");
            Run("key ScrollUp", "key ScrollDown", "key ScrollLeft", "key ScrollRight", "frames 180", "click Next tutorial", "frames 200", "key space", "frames 60", "key Mine");
            Assert.NotEmpty(Objects("Rock")); // the tiny map leaves spawn points for its forced rocks: something to mine
            var input = Object.FindObjectOfType<InputManager>();
            Assert.Null(input.currentAction); // blocked by the map's LockButtonInfo
            Assert.False(Object.FindObjectsOfType<WelmeraButton>().Single(b => b.Identifier == "Mine").enabled);
            Run("key ScrollUp", "key ScrollDown", "key ScrollLeft", "key ScrollRight", "frames 300", "key Mine");
            Assert.Equal(new[] { "Mine" }, Resolve<ObjectiveWatchdog>().UnlockedButtons);
            Assert.IsType<DoMine>(input.currentAction);
            Assert.False(Resolve<GlobalInfo>().won);
            var watchdog = Resolve<ObjectiveWatchdog>();
            var open = watchdog.objectiveGroups.Where(g => !g.complete).Select(g => g.info).ToList();
            open.ForEach(i => i.Bonus = true); // were the groups left optional, the map would count as won
            Assert.True(open.Any() && watchdog.IsWon());
            open.ForEach(i => i.Bonus = false);
            Run("key ZoomInCamera", "key ZoomOutCamera", "frames 200");
            Assert.True(Resolve<GlobalInfo>().won);
            Assert.True(Object.FindObjectsOfType<VictoryScreenController>(true).Single().gameObject.activeSelf);
        }

        /// <summary>Job 17: Follow keeps the camera's target on the selected settler; the scroll keys move the target,
        /// Shift+ScreenPosition1 saves the spot and ScreenPosition1 returns to it; a middle-button drag turns the camera.</summary>
        [Fact]
        public void TheCameraFollowsScrollsAndReturnsToASavedSpot()
        {
            StartMap();
            Run("point 3 3", "frames 3", "key Mouse0", "frames 2", "key Follow", "frames 30");
            var settler = ToolAndTaskAndWorkshopPriorityIPC.selectedActor.transform.position;
            Assert.Equal(settler.x, CameraTarget.x, 1); // the target moved onto it in the last frame
            Assert.Equal(settler.z, CameraTarget.z, 1);
            var start = CameraTarget;
            Run("key ScrollRight", "key LeftShift+ScreenPosition1", "key ScrollUp", "key ScrollUp");
            Assert.True(CameraTarget.x > start.x && CameraTarget.z > start.z);
            var saved = CameraTarget.x;
            Run("key ScreenPosition1");
            Assert.Equal(saved, CameraTarget.x);
            Assert.True(CameraTarget.z < start.z + 0.5f);
            Run("drag 3 3 9 3 Mouse2"); // a middle-button drag turns the camera; Shift+ScreenPosition2 saves the angle too
            var turned = CameraRotationSync.rotation;
            Assert.NotEqual(0f, turned);
            var camera = Camera.main.transform;
            Assert.Equal(0, Mathf.DeltaAngle(turned, camera.eulerAngles.y), 1); // the camera stands turned about its target, facing it
            Assert.Equal(1, Vector3.Dot(camera.forward, (CameraTarget - camera.position).normalized), 3);
            Run("key LeftShift+ScreenPosition2", "drag 9 3 3 3 Mouse2");
            Assert.NotEqual(turned, CameraRotationSync.rotation);
            Run("key ScreenPosition2", "frames 1");
            Assert.Equal(turned, CameraRotationSync.rotation);
        }

        /// <summary>Job 18: a click on a settler selects it and shows its panels; the name panel renames it.</summary>
        [Fact]
        public void ASelectedSettlerShowsItsPanelsAndIsRenamed()
        {
            StartMap();
            Run("point 3 3", "frames 3", "key Mouse0", "frames 2");
            var panels = Object.FindObjectOfType<InfoPanelController>();
            var actor = panels.selectedGameObject.GetComponent<ActorCC>();
            Assert.NotNull(actor);
            Assert.True(Object.FindObjectsOfType<ActorCC>().Select(a => a.GetName()).Distinct().Count() > 1); // names from the name table
            Assert.Equal(Vector3.one, panels.transform.Find("ActorIPC").localScale); // shown panels have full scale, hidden ones none
            Run("invoke NameIPC.UpdateName Bob");
            Assert.Equal("Bob", actor.GetName());
        }

        static string Texts(Component c) => string.Join("|", c.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text));

        /// <summary>Jobs 23 and 24: the Inventory key opens the tracker with the counted wood; its row opens the wood in the
        /// production tree, which lists the plank made from it; the plank's button shows the plank, the back button the wood again.</summary>
        [Fact]
        public void TheInventoryCountsWoodAndItsRowOpensTheProductionTree()
        {
            StartMap();
            Run("key Inventory");
            Assert.Contains("<alpha=#FF>Wood", Texts(Object.FindObjectOfType<InventoryTrackerScreen>())); // the loadout's wood is counted: the row is not dimmed
            Run("click InventoryTrackerScreen/Wood");
            var tree = Object.FindObjectOfType<ProductionTreeWindowCC>();
            Assert.StartsWith("Wood", Texts(tree.MainPanel.transform));
            Assert.Contains("Sawmill", Texts(tree.InputPanel.transform)); // processed in
            Run("click InputPanel/Plank");
            Assert.StartsWith("Plank", Texts(tree.MainPanel.transform));
            Run("invoke ProductionTreeWindowCC.TryGoBackward"); // the back button's call
            Assert.StartsWith("Wood", Texts(tree.MainPanel.transform));
        }

        /// <summary>Jobs 22 and 21: the settler screen (closed at the start, opened by its key; the world's loading builds its head
        /// row, with an icon per colour zone) lists the settlers; Reset turns their task groups off, so a new hut
        /// raises a warning flag (no worker) that the status bar counts; automatic assignment gives the groups back and the
        /// flag goes. The map's win message is in the message log.</summary>
        [Fact]
        public void TheSettlerScreenResetsAndAssignsTasksAndAWarningIsCounted()
        {
            StartMap();
            var screen = Object.FindObjectsOfType<SettlerManagementScreen>(true).Single();
            Assert.False(screen.gameObject.activeSelf); // closed when the map starts; its key opens it
            Run("key ColonistScreen", "frames 300"); // the screen refreshes its rows every second; assisted mode hands out the professions once, in the first five seconds
            var settlers = Object.FindObjectsOfType<ActorCC>().Where(a => a.faction == Faction.Player && a.name.StartsWith("Settler")).ToList(); // the cow is no settler
            Assert.Equal(settlers.Count, screen.SettlerPanel.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));
            var icons = screen.HeadPanel.GetComponentsInChildren<UnityEngine.UI.RawImage>(true);
            Assert.Contains(icons, i => i.texture?.name == "Hut"); // the Construction group's header icon
            Assert.Equal(5, icons.Where(i => i.texture?.name == "bonfire").Select(i => i.texture).Distinct().Count()); // each colour zone's own bonfire
            Run("invoke SettlerManagementScreen.ResetTasks", "key Cancel"); // Reset, then Escape closes the screen
            Assert.All(settlers, a => Assert.False(a.workSystem.preference.GetTaskPriority("Construction")));
            Build("Hut", 10, 3);
            Run("frames 130");
            Assert.NotEmpty(Object.FindObjectsOfType<ConstructionJobCC>()); // the hut waits for a builder
            var warnings = Object.FindObjectOfType<WarningCountUpdater>().GetComponent<TMPro.TextMeshProUGUI>();
            Assert.Equal("1", warnings.text);
            Run("invoke SettlerManagementScreen.AssignAutomatically", "frames 70");
            Assert.Contains(settlers, a => a.workSystem.preference.GetTaskPriority("Construction"));
            Assert.Equal("0", warnings.text); // a builder exists again: the flag is taken down
            Run("key MessageLog");
            Assert.Contains("Mission complete", Texts(Object.FindObjectOfType<MessageLogController>()));
        }

        /// <summary>Job 20: the map shows the recommendation to build an outpost; once one stands, its reward is paid and a message says so.</summary>
        [Fact]
        public void ABuiltOutpostEarnsItsRecommendationsReward()
        {
            StartMap();
            Run("frames 70");
            var recommendations = Resolve<Recommendations.RecommendationSystem>();
            var outpost = Assert.Single(recommendations.currentRecommendations, r => r.Items == "Outpost");
            var money = Resolve<GlobalInfo>().Money;
            Run("invoke BuildPanel.ActivatePanel", "frames 1", "invoke BuildPanel.OnClickBuildingType Outpost", "point 10 10", "frames 10", "key Mouse0", "frames 1", "key Escape", "frames 70");
            Assert.Contains(outpost, recommendations.pastRecommendations);
            Assert.Equal(money + 50, Resolve<GlobalInfo>().Money);
            Assert.Contains("Recommendation done: Build", Texts(Object.FindObjectOfType<MessageSystem>())); // job 21: a side message
        }

        /// <summary>Job 25: DebugReveal opens the debug menu; Ctrl+Screenshot takes a screenshot and says where.</summary>
        [Fact]
        public void TheDebugMenuOpensAndAScreenshotIsTaken()
        {
            StartMap();
            Run("key DebugReveal", "key LeftControl+Screenshot", "frames 10");
            Assert.Contains("Debug:", Texts(Object.FindObjectOfType<WinLossTracker>()));
            Assert.Contains("Screenshot saved to", Texts(Object.FindObjectOfType<MessageSystem>()));
        }
    }
}
