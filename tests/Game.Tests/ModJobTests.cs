using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Job 10: mods from the user's MyMods folder and the workshop stand-in. HOME points at a temp folder, so
    /// Application.persistentDataPath (and MyMods, Workshop) lives there; each test writes its own mods.</summary>
    [Collection("Engine")]
    public class ModJobTests : TempHome
    {
        string Mods => Path.Combine(Application.persistentDataPath, "MyMods");
        static readonly string Vox = Path.Combine(AppContext.BaseDirectory, "Assets/StreamingAssets/ObjectType/Min/Wood/Wood.vox");

        /// <summary>Writes a mod: ModInfo.xml (name, priority, English name "&lt;name&gt; mod") and files given as (path, xml body).</summary>
        static string Mod(string root, string name, int priority, params (string path, string xml)[] files)
        {
            string dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "ModInfo.xml"), $"<info><UserModInfo><ModName>{name}</ModName><Priority>{priority}</Priority></UserModInfo>" +
                $"<LocalizationInfo><Language>English</Language><Content>Mod.{name} = {name} mod</Content></LocalizationInfo></info>");
            foreach (var (path, xml) in files)
            {
                string file = Path.Combine(dir, path + ".xml");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "<info>" + xml + "</info>");
                if (path.StartsWith("objects/") && xml.Contains("Recipe")) File.Copy(Vox, Path.ChangeExtension(file, ".vox")); // a new type brings its model
            }
            return dir;
        }

        /// <summary>Two mods load by priority (the later one's Wood stack wins), add a buildable type and delete another
        /// (in the menu); in a skirmish map started from the menu the Wood field is changed and the new type is placed from the build panel.</summary>
        [Fact]
        public void ModsLoadByPriorityIntoTheMap()
        {
            const string recipe = "<BuildingRecipeInfo><Ingredients>Wood</Ingredients></BuildingRecipeInfo>";
            Mod(Mods, "Alpha", 2, ("objects/Wood/Wood", "<ItemInfo><StackCount>7</StackCount></ItemInfo>"));
            Mod(Mods, "Beta", 1, ("objects/Wood/Wood", "<ItemInfo><StackCount>5</StackCount></ItemInfo>"),
                ("objects/ModHut/ModHut", "<PlainBuildingInfo/>" + recipe),
                ("objects/ModShed/ModShed", "<HouseInfo/>" + recipe), ("data/Gone/Gone", "<DeleteObjectsInfo><Types>ModShed</Types></DeleteObjectsInfo>"));
            Host.Engine.Boot();
            Assert.False(BuildPanel.UserCanBuild(Resolve<ObjectTypeRepo>().SafeGet("ModShed"))); // deleted (DataRepo, shared across scenes, deletes in the menu's repo)
            Run("invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200");
            Assert.Equal(SceneNames.MainScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            var repo = Resolve<ObjectTypeRepo>();
            Assert.Equal(7, repo.Get("Wood").itemInfo.StackCount);
            var hut = repo.SafeGet("ModHut");
            Assert.True(hut != null && BuildPanel.UserCanBuild(hut) && hut.mod.modinfo.ModName == "Beta");
            Assert.False(File.Exists(Path.Combine(Mods, "Beta", "errors.txt")));
            Run("key space", "frames 30", "key BuildCatMisc", "frames 1");
            Build("ModHut", 8, 8);
            Assert.Contains(Object.FindObjectsOfType<ConstructionJobCC>(), j => TileManager.Get(j) == TileManager.Get(8, 8) && j.GetObjectType() == hut); // placed in the territory
        }

        /// <summary>Started with the argument disablemods, the program finds and loads no mod.</summary>
        [Fact]
        public void TheDisablemodsArgumentTurnsModsOff()
        {
            Mod(Mods, "Delta", 0, ("objects/ModHut/ModHut", "<HouseInfo/><BuildingRecipeInfo/>"));
            var start = new System.Diagnostics.ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Host"), "disablemods") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.Environment["HOME"] = home;
            using var host = System.Diagnostics.Process.Start(start);
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            Assert.Contains("[host] main menu finished loading", output);
            Assert.DoesNotContain("Loading mod", output);
        }

        /// <summary>A broken entry writes the mod's errors.txt; the rest of that mod and the other mods still load.</summary>
        [Fact]
        public void ABrokenModWritesItsErrorFileAndTheRestLoads()
        {
            string bad = Mod(Mods, "Bad", 0, ("objects/Broken/Broken", "<NoSuchInfo/>"), ("objects/Wood/Wood", "<ItemInfo><StackCount>3</StackCount></ItemInfo>"));
            Mod(Mods, "Fine", 1, ("objects/ModHut/ModHut", "<HouseInfo/><BuildingRecipeInfo/>"));
            Host.Engine.Boot();
            Assert.Contains("NoSuchInfo", File.ReadAllText(Path.Combine(bad, "errors.txt")));
            var repo = Resolve<ObjectTypeRepo>();
            Assert.Equal(3, repo.Get("Wood").itemInfo.StackCount);
            Assert.NotNull(repo.SafeGet("ModHut"));
        }

        /// <summary>The mod screen lists the player's mod; selecting it and pressing upload creates the workshop item and writes
        /// FileID.txt; once subscribed, the next start finds the item in the workshop and loads it as a downloaded mod.</summary>
        [Fact]
        public void UploadFromTheModScreenThenLoadTheSubscribedItem()
        {
            string own = Mod(Mods, "Gamma", 0, ("objects/ModHut/ModHut", "<HouseInfo/><BuildingRecipeInfo/>"));
            Host.Engine.Boot();
            Run("invoke ModInfoScreen.ActivatePanel", "click Gamma mod", "click Upload to the workshop");
            string id = File.ReadAllText(Path.Combine(own, "FileID.txt"));
            string workshop = Path.Combine(Application.persistentDataPath, "Workshop");
            Assert.True(File.Exists(Path.Combine(workshop, id, "content", "objects/ModHut/ModHut.xml")));
            Assert.NotNull(Object.FindObjectsOfType<TMPro.TextMeshProUGUI>().FirstOrDefault(t => t.text == "Uploaded"));

            Directory.Delete(own, true);
            File.WriteAllText(Path.Combine(workshop, "subscribed.txt"), id);
            Host.Engine.Boot();
            var mod = Assert.Single(Resolve<UserModRepo>());
            Assert.False(mod.own);
            Assert.Equal("Gamma", Resolve<ObjectTypeRepo>().SafeGet("ModHut").mod.modinfo.ModName);
        }
    }
}
