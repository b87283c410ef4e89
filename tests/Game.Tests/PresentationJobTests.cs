using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

using static Game.Tests.Play;

namespace Game.Tests
{
    /// <summary>Jobs 54-56: models, icons, overlays and world ambience. They draw and play through plain stand-ins;
    /// the tests check what their code computes and hands on. HOME points at a temp folder (icon cache, mods).</summary>
    [Collection("Engine")]
    public class PresentationJobTests : TempHome
    {
        static void StartMap(int frames) => Run("invoke MainMenuController.StartMap", "invoke SkirmishSettingsScreen.StartMap", "frames 200", "key space", "frames " + frames);

        /// <summary>Job 54: the menu's loading queue reads the .vox models (variations, animation frames), packs the material
        /// atlas, renders each type's icon into the icon cache and the text sprite sheet; in a map a settler animates over its
        /// model's frames and shows its icon.</summary>
        [Fact]
        public void ModelsAtlasIconsAndSpriteSheet()
        {
            Host.Engine.Boot();
            var repo = Resolve<ObjectTypeRepo>();
            var settler = repo.Get("SettlerMale").modelInfo;
            Assert.Equal((1, 4), (settler.Prefabs.Count, settler.Prefabs[0].Length)); // one model, its four frames the .vox's four models
            Assert.Equal(5, repo.Get("bonfire").modelInfo.Prefabs.Count); // bonfire1.vox .. bonfire5.vox
            var wood = repo.Get("Wood");
            Assert.Equal((64, "gen Wood"), (wood.modelInfo.icon.width, wood.modelInfo.icon.name));
            Assert.True(File.Exists(Resolve<PathLibrary>().GetCachedIconName(wood, 0)));
            var materials = Resolve<ObjectMaterialCombiner>();
            Assert.Same(materials.GetMaterial(0).mainTexture, materials.GetMaterial(1).mainTexture); // standard and transparent share the atlas
            Assert.Equal(0.75f, materials.GetMaterial(1).color.a);
            var sprite = Resolve<SpriteSheetUpdater>().GetSpriteAsset().spriteInfoList.Single(s => s.name == "Wood");
            Assert.Equal(64 * 0.85f, sprite.width, 3);
            StartMap(30);
            var walker = Object.FindObjectsOfType<ActorCC>().First(a => a.faction == Faction.Player).GetComponent<AnimationCC>();
            Assert.Equal(4, walker.FrameCount);
            var icon = walker.Meta().Icon; // the map's own types take the menu's icons from the icon cache
            Assert.Equal((64, "SettlerMale"), (icon.width, icon.name));
        }

        /// <summary>Job 55: the Stockpile tool colours the buildable overlay per tile (valid tiles blue, others red); selecting
        /// the bonfire shows the zone overlay (claimed tiles in the claim's colour, the rest clear) and the selection arrow over it.</summary>
        [Fact]
        public void OverlaysColourTheTilesAndTheArrowMarksTheSelection()
        {
            Host.Engine.Boot();
            StartMap(30);
            Run("key Stockpile", "frames 2");
            var overlay = Object.FindObjectOfType<BuildableOverlay>();
            var tex = (Texture2D)overlay.GetComponent<MeshRenderer>().material.mainTexture;
            var tiles = TileManager.tiles.Cast<Tile>().ToList();
            Assert.Contains(tiles, t => StockpileZoneCC._TileValid(t));
            Assert.All(tiles, t => Assert.Equal(StockpileZoneCC._TileValid(t) ? overlay.Buildable : overlay.UnBuildable, tex.GetPixel(t.x, t.y)));
            var bonfire = Object.FindObjectsOfType<ClaimCC>().Single(c => c.GetObjectType().name == "bonfire");
            var at = TileManager.Get(bonfire.gameObject);
            Run("key Cancel");
            RunUntil(() => Object.FindObjectsOfType<ActorCC>().All(a => Vector3.Distance(a.transform.position, bonfire.transform.position) > 2), 1000); // a settler in front of it takes the click
            Select(bonfire, at.x, at.y);
            var zones = (Texture2D)Object.FindObjectOfType<ZoneColorOverlay>().GetComponent<MeshRenderer>().material.mainTexture;
            Assert.All(tiles, t => Assert.Equal(t.faction == Faction.Player ? 0.5f : 0f, zones.GetPixel(t.x, t.y).a));
            Assert.Contains(Object.FindObjectsOfType<GameObject>(), g => g.name.StartsWith("SelectionArrow") && g.activeSelf && TileManager.Get(g) == at);
        }

