using System.Linq;
using UnityEngine;
using Xunit;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Jobs 42-48 (production, mining, farming, animals) from the program's start, with a player's typed input.</summary>
    [Collection("Engine")]
    public class ProductionJobTests
    {
        static int Count(string type) => Object.FindObjectsOfType<Transform>().Count(t => t.gameObject.HasMeta() && t.gameObject.GetObjectType().name == type);

        /// <summary>Boots like the host, reaches a running skirmish map and sets the game speed to 4.</summary>
        static void StartMap() => StartSkirmish("frames 200", "key Speed4");

        /// <summary>Points the mouse at the first object of the type standing in the player's territory.</summary>
        static string PointAtOwn(string type)
        {
            var go = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                           .First(g => g.HasMeta() && g.GetObjectType().name == type && TileManager.Get(g)?.faction == Faction.Player);
            return $"point {Mathf.Round(go.transform.position.x)} {Mathf.Round(go.transform.position.z)}";
        }

        /// <summary>Job 42: the Plank is picked in the Sawmill's production selector after settlers have looked at the idle Sawmill; settlers carry in
        /// 2 Wood and 1 Plank comes out.</summary>
        [Fact]
        public void ASawmillTurnsTwoWoodIntoAPlank()
        {
            StartMap();
            int wood = Count("Wood");
            Build("Sawmill", 8, 8);
            var sawmill = Object.FindObjectOfType<ManualWorkshopCC>();
            Assert.Empty(sawmill.jobs); // two recipes: none runs until one is picked
            Run("frames 400"); // settlers look at the idle Sawmill before the player picks its recipe
            Select(sawmill, 8, 8);
            Run("click ProductionSelectorIPC/Plank", "frames 1");
            Assert.Equal("Wood,Wood=>Plank", Assert.Single(sawmill.jobs).ToString());
            Assert.True(RunUntil(() => Count("Plank") == 1, 3000), $"planks {Count("Plank")}");
            Assert.Equal(wood - 2, Count("Wood"));
        }

        /// <summary>Job 43: a stockpile for Wood is drawn and, selected, right-clicked onto an AutoSawmill as its input; settlers fill the
        /// stockpile and supply the workshop, which turns 2 Wood into a Plank by itself.</summary>
        [Fact]
        public void AnAutoSawmillFedFromItsInputStockpileMakesAPlank()
        {
            StartMap();
            int wood = Count("Wood");
            Build("AutoSawmill", 8, 8);
            var workshop = Object.FindObjectOfType<AutomaticWorkshopCC>();
            Select(workshop, 8, 8);
            Run("click ProductionSelectorIPC/Plank", "frames 1", "key Cancel", "frames 1");
            Run("key Stockpile", "point 4 8", "frames 3", "key Mouse0", "frames 3", "key Cancel", "frames 3");
            Select(Object.FindObjectOfType<StockpileZoneCC>(), 4, 8);
            Run("invoke TypeFilterIPC.ToggleGood Wood", "point 8 8", "frames 3", "key Mouse1", "frames 3");
            Assert.Contains(Object.FindObjectOfType<StockpileZoneCC>(), workshop.inputStockpiles);
            Assert.True(RunUntil(() => Count("Plank") == 1, 4000), $"planks {Count("Plank")}");
            Assert.Equal(wood - 2, Count("Wood"));
        }

        /// <summary>Job 43: a Sawmill makes a Plank from 2 Wood; a Plank stockpile linked as the RecyclingWorkshop's input and a Wood
        /// stockpile as its output; with the Sawmill stopped, a settler recycles the Plank back into the 2 Wood of its recipe.</summary>
        [Fact]
        public void ARecyclingWorkshopTurnsAPlankBackIntoTwoWood()
        {
            StartMap();
            int wood = Count("Wood");
            Build("Sawmill", 10, 3);
            Build("RecyclingWorkshop", 10, 6);
            var sawmill = TileManager.Get(10, 3).stuffOnTile.Single(o => o.GetObjectType().name == "Sawmill").transform;
            Select(sawmill, 10, 3);
            Run("click ProductionSelectorIPC/Plank", "frames 1", "key Cancel", "frames 1");
            Run("key Stockpile", "point 8 3", "frames 3", "key Mouse0", "frames 3", "key Cancel", "frames 3", "key Mouse0", "frames 3", "invoke TypeFilterIPC.ToggleGood Plank",
                "point 10 6", "frames 3", "key Mouse1", "frames 3", "key Cancel", "frames 1");
            Run("key Stockpile", "point 12 6", "frames 3", "key Mouse0", "frames 3", "key Cancel", "frames 3", "key Mouse0", "frames 3", "invoke TypeFilterIPC.ToggleGood Wood",
                "point 10 6", "frames 3", "key Mouse0", "frames 3", "point 12 6", "frames 3", "key Mouse1", "frames 3", "key Cancel", "frames 1");
            var recycler = Object.FindObjectOfType<RecyclingWorkshopCC>();
            Assert.Single(recycler.inputStockpiles);
            Assert.Single(recycler.outputStockpiles);
            Assert.True(RunUntil(() => Count("Plank") == 1, 3000), $"planks {Count("Plank")}");
            Select(sawmill, 10, 3);
            Run("click ProductionSelectorIPC/Plank", "frames 1", "key Cancel", "frames 1");
            Assert.True(RunUntil(() => Count("Plank") == 0, 3000), $"planks {Count("Plank")}");
            Assert.Equal(wood, Count("Wood"));
        }

        /// <summary>Job 45: the mine tool marks a tree; settlers cut it down to a log (the ore half is in the job 51 test: rocks need a pickaxe).</summary>
        [Fact]
        public void MineToolCutsATreeToALog()
        {
            StartMap();
            int wood = Count("Wood");
            Run("key Mine", PointAtOwn("Tree"), "frames 10", "key Mouse0", "frames 1");
            Assert.Single(Object.FindObjectsOfType<MiningJobCC>());
            Assert.True(RunUntil(() => Count("Wood") > wood, 3000), $"wood {Count("Wood")}/{wood}");
            Assert.Empty(Object.FindObjectsOfType<MiningJobCC>());
        }

        /// <summary>Job 51: a marked rock needs tool level 2; a settler equips the pickaxe (level 2) and only then is the rock mined to an ore.</summary>
        [Fact]
        public void APickaxeEquippedUnlocksMiningTheRock()
        {
            StartMap();
            int ore = Count("IronOre");
            Run("key Mine", PointAtOwn("Rock"), "frames 10", "key Mouse0", "frames 1");
            var pickaxe = Object.FindObjectOfType<ToolCC>();
            Assert.True(RunUntil(() => Count("IronOre") > ore, 4000), $"ore {Count("IronOre")}/{ore}, pickaxe owner {pickaxe.owner}");
            Assert.Equal(2, pickaxe.owner.workSystem.skillEvaluator.GetToolLevel("Mining"));
            Assert.All(Resolve<FactionUtil>().All(Faction.Player).Where(a => a != pickaxe.owner), a => Assert.Equal(1, a.workSystem.skillEvaluator.GetToolLevel("Mining")));
        }

        /// <summary>Job 44: a Treadmill is built; a settler takes the Power task and works it, stepping the generator's frames.
        /// (No power consumer exists in the game's code, so the generator's ticks are the result.)</summary>
        [Fact]
        public void ASettlerWorksTheTreadmill()
        {
            StartMap();
            Build("Treadmill", 8, 8);
            var generator = Object.FindObjectOfType<PowerGeneratorCC>().GetComponent<AnimationCC>();
            Assert.True(RunUntil(() => Resolve<FactionUtil>().All(Faction.Player).Any(a => a.workSystem.task?.activetask is Actions.Power), 3000));
            var frames = new System.Collections.Generic.HashSet<int>();
            for (int i = 0; i < 60; i++) { Run("frames 1"); frames.Add(generator.currentFrame); }
            Assert.True(frames.Count > 1, "the generator's frame never moved");
        }
    }
}
