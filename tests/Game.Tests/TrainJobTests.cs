using System;
using System.Linq;
using Game.Model.Factories.MonoInstallers.Semaphore;
using Game.Model.Factories.MonoInstallers.Track;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Issue 18: trains on tracks laid with the track tool, between stations, held by semaphores.</summary>
    [Collection("Engine")]
    public class TrainJobTests
    {
        /// <summary>Clicks the world tile (x, z): the mouse is moved there, the cursor settles, then a press.</summary>
        static void Click(float x, float z, string key = "Mouse0") => Run($"point {x} {z}", "frames 10", $"key {key}", "frames 1");

        static void RunUntil(Func<bool> done, int max) => Assert.True(Play.RunUntil(done, max));

        /// <summary>
        /// A small map with the Railway modifier (track parts lying about); once the camera has zoomed out, the track tool lays
        /// a straight line x 0..11 at z 9 (turned right to run along x), then the build panel places station A over x 0..2,
        /// station B over x 9..11 and the train factory over x 3..5.
        /// </summary>
        static (TrainStationCC a, TrainStationCC b) StartRailway()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "frames 1", "click PanelModifiers/Railway", "click PanelControls/Start", "frames 200", "key space", "key Speed4", "frames 330");
            Run("key Track", "key RotateRight");
            Click(0, 9);
            Click(11.3f, 9); // the cursor right of the tile's centre: the last piece points on along x
            Run("key Cancel", "invoke BuildPanel.ActivatePanel", "frames 1", "invoke BuildPanel.OnClickBuildingType TrainStation");
            Click(1, 9);
            Click(10, 9);
            Run("invoke BuildPanel.OnClickBuildingType TrainFactory");
            Click(4, 9);
            Run("key Cancel", "frames 2");
            var stations = Object.FindObjectsOfType<TrainStationCC>().OrderBy(s => s.transform.position.x).ToArray();
            Assert.Equal(2, stations.Length);
            return (stations[0], stations[1]);
        }

        /// <summary>Selects the factory, buys a train there and, with its locomotive selected, right-clicks the given stations into its schedule.</summary>
        static Train BuyTrain(params TrainStationCC[] schedule)
        {
            Click(4, 9);
            Run("invoke TrainFactoryIPC.BuildTrain TrainLocomotive", "frames 2");
            var train = Object.FindObjectsOfType<LocomotiveCC>().Select(l => l.train).Single(t => !t.GetSchedule().Any());
            foreach (var s in schedule) Click(s.transform.position.x, 9, "Mouse1");
            Assert.Equal(schedule, train.GetSchedule());
            return train;
        }

        [Fact]
        public void Job38_ATrainLaidBoughtAndScheduledDrivesBetweenTwoStationsAndCarriesWood()
        {
            var (a, b) = StartRailway();
            Assert.Equal(12, Resolve<TrackNetworkManager>().trackNodes.Count); // twelve pieces, each linked to its neighbours
            Assert.All(Object.FindObjectsOfType<TrackCC>(), t => Assert.Equal("TracksStraight", t.GetObjectType().name));
            foreach (var s in new[] { a, b }) Run($"point {s.transform.position.x} 9", "frames 10", "key Mouse0", "frames 1", "invoke TypeFilterIPC.ToggleGood Wood"); // both stations take Wood
            Click(1, 9);
            Click(10, 9, "Mouse1"); // with A selected, a right-click on B: A hands its goods on to B
            Assert.Contains(b, a.GetLogisticsTargets());
            var train = BuyTrain(b, a);
            Assert.Equal(3, train.wagons.Count); // the factory's size: the locomotive and two wagons
            RunUntil(() => b.registeredTrains.Contains(train), 1500); // arrived at B, waits there
            Assert.True(train.locomotive.waitAtStation);
            Assert.InRange(train.wagons.Max(w => w.transform.position.x), 10, 11.5f); // its front at B's far end
            // settlers build the stations; a built station's crane sends the train on when there is nothing to load
            RunUntil(() => a.registeredTrains.Contains(train), 4000);
            Assert.InRange(train.wagons.Min(w => w.transform.position.x), -0.5f, 1); // and now at A's
            // settlers carry Wood into A; A's crane loads it onto a wagon, B's crane unloads it into B's storage
            RunUntil(() => train.Cargo.Any(), 4000);
            var wood = train.Cargo.First();
            RunUntil(() => b.storage.StoredItems().Contains(wood), 2000);
        }

        [Fact]
        public void Job38_ASecondTrainIsHeldAtTheRedSemaphoreBeforeTheOccupiedSection()
        {
            var (_, b) = StartRailway();
            var first = BuyTrain(b);
            RunUntil(() => b.registeredTrains.Contains(first), 1500); // it waits at B: B's section stays reserved
            Run("invoke BuildPanel.ActivatePanel", "frames 1", "invoke BuildPanel.OnClickBuildingType TracksSemaphore", "key RotateRight"); // facing +x, towards B
            Click(8, 9);
            Run("key Cancel", "frames 2");
            var semaphore = Object.FindObjectOfType<SemaphoreCC>();
            Assert.NotNull(semaphore);
            Run("frames 2");
            Assert.True(semaphore.Red());
            var second = BuyTrain(b);
            Run("frames 300");
            Assert.NotNull(second.path); // it has its way to B
            Assert.False(second.locomotive.moveChecker.ShouldDrive(second)); // the red semaphore ahead holds it
            Assert.Equal(0, second.locomotive.speed);
            Assert.InRange(second.locomotive.transform.position.x, 2.5f, 5.5f); // still on the factory's track, B not reached
            Assert.DoesNotContain(second, b.registeredTrains);
        }
    }
}