        /// <summary>Job 56: in a started map the day advances and sets the clock and the light; the shader settings and the (dry)
        /// weather set the colour grading; the fog lifts around the settlers; the coast and centre ambience loop the WaterAmbiance
        /// clip at the corners and centre of the 32-tile map, at the volume the setting gives; placing a zone plays the PlaceZone
        /// clip; the settlers' steps raise clouds and the trees sway in the wind; the music plays the game's own blank clip, and a
        /// mod's custom track replaces it in the daytime playlist.</summary>
        [Fact]
        public void DayFogAmbienceSoundAndMusic()
        {
            string mod = Path.Combine(Application.persistentDataPath, "MyMods", "Music");
            Directory.CreateDirectory(Path.Combine(mod, "data", "Music"));
            File.WriteAllText(Path.Combine(mod, "ModInfo.xml"), "<info><UserModInfo><ModName>Music</ModName></UserModInfo></info>");
            File.WriteAllText(Path.Combine(mod, "data", "Music", "Music.xml"), "<info><CustomMusicInfo><Filename>song.ogg</Filename><RemoveVanillaMusic>1</RemoveVanillaMusic></CustomMusicInfo></info>");
            var ogg = new byte[44]; // an Ogg header only: 8000 Hz (byte 40), 80000 samples (granule, byte 6): 10 seconds
            System.Text.Encoding.ASCII.GetBytes("OggS").CopyTo(ogg, 0); BitConverter.GetBytes(80000L).CopyTo(ogg, 6); BitConverter.GetBytes(8000).CopyTo(ogg, 40);
            File.WriteAllBytes(Path.Combine(mod, "song.ogg"), ogg);
            Host.Engine.Boot();
            StartMap(150); // the camera has zoomed out after the loading screen: trees in view
            var day = Object.FindObjectOfType<DayNight>();
            float t0 = day.time;
            var trees = Object.FindObjectsOfType<GameObject>().Where(g => g.name.StartsWith("Tree")).ToDictionary(g => g, g => g.transform.localRotation);
            Run("frames 30");
            Assert.Contains(trees, t => t.Key.transform.localRotation != t.Value); // swaying in the wind
            Assert.Equal(t0 + 1f / day.cyclelength, day.time, 4); // one second of game time
            Assert.Equal($"1d {Mathf.FloorToInt(day.time * 24 % 24)}h", day.timeDisplay.text);
            Assert.Equal(Mathf.Lerp(day.nightAmbience, day.dayAmbience, day.day), RenderSettings.ambientIntensity, 4);
            var grading = Camera.main.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile.GetSetting<UnityEngine.Rendering.PostProcessing.ColorGrading>();
            Assert.Equal((5f, 10f, 15f), (grading.temperature.value, grading.saturation.value, grading.contrast.value)); // ShaderInfo's colour temperature; a dry day's grading
            var fog = Object.FindObjectOfType<FogOfWarController>();
            var settler = TileManager.Get(Object.FindObjectsOfType<ActorCC>().First(a => a.faction == Faction.Player).gameObject);
            Assert.True(fog.revealed[settler.y * 32 + settler.x] && settler.visible);
            Assert.Contains(fog.revealed, r => !r);
            var ambience = Object.FindObjectsOfType<AudioSource>().Where(s => s.gameObject.name == "Ambience WaterAmbiance").ToList();
            Assert.Equal(5, ambience.Count); // four coast corners and the centre
            var water = Resolve<AudioClipRepo>().Get("WaterAmbiance");
            Assert.All(ambience, s => Assert.True(s.clip == water.AudioClips[0] && s.loop && s.isPlaying));
            Assert.All(ambience, s => Assert.Equal(0.1f * Resolve<PlayerSettings>().Ambience.value * water.BaseVolume, s.volume, 4));
            Assert.Equal(new[] { "(16, 16)", "(24, 24)", "(24, 8)", "(8, 24)", "(8, 8)" }, ambience.Select(s => $"({s.transform.position.x}, {s.transform.position.z})").OrderBy(p => p, StringComparer.Ordinal));
            Run("key Stockpile", $"point {settler.x} {settler.y}", "frames 3", "key Mouse0", "frames 3");
            Assert.Contains(Object.FindObjectOfType<WorldController>().GetComponents<AudioSource>(), s => s.clip == Resolve<AudioClipRepo>().Get("PlaceZone").AudioClips[0]);
            Assert.Contains(Object.FindObjectsOfType<GameObject>(true), g => g.name.StartsWith("MovementCloud")); // walking settlers' step clouds
            var music = Object.FindObjectsOfType<MusicPlayer>().Single(m => m.GetComponent<AudioSource>().isPlaying);
            Assert.Equal(0f, music.GetComponent<AudioSource>().clip.length); // the game's own blank clip, playing since the menu
            Assert.Equal(10f, Assert.Single(music.clipsDaytime).length); // the mod's track has taken its place in the daytime playlist
        }
    }
}
