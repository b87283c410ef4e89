using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class HostTests
    {
        /// <summary>The player's path from the main menu to a running skirmish map, typed as in the README's example session.</summary>
        [Fact]
        public void SkirmishFromTheMainMenuReachesAMapWhoseSettlersWalk()
        {
            Host.Engine.Boot();
            Assert.Null(Object.FindObjectOfType<LoadingScreenController>()); // the menu finished loading
            foreach (var command in new[] { "invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200", "key space", "frames 30" })
                Assert.True(Host.Engine.Run(command));
            Assert.Equal(SceneNames.MainScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            var settlers = Object.FindObjectsOfType<ActorCC>();
            Assert.NotEmpty(settlers);
            var before = settlers.Select(a => a.transform.position).ToArray();
            Host.Engine.Run("frames 200");
            Assert.Contains(settlers, a => a.transform.position != before[System.Array.IndexOf(settlers, a)]);
            Assert.False(Host.Engine.Run("quit"));
        }
    }
}
