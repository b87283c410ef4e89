using System.Linq;
using UnityEngine;
using Xunit;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Jobs 26-31 (building, construction, territory), typed as a player gives them.</summary>
    [Collection("Engine")]
    public class BuildJobTests
    {
        /// <summary>Boots like the host, reaches a running skirmish map and picks the Hut from the build panel, opened by its button
        /// or by the Misc category key (which also focuses the panel's search box, locking the other keys until a click elsewhere).</summary>
        static void StartMapAndPickHut(string open = "invoke BuildPanel.ActivatePanel")
            => StartSkirmish("frames 30", open, "frames 1", "invoke BuildPanel.OnClickBuildingType Hut");

        /// <summary>Clicks the world tile (x, z): the mouse is moved there, the cursor settles, then a press and a release (the mouse
        /// is moved there again first, as the camera may have scrolled meanwhile).</summary>
        static void Click(int x, int z) => Run($"point {x} {z}", "frames 10", $"point {x} {z}", "key Mouse0", "frames 1");

        static ConstructionJobCC JobAt(int x, int z) => Object.FindObjectsOfType<ConstructionJobCC>().FirstOrDefault(j => TileManager.Get(j) == TileManager.Get(x, z));

        [Fact]
        public void Job26_AHutIsPlacedInTheTerritoryAndRefusedOutsideIt()
        {
            StartMapAndPickHut("key BuildCatMisc");
            Assert.IsType<DoBuild>(Object.FindObjectOfType<InputManager>().currentAction);
            Assert.True(Object.FindObjectOfType<KeyLockManager>().keysLocked);
            var outside = Enumerable.Range(0, 32).Select(x => TileManager.Get(x, 5)).First(t => t != null && t.faction == Faction.Neutral && t.IsBuildable && !t.stuffOnTile.Any());
            Click(outside.x, outside.y); // beyond the border: refused; a click on no UI element takes the focus from the search box
            Assert.Null(JobAt(outside.x, outside.y));
            Assert.False(Object.FindObjectOfType<KeyLockManager>().keysLocked);
            Click(8, 8); // inside the bonfire's claim: a blueprint waiting for settlers
            var job = JobAt(8, 8);
            Assert.NotNull(job);
            Assert.Equal("Hut", job.GetObjectType().name);
            Assert.Equal(Faction.Player, TileManager.Get(8, 8).faction);
            Click(8, 8); // the tile now holds the blueprint: refused, no second one
            Assert.Single(Object.FindObjectsOfType<ConstructionJobCC>(), j => TileManager.Get(j) == TileManager.Get(8, 8));
            Run("key Mine"); // the hotkeys work again
            Assert.IsType<DoMine>(Object.FindObjectOfType<InputManager>().currentAction);
        }

        /// <summary>Job 26: the Outpost is turned and its variation cycled before it is placed (a claim then shows its zone's colour
        /// as its variation); an Alt-click on it picks its type again (the cloner), and the next click places the copy.</summary>
        [Fact]
        public void Job26_AnOutpostIsRotatedAndVariedAndAnAltClickClonesIt()
        {
            StartMapAndPickHut();
            Run("invoke BuildPanel.OnClickBuildingType Outpost");
            var build = (DoBuild)Object.FindObjectOfType<InputManager>().currentAction;
            int variation = build.variation;
            Run("key RotateRight", "key CycleVariation");
            Assert.Equal((90, (variation + 1) % 5), (build.rotation, build.variation));
            Click(8, 8);
            var outpost = TileManager.Get(8, 8).stuffOnTile.First(o => o.name.StartsWith("Outpost"));
            Assert.Equal(90, Mathf.RoundToInt(outpost.transform.eulerAngles.y));
            Run("key Cancel", "drag 8 8 8 8 LeftAlt", "frames 6");
            Assert.Equal("Outpost", ((DoBuild)Object.FindObjectOfType<InputManager>().currentAction).type.name);
        }

        /// <summary>Job 30: the bonfire's zone is given colour 1 from its panel; a selected settler's colour 1 is switched off in its
        /// panel: it may no longer build there, the others still may.</summary>
        [Fact]
        public void Job30_AColourZoneIsWorkedOnlyBySettlersAssignedItsColour()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200", "key space", "frames 3", "point 3 3", "frames 3", "key Mouse0", "frames 2");
            var selected = Object.FindObjectOfType<InfoPanelController>().selectedGameObject.GetComponent<ActorCC>(); // a settler, its panels shown
            Run("frames 300", "invoke ColorZoneAssignmentIPC.ColorToggle 1"); // after the assisted mode's first pass gave all five colours: the panel's second colour off
            var bonfire = TileManager.Get(Object.FindObjectOfType<PlayerClaimCC>());
            Click(bonfire.x, bonfire.y); // selects the bonfire: its panel offers the five colours
            Run("invoke PlayerClaimCC.SetColor 1", "frames 2"); // the panel's second colour
            Assert.Equal(1, TileManager.Get(8, 8).claim.color);
            Run("invoke BuildPanel.ActivatePanel", "frames 1", "invoke BuildPanel.OnClickBuildingType Hut");
            Click(8, 8);
            var job = JobAt(8, 8);
            Assert.False(selected.CanAccess(job));
            Assert.Contains(Object.FindObjectsOfType<ActorCC>(), a => a != selected && a.faction == Faction.Player && a.CanAccess(job));
        }

        [Fact]
        public void Job30_AnOutpostBeyondTheBorderGrowsTheTerritory()
        {
            StartMapAndPickHut();
            var outside = Enumerable.Range(0, 32).Select(x => TileManager.Get(x, 5)).First(t => t != null && t.faction == Faction.Neutral && t.IsBuildable && !t.stuffOnTile.Any());
            Assert.False(outside.visible); // under the fog of war
            int before = Enumerable.Range(0, 32 * 32).Count(i => TileManager.Get(i % 32, i / 32)?.faction == Faction.Player);
            Run("invoke BuildPanel.OnClickBuildingType Outpost"); // may be built outside the territory; built at once
            Click(outside.x, outside.y);
            Run("frames 2"); // the claim reassigns the tiles around it the next frame
            Assert.Equal(Faction.Player, outside.faction);
            Assert.True(outside.visible && Object.FindObjectOfType<FogOfWarController>().revealed[outside.y * 32 + outside.x]); // its sight reveals the fog
            Assert.True(Enumerable.Range(0, 32 * 32).Count(i => TileManager.Get(i % 32, i / 32)?.faction == Faction.Player) > before);
        }

        [Fact]
        public void Job31_ARoadIsLaidAlongThePathBetweenTwoClicks()
        {
            StartMapAndPickHut();
            Run("key Road", "invoke BuildTools.RoadLayer.StartNewRoad Road");
            Click(3, 2); // the road's start
            Click(8, 2); // its end: the path between is laid
            Assert.All(Enumerable.Range(3, 6), x => Assert.NotNull(TileManager.Get(x, 2).road));
        }

        /// <summary>Job 28: the Remove zone tool dragged over a Hut blueprint and the Outpost (built at once from one Wood) cancels
        /// the blueprint outright and deconstructs the Outpost at once, giving the Wood back.</summary>
        [Fact]
        public void Job28_RemoveZoneCancelsABlueprintAndDeconstructsAnOutpostWithItsWoodBack()
        {
            StartMapAndPickHut();
            Click(8, 8);
            var wood = Resolve<ObjectTypeRepo>().Get("Wood");
            int before = Resolve<TagRepo>().CountItems(wood);
            Run("invoke BuildPanel.OnClickBuildingType Outpost");
            Click(9, 8);
            var outpost = TileManager.Get(9, 8).stuffOnTile.First(o => o.name.StartsWith("Outpost"));
            Assert.Equal(before - 1, Resolve<TagRepo>().CountItems(wood));
            Run("key RemoveZone", "drag 8 8 9 8");
            Assert.Null(JobAt(8, 8));
            Assert.True(outpost == null);
            Assert.Equal(before, Resolve<TagRepo>().CountItems(wood));
        }

        /// <summary>Job 29: the built Hut is selected; its upgrade panel's button starts the upgrade: settlers carry the Wood, the Hut
        /// becomes a Cabin blueprint, which they build.</summary>
        [Fact]
        public void Job29_TheBuiltHutIsUpgradedToACabin()
        {
            StartMapAndPickHut();
            Click(8, 8);
            var hut = TileManager.Get(8, 8).stuffOnTile.First(o => o.name.StartsWith("Hut"));
            for (int i = 0; i < 20 && hut.GetComponent<ConstructionJobCC>() != null; i++) Run("frames 200");
            Run("key Cancel");
            Select(hut.transform, 8, 8);
            Run("click UpgradeableBuildingIPC/Upgrade to");
            GameObject Cabin() => TileManager.Get(8, 8).stuffOnTile.FirstOrDefault(o => o.name.StartsWith("Cabin") && o.GetComponent<ConstructionJobCC>() == null);
            for (int i = 0; i < 30 && Cabin() == null; i++) Run("frames 200");
            Assert.True(hut == null);
            Assert.NotNull(Cabin());
            // Job 21: a left click on the builder's message (the hut's upgrade done) selects the builder and moves the camera to its tile; a right click dismisses it.
            Run("key Cancel", "click finished building");
            Assert.NotNull(Resolve<SelectionController>().SelectedObject?.GetComponent<ActorCC>());
            var target = Object.FindObjectOfType<CameraTarget>().transform.position;
            Assert.True(Vector2.Distance(new Vector2(target.x, target.z), new Vector2(8, 8)) < 2); // the builder's tile beside the hut, now a cabin
            int Messages() => Object.FindObjectsOfType<MessagePanelController>().Count(m => m.GetComponentInChildren<TMPro.TextMeshProUGUI>().text.Contains("finished building"));
            int shown = Messages();
            Run("click finished building Mouse1", "frames 20");
            Assert.Equal(shown - 1, Messages());
        }

        [Fact]
        public void Job27_SettlersCarryTheWoodAndBuildTheHut()
        {
            StartMapAndPickHut();
            Click(8, 8);
            var hut = TileManager.Get(8, 8).stuffOnTile.First(o => o.name.StartsWith("Hut"));
            var woodType = Resolve<ObjectTypeRepo>().Get("Wood");
            int wood = Resolve<TagRepo>().CountItems(woodType);
            for (int i = 0; i < 20 && hut.GetComponent<ConstructionJobCC>() != null; i++) Run("frames 200");
            Assert.Null(hut.GetComponent<ConstructionJobCC>()); // built and finalized
            Assert.Equal(wood - 2, Resolve<TagRepo>().CountItems(woodType)); // its two Wood consumed
            Assert.True(Resolve<UnlockChecker>().Buildable(hut.GetObjectType())); // the Wood dropped in the territory unlocked the Hut button
        }
    }
}
