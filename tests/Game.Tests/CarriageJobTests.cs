using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Job 39: carriages between carriage stations, zeppelins between zeppelin stations.</summary>
    [Collection("Engine")]
    public class CarriageJobTests
    {
        static void RunUntil(Func<bool> done, int max, int step = 100) => Assert.True(Play.RunUntil(done, max, step));

        /// <summary>The free stretch of the player's ground, 3 tiles wide (x-1..x+1) and z..z+<paramref name="length"/> long, farthest from the settlers' camp.</summary>
        static Tile FreeStretch(int length) => TileManager.tiles.Cast<Tile>().Where(t => t != null && Enumerable.Range(-1, 3).All(dx => Enumerable.Range(-1, length + 2)
            .All(dz => TileManager.Get(t.x + dx, t.y + dz) is Tile f && !f.stuffOnTile.Any() && !f.itemsOnTile.Any() && f.faction == Faction.Player))).MaxBy(t => t.x);

        /// <summary>Places stations of <paramref name="type"/> from the build panel at A = (x, z) and B = (x, z + 4) and, with A
        /// selected, ticks Wood in its filter and right-clicks B: A hands its goods on to B.</summary>
        static (T a, T b) Stations<T>(string type, Tile at) where T : DepotStorageCC
        {
            Run("invoke BuildPanel.ActivatePanel", "frames 1", $"invoke BuildPanel.OnClickBuildingType {type}");
            foreach (var z in new[] { at.y, at.y + 4 }) Run($"point {at.x} {z}", "frames 10", "key Mouse0", "frames 1");
            Run("key Cancel", "frames 1");
            var a = TileManager.Get(at.x, at.y).stuffOnTile.FirstComponent<T>();
            var b = TileManager.Get(at.x, at.y + 4).stuffOnTile.FirstComponent<T>();
            Select(a, at.x, at.y);
            Run("invoke TypeFilterIPC.ToggleGood Wood", $"point {at.x} {at.y + 4}", "frames 10", "key Mouse1", "frames 1");
            Assert.Equal(new ILogisticsClient[] { b }, a.GetLogisticsTargets());
            return (a, b);
        }

        /// <summary>Once settlers have built the stations and carried wood into A, B is set to take Wood too (earlier, settlers
        /// would fill B straight from the ground); then a vehicle of type <typeparamref name="V"/> lifts wood and brings it into B.</summary>
        static void WoodGoesByVehicle<V>(DepotStorageCC a, DepotStorageCC b, Tile at) where V : Component
        {
            RunUntil(() => a.storage.StoredItems().Any(), 4000);
            Select(b, at.x, at.y + 4);
            Run("invoke TypeFilterIPC.ToggleGood Wood");
            GameObject wood = null;
            RunUntil(() => (wood = Objects("Wood").FirstOrDefault(w => w.transform.parent?.GetComponent<V>() != null)) != null, 2000, 10); // watched closely: the drive is short
            RunUntil(() => b.storage.StoredItems().Contains(wood), 2000);
        }

        [Fact]
        public void Job39_ACarriageDrivesWoodFromOneStationToTheOther()
        {
            StartSkirmish("key Speed4", "frames 330");
            var at = FreeStretch(4);
            var (a, b) = Stations<CarriageStationCC>("CarriageStation", at);
            RunUntil(() => Object.FindObjectsOfType<CarriageCC>().Any(c => c.parentStation == a), 3000); // A, once built, spawns its carriage
            Assert.Equal(new[] { a, b }, Object.FindObjectsOfType<CarriageCC>().Single(c => c.parentStation == a).GetSchedule()); // auto: A and its targets
            WoodGoesByVehicle<CarriageCC>(a, b, at);
        }

        [Fact]
        public void Job39_AZeppelinFliesWoodFromOneStationToTheOther()
        {
            StartSkirmish("key Speed4", "frames 330");
            var at = FreeStretch(4);
            var (a, b) = Stations<ZeppelinStationCC>("ZeppelinStation", at);
            Run("invoke BuildPanel.ActivatePanel", "frames 1", "invoke BuildPanel.OnClickBuildingType ZeppelinDepot", $"point {at.x} {at.y + 2}", "frames 10", "key Mouse0", "frames 1", "key Cancel");
            var depot = TileManager.Get(at.x, at.y + 2).stuffOnTile.FirstComponent<ZeppelinFactoryCC>();
            RunUntil(() => depot.zeppelins.Any(), 3000); // the depot, once built, sends out its zeppelin
            WoodGoesByVehicle<ZeppelinCC>(a, b, at);
        }
    }
}
