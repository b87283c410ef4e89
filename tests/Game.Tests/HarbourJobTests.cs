using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Job 40: the harbour on the Coast scenario's shore, its exports and imports and the money they move.</summary>
    [Collection("Engine")]
    public class HarbourJobTests
    {
        /// <summary>Draws a stockpile from (x, z) to (x2, z), selects it and ticks <paramref name="good"/> in its filter.</summary>
        static StockpileZoneCC Stockpile(int x, int x2, int z, string good)
        {
            Run("key Stockpile", $"drag {x} {z} {x2} {z}", "frames 3", "key Cancel", "frames 3", $"point {x} {z}", "frames 10", "key Mouse0", "frames 3", $"invoke TypeFilterIPC.ToggleGood {good}");
            return (StockpileZoneCC)TileManager.Get(x, z).zone;
        }

        /// <summary>Job 40: the harbour (built where the shore lets it) takes the crates of the stockpile linked as its input
        /// onto the cargo ship at 10 each, and buys a stack of 4 barrels at twice their price 4 for the stockpile linked as
        /// its output; settlers carry both ways.</summary>
        [Fact]
        public void TheHarbourExportsCratesAndImportsBarrels()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "frames 1", "click PanelPresets/Coast", "click PanelControls/Start", "frames 200", "key space", "frames 30", "key Speed4");
            Run("key Stockpile", "point 9 10", "frames 10", "key Mouse0", "frames 3", "key Cancel", "frames 3", "key Mouse0", "frames 3", "invoke TypeFilterIPC.ToggleGood Crate", "invoke ShipIPC.UnloadAll");
            var crates = (StockpileZoneCC)TileManager.Get(9, 10).zone;
            Assert.True(RunUntil(() => crates.tiles[0].itemsOnTile.Count() == 3, 3000));
            Run("invoke ShipIPC.HaltUnloadAll", "invoke BuildPanel.ActivatePanel", "frames 1", "invoke BuildPanel.OnClickBuildingType Harbour", "point 25 2", "frames 10", "key Mouse0", "frames 1", "key Cancel", "frames 3");
            var harbour = Object.FindObjectOfType<HarbourCC>();
            Assert.True(RunUntil(() => harbour.GetComponent<ConstructionJobCC>() == null, 3000)); // settlers build it
            var barrels = Stockpile(10, 13, 8, "Barrel"); // the unloaded barrels are hauled here
            // The harbour selected, a right-click on the barrel stockpile makes it the imports' destination; the crate
            // stockpile selected, a right-click on the harbour makes it the exports' source.
            Run("key Cancel", "frames 3", "key Cancel", "frames 3");
            Select(harbour, 25, 2);
            Run("point 10 8", "frames 10", "key Mouse1", "frames 3", "key Cancel", "frames 3",
                "point 9 10", "frames 10", "key Mouse0", "frames 3", "point 25 2", "frames 10", "key Mouse1", "frames 3", "key Cancel", "frames 3");
            Assert.Equal((barrels, crates), (harbour.outputStockpiles.Single(), harbour.inputStockpiles.Single()));
            var info = Resolve<GlobalInfo>();
            Assert.Equal(100, info.Money); // Coast's AddMoneyInfo
            Assert.Single(Resolve<MapInfo>().CIs<TerrainInfo>()); // Coast is a terrain itself: no grassland added
            Assert.True(RunUntil(() => Objects("Crate").Length == 0 && barrels.tiles.Sum(t => t.itemsOnTile.Count()) >= 6, 4000),
                $"money {info.Money} crates {Objects("Crate").Length} barrels {barrels.tiles.Sum(t => t.itemsOnTile.Count())}/{Objects("Barrel").Length} ship {harbour.supplyingShip.shipState} stored {harbour.storage.StoredItems().Count()}"); // 2 unloaded, a stack imported
            int stacks = (Objects("Barrel").Length - 2) / 4;
            Assert.Equal(100 + 3 * 10 - stacks * 4 * 4 * 2, info.Money); // 3 crates sold at 10; each stack of 4 barrels bought at 2 * 4
            var money = info.Money;
            Run("key Pause", "key QuickSave", "key QuickLoad", "invoke ConfirmationController.Yes", "frames 200", "key space");
            Assert.Equal(money, Resolve<GlobalInfo>().Money); // the save holds Coast's 100 already: a load does not add them again
        }
    }
}
