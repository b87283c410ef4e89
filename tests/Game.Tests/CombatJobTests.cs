using System.Linq;
using UnityEngine;
using Xunit;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Enemy camps and combat (issue 19), from typed input.</summary>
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
            Run($"point {p.x} {p.z}", "frames 5", $"point {p.x} {p.z}", "key Mouse0", "frames 3", "click RobotIPC/Normal");
            Assert.Equal((ERobotMode.OVERCLOCKED, 1.5f), (robot.mode, robot.GetComponent<ActorCC>().speedFactor));
        }
    }
}
