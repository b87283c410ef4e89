/*
 * Drives the game's behaviour classes against a small world. The constructor lays out an 8x8 grid
 * of player-claimed grass tiles in TileManager. Type builds ObjectTypes, Place puts a game object
 * at a grid position and records its MetaInfo, and Container wires a DiContainer with an
 * object-type repository and otherwise blank services. Each test builds only what one behaviour
 * needs (workshop recipes, a track network, a pasture or a farm), then checks the recipes, path or
 * task it produces. The static TileManager and MetaRepository state is rebuilt for every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Actions;
using Game.Model.Factories.MonoInstallers.Semaphore;
using Game.Model.Factories.MonoInstallers.Track;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>The game logic of harvest, rail ways, workshop recipes and pasture tasks.</summary>
    [Collection("Engine")]
    public class MissingLogicTests
    {
        /// <summary>An 8x8 map of player ground, as the tile factory leaves it.</summary>
        public MissingLogicTests()
        {
            // TileManager and MetaRepository are static, so they are cleared and rebuilt for every
            // test instead of living with the instance.
            EngineLoop.Reset();
            MetaRepository.Clear();
            // The map size and the tile array must agree; all the TileManager.Get calls below use
            // coordinates from 0 to 7.
            TileManager.mapSize = new MapSizeInfo { Size = 8 };
            TileManager.tiles = new Tile[8, 8];
            var ground = Type("Grass", new TileInfo());
            for (var x = 0; x < 8; x++)
            for (var y = 0; y < 8; y++)
            {
                TileManager.tiles[x, y] = new Tile(x, y, ground, null, null, null, null);
                // Every tile is claimed for Faction.Player, the same faction the colonists get.
                TileManager.tiles[x, y].claim.Set(Faction.Player);
            }
        }

        static ObjectType Type(string name, params ComponentInfo[] infos)
        {
            var type = new ObjectType(name, name);
            // Every type gets a BaseInfo and a ModelInfo after its own infos, and Init runs once
            // on the full list.
            type.Init(infos.Append(new BaseInfo()).Append(new ModelInfo()).ToList());
            return type;
        }

        /// <summary>
        /// The object is named after its type plus " 1", and the grid's y becomes world z at height
        /// zero, so object positions line up with tile coordinates.
        /// </summary>
        static T Place<T>(ObjectType type, int x, int y) where T : Component
        {
            var go = new GameObject(type.name + " 1");
            go.transform.position = new Vector3(x, 0, y);
            // Registers the object under its game object, so code that looks up an object's type
            // through MetaRepository finds it.
            MetaRepository.Dict[go] = new MetaInfo(go.name, type, 0);
            return go.AddComponent<T>();
        }

        /// <summary>Services these tests never reach are left blank.</summary>
        static T Blank<T>() => (T) RuntimeHelpers.GetUninitializedObject(typeof(T));

        /// <summary>
        /// Writes a field by name, public or not, on the runtime type; a private field declared on
        /// a base class is not found this way and leads to a NullReferenceException.
        /// </summary>
        static void Set(object o, string field, object value) =>
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);

        /// <summary>A container with the object types, signals and the task factory the behaviours use.</summary>
        static DiContainer Container(params ObjectType[] types)
        {
            // The repository is created without running a constructor, and its two dictionaries
            // are filled by hand; types are keyed by their lower-cased name, so two types with the
            // same name would make ToDictionary throw.
            var repo = Blank<ObjectTypeRepo>();
            Set(repo, "objecttypes", types.ToDictionary(t => t.name.ToLower()));
            Set(repo, "buffered", new Dictionary<string, ObjectType>());
            var c = new DiContainer();
            SignalBusInstaller.Install(c);
            c.BindInstance(repo);
            c.BindInstance(Blank<TaskTypeRepo>());
            c.BindInstance(Blank<TagRepo>());
            c.BindInstance(Blank<TileEnumerator>());
            // These two are built by the container as singles; the repositories and the tile
            // enumerator stay uninitialized objects.
            c.Bind<InjectionFastPath>().AsSingle();
            c.Bind<TaskFactory>().AsSingle();
            return c;
        }

        static ActorCC Colonist(DiContainer c, int x, int y)
        {
            var actor = Place<ActorCC>(Type("Settler"), x, y);
            actor.faction = Faction.Player;
            // Created through the container so its injected members come from the same bindings.
            actor.colorRestriction = c.Instantiate<ActorColorRestriction>();
            return actor;
        }

        [Fact]
        public void RecipeFoundForItsWorkshop()
        {
            // One Plank type carries a recipe turning Wood into Plank in a Sawmill; Wood is
            // registered too so the input name resolves to a type.
            var c = Container(Type("Plank", new WorkshopRecipeInfo { Workshops = "Sawmill", Inputs = "Wood", Outputs = "Plank" }), Type("Wood"));
            c.Bind<WorkshopRecipeRepository>().AsSingle();
            var sawmill = new ManualWorkshopInfo { name = "Sawmill" };
            var bigSawmill = new ManualWorkshopInfo { name = "BigSawmill", InheritRecipiesFrom = "Sawmill" };
            var bakery = new ManualWorkshopInfo { name = "Bakery" };
            // Injecting each workshop info lets it collect its recipes; BigSawmill names Sawmill
            // in InheritRecipiesFrom and so gets the same Plank output.
            foreach (var w in new[] { sawmill, bigSawmill, bakery }) c.Inject(w);

            // The repository is enumerable and holds exactly one recipe, from the single type
            // carrying a WorkshopRecipeInfo.
            Assert.Single(c.Resolve<WorkshopRecipeRepository>());
            Assert.Equal(new[] { "Plank" }, sawmill.PossibleOutputs.Select(o => o.name));
            Assert.Equal(new[] { "Wood" }, sawmill.recipes.Single().inputs.Select(o => o.name));
            Assert.Equal(new[] { "Plank" }, bigSawmill.PossibleOutputs.Select(o => o.name));
            // Bakery matches no recipe and inherits from nothing, so its recipe list is empty
            // rather than null.
            Assert.Empty(bakery.recipes);
        }

        [Fact]
        public void WayOverASmallTrackNetwork()
        {
            // A straight piece runs half a unit back and forward of its centre and connects one
            // unit ahead and behind along z, so pieces at (2,1) to (2,4) form one chain.
            var straight = new TrackInfo { Points = new[] { Vector3.back / 2, Vector3.forward / 2 }, Connections = new[] { Vector3.forward, Vector3.back } };
            var c = new DiContainer();
            var semaphores = new List<SemaphoreCC>();
            c.BindInstance(semaphores);
            c.BindInstance(new GameObject().AddComponent<NextFrameManager>());
            var network = c.Instantiate<TrackNetworkManager>();
            TrackCC Track(int x, int y)
            {
                var t = Place<TrackCC>(Type("Track", straight), x, y);
                // The TrackInfo is set on the component directly as well as being in the
                // ObjectType's infos.
                t.type = straight;
                network.Register(t);
                return t;
            }

            var line = Enumerable.Range(1, 4).Select(y => Track(2, y)).ToList();
            var apart = Track(5, 2);

            // With line[1] as the third argument, the way from line[0] to line[3] is still the
            // whole line in order, both ends included.
            Assert.Equal(line, network.FindWay(line[0], line[3], line[1]));
            // An end piece links only to its one neighbour: line[0] at y=1 reaches line[1] at y=2,
            // and there is no track at y=0.
            Assert.Equal(new[] { line[1] }, network.trackNodes[line[0]].connectedNodes.Select(n => n.track));
            // apart at (5,2) has no track one unit away along z, so no way reaches it and FindWay
            // gives null.
            Assert.Null(network.FindWay(line[0], apart, null));

            // a semaphore on the second piece facing +z lets trains pass towards +z only
            var semaphore = Place<SemaphoreCC>(Type("Semaphore"), 2, 2);
            semaphores.Add(semaphore);
            // The semaphore is added to the bound list before the network is asked to check it.
            network.CheckSemaphore(semaphore);
            Assert.Equal(line, network.FindWay(line[0], line[3], null));
            Assert.Null(network.FindWay(line[3], line[0], null));
            // Removing line[2] cuts the chain between y=2 and y=4, so even the permitted direction
            // has no way left.
            network.Unregister(line[2]);
            Assert.Null(network.FindWay(line[0], line[3], null));
        }

        [Fact]
        public void TameAndYieldTasksGenerated()
        {
            // The cow yields Milk, and Milk is registered as a type so the yield name resolves.
            var cowType = Type("Cow", new PastureAnimalInfo { Yield = "Milk" });
            var c = Container(cowType, Type("Milk"));
            var pasture = new GameObject("pasture").AddComponent<PastureZoneCC>();
            pasture.animalType = cowType;
            // The pasture is row y=6 from x=0 to x=5, all inside the 8x8 grid.
            pasture.tiles.AddRange(Enumerable.Range(0, 6).Select(x => TileManager.Get(x, 6)));
            var cow = Place<PastureAnimalCC>(cowType, 1, 1);
            cow.type = cowType.CINN<PastureAnimalInfo>();
            var animals = new List<PastureAnimalCC> { cow };
            // pastureAnimals is set by reflection and the same list is bound in the container, so
            // the pasture and the behaviours share one list.
            Set(pasture, "pastureAnimals", animals);
            c.BindInstance(new List<PastureZoneCC> { pasture });
            c.BindInstance(animals);
            var behaviours = c.Instantiate<BehavioursPasture>();
            var colonist = Colonist(c, 2, 2);

            var tame = behaviours.Tame(colonist);
            Assert.IsType<Goto>(tame.actions[0]);
            Assert.IsType<Tame>(tame.actions[1]);
            Assert.Null(behaviours.YieldAnimal(colonist)); // untamed

            cow.SetPasture(pasture);
            // A last yield time far in the past makes the cow due, so the only thing left to
            // supply is an output stockpile.
            cow.lastTimeYielded = -1000;
            pasture.outputStockpiles = new StockpileCollection();
            // Once the cow has its pasture it no longer counts as untamed, so Tame finds no
            // target.
            Assert.Null(behaviours.Tame(colonist)); // no untamed cow left
            Assert.Null(behaviours.YieldAnimal(colonist)); // no output stockpile
            // DispatchProxy.Create builds an IGoodContainer whose every call goes through
            // Stockpile.Invoke; the cast back reaches the proxy's free tile.
            var stockpile = DispatchProxy.Create<IGoodContainer, Stockpile>();
            ((Stockpile) (object) stockpile).free = TileManager.Get(7, 7);
            pasture.outputStockpiles.Add(stockpile);
            var yield = behaviours.YieldAnimal(colonist);
            Assert.IsType<Goto>(yield.actions[0]);
            Assert.IsType<YieldAnimal>(yield.actions[1]);
        }

        [Fact]
        public void GrownPlantIsHarvested()
        {
            // IsCrop marks wheat as a crop for the farm zone to harvest.
            var wheat = Type("Wheat", new PlantInfo { IsCrop = true });
            var c = Container(wheat);
            var farm = new GameObject("farm").AddComponent<FarmZoneCC>();
            farm.tiles.Add(TileManager.Get(4, 4));
            var plant = Place<PlantCC>(wheat, 4, 4);
            // Linked both ways: the plant stands at (4,4), and that tile points back to it.
            TileManager.Get(4, 4).plant = plant;
            c.BindInstance(new List<FarmZoneCC> { farm });
            c.BindInstance(new List<GroveZoneCC>());
            var behaviours = c.Instantiate<BehavioursAgriculture>();
            var colonist = Colonist(c, 2, 2);

            Assert.Null(behaviours.HarvestCrop(colonist)); // still growing
            // With growth at 1 the plant counts as grown, and HarvestCrop stops returning null.
            plant.growth = 1;
            var task = behaviours.HarvestCrop(colonist);
            // The task's second action must be a Harvest that carries this very plant.
            Assert.Same(plant, Assert.IsType<Harvest>(task.actions[1]).plant);
        }

        /// <summary>An output stockpile with one free tile.</summary>
        public class Stockpile : DispatchProxy
        {
            /// <summary>
            /// The tile that GetFreeTiles answers with; it is the only state the proxy holds.
            /// </summary>
            public Tile free;

            /// <summary>
            /// GetFreeTiles returns an array holding the one free tile; other methods with a
            /// value-type result get that type's default (0, false), and void or reference results
            /// get null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == "GetFreeTiles" ? new[] { free }
                : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
