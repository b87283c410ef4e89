/*
 * Exercises the game's infrastructure against the engine shared by the "Engine" test collection.
 * An InfoCollection is filled with component infos and queried by type. A MapInfo is written with
 * JsonUtility and read back. Game objects are reserved and freed through the reservation
 * extensions. Each named scene is loaded to check that its installer sets the injection fast path.
 * Every test starts from EngineLoop.Reset, and the reservation test also clears ReservedResources,
 * so state from one test does not carry into the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>InfoCollection lookups and save round trip; the reservation rules.</summary>
    [Collection("Engine")]
    public class InfrastructureTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one; the
        /// shared "Engine" collection keeps these classes from running in parallel on the same
        /// engine state.
        /// </summary>
        public InfrastructureTests() => EngineLoop.Reset();

        /// <summary>
        /// Counts PostInit calls, so the test can check that Init runs it exactly once after taking
        /// the elements.
        /// </summary>
        private class Probe : InfoCollection
        {
            public int postInits;
            public Probe() : base("dir/probe", "probe") { }
            public override void PostInit() => postInits++;
        }

        [Fact]
        public void InfoCollectionLookupNamesAndPostInit()
        {
            var probe = new Probe();
            // Two TerrainInfo entries let the test tell the single-result lookups, which give the
            // first match (Tier 1), from CIs, which gives every match in list order.
            probe.Init(new List<ComponentInfo> {new MapSizeInfo {Size = 8}, new TerrainInfo {Tier = 1}, new TerrainInfo {Tier = 2}});

            Assert.Equal(1, probe.postInits);
            Assert.All(probe.elements, e => Assert.Equal("probe", e.name));
            Assert.Equal(8, probe.CINN<MapSizeInfo>().Size);
            Assert.Equal(new[] {1, 2}, probe.CIs<TerrainInfo>().Select(t => t.Tier));
            Assert.True(probe.HasCI<TerrainInfo>(out var first) && first.Tier == 1);
            // For the same absent ShaderInfo, CI and HasCI answer null and false, while CINN
            // throws NullReferenceException.
            Assert.Null(probe.CI<ShaderInfo>());
            Assert.False(probe.HasCI<ShaderInfo>());
            Assert.Throws<NullReferenceException>(() => probe.CINN<ShaderInfo>());

            // Add names an unnamed component after the collection; AddRange keeps the names.
            probe.Add(new ShaderInfo());
            probe.AddRange(new ComponentInfo[] {new MapSizeInfo {name = "MapSizeTiny"}});
            Assert.Equal("probe", probe.CINN<ShaderInfo>().name);
            // Last() is needed because the MapSizeInfo passed to Init is still first in the list.
            Assert.Equal("MapSizeTiny", probe.CIs<MapSizeInfo>().Last().name);
        }

        [Fact]
        public void MapInfoSurvivesJsonUtility()
        {
            // The map is built and then loaded with no active container set.
            ExtInjection.activeContainer = null;
            var map = new MapInfo("<map>", "<map>") {MapSeed = 42};
            map.AddRange(new ComponentInfo[] {new MapSizeInfo {name = "MapSizeSmall", Size = 16}, new TerrainInfo {name = "TerrainGrassland", Tier = 3}});

            // A full round trip: the loaded copy must keep the seed, the name, and each element's
            // fields, concrete type and order, as the GetType check at the end shows.
            var loaded = JsonUtility.FromJson<MapInfo>(JsonUtility.ToJson(map));

            Assert.Equal(42, loaded.MapSeed);
            Assert.Equal("<map>", loaded.name);
            Assert.Equal(16, loaded.CINN<MapSizeInfo>().Size);
            Assert.Equal("MapSizeSmall", loaded.CINN<MapSizeInfo>().name);
            Assert.Equal(3, loaded.CINN<TerrainInfo>().Tier);
            Assert.Equal(new[] {typeof(MapSizeInfo), typeof(TerrainInfo)}, loaded.elements.Select(e => e.GetType()));
        }

        [Fact]
        public void ReservationRules()
        {
            // Reservations live in static state, so clearing it first keeps items reserved by
            // earlier tests out of the checks.
            ReservedResources.Clear();
            object owner = new object(), other = new object();
            var item = new GameObject("item");
            var free = new GameObject("free");
            var dead = new GameObject("dead");
            // A destroyed object, like null, must be dropped by AvailableElements together with
            // the reserved item, which leaves only free.
            UnityEngine.Object.DestroyImmediate(dead);

            Assert.True(owner.Reserve(item));
            Assert.False(item.Available());
            Assert.Same(owner, item.ReservedBy());

            // The first owner keeps the item, whether the second asks loudly or quietly.
            Assert.False(other.Reserve(item));
            Assert.False(other.ReserveSafe(item));
            Assert.Same(owner, item.ReservedBy());

            Assert.Equal(new[] {free}, new[] {item, free, dead, null}.AvailableElements());

            // Items held for belts and inserters stay available to them only.
            ReservedResources.OnlyForConveyorsAndInserters.Reserve(free);
            // Reserving for conveyors and inserters hides free from plain AvailableElements but
            // keeps it in the conveyor variant, which still leaves out item because owner holds
            // it.
            Assert.Empty(new[] {free}.AvailableElements());
            Assert.Equal(new[] {free}, new[] {item, free}.AvailableElementsForConveyorsAndInserters());

            // Freeing does not ask who holds the item.
            other.Free(item, free);
            Assert.True(item.Available() && free.Available());
            Assert.Null(item.ReservedBy());
            // A null object counts as unavailable.
            Assert.False(ExtGameObjectReservation.Available(null));
        }

        [Fact]
        public void InjectionFastPathResolvesInEveryScenesInstaller()
        {
            Host.Engine.Boot();
            foreach (var scene in new[] {SceneNames.MainMenu, SceneNames.GameLoader, SceneNames.WorldMap})
            {
                // Clearing the fast path before each load shows that each scene's own installers
                // set it, rather than a value left over from the previous scene.
                ExtInjection.injectionFastPath = null;
                UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
                // The fast path must carry the very container that became active during this load,
                // and it must have a signal bus.
                Assert.Same(ExtInjection.activeContainer, ExtInjection.injectionFastPath.NN("fast path in " + scene).diContainer);
                Assert.NotNull(ExtInjection.injectionFastPath.signalBus);
            }
        }
    }
}
