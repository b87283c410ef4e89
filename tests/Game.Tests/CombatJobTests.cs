using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class CombatJobTests
    {
        static void Run(params string[] commands) { foreach (var c in commands) Assert.True(Host.Engine.Run(c), c); }

        static int Wood() => Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("Wood"));

        /// <summary>Job 53: a skirmish with "Few enemies" spawns a camp; the camp's Attack button sends the robots, who defeat it.</summary>
        [Fact]
        public void RobotsSentByTheAttackButtonDefeatTheCampRemoveItsClaimAndDropLoot()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "frames 1", "click PanelModifiers/No enemies", "click PanelControls/Start", "frames 200", "key space", "frames 300");
            var camp = Object.FindObjectOfType<EnemyClaimCC>();
            Assert.NotNull(camp);
            Assert.Equal(2, camp.enemiesToDefeat.Count); // the map's difficulty (2, times the tier's strength) buys two bandits of strength 3
            var tile = TileManager.Get(camp);
            Assert.Equal(Faction.Enemy, tile.faction);
            int wood = Wood();

            Run($"point {tile.x} {tile.y}", "frames 5", "key Mouse0", "frames 1", "click Attack camp");
            for (int i = 0; i < 15 && Object.FindObjectOfType<EnemyClaimCC>() != null; i++) Run("frames 200");

            Assert.Null(Object.FindObjectOfType<EnemyClaimCC>());
            Assert.NotEqual(Faction.Enemy, tile.faction);
            Assert.True(Wood() >= wood + 2, "each bandit drops its wood");
        }
    }
}
