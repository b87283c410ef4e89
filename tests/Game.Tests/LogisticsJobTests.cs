using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Issue 17: the starting ship's cargo, stockpiles, the harbour's money.</summary>
    [Collection("Engine")]
    public class LogisticsJobTests
    {
        static void StartMap()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200", "key space", "frames 30", "key Speed4");
        }

        /// <summary>Runs frames in steps of 100 until the condition holds (at most <paramref name="max"/> frames).</summary>
        static void RunUntil(Func<bool> done, int max)
        {
            for (int n = 0; n < max && !done(); n += 100) Run("frames 100");
            Assert.True(done());
        }

        static GameObject[] Crates() => MetaRepository.Dict.Where(kv => kv.Key != null && kv.Value.type.name == "Crate").Select(kv => kv.Key).ToArray();

        /// <summary>Job 32: "unload all" on the ship's panel orders every crate out; settlers carry them onto the ground.</summary>
        [Fact]
        public void UnloadAllEmptiesTheShipsHoldOntoTheGround()
        {
            StartMap();
            var hold = ShipCC.instance.cargoHold.Get("Crate");
            Assert.Equal(3, hold.content); // Crate.DefaultCargo
            Run("invoke ShipIPC.UnloadAll");
            Assert.Equal(3, hold.tounload);
            RunUntil(() => Crates().Any(c => c.GetTile() != null && c.transform.position.y < 0.1f), 3000); // one lies on the ground
            Assert.True(hold.content < 3);
            Run("invoke ShipIPC.HaltUnloadAll");
            Assert.Equal(0, hold.tounload);
        }

        /// <summary>The halt button withdraws the orders not yet taken up.</summary>
        [Fact]
        public void HaltUnloadAllWithdrawsTheOrders()
        {
            StartMap();
            Run("invoke ShipIPC.UnloadAll", "invoke ShipIPC.HaltUnloadAll", "frames 100");
            Assert.Equal(3, ShipCC.instance.cargoHold.Get("Crate").content);
            Assert.Empty(Crates());
        }

        /// <summary>Draws a one-tile stockpile with the Stockpile tool three tiles beside the ship, selects it and ticks crates in its filter.</summary>
        static StockpileZoneCC CrateStockpile(out string at)
        {
            var ship = ShipCC.instance.transform.position;
            at = $"point {ship.x + 3} {ship.z}";
            Run("key Stockpile", at, "frames 3", "key Mouse0", "frames 3", "key Cancel", "frames 3", "key Mouse0", "frames 3");
            var zone = Object.FindObjectOfType<StockpileZoneCC>();
            Assert.Single(zone.tiles);
            Assert.Empty(zone.GetTypeFilter().acceptedtypes); // the filter starts empty
            Run("invoke TypeFilterIPC.ToggleGood Crate");
            return zone;
        }

        /// <summary>Job 33: a stockpile set to accept crates receives the unloaded crates, stacked on its one tile.</summary>
        [Fact]
        public void AStockpileSetToCratesReceivesTheUnloadedCrates()
        {
            StartMap();
            var zone = CrateStockpile(out _);
            Run("invoke ShipIPC.UnloadAll");
            RunUntil(() => Crates().Count(c => c.GetTile() == zone.tiles[0]) == 3, 3000);
            Assert.Equal(3, Crates().Count(c => c.GetTile() == zone.tiles[0])); // all three unloaded crates
        }

        /// <summary>Job 34: with the ship selected, a right-click on the stockpile links it as the ship's output; settlers then unload crates into it unasked.</summary>
        [Fact]
        public void AStockpileLinkedToTheShipIsFilledFromTheHold()
        {
            StartMap();
            var zone = CrateStockpile(out var at);
            var ship = ShipCC.instance;
            Run($"point {ship.transform.position.x} {ship.transform.position.z}", "frames 3", "key Mouse0", "frames 3", at, "frames 3", "key Mouse1", "frames 3");
            Assert.Contains(zone, ship.outputStockpiles);
            RunUntil(() => Crates().Any(c => c.GetTile() == zone.tiles[0]), 3000);
            Assert.True(ship.cargoHold.Get("Crate").content < 3);
        }

        /// <summary>Job 35: the conveyor tool, clicked at a start and an end tile, lays a chain of belts, each handing on to the next.</summary>
        [Fact]
        public void TheConveyorToolLaysAChainOfBelts()
        {
            StartMap();
            var ship = ShipCC.instance.transform.position;
            Run("key Conv", $"point {ship.x + 4} {ship.z}", "frames 3", "key Mouse0", "frames 3", $"point {ship.x + 4} {ship.z + 3}", "frames 3", "key Mouse0", "frames 3");
            var belts = Object.FindObjectsOfType<ConveyorBeltCC>().OrderBy(b => b.transform.position.z).ToArray();
            Assert.Equal(4, belts.Length);
            for (int i = 0; i < 3; i++) Assert.Same(belts[i + 1], belts[i].outs.Single().nextBelt);
            Assert.Empty(belts[3].outs);
        }
    }
}
