/*
 * Finds mod directories, builds a UserModInfoCollection for each one, and loads their content into
 * the game's repos. The repo is itself the list of mods. Init runs on injection and is skipped in
 * the demo or with the "disablemods" argument. Otherwise FindMods fills the list from local and
 * Steam Workshop folders, and LoadMods loads each mod in priority order. Each content folder goes
 * through Load or LoadComponent to its repo, and FinalizeRepo lets dataRepo process the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.CrashReportHandler;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class UserModRepo : List<UserModInfoCollection> {

    [Inject]
    [NotNull]
    ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    DioramaRepo dioramaRepo;

    [Inject]
    [NotNull]
    XMLReflectionReader reader;

    [Inject]
    [NotNull]
    PathLibrary pathLibrary;

    [Inject]
    [NotNull]
    DiContainer container;

    [Inject]
    [NotNull]
    DataRepo dataRepo;

    [Inject]
    [NotNull]
    MapModifierRepo mapModifierRepo;

    [Inject]
    [NotNull]
    ScenarioRepo scenarioRepo;

    [Inject]
    [NotNull]
    LocalizationRepo localization;

    [Inject]
    [NotNull]
    AudioClipRepo audioClipRepo;

    [Inject]
    [NotNull]
    NeedRepo needRepo;

    [Inject]
    [NotNull]
    TaskGroupRepo taskGroupRepo;

    [Inject]
    [NotNull]
    SteamWorkshopDownloader steamWorkshopDownloader = default;

    [Inject]
    void Init() {
        if (DemoState.DEMO) {
            return;
        }

        // Only an argument exactly equal to "disablemods" matches.
        if (Environment.GetCommandLineArgs().Contains("disablemods")) {
            return;
        }

        FindMods();
        LoadMods();
    }

    void LoadMods() {
        // The value is reset to "No" here; LoadMod sets it to "Yes" as soon as any mod loads.
        CrashReportHandler.SetUserMetadata("ModsUsed", "No");

        // Mods without modinfo give a null key, which OrderBy sorts before every value. They are
        // still loaded. OrderBy is stable, so equal priorities keep discovery order.
        foreach (var e in this.OrderBy(e => e?.modinfo?.Priority)) {
            LoadMod(e);
        }

        // This runs once, after every mod has been loaded.
        FinalizeRepo();
    }
    

    public void FinalizeRepo() {
        dataRepo.ProcessAfterModsAreLoaded();
    }

    [NotNull]
    public readonly List<string> LoadedMods = new List<string>();

    public void LoadMod(UserModInfoCollection umic) {
        if (umic == null) {
            throw new NullReferenceException(nameof(umic));
        }

        // Every mod passed in is recorded before loading, even if its loading then fails. The
        // joined list goes into the crash metadata.
        LoadedMods.Add(umic.ToString());

        try {
            CrashReportHandler.SetUserMetadata("ModsUsed", "Yes");
            CrashReportHandler.SetUserMetadata("ModsInUse", LoadedMods.Cat(", "));
        } catch (Exception e) {
            Debug.LogException(new Exception("Error setting crash reporter data", e));
        }

        Debug.Log("umic.Directory = " + umic.Directory);


        // Load catches errors per folder by itself. LoadComponent throws on an unparseable file,
        // and that aborts the remaining steps for this mod, including task groups, localizations
        // and icons. The error is then logged on the mod.
        try {
            Debug.Log($"Loading mod {umic}");
            Load<ObjectType>(umic.Directory, umic, "objects", ot => {
                if (ot == null) {
                    throw new NullReferenceException(nameof(ot));
                }

                // The object is added before its mod is set. The model check then reads it back
                // from the repo by name.
                objectTypeRepo.Add(ot, true, umic.Directory, umic);
                ot.mod = umic;
                ModelVerticeCountChecker.CheckModel(objectTypeRepo.Get(ot.name));
            });

            Load<AudioClipInfoCollection>(umic.Directory, umic, "audio", ot => {
                audioClipRepo.AddToRepo(ot, true);
            });

            Load<DioramaInfo>(umic.Directory, umic, "dioramas", d => dioramaRepo.Add(d));

            Load<MapModifierInfo>(umic.Directory, umic, "mapmodifiers", d => mapModifierRepo.AddToRepo(d.NN("?")));

            Load<ScenarioInfoCollection>(umic.Directory, umic, "scenarios", d => scenarioRepo.Add(d.NN("?")));

            Load<DataInfo>(umic.Directory, umic, "data", info => dataRepo.Add(info, umic));

            LoadComponent<NeedType>(umic.Directory, umic, "needs", (comp, name) => {
                needRepo.Mod(comp, name);
            });

            LoadComponent<TaskGroupInfo>(umic.Directory, umic, "taskgroups", (comp, name) => {
                taskGroupRepo.Mod(comp, name);
            });

            LoadLocalizations(umic.Directory, umic);
            LoadIcons(umic.Directory, umic);
        } catch (Exception e) {
            Debug.LogError(e);
            umic.LogError(e.ToString());
        }
    }

    void FindMods() {
        foreach (var dir in GetModDirectories()) {
            UserModInfoCollection userModInfoCollection = GetUserModInfoCollection(dir);
            Add(userModInfoCollection);
        }
    }

    /// <summary>
    /// The tuple pairs a path with whether it came from the local ModBase (own) rather than from
    /// the Steam Workshop.
    /// </summary>
    public UserModInfoCollection GetUserModInfoCollection((string dir, bool own) dir) {
        Debug.Log("dir.dir = " + dir.dir);

        // The container creates the instance so its injected fields are filled.
        UserModInfoCollection umic = container.Instantiate<UserModInfoCollection>();

        // Directory is set before anything can fail, so even a broken mod has a name for ToString
        // and a place for errors.txt.
        umic.Directory = dir.dir;
        try {
            string modInfoSrc = Path.Combine(dir.dir, "ModInfo.xml");
            if (!File.Exists(modInfoSrc)) {
                throw new Exception("ModInfo.xml not found");
            }

            var comps = reader.XMLToComponentList(modInfoSrc);

            // Localizations are parsed before Init. Their entries are therefore applied even when
            // Init then throws for lacking exactly one UserModInfo.
            foreach (LocalizationInfo li in comps.OfType<LocalizationInfo>()) {
                localization.ParseLocalizationInfo(li, umic);
            }

            umic.Init(comps, dir.own);
        } catch (Exception e) {
            // The failure is stored rather than thrown, so the mod stays in the list. No
            // errors.txt is written here, because ErrorMessages is set directly.
            umic.ErrorMessages = e.ToString();
        }

        return umic;
    }

    [NotNull]
    List<(string dir, bool own)> GetModDirectories() {
        List<(string dir, bool own)> mods = new List<(string dir, bool own)>();
        // When ModBase is missing, only Workshop mods are collected.
        if (Directory.Exists(pathLibrary.ModBase)) {
            mods.AddRange(Directory.GetDirectories(pathLibrary.ModBase).Select(e => (e, true)));
        }
        Debug.Log($"Mods loaded (MyMods) = {mods.Count}");
        
        mods.AddRange(steamWorkshopDownloader.GetSteamWorkshopMods().Select(e => (e, false)));
        Debug.Log($"Mods loaded (MyMods+Steam) = {mods.Count}");

        try {
            // A failing analytics call is logged and does not stop mod discovery.
            AnalyticsEvent.Custom("ModsUsed", new Dictionary<string, object> {
                {"count", mods.Count },
            });
        } catch (Exception e) {
            Debug.LogException(e);
        }

        return mods;
    }

    /// <summary>
    /// Each subfolder of dir/suffix is one item, with an XML file named after the folder. For
    /// example, objects/Tree is read from objects/Tree/Tree.xml. T receives the path without
    /// extension and the folder name. A failure is logged on the mod and the loop continues. Only
    /// items that succeed are added to thingsAdded.
    /// </summary>
    void Load<T>([NotNull] string dir, [NotNull] UserModInfoCollection umic, [NotNull] string suffix, [NotNull] Action<T> OnFinish) where T : InfoCollection {
        string objectDir = Path.Combine(dir, suffix);
        if (Directory.Exists(objectDir)) {
            foreach (var d in Directory.GetDirectories(objectDir)) {
                if (d == null) {
                    continue;
                }

                // The last path segment is the folder name. GetDirectories returns paths without a
                // trailing separator.
                string dirname = d.Split(Path.DirectorySeparatorChar).Last().NN("dirname");
                string src0 = Path.Combine(d, dirname);
                try {
                    var info = container.InstantiateParams<T>(src0, dirname);
                    info.Init(reader.XMLToComponentList(src0 + ".xml"));
                    OnFinish(info);
                    umic.thingsAdded.Add(dirname);
                } catch (Exception e) {
                    Debug.LogError("Error loading mod " + src0 + ": " + e);
                    umic.LogError("Error loading mod " + src0 + ": " + e);
                }
            }
        }
    } 

    /// <summary>
    /// Only the first component in the XML is used. If it is missing or of another type, the
    /// exception leaves the loop and skips the rest of this folder type.
    /// </summary>
    void LoadComponent<T>([NotNull] string dir, [NotNull] UserModInfoCollection umic, [NotNull] string suffix, [NotNull] Action<T, string> OnFinish) where T : ComponentInfo {
        string objectDir = Path.Combine(dir, suffix);
        Debug.Log("objectDir = " + objectDir);
        if (Directory.Exists(objectDir)) {
            foreach (var d in Directory.GetDirectories(objectDir)) {
                string dirname = d.Split(Path.DirectorySeparatorChar).Last().NN("dirname");
                string fn = Path.Combine(d, dirname);

                var comp = reader.XMLToComponentList(fn + ".xml").FirstOrDefault();
                if (!(comp is T comp2)) {
                    throw new ArgumentException("Cannot parse " + dirname);
                }

                // The folder name replaces whatever name the XML gave.
                comp.name = dirname;
                OnFinish(comp2, dirname);
                umic.thingsAdded.Add(dirname);
            }
        }
    }

    void LoadLocalizations([NotNull] string dir, [NotNull] UserModInfoCollection umic) {
        string localizationsDir = Path.Combine(dir, "localizations");
        if (Directory.Exists(localizationsDir)) {
            foreach (var d in Directory.GetFiles(localizationsDir)) {
                // The extension test ignores case. The full path goes to AddLanguage, while
                // thingsAdded records the file name with its extension.
                if (d.ToLower().EndsWith(".txt")) {
                    string dirname = d.Split(Path.DirectorySeparatorChar).Last().NN("dirname");
                    Debug.Log("localization filename = " + d);
                    localization.AddLanguage(d);
                    umic.thingsAdded.Add(dirname);
                }
            }
        }
    }

    void LoadIcons([NotNull] string dir, [NotNull] UserModInfoCollection umic) {
        string iconsDir = Path.Combine(dir, "icons");
        if (Directory.Exists(iconsDir)) {
            foreach (var d in Directory.GetFiles(iconsDir)) {
                Debug.Log("filename = " + d);
                // The test checks only the last three letters, ignoring case and without the dot.
                if (d.ToLower().EndsWith("png")) {
                    try {
                        // A bad texture is logged on the mod and the remaining icons still load.
                        IconTextureBuffer.AddTextureFromModFile(d);
                    } catch (Exception e) {
                        umic.LogError($"Error loading texture {d}: {e}");
                    }
                }
            }
        }
    }
}
