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
    /// <summary>Trains on tracks laid with the track tool, between stations, held by semaphores.</summary>
    [Collection("Engine")]
    public class TrainJobTests
    {
        /// <summary>Clicks the world tile (x, z): the mouse is moved there, the cursor settles, then a press.</summary>
        static void Click(float x, float z, string key = "Mouse0") => Run($"point {x} {z}", "frames 10", $"key {key}", "frames 1");

        static void RunUntil(Func<bool> done, int max) => Assert.True(Play.RunUntil(done, max));

        /// <summary>
        /// A small map with the Railway modifier (track parts lying about); once the camera has zoomed out, the track tool lays
        /// a straight line x 0..11 at z 8 (turned right to run along x), then the build panel places station A over x 0..2,
        /// station B over x 9..11 and the train factory over x 3..5.
        /// </summary>
        static (TrainStationCC a, TrainStationCC b) StartRailway()
        {
            StartTrackTool();
            Click(0, 8);
            Click(11.3f, 8); // the cursor right of the tile's centre: the last piece points on along x
            Run("key Cancel", "invoke BuildPanel.ActivatePanel", "frames 1", "invoke BuildPanel.OnClickBuildingType TrainFactory");
            Click(4, 8);
            Run("invoke BuildPanel.OnClickBuildingType TrainStation");
            Click(1, 8);
            Click(10, 8);
            Run("key Cancel", "frames 2");
            var stations = Object.FindObjectsOfType<TrainStationCC>().OrderBy(s => s.transform.position.x).ToArray();
            Assert.Equal(2, stations.Length);
            return (stations[0], stations[1]);
        }

        /// <summary>Starts the small Railway map; once the camera has zoomed out, takes the track tool turned to run along x.</summary>
        static void StartTrackTool()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "frames 1", "click PanelModifiers/Railway", "click PanelControls/Start", "frames 200", "key space", "key Speed4", "frames 330");
            Run("key Track", "key RotateRight");
        }

        /// <summary>Selects the factory at x, buys a train there and, with its locomotive selected, right-clicks the given stations into its schedule.</summary>
        static Train BuyTrain(params TrainStationCC[] schedule) => BuyTrainAt(4, 8, schedule);

        static Train BuyTrainAt(int x, int z, params TrainStationCC[] schedule)
        {
            Select(Object.FindObjectOfType<TrainFactoryCC>(), x, z);
            Run("invoke TrainFactoryIPC.BuildTrain TrainLocomotive", "frames 2");
            var train = Object.FindObjectsOfType<LocomotiveCC>().Select(l => l.train).Single(t => !t.GetSchedule().Any());
            foreach (var s in schedule) Click(s.transform.position.x, s.transform.position.z, "Mouse1");
            Assert.Equal(schedule, train.GetSchedule());
            return train;
        }

        [Fact]
        public void Job38_ATrainLaidBoughtAndScheduledDrivesBetweenTwoStationsAndCarriesWood()
        {
            var (a, b) = StartRailway();
            Assert.Equal(12, Resolve<TrackNetworkManager>().trackNodes.Count); // twelve pieces, each linked to its neighbours
            Assert.All(Object.FindObjectsOfType<TrackCC>(), t => Assert.Equal("TracksStraight", t.GetObjectType().name));
            foreach (var s in new[] { a, b }) Run($"point {s.transform.position.x} 8", "frames 10", "key Mouse0", "frames 1", "invoke TypeFilterIPC.ToggleGood Wood"); // both stations take Wood
            Click(1, 8);
            Click(10, 8, "Mouse1"); // with A selected, a right-click on B: A hands its goods on to B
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
            Click(8, 8);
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

        /// <summary>
        /// The track tool lays, along z 9, three straights (the factory's), then with the height toggled a ramp up (two halves) and a
        /// bridge, with it toggled back a ramp down, then a left curve, a straight and a left curve back along z 11, where station B
        /// stands; the train bought at the factory drives up, over the bridge, down and round both curves to B.
        /// </summary>
        [Fact]
        public void Job38_ATrainDrivesOverARampABridgeAndTwoCurvesToTheStation()
        {
            StartTrackTool();
            Click(0, 9);
            Click(2.3f, 9);
            Run("key CycleVariation");
            Click(5.3f, 9);
            Run("key CycleVariation");
            Click(7.3f, 9);
            Click(7.7f, 11); // up to (8, 11), the last piece pointing on to -x
            Click(3.7f, 11);
            Run("key Cancel", "invoke BuildPanel.ActivatePanel", "frames 1", "invoke BuildPanel.OnClickBuildingType TrainStation");
            Click(5, 11);
            Run("invoke BuildPanel.OnClickBuildingType TrainFactory");
            Click(1, 9);
            Run("key Cancel", "frames 2");
            var laid = Enumerable.Range(0, 9).Select(x => TileManager.Get(x, 9).stuffOnTile.Single(o => o.GetComponent<TrackCC>() != null).GetObjectType().name);
            Assert.Equal(new[] { "TracksStraight", "TracksStraight", "TracksStraight", "TracksRamp1", "TracksRamp2", "TracksBridge", "TracksRamp2", "TracksRamp1", "TracksCurve" }, laid);
            Assert.Equal("TracksCurve", TileManager.Get(8, 11).stuffOnTile.Single(o => o.GetComponent<TrackCC>() != null).GetObjectType().name);
            var b = Object.FindObjectOfType<TrainStationCC>();
            var train = BuyTrainAt(1, 9, b);
            float top = 0; // the locomotive's greatest height on the way
            for (int i = 0; i < 60 && !b.registeredTrains.Contains(train); i++, top = Math.Max(top, train.locomotive.transform.position.y)) Run("frames 5");
            Assert.Contains(train, b.registeredTrains);
            Assert.InRange(top, 1, 1.1f); // over the bridge, a tile high
            Assert.InRange(train.wagons.Min(w => w.transform.position.x), 3.5f, 4.5f); // its front at B's far end, x 4
            Assert.All(train.wagons, w => Assert.Equal(11, w.transform.position.z, 1));
        }

        /// <summary>
        /// A road laid across the line at x 6 crosses the track; a railway crossing set beside it at (5, 7), facing the line, stands
        /// open and closes its gate while the bought train holds the line. With a semaphore at x 8 before B (where that train
        /// waits) and a pre-signal at x 7 before it, a second train sets the pre-signal to yellow, which holds it.
        /// </summary>
        [Fact]
        public void Job38_ARailwayCrossingClosesForATrainAndAPreSignalHoldsTheNextTrain()
        {
            var (_, b) = StartRailway();
            Run("key Road", "invoke BuildTools.RoadLayer.StartNewRoad Road");
            Click(6, 7);
            Click(6, 10);
            Run("key Cancel", "invoke BuildPanel.ActivatePanel", "frames 1", "invoke BuildPanel.OnClickBuildingType RailwayCrossing");
            Assert.True(TileManager.Get(6, 8).road != null && TileManager.Get(6, 8).HasTrack); // the road crosses the track
            Click(5, 7);
            Run("key Cancel", "frames 30");
            var gate = Object.FindObjectOfType<RailwayCrossingCC>().transform.GetChild(0);
            Assert.Equal(75, Quaternion.Angle(gate.localRotation, Quaternion.identity), 0); // open
            var first = BuyTrain(b);
            RunUntil(() => first.locomotive.transform.position.x > 10, 1500); // over the crossing to B (whose crane may send it on at once: nothing to load)
            Assert.Equal(0, Quaternion.Angle(gate.localRotation, Quaternion.identity), 0); // closed while the train holds the line
            Run("invoke BuildPanel.ActivatePanel", "frames 1", "invoke BuildPanel.OnClickBuildingType TracksSemaphore", "key RotateRight");
            Click(8, 8);
            Run("invoke BuildPanel.OnClickBuildingType TracksSemaphorePre", "key RotateRight");
            Click(7, 8);
            Run("key Cancel", "frames 2");
            var pre = Object.FindObjectsOfType<SemaphoreCC>().Single(s => s.GetObjectType().name == "TracksSemaphorePre");
            Assert.True(pre.Green());
            var second = BuyTrain(b);
            Run("frames 100");
            Assert.True(pre.Yellow()); // the section after the next one is held by the first train
            Assert.False(pre.Green(second));
            Assert.Equal(0, second.locomotive.speed);
            Assert.InRange(second.locomotive.transform.position.x, 2.5f, 5.5f);
        }
    }
}
