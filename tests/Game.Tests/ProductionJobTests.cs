using System.Linq;
using UnityEngine;
using Xunit;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Jobs 42-48 (production, mining, farming, animals) from the program's start, with a player's typed input.</summary>
    [Collection("Engine")]
    public class ProductionJobTests
    {
        static int Count(string type) => Object.FindObjectsOfType<Transform>().Count(t => t.gameObject.HasMeta() && t.gameObject.GetObjectType().name == type);

        /// <summary>Boots like the host, reaches a running skirmish map and sets the game speed to 4.</summary>
        static void StartMap() { Host.Engine.Boot(); Run("invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200", "key space", "frames 200", "key Speed4"); }

        /// <summary>Points the mouse at the first object of the type standing in the player's territory.</summary>
        static string PointAtOwn(string type)
        {
            var go = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                           .First(g => g.HasMeta() && g.GetObjectType().name == type && TileManager.Get(g)?.faction == Faction.Player);
            return $"point {Mathf.Round(go.transform.position.x)} {Mathf.Round(go.transform.position.z)}";
        }

        /// <summary>Runs frames in steps of 100 until the condition holds or the frames run out.</summary>
        static bool RunUntil(System.Func<bool> done, int maxFrames)
        {
            for (int n = 0; n < maxFrames && !done(); n += 100) Run("frames 100");
            return done();
        }

        /// <summary>Job 45: the mine tool marks a tree and a rock; settlers mine out a log and an ore.</summary>
        [Fact]
        public void MineToolMinesALogAndAnOre()
        {
            StartMap();
            int wood = Count("Wood"), ore = Count("IronOre");
            Run("key Mine", PointAtOwn("Tree"), "frames 10", "key Mouse0", "frames 1");
            Run("key Mine", PointAtOwn("Rock"), "frames 10", "key Mouse0", "frames 1");
            Assert.Equal(2, Object.FindObjectsOfType<MiningJobCC>().Length);
            Assert.True(RunUntil(() => Count("Wood") > wood && Count("IronOre") > ore, 3000), $"wood {Count("Wood")}/{wood} ore {Count("IronOre")}/{ore}");
            Assert.Empty(Object.FindObjectsOfType<MiningJobCC>());
        }
    }
}
