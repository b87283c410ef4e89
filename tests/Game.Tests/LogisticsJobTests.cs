using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Issue 17: the starting ship's cargo, stockpiles, the harbour's money.</summary>
    [Collection("Engine")]
    public class LogisticsJobTests
    {
        static void Run(params string[] commands) { foreach (var c in commands) Assert.True(Host.Engine.Run(c)); }

        static void StartMap()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200", "key space", "frames 30");
        }

        /// <summary>Runs frames in steps of 100 until the condition holds (at most <paramref name="max"/> frames).</summary>
        static void RunUntil(Func<bool> done, int max)
        {
            for (int n = 0; n < max && !done(); n += 100) Run("frames 100");
            Assert.True(done());
        }

        static GameObject[] Crates() => MetaRepository.Dict.Where(kv => kv.Key != null && kv.Value.type.name == "Crate").Select(kv => kv.Key).ToArray();

        /// <summary>Job 32: "unload all" on the ship's panel; settlers carry each crate of the hold onto the ground.</summary>
        [Fact]
        public void UnloadAllEmptiesTheShipsHoldOntoTheGround()
        {
            StartMap();
            var hold = ShipCC.instance.cargoHold.Get("Crate");
            Assert.Equal(3, hold.content); // Crate.DefaultCargo
            Run("invoke ShipIPC.UnloadAll");
            Assert.Equal(3, hold.tounload);
            RunUntil(() => Crates().Length == 3 && Crates().All(c => c.GetTile() != null), 3000);
            Assert.Equal(0, hold.content);
            Run("invoke ShipIPC.HaltUnloadAll");
            Assert.Equal(0, hold.tounload);
        }

        /// <summary>The halt button withdraws the orders not yet taken up.</summary>
        [Fact]
        public void HaltUnloadAllWithdrawsTheOrders()
        {
            StartMap();
            Run("invoke ShipIPC.UnloadAll", "invoke ShipIPC.HaltUnloadAll", "frames 300");
            Assert.Equal(3, ShipCC.instance.cargoHold.Get("Crate").content);
            Assert.Empty(Crates());
        }

        /// <summary>Job 33: a stockpile drawn with the Stockpile tool, set to accept crates, receives the unloaded crates, stacked on its tile.</summary>
        [Fact]
        public void AStockpileSetToCratesReceivesTheUnloadedCrates()
        {
            StartMap();
            var ship = ShipCC.instance.transform.position;
            string at = $"point {ship.x + 3} {ship.z}";
            Run("key Stockpile", at, "frames 3", "key Mouse0", "frames 3", "key Cancel", "frames 3", "key Mouse0", "frames 3");
            var zone = Object.FindObjectOfType<StockpileZoneCC>();
            Assert.Single(zone.tiles);
            Assert.Empty(zone.GetTypeFilter().acceptedtypes); // the filter starts empty
            Run("invoke TypeFilterIPC.ToggleGood Crate", "invoke ShipIPC.UnloadAll");
            RunUntil(() => Crates().Count(c => c.GetTile() == zone.tiles[0]) == 3, 4000);
            Assert.Equal(3, zone.GetStoredAmount(Crates()[0].GetObjectType()));
        }
    }
}
