using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// The scene table: no scene files exist, so each scene is built in code with the objects its code finds in the
    /// hierarchy, and the prefab resources the installers bind get the components their users look for.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.RegisterScene(SceneNames.MainMenu, () =>
            {
                Context<MainMenuSceneInstaller>();
                Common();
                Add<MainMenuController>("MainMenuController");
                Add<MainMenuLoad>("MainMenuLoad");
                Add<DioramaGenerator>("DioramaGenerator");
                var skirmish = Add<SkirmishSettingsScreen>("SkirmishSettingsScreen").gameObject; // a modal panel with its modifier and scenario lists, shown by its button
                skirmish.AddComponent<SkirmishSettingsScreenModifiers>();
                skirmish.AddComponent<SkirmishSettingsScreenScenarios>();
                var credits = Add<CreditsScreenController>("CreditsScreen"); // the credits text and backer names are the screen's text files
                credits.creditsFile = Resources.Load<TextAsset>("credits/Credits");
                credits.backerNames = Resources.Load<TextAsset>("credits/Backers");
                credits.textMesh = new GameObject("Text", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(CreditsAutoScroller)).GetComponent<TMPro.TextMeshProUGUI>();
                credits.textMesh.transform.SetParent(credits.transform);
                foreach (var panel in new[] { skirmish, credits.gameObject, Add<TutorialSelectionScreen>("TutorialSelectionScreen").gameObject, Add<SettingsScreenController>("SettingsScreen").gameObject, Add<ModInfoScreen>("ModInfoScreen").gameObject }) panel.SetActive(false);
                var load = Add<SaveScreenController>("SaveScreen");
                load.disableSave = true; // the menu's save screen loads: no Save, the latest save preselected
                foreach (var panel in new ModalPanel[] { Add<CampaignSettingsScreen>("CampaignSettingsScreen"), load }) panel.gameObject.SetActive(false); // opened by their buttons
                var notes = Add<VersionInfoDisplay>("VersionInfo").gameObject.AddComponent<PageSelectionController>(); // the patch notes, paged
                var link = Add<WebLinkOpener>("WebLink");
                link.URL = "https://example.org/";
                Add<ConfirmationController>("ConfirmationDialog"); // asks before a save is deleted, as in the map
                WireAll();
                notes.transform.SetParent(Object.FindObjectOfType<Canvas>().transform); // on the canvas, as UI is: the pager names its parent
                link.gameObject.AddComponent<WelmeraButton>(); // buttons join after the wiring, which would hand them to other behaviours' button fields
            });
            SceneManager.RegisterScene(SceneNames.GameLoader, () =>
            {
                Context<LoadSceneSceneInstaller>();
                Common();
                Add<LoadSceneHandler>("LoadSceneHandler");
                WireAll();
            });
            SceneManager.RegisterScene(SceneNames.MainScene, () =>
            {
                Context<SceneInstaller>();
                Common();
                Add<DayNight>("DayNight");
                Add<WeatherController>("WeatherController");
                Add<SettlerManagementScreen>("SettlerManagementScreen").gameObject.AddComponent<ClosedOnceLoaded>(); // the world's loading builds its rows, then it is closed as the other panels
                Add<ScreenPositionManager>("ScreenPositionManager"); // the saved screen positions (keys ScreenPosition 1-4)
                Add<DoFollow>("DoFollow"); // the Follow key
                var orbit = Add<Cinemachine.CinemachineVirtualCamera>("VirtualCamera").gameObject.AddComponent<Cinemachine.CinemachineOrbitalTransposer>(); // the camera's orbit: its master sync turns it on a middle-button drag
                var sync = orbit.gameObject.AddComponent<CameraRotationSync>();
                (sync.master, sync.cam) = (true, orbit);
                Add<MessageSystem>("MessageSystem").prefab = Resources.Load<GameObject>(MessagePath); // the messages down the screen's side
                var log = Add<MessageLogController>("MessageLog"); // the message log, opened by its key
                log.prefab = Resources.Load<GameObject>(MessagePath);
                log.gameObject.SetActive(false);
                Object.FindObjectOfType<SceneContext>().gameObject.AddComponent<SceneBindings>().components = new Component[] { log }; // no [Bind] names it; the MessageLog key injects it
                Add<DebugMenuPanel>("DebugMenuPanel"); // the debug tools: the DebugReveal key's menu
                Add<DebugPanelShower>("DebugPanelShower"); // the Debug key's build panel of any type (DoDebugBuild)
                Add<WinLossTracker>("WinLossTracker").prefabObjectiveGroup = Resources.Load<GameObject>(GroupPath); // the objective groups' panel, also the debug menu's
                Add<WarningCountUpdater>("WarningCount").gameObject.AddComponent<TMPro.TextMeshProUGUI>(); // the status bar's count of warning flags
                Add<IntervalTimer>("IntervalTimer"); // fires the EverySecond (and quarter, two and five second) signals; nothing resolves its lazy binding
                var victory = Add<VictoryScreenController>("VictoryScreenController");
                victory.victoryPanel = Add<RectTransform>("VictoryList").gameObject; // the list it fills while closed (level-ups, camps) lies outside it: an inactive hierarchy hides its texts
                victory.gameObject.SetActive(false); // a modal panel, shown on victory
                Add<ProductionTreeWindowCC>("ProductionTreeWindow").gameObject.SetActive(false);
                foreach (var panel in new ModalPanel[] { Add<BuildPanel>("BuildPanel"), Add<BuildTools.RoadLayer>("RoadLayer"), Add<InventoryTrackerScreen>("InventoryTrackerScreen"), Add<DebugSoundPanel>("DebugSoundPanel"), Add<DebugBuildPanel>("DebugBuildPanel") }) panel.gameObject.SetActive(false); // the build and road panels, opened by their keys
                var menu = Add<GameController>("GameMenu"); // the in-game menu (Escape), its tips page and the confirmation dialog
                menu.RestartButton = Add<RectTransform>("RestartButton").gameObject;
                menu.ReturnButton = Add<RectTransform>("ReturnButton").gameObject;
                menu.gameObject.SetActive(false);
                Add<TipOfTheDayDisplay>("TipOfTheDay").gameObject.SetActive(false);
                Add<ConfirmationController>("ConfirmationDialog");
                Add<SaveScreenController>("SaveScreen").gameObject.SetActive(false);
                var speeds = new[] { 0, 1, 2, 4 }.Select(speed => { var c = Add<GameSpeedController>("Speed" + speed); c.speed = speed; return c.gameObject; }).ToList(); // the speed buttons
                WireAll();
                foreach (var button in speeds.Append(menu.RestartButton).Append(menu.ReturnButton)) button.AddComponent<WelmeraButton>(); // after the wiring, as in the menu
                foreach (var id in new[] { "Build", "Road", "Mine", "Grove", "Farm", "Pasture", "Stockpile", "ClearZone", "CancelOrder", "SettlerMenu", "InventoryMenu", "MessageLog" }) Add<WelmeraButton>(id + "Button").Identifier = id; // the buttons the panels and tools light up
            });
            SceneManager.RegisterScene(SceneNames.WorldMap, () =>
            {
                Context<WorldMapSceneInstaller>();
                var camera = Common(); // the world map's camera is moved by its own controller, from above the islands
                camera.GetComponent<CameraController>().enabled = false;
                camera.AddComponent<WorldMapCameraController>().height = 10;
                Add<WorldMapScreenController>("WorldMapScreenController");
                Add<WorldMapGenerator>("WorldMapGenerator");
                Add<WMFogOfWarController>("WMFogOfWarController");
                Add<WorldMapFogOfWarRevealer>("WorldMapFogOfWarRevealer");
                Add<VolumetricFogAndMist.VolumetricFog>("Fog"); // the islands' selectors come from WorldMapScreenController
                Add<WorldMapInventoryScreen>("WorldMapInventoryScreen").gameObject.SetActive(false); // the cargo screen, opened by its button; its pager a child
                WireAll();
            });
            // The UI element prefabs UIRepo clones and the UI prefabs loaded by path: one plain widget holding the components the UI code looks for.
            UI(GroupPath, typeof(UnityEngine.UI.VerticalLayoutGroup)); // an objective group: a column
            Resources.RegisterPrefab(MessagePath, go => { Widget(go); go.AddComponent<MessagePanelController>(); }); // a message: its text, and the click it takes
            foreach (var path in new[] { WidgetPath, "ui/InfoBasePanel", "ui/SettlerLine", "ui/CloseButton", "ui/TooltipPopup" }) UI(path);
            // Prefab resources bound by [Bind(From.PrefabInstance)] and the installers: the blank prefab gets its component, wired.
            foreach (var t in typeof(SceneNames).Assembly.GetTypes())
                foreach (Bind b in t.GetCustomAttributes(typeof(Bind), false))
                    if (b.bindFrom == Bind.From.PrefabInstance && typeof(Component).IsAssignableFrom(t)) Prefab(b.resource, t);
                    else if (b.bindFrom == Bind.From.PrefabInstance) Wire(Resources.Load(b.resource, t), null, 1); // UIRepo, CursorRepo
            Prefab("mapgenerator/MapGeneratorFlatIsland", typeof(MapGenerator));
            Resources.RegisterPrefab("audio/Music", go =>
            {
                go.AddComponent<AudioSource>();
                var music = go.AddComponent<MusicPlayer>();
                foreach (var clips in new[] { music.clipsDaytime, music.clipsDaytimeDesert, music.clipsNighttime, music.clipsCombat }) clips.Add(Resources.Load<AudioClip>("audio/Music/Blank")); // a blank clip in each list
            });
            Prefab("iconGenerator/iconGenerator", typeof(InGameIconGenerator), typeof(Camera));
            Prefab("effects/Rain/RainParticleEffect", typeof(RainParticleEffect), typeof(ParticleSystem));
            Prefab("effects/LeafEnvironmentParticleSystem/leafEnvironmentParticleSystem", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
            Prefab("misc/FogOfWar", typeof(FogOfWarController), typeof(MeshFilter), typeof(MeshRenderer));
            Prefab("particles/ClaimExpansion/ClaimExpansion", typeof(ParticleSystem)); // the border's growth effect (ParticleSpawner)
            foreach (var o in new[] { ("ui/BuildableOverlay", typeof(BuildableOverlay)), ("ui/ZoneColorOverlay", typeof(ZoneColorOverlay)), ("ui/DecorationColorOverlay", typeof(DecorationColorOverlay)) })
                Prefab(o.Item1, o.Item2, typeof(MeshRenderer)); // the tile overlays draw on a quad's renderer
            Prefab("mapgenerator/WorldMapIslandGenerator", typeof(WorldMapIslandGenerator));
            Prefab("ui/ArrowRenderer", typeof(ArrowRenderer)); // the pooled arrows from a selected settler to its task
        }

        /// <summary>The scene file's bindings of its own objects (Zenject's ZenjectBinding): each bound as itself.</summary>
        class SceneBindings : MonoInstaller
        {
            public Component[] components;
            public override void InstallBindings() { foreach (var c in components) Container.Bind(c.GetType()).FromInstance(c); }
        }

        /// <summary>
        /// A panel the world's loading fills (the settler screen: its rows are built under it, which needs it active) stands open
        /// until the map has started, then closed as the scene's other panels; its key opens it.
        /// </summary>
        class ClosedOnceLoaded : MonoBehaviour
        {
            void Update()
            {
                if (FindObjectOfType<WorldController>()?.IsFinished != true) return;
                gameObject.SetActive(false);
                Destroy(this);
            }
        }

        static void UI(string path, Type with = null) => Resources.RegisterPrefab(path, go =>
        {
            Widget(go);
            if (with != null) go.AddComponent(with);
            // the children the UI code finds by name, each a widget too
            foreach (var child in new[] { "Text Area", "Text Area/Placeholder", "Highlight", "Background", "Icon", "Text", "MainText", "IconPanel", "SettlerIcon", "IdleIcon", "ImageLeft", "ImageRight",
                                           "Help", "IntroText", "Standard", "ActionHint", "Column1", "Column2" })
            {
                var c = Resources.Load<GameObject>(path + "/" + child);
                c.transform.SetParent(go.transform.Find(System.IO.Path.GetDirectoryName(child)) ?? go.transform);
                Widget(c);
            }
            foreach (var child in new[] { "GameObject", "GameObject/Title", "GameObject/Desc" }) // a big button's title and description: plain texts inside the button
            {
                var c = Resources.Load<GameObject>(path + "/" + child);
                c.transform.SetParent(go.transform.Find(System.IO.Path.GetDirectoryName(child)) ?? go.transform);
                c.AddComponent<TMPro.TextMeshProUGUI>();
            }
        });

        static void Widget(GameObject go)
        {
            foreach (var t in new[] { typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(UnityEngine.UI.RawImage), typeof(UnityEngine.UI.Image), typeof(WelmeraButton),
                                     typeof(TMPro.TMP_InputField), typeof(UnityEngine.UI.ScrollRect), typeof(UnityEngine.UI.GridLayoutGroup), typeof(UnityEngine.UI.HorizontalLayoutGroup),
                                     typeof(UnityEngine.UI.LayoutElement), typeof(UnityEngine.UI.GraphicRaycaster) }) go.AddComponent(t);
            go.GetComponent<UnityEngine.UI.ScrollRect>().verticalScrollbar = go.AddComponent<UnityEngine.UI.Scrollbar>();
        }

        static void Prefab(string path, Type type, params Type[] with) => Resources.RegisterPrefab(path, go =>
        {
            foreach (var w in with) go.AddComponent(w);
            Wire(go.AddComponent(type), go, 2);
        });

        /// <summary>Objects every scene holds: the Canvas, the event system, the main camera (returned) and the loading screen.</summary>
        static GameObject Common()
        {
            Add<Canvas>("Canvas").gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
            Add<UnityEngine.EventSystems.EventSystem>("EventSystem");
            var cam = Add<Camera>("Main Camera").gameObject;
            cam.tag = "MainCamera";
            cam.AddComponent<CameraController>();
            cam.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
            Add<CameraTarget>("CameraTarget");
            var loading = Add<LoadingScreenController>("LoadingScreen");
            loading.gameObject.AddComponent<CanvasGroup>();
            return cam;
        }

        static void Context<TInstaller>() where TInstaller : MonoInstaller
        {
            var go = new GameObject("SceneContext");
            go.AddComponent<TInstaller>();
            go.AddComponent<SceneContext>();
        }

        static T Add<T>(string name) where T : Component => new GameObject(name, typeof(RectTransform)).AddComponent<T>(); // UI objects are RectTransforms

        /// <summary>Wires the public fields of every scene behaviour (the scene file's references) before the scene awakes.</summary>
        static void WireAll()
        {
            foreach (var mb in SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList())
                Wire(mb, null, 2);
        }

        const string WidgetPath = "host/widget";
        const string MessagePath = "host/message";
        const string GroupPath = "host/objectivegroup";

        /// <summary>
        /// Fills what a scene or prefab file would: serialized class fields get instances (as Unity's serializer does) and
        /// null object references get blank objects: the scene's own behaviour of that type if there is one (a root object; a blank
        /// child made for one field, such as a button or text, is never handed to another), else a blank child
        /// (within a prefab: a component on the prefab itself), wired in turn to <paramref name="depth"/> levels.
        /// </summary>
        static void Wire(Object c, GameObject prefab, int depth)
        {
            if (c == null || c is SceneContext || c is MonoInstaller) return;
            var comp = c as Component;
            for (var t = c.GetType(); t != null && t.Assembly == typeof(SceneNames).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(InjectAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    var v = f.GetValue(c);
                    var ft = f.FieldType;
                    if (v is Object o ? o != null : v != null) continue;
                    if (ft == typeof(GameObject))
                        f.SetValue(c, comp == null || prefab != null || f.Name.ToLower().Contains("prefab") ? Resources.Load<GameObject>(WidgetPath) : Child(comp, f.Name));
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && depth > 0 && (comp != null || prefab != null))
                    {
                        var inScene = prefab == null && ft.Assembly == typeof(SceneNames).Assembly ? Object.FindObjectsOfType(ft, true).Cast<Component>().FirstOrDefault(x => x.gameObject.scene == comp.gameObject.scene && x.transform.parent == null) : null;
                        var n = inScene ?? (prefab != null ? prefab.AddComponent(ft) : Child(comp, f.Name).AddComponent(ft));
                        f.SetValue(c, n);
                        if (inScene == null) Wire(n, prefab, depth - 1);
                    }
                    else if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(c, ScriptableObject.CreateInstance(ft));
                    else if (typeof(Object).IsAssignableFrom(ft) && !typeof(Component).IsAssignableFrom(ft)) f.SetValue(c, Resources.Load("host/" + ft.Name, ft)); // a blank texture, material, clip...
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (!typeof(Object).IsAssignableFrom(ft) && ft.IsClass && !ft.IsAbstract && ft != typeof(string) && (typeof(IList).IsAssignableFrom(ft) || ft.IsDefined(typeof(SerializableAttribute), false) || ft.Namespace == "UnityEngine")
                             && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(c, Activator.CreateInstance(ft));
                }
        }

        static GameObject Child(Component c, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(c.transform, false);
            return go;
        }
    }
}
