using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    [Collection("Engine")]
    public class BuildJobTests
    {
        readonly ITestOutputHelper output;
        public BuildJobTests(ITestOutputHelper o) { output = o; }

        static void Run(params string[] commands) { foreach (var c in commands) Assert.True(Host.Engine.Run(c)); }

        /// <summary>Boots like the host and reaches a running skirmish map.</summary>
        static void StartMap()
        {
            Host.Engine.Boot();
            Run("invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200", "key space", "frames 30");
        }

        [Fact]
        public void Debug()
        {
            Host.Engine.Output = s => output.WriteLine(s);
            StartMap();
            for (int y = 0; y < 12; y++) output.WriteLine(string.Join("", Enumerable.Range(0, 16).Select(x => { var t = TileManager.Get(x, y); return t == null ? " " : t.faction.ToString()[0] + "" + (t.visible ? "" : "?") + (t.stuffOnTile.Any() ? t.stuffOnTile.First().name[0] : '.'); })));
            Run("key BuildCatMisc", "frames 2", "invoke BuildPanel.OnClickBuildingType Hut", "point 6 8", "frames 10", "key Mouse0");
            var armed = typeof(MouseController).GetField("mousearmed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            output.WriteLine($"hoverobj {Object.FindObjectOfType<MouseController>().hoverobject} mode {typeof(DragProcessor).GetField("mode", (System.Reflection.BindingFlags)(-1))?.GetValue(Object.FindObjectOfType<Zenject.SceneContext>().Container.Resolve<DragProcessor>())}");
            output.WriteLine($"armed {armed.GetValue(null)} finished {Object.FindObjectOfType<WorldController>()?.IsFinished}");
            Run("frames 1", "frames 5");
            var mc = Object.FindObjectOfType<MouseController>();
            output.WriteLine($"hover {mc?.hovertile} cursor {MouseController.cursorpos} action {Object.FindObjectOfType<InputManager>()?.currentAction}");
            var ctx = Object.FindObjectOfType<Zenject.SceneContext>().Container;
            var hut = ctx.Resolve<ObjectTypeRepo>().Get("Hut"); var tl = TileManager.Get(6, 8);
            output.WriteLine($"valid {ctx.Resolve<UI.BuildingEvaluators.BuildabilityChecker>().Valid(hut, tl, 0)} canbuild {ctx.Resolve<UI.BuildingEvaluators.BuildabilityChecker>().CanBuild(hut, tl, 0)} buildable {tl.IsBuildable} walk {tl.type.Walkable} covered {string.Join(" ", ctx.Resolve<UI.BuildingEvaluators.BuildabilityChecker>().TilesCoveredByBuilding(hut, tl, 0))} sel {string.Join(" ", ctx.Resolve<SelectionController>().SelectedTiles)} overui {UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()} unlocked {ctx.Resolve<UnlockChecker>().Buildable(hut)}");
            var tree = GameObject.Find("Tree 8"); output.WriteLine($"tree at {tree.transform.position} {tree.GetTile()?.visible} cam {Camera.main.transform.position} {Camera.main.transform.eulerAngles}");
            output.WriteLine("on tile: " + string.Join(" ", tl.stuffOnTile.Select(o => o.name)));
            foreach (var o in Object.FindObjectsOfType<ConstructionJobCC>()) output.WriteLine($"job {o.name} at {o.transform.position}");
            for (int i = 0; i < 6; i++)
            {
                Run("frames 200");
                output.WriteLine("on tile: " + string.Join(" ", tl.stuffOnTile.Select(o => o.name)) + " jobs " + Object.FindObjectsOfType<ConstructionJobCC>().Length + " unlocked " + ctx.Resolve<UnlockChecker>().Buildable(hut)
                  + " tasks " + string.Join(",", Object.FindObjectsOfType<ActorCC>().Select(a => a.workSystem.currentTask?.name + ":" + a.workSystem.task?.activetask)));
            }
            Host.Engine.Output = System.Console.WriteLine;
        }
    }
}
