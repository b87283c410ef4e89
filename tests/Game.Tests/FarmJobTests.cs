using System.Linq;
using UnityEngine;
using Xunit;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Jobs 46-48 (farms, groves, pastures) from the program's start, with a player's typed input.</summary>
    [Collection("Engine")]
    public class FarmJobTests
    {
        static int Count(string type) => Objects(type).Length;

        /// <summary>Boots like the host, reaches a running skirmish map and sets the game speed to 4.</summary>
        static void StartMap() => StartSkirmish("frames 200", "key Speed4");

        /// <summary>Draws a zone with the tool's key from tile (x0, z0) to (x1, z1), leaves the tool and selects the zone with a click
        /// (the mouse first leaves the tile: repeated clicks on one tile alternate between the zone and what stands on it).</summary>
        static void DrawZone(string tool, int x0, int z0, int x1, int z1) =>
            Run($"key {tool}", $"drag {x0} {z0} {x1} {z1}", "frames 3", "key Cancel", $"point {x0 - 1} {z0 - 1}", "frames 3", $"point {x0} {z0}", "frames 10", "key Mouse0", "frames 3");

        /// <summary>Job 46: a farm zone set to Wheat is tilled, watered with the water unloaded from the ship, planted, grown and harvested into Grain.</summary>
        [Fact]
        public void AFarmTillsWatersPlantsGrowsAndHarvestsWheat()
        {
            StartMap();
            DrawZone("Farm", 5, 2, 5, 2);
            var farm = Object.FindObjectOfType<FarmZoneCC>();
            Assert.NotNull(farm);
            Assert.Single(farm.tiles);
            Run("invoke FarmProductionSelectorIPC.SetProduction Wheat", "invoke ShipIPC.UnloadAll");
            Assert.Equal("Wheat", farm.planttype.name);
            var tile = farm.tiles[0];
            Assert.True(RunUntil(() => tile.plant != null, 3000), $"farmland {tile.farmLand} water {tile.farmLand?.water} waterItems {Count("Water")}");
            Assert.True(RunUntil(() => Count("Grain") > 0, 3000), $"growth {tile.plant?.growth}");
            Assert.Equal(1, Count("Grain"));
            Assert.NotNull(tile.farmLand);
        }

        /// <summary>Job 47: a grove set to Oak has an oak planted on its even tile, grown and harvested into Wood, without tilling or water.</summary>
        [Fact]
        public void AGrovePlantsGrowsAndHarvestsAnOak()
        {
            StartMap();
            int wood = Count("Wood");
            DrawZone("Grove", 4, 2, 5, 2);
            var grove = Object.FindObjectOfType<GroveZoneCC>();
            Assert.Equal(2, grove.tiles.Count);
            Run("invoke FarmProductionSelectorIPC.SetProduction Oak");
            Assert.True(RunUntil(() => TileManager.Get(4, 2).plant != null, 1000), "not planted");
            Assert.Null(TileManager.Get(5, 2).plant); // odd tiles stay free
            Assert.True(RunUntil(() => Count("Wood") > wood, 1000), $"growth {TileManager.Get(4, 2).plant?.growth}");
            Assert.Null(TileManager.Get(4, 2).farmLand);
        }

        /// <summary>Job 47: an AutoFarm is built by the settlers and, selected, set to Wheat; its crane plants a wheat on its field tile,
        /// harvests it grown and sets the Grain on its exit tile.</summary>
        [Fact]
        public void AnAutoFarmPlantsGrowsAndHarvestsWheatByItself()
        {
            StartMap();
            Build("AutoFarm", 9, 4);
            var farm = Object.FindObjectOfType<AutoFarmCC>();
            Assert.True(RunUntil(() => farm.GetComponent<ConstructionJobCC>() == null, 3000), "not built");
            Select(farm, 9, 4);
            Run("invoke FarmProductionSelectorIPC.SetProduction Wheat");
            Assert.Equal("Wheat", farm.plantType?.name);
            var field = farm.storage.allTiles[3]; // after the seed, water and exit tiles
            Assert.True(RunUntil(() => field.plant != null, 1000), "not planted");
            Assert.True(RunUntil(() => farm.exitTile.itemsOnTile.Any(), 1000), $"growth {field.plant?.growth}, grain {Count("Grain")}");
            Assert.Equal("Grain", Assert.Single(farm.exitTile.itemsOnTile).GetObjectType().name);
        }

        /// <summary>Job 48: a pasture set to Cow has the cow of the start tamed into it, and the cow walks in; linked to a stockpile taking Milk, the cow yields Milk.</summary>
        [Fact]
        public void APastureTamesTheCowAndItYieldsMilk()
        {
            StartMap();
            var cow = Object.FindObjectOfType<PastureAnimalCC>();
            DrawZone("Stockpile", 8, 3, 8, 3);
            var stockpile = Object.FindObjectOfType<StockpileZoneCC>();
            DrawZone("Pasture", 4, 0, 6, 1);
            var pasture = Object.FindObjectOfType<PastureZoneCC>();
            Assert.True(pasture.CapacityTotal == 1, $"cow at {cow.GetTile().x},{cow.GetTile().y}; pasture {pasture.tiles.Count} tiles");
            Run("invoke PastureIPC.SetProduction Cow", "point 8 3", "frames 10", "key Mouse1", "frames 3"); // with the pasture selected, a right-click on the stockpile links it
            Assert.True(pasture.outputStockpiles.Contains(stockpile), $"stockpile {stockpile?.tiles.Count} sel {Resolve<SelectionController>().SelectedObject?.name}");
            Assert.True(RunUntil(() => cow.pasture == pasture, 4000), "not tamed"); // taming is among the settlers' idle tasks
            Assert.True(RunUntil(() => pasture.tiles.Contains(cow.GetTile()), 2000), $"cow at {cow.GetTile().x},{cow.GetTile().y}"); // it walks into its pasture
            Assert.True(RunUntil(() => Count("Milk") > 0, 3000), "no milk");
        }

        /// <summary>Job 48 (pets): the Debug key (the Debug setting is on by default) opens the debug build panel; a SettlerMale picked
        /// there and placed holding Ctrl+Shift becomes a pet: its ActorCC gives way to a PetCC, drawn at 0.6 size, owned by a player settler.</summary>
        [Fact]
        public void ASettlerPlacedWithCtrlShiftFromTheDebugPanelBecomesAPet()
        {
            StartSkirmish("frames 200");
            Run("key Debug", "click DebugBuildPanel/Settler (male)", "drag 6 8 6 8 LeftControl LeftShift", "frames 3");
            var pet = Assert.Single(Objects("SettlerMale"), o => o.GetComponent<PetCC>() != null).GetComponent<PetCC>();
            Assert.Null(pet.GetComponent<ActorCC>());
            Assert.Equal(0.6f, pet.transform.localScale.x, 3);
            Assert.Equal(Faction.Player, pet.owner.faction);
        }
    }
}
