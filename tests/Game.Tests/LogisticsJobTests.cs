using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>The starting ship's cargo, stockpiles, the harbour's money.</summary>
    [Collection("Engine")]
    public class LogisticsJobTests
    {
        static void StartMap() => StartSkirmish("frames 330", "key Speed4"); // the camera zooms out before the mouse points at tiles

        /// <summary>Runs frames in steps of 100 until the condition holds (at most <paramref name="max"/> frames).</summary>
        static void RunUntil(Func<bool> done, int max) => Assert.True(Play.RunUntil(done, max));

        static GameObject[] Crates() => Objects("Crate");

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
            var zone = Stockpile("Crate", at, at, "frames 10", "key Mouse0"); // the game's cursor eases to the mouse over some frames
            Assert.Single(zone.tiles);
            return zone;
        }

        /// <summary>Draws a stockpile with the Stockpile tool by <paramref name="draw"/>, selects it by a click at <paramref name="select"/>
        /// and ticks <paramref name="type"/> in its filter.</summary>
        static StockpileZoneCC Stockpile(string type, string select, params string[] draw)
        {
            Run("key Stockpile");
            Run(draw);
            Run("frames 3", "key Cancel");
            // Clicks on a zone tile alternate between the zone and what stands on it, and the camera may still be zooming out
            // (moving the ground under the mouse): the player points and clicks again.
            StockpileZoneCC zone = null;
            for (int i = 0; i < 3 && zone == null; i++)
            {
                Run("frames 3", select, "frames 3", "key Mouse0", "frames 3");
                zone = Object.FindObjectOfType<InfoPanelController>().selectedGameObject?.GetComponent<StockpileZoneCC>();
            }
            Assert.NotNull(zone);
            Assert.Empty(zone.GetTypeFilter().acceptedtypes); // the filter starts empty
            Run($"invoke TypeFilterIPC.ToggleGood {type}");
            return zone;
        }

        /// <summary>Job 33: a stockpile set to accept crates receives the unloaded crates, stacked on its one tile (Crate's
        /// StackType Pyramid: each in its own place); its filter keeps the unloaded barrels out.</summary>
        [Fact]
        public void AStockpileSetToCratesReceivesTheUnloadedCrates()
        {
            StartMap();
            var zone = CrateStockpile(out _);
            Run("invoke ShipIPC.UnloadAll");
            RunUntil(() => Crates().Count(c => c.GetTile() == zone.tiles[0]) == 3 && Objects("Barrel").Count(b => b.GetTile() != null) == 2, 3000);
            Assert.Equal(3, Crates().Select(c => c.transform.position).Distinct().Count());
            Run("frames 200");
            Assert.All(Objects("Barrel"), b => Assert.Null(b.GetTile().zone));
        }

        /// <summary>Job 34: with the ship selected, a right-click on the stockpile links it as the ship's output; settlers then unload crates into it unasked.</summary>
        [Fact]
        public void AStockpileLinkedToTheShipIsFilledFromTheHold()
        {
            StartMap();
            var zone = CrateStockpile(out var at);
            var ship = ShipCC.instance;
            SelectShip();
            Run(at, "frames 3", "key Mouse1", "frames 3");
            Assert.Contains(zone, ship.outputStockpiles);
            RunUntil(() => Crates().Any(c => c.GetTile() == zone.tiles[0]), 3000);
            Assert.True(ship.cargoHold.Get("Crate").content < 3);
        }

        /// <summary>Selects the ship with a click on it (again, while a settler or the cow standing there takes the click).</summary>
        static void SelectShip()
        {
            var ship = ShipCC.instance.transform.position;
            Select(ShipCC.instance, Mathf.RoundToInt(ship.x), Mathf.RoundToInt(ship.z));
        }

        /// <summary>Job 32: a button in the ship's cargo panel orders one of its goods out: the crate button one crate,
        /// the barrel button one barrel.</summary>
        [Fact]
        public void TheCargoButtonsUnloadOneEach()
        {
            StartMap();
            var hold = ShipCC.instance.cargoHold;
            Assert.Equal(2, hold.Get("Barrel").content); // Barrel.DefaultCargo
            SelectShip();
            Run("click ShipIPC/3", "click ShipIPC/2"); // the crate button shows its count, 3, the barrel button 2
            Assert.Equal((1, 1), (hold.Get("Crate").tounload, hold.Get("Barrel").tounload));
            RunUntil(() => Objects("Crate").Any(c => c.GetTile() != null) && Objects("Barrel").Any(c => c.GetTile() != null), 3000);
            Assert.Equal((2, 1), (hold.Get("Crate").content, hold.Get("Barrel").content));
            Assert.Single(Objects("Barrel"));
        }

        /// <summary>Job 41: a trade caravan placed in the territory offers its goods; its crate offer takes one crate and
        /// returns goods worth 25% more (for barrels 10 * 1.25 / 4, rounded: 3).</summary>
        [Fact]
        public void TheCaravanTradesACrateForBarrels()
        {
            StartMap();
            Run("invoke ShipIPC.UnloadAll");
            RunUntil(() => Objects("Crate").Any(c => c.GetTile()?.faction == Faction.Player), 3000);
            Run("invoke ShipIPC.HaltUnloadAll");
            Build("TradeCaravan", 10, 3);
            Select(Object.FindObjectOfType<TradeCaravanCC>(), 10, 3);
            var offers = Object.FindObjectOfType<TradeCaravanCC>().TradeOffers();
            Assert.Equal(5, offers.Count);
            var offer = offers.Single(o => o.offer.name == "Crate");
            Assert.True(offer.ReceiveGoodsPerOfferGoods > 0);
            int crates = Objects("Crate").Length, goods = Objects(offer.receive.name).Length;
            Run("click TradeCaravanIPC/Crate", "frames 3");
            Assert.Equal(crates - 1, Objects("Crate").Length);
            Assert.Equal(goods + offer.ReceiveGoodsPerOfferGoods, Objects(offer.receive.name).Length);
        }

        /// <summary>A tile where wood lies with <paramref name="free"/> empty tiles after it (towards -z unless a step (dx, dz) is
        /// given), and <paramref name="side"/> on either side of those. The layouts towards -z turn the inserters by 180 degrees.</summary>
        static Tile WoodTile(int free, out int count, int side = 0, int dx = 0, int dz = -1)
        {
            var wood = Objects("Wood").Select(w => w.GetTile()).First(t => t != null && Enumerable.Range(1, free).All(d => Enumerable.Range(-side, 2 * side + 1)
                .All(s => TileManager.Get(t.x + d * dx + s * dz, t.y + d * dz + s * dx) is Tile f && !f.stuffOnTile.Any() && f.faction == Faction.Player)));
            count = wood.itemsOnTile.Count();
            return wood;
        }

        /// <summary>Job 35: belts laid beyond an inserter take the wood it lifts off the ground and carry it to their far end
        /// (laying a belt over the wood itself would clear the tile).</summary>
        [Fact]
        public void BeltsCarryWoodToTheirFarEnd()
        {
            StartMap();
            var wood = WoodTile(5, out int count);
            Run("key Conv", $"point {wood.x} {wood.y - 2}", "frames 3", "key Mouse0", "frames 3", $"point {wood.x} {wood.y - 5}", "frames 3", "key Mouse0", "frames 3", "key Cancel");
            Build("Inserter", wood.x, wood.y - 1, rotation: 180);
            var far = TileManager.Get(wood.x, wood.y - 5);
            RunUntil(() => far.itemsOnTile.Count() == count, 1500);
            Assert.Empty(wood.itemsOnTile);
        }

        /// <summary>Job 36: an inserter placed after a tile with wood lifts the wood over itself onto the tile beyond.</summary>
        [Fact]
        public void AnInserterMovesWoodOverItself()
        {
            StartMap();
            var wood = WoodTile(2, out int count);
            Build("Inserter", wood.x, wood.y - 1, rotation: 180);
            Assert.NotNull(TileManager.Get(wood.x, wood.y - 1).stuffOnTile.FirstComponent<InserterCC>());
            var beyond = TileManager.Get(wood.x, wood.y - 2);
            RunUntil(() => beyond.itemsOnTile.Count() == count, 1500);
            Assert.Empty(wood.itemsOnTile);
        }

        /// <summary>Job 36: wood an inserter lifts onto a depot's entry hopper is carried by the depot's crane to its exit hopper,
        /// once the exit hopper's filter is set to wood.</summary>
        [Fact]
        public void ADepotCranesWoodFromItsEntryToItsExitHopper()
        {
            StartMap();
            var wood = WoodTile(4, out int count, 1);
            Build("Depot", wood.x, wood.y - 3);
            var depot = Object.FindObjectOfType<DepotStorageCC>();
            RunUntil(() => depot.GetComponent<ConstructionJobCC>() == null, 3000); // settlers build it; its crane comes with the finished building
            Build("EntryHopper", wood.x, wood.y - 2);
            Build("ExitHopper", wood.x + 1, wood.y - 2);
            var exit = TileManager.Get(wood.x + 1, wood.y - 2);
            // Selects the exit hopper (a settler passing by may take the click: the player clicks again) and ticks wood in its filter.
            for (int i = 0; i < 5 && Object.FindObjectOfType<InfoPanelController>().selectedGameObject != exit.hopper.gameObject; i++)
                Run($"point {exit.x} {exit.y}", "frames 2", "key Mouse0", "frames 3");
            Run("invoke TypeFilterIPC.ToggleGood Wood");
            Assert.Contains(Resolve<ObjectTypeRepo>().Get("Wood"), exit.hopper.GetComponent<ExitHopperCC>().typeFilter.acceptedtypes);
            Build("Inserter", wood.x, wood.y - 1, rotation: 180);
            RunUntil(() => exit.itemsOnTile.Count() == count, 2000);
            Assert.Empty(wood.itemsOnTile);
        }

        /// <summary>Job 36: wood an inserter lifts onto an entry hopper standing on a garbage dump is craned in as garbage,
        /// which decomposes (after its DecompositionTime, 20 s) until nothing of it is left.</summary>
        [Fact]
        public void AGarbageDumpTurnsWoodIntoGarbageThatDecomposes()
        {
            StartMap();
            var wood = WoodTile(4, out int count, 1);
            var items = wood.itemsOnTile.ToList();
            Build("GarbageDump", wood.x, wood.y - 3);
            var dump = Object.FindObjectOfType<GarbageDumpCC>();
            RunUntil(() => dump.GetComponent<ConstructionJobCC>() == null, 3000);
            Build("EntryHopper", wood.x, wood.y - 2);
            Assert.Contains(TileManager.Get(wood.x, wood.y - 2).hopper.GetComponent<EntryHopperCC>(), dump.hoppers.EntryHoppers);
            Build("Inserter", wood.x, wood.y - 1, rotation: 180);
            RunUntil(() => Objects("Garbage").Any(g => g.GetTile()?.garbageDump == dump), 2000); // the first wood came in as garbage
            Assert.True(items.Count(i => i == null) >= 1);
            RunUntil(() => items.All(i => i == null) && Objects("Garbage").Length == 0, 2000); // all wood taken in, all garbage gone
        }

        /// <summary>Job 36: a filter inserter with wood unticked in its filter leaves the wood an inserter hands it.</summary>
        [Fact]
        public void AFilterInserterSetAgainstWoodLeavesIt()
        {
            StartMap();
            var wood = WoodTile(4, out int count);
            Build("FilterInserter", wood.x, wood.y - 3, rotation: 180);
            var filter = TileManager.Get(wood.x, wood.y - 3).stuffOnTile.FirstComponent<FilterInserterCC>();
            for (int i = 0; i < 5 && Object.FindObjectOfType<InfoPanelController>().selectedGameObject != filter.gameObject; i++)
                Run($"point {wood.x} {wood.y - 3}", "frames 2", "key Mouse0", "frames 3");
            Run("invoke TypeFilterIPC.ToggleGood Wood"); // the filter starts with every type ticked
            Assert.DoesNotContain(Resolve<ObjectTypeRepo>().Get("Wood"), filter.typeFilter.acceptedtypes);
            Build("Inserter", wood.x, wood.y - 1, rotation: 180);
            var between = TileManager.Get(wood.x, wood.y - 2);
            RunUntil(() => between.itemsOnTile.Count() == count, 1500);
            Run("frames 300");
            Assert.Equal(count, between.itemsOnTile.Count());
            Assert.Empty(TileManager.Get(wood.x, wood.y - 4).itemsOnTile);
        }

        /// <summary>Job 34: wood lying in a stockpile that takes wood stays there until the player, with that stockpile
        /// selected, right-clicks a second wood stockpile: the logistics system then has settlers carry it over.</summary>
        [Fact]
        public void AStockpileLinkedToAnotherSendsItsWoodThere()
        {
            StartMap();
            var wood = WoodTile(3, out _, dz: 1); // towards +z: a settler of the start stands idle on the tile after the first wood towards -z
            var items = wood.itemsOnTile.ToList();
            string At(int d) => $"point {wood.x} {wood.y + d}";
            var from = Stockpile("Wood", At(1), $"drag {wood.x} {wood.y + 1} {wood.x} {wood.y}"); // over the wood and the tile after it (a click away from a drag's start selects an area)
            Assert.Same(from, wood.zone);
            var to = Stockpile("Wood", At(3), At(3), "frames 3", "key Mouse0");
            Run(At(1), "frames 3", "key Mouse0", "frames 3", At(3), "frames 3", "key Mouse1", "frames 3");
            Assert.Contains(to, from.GetLogisticsTargets());
            RunUntil(() => items.All(i => i.GetTile() == to.tiles[0]), 2000);
        }

        /// <summary>Job 35: the height key in the conveyor tool sends the belt up a ramp and, pressed again, down one; the wood
        /// an inserter lifts on rides up, along the high belt and down to the far end.</summary>
        [Fact]
        public void BeltsCarryWoodUpAndDownRamps()
        {
            StartMap();
            var wood = WoodTile(7, out int count, dx: 1, dz: 0); // towards +x, where the start leaves room for seven tiles
            string At(int d) => $"point {wood.x + d} {wood.y}";
            Run("key Conv", At(2), "frames 3", "key Mouse0", "frames 3", At(3), "frames 3", "key Mouse0", "frames 3", // two low belts
                "key CycleVariation", At(5), "frames 3", "key Mouse0", "frames 3", // a ramp up and a high belt
                "key CycleVariation", At(7), "frames 3", "key Mouse0", "frames 3", "key Cancel"); // a ramp down and a low belt
            Assert.Equal(new[] { "ConveyorBeltRampUp", "ConveyorBeltHigh", "ConveyorBeltRampDown", "ConveyorBeltStraight" },
                Enumerable.Range(4, 4).Select(d => TileManager.Get(wood.x + d, wood.y).belt?.GetObjectType().name));
            Build("Inserter", wood.x + 1, wood.y, rotation: 90);
            var far = TileManager.Get(wood.x + 7, wood.y);
            RunUntil(() => far.itemsOnTile.Count() == count, 1500);
        }

        /// <summary>Job 35: a belt laid from the middle of another turns that tile into a distributor with two outputs, the belt
        /// on and the branch, each link marked; a branch from the belt's first tile makes a second distributor, which marks its own
        /// links. The wood is handed on to one of the outputs.</summary>
        [Fact]
        public void ABranchMakesADistributorThatPassesTheWoodOn()
        {
            StartMap();
            var wood = WoodTile(5, out _, 1);
            string At(int dx, int d) => $"point {wood.x + dx} {wood.y - d}";
            Run("key Conv", At(0, 2), "frames 3", "key Mouse0", "frames 3", At(0, 5), "frames 3", "key Mouse0", "frames 3", "key Cancel"); // a belt along z
            foreach (int d in new[] { 4, 2 }) // a branch from its middle, then one from its first tile
                Run("key Conv", At(0, d), "frames 3", "key Mouse0", "frames 3", At(1, d), "frames 3", "key Mouse0", "frames 3", "key Cancel");
            var distributor = TileManager.Get(wood.x, wood.y - 4).belt;
            Assert.Equal("ConveyorDistributor", distributor?.GetObjectType().name);
            Tile end = TileManager.Get(wood.x, wood.y - 5), branch = TileManager.Get(wood.x + 1, wood.y - 4);
            Assert.Equal(new[] { end, branch }.OrderBy(t => t.x), distributor.outs.Select(o => o.nextBelt.tile).OrderBy(t => t.x));
            Assert.Equal(new[] { "ConveyorDistPart", "ConveyorDistPart", "ConveyorDistPartIn" }, distributor.distVisualization.objects.Select(o => o.name).OrderBy(n => n)); // a marker per output and input
            var first = TileManager.Get(wood.x, wood.y - 2).belt;
            Assert.Equal(2, first.distVisualization.objects.Count(o => o != null)); // the second distributor's two outputs
            Assert.All(new[] { distributor, first }, d => Assert.All(d.distVisualization.objects, o => Assert.True(Vector3.Distance(o.transform.position, d.transform.position) < 1))); // each around its own tile
            Build("Inserter", wood.x, wood.y - 1, rotation: 180);
            RunUntil(() => end.itemsOnTile.Any() || branch.itemsOnTile.Any(), 1500);
        }
    }
}
