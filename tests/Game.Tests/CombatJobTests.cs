using System.Linq;
using UnityEngine;
using Xunit;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Enemy camps and combat, from typed input.</summary>
    [Collection("Engine")]
    public class CombatJobTests
    {
        static int Wood() => Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("Wood"));

        /// <summary>Job 53: a skirmish with "Few enemies" spawns a camp by the map's difficulty; the camp's Attack button sends
        /// the robots, who defeat its bandits: the claim goes and each bandit drops its wood. A robot clicked there shows its mode button, which cycles Normal to Overclocked.</summary>
        [Fact]
        public void RobotsSentByTheAttackButtonDefeatTheCampRemoveItsClaimAndDropLoot_ThenARobotIsOverclocked()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "frames 1", "click PanelModifiers/No enemies", "click PanelControls/Start", "frames 200", "key space", "frames 150");
            var camp = Object.FindObjectOfType<EnemyClaimCC>();
            var bandits = camp.enemiesToDefeat.ToList();
            Assert.Equal(2, bandits.Count); // the map's difficulty (2, times the tier's strength) buys two bandits of strength 3
            var tile = TileManager.Get(camp);
            Assert.Equal(Faction.Enemy, tile.faction);
            int wood = Wood();

            // the camera has zoomed out from the loading screen: the player clicks the camp, then its Attack button
            Run($"point {tile.x} {tile.y}", "frames 5", $"point {tile.x} {tile.y}", "key Mouse0", "frames 1", "click Attack camp");
            for (int i = 0; i < 15 && Object.FindObjectOfType<EnemyClaimCC>() != null; i++) Run("frames 100");

            Assert.Null(Object.FindObjectOfType<EnemyClaimCC>());
            Assert.All(bandits, b => Assert.True(b == null || b.dead));
            Assert.NotEqual(Faction.Enemy, tile.faction);
            Assert.True(Wood() >= wood + 2, "each bandit drops its wood");

            var robot = Object.FindObjectOfType<RobotCC>();
            var p = robot.transform.position;
            Select(robot, Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.z)); // the other robot may stand on the same tile
            Run("click RobotIPC/Normal");
            Assert.Equal((ERobotMode.OVERCLOCKED, 1.5f), (robot.mode, robot.GetComponent<ActorCC>().speedFactor));
        }

        /// <summary>Job 53: a TrainingDummy is placed from the build panel and "Assign automatically" hands Combat to settlers.
        /// At night a sleeping settler hit as a bandit's Attack hits (HitpointCC.Damage) regains RegenPerSecond (1) hit points a
        /// second, each with a popup, up to its maximum; after waking a settler trains at the dummy and the finished task raises
        /// its Combat level.</summary>
        [Fact]
        public void ASettlerHealsWhileSleepingAndTrainsAtADummy()
        {
            StartSkirmish("key Speed4", "frames 40");
            Run("invoke BuildPanel.ActivatePanel", "frames 1", "click BuildPanel/Training dummy", "point 8 8", "frames 5", "point 8 8",
                "key Mouse0", "frames 1", "key Cancel", "frames 1", "invoke SettlerManagementScreen.AssignAutomatically");
            Assert.NotNull(Object.FindObjectOfType<TrainingDummyCC>());
            var settlers = Resolve<FactionUtil>().All(Faction.Player).ToList();

            for (int i = 0; i < 15 && !settlers.Any(a => a.IsSleeping); i++) Run("frames 20");
            var hp = settlers.First(a => a.IsSleeping).GetComponent<HitpointCC>();
            // the popups over it (a settler's level-up elsewhere shows a popup of that name too)
            int Popups() => Object.FindObjectsOfType<Transform>().Count(t => t.name == "RegenPopup" && t.position == hp.transform.position);
            int popups = Popups();
            hp.Damage(2);
            Assert.Equal(48, hp.hitpoints);
            Run("frames 100"); // at least three passes of the every-second manager
            Assert.Equal((50, popups + 2), (hp.hitpoints, Popups()));

            var combat = Resolve<TaskGroupRepo>().Get("Combat");
            ActorCC Trainee() => settlers.FirstOrDefault(a => a.workSystem.task?.activetask is Actions.CombatTrain);
            for (int i = 0; i < 30 && Trainee() == null; i++) Run("frames 20");
            Assert.NotNull(Trainee());
            var levels = Trainee().workSystem.levels;
            float level = levels.GetTaskGroupLevelBaseUnprocessed(combat);
            for (int i = 0; i < 10 && levels.GetTaskGroupLevelBaseUnprocessed(combat) == level; i++) Run("frames 20");
            Assert.True(levels.GetTaskGroupLevelBaseUnprocessed(combat) > level);
        }
    }
}
