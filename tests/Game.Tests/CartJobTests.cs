using System.Linq;
using Xunit;
using Object = UnityEngine.Object;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Overhead conveyors and their cart between stations.</summary>
    [Collection("Engine")]
    public class CartJobTests
    {
        /// <summary>
        /// Job 37: beyond a tile with wood, the overhead line is dragged out first (its cart appears on its first piece), then a
        /// station at each end; with station A selected, a right-click on B links them. An inserter lifts wood onto A; the cart
        /// fetches it and lowers it onto B.
        /// </summary>
        [Fact]
        public void Job37_ACartCarriesWoodFromOneStationToTheLinkedOne()
        {
            // the camera zooms out before the mouse points at tiles; the game is sped up only then: at four times the speed a
            // settler would by now sleep on a station's tile, and the click meant for the station would select the settler
            StartSkirmish("frames 330", "key Speed4");
            var wood = Objects("Wood").Select(w => w.GetTile()).First(t => t != null && Enumerable.Range(1, 5)
                .All(d => TileManager.Get(t.x, t.y + d) is Tile f && !f.stuffOnTile.Any() && f.faction == Faction.Player));
            int x = wood.x, z = wood.y;
            Build("OverheadConveyor", x, z + 3, z + 4);
            Build("OverheadConveyorStation", x, z + 2);
            Build("OverheadConveyorStation", x, z + 5);
            Run("frames 10");
            var cart = Assert.Single(Object.FindObjectsOfType<OverheadConveyorCartCC>()); // one network, one cart
            var a = TileManager.Get(x, z + 2).stuffOnTile.FirstComponent<OverheadConveyorCC>();
            Select(a, x, z + 2);
            Run($"point {x} {z + 5}", "frames 10", "key Mouse1", "frames 1");
            var b = TileManager.Get(x, z + 5);
            Assert.Equal(b.stuffOnTile.FirstComponent<OverheadConveyorCC>(), Assert.Single(a.linkedStations));
            Build("Inserter", x, z + 1);
            Assert.True(RunUntil(() => b.itemsOnTile.Any(), 1000));
            Assert.Equal("Wood", b.itemsOnTile.Single().GetObjectType().name);
            Assert.Equal(b, TileManager.Get(cart));
        }
    }
}
