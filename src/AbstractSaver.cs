/*
 * Saves and loads games as a pair of files. A JSON descriptor is written first at the given path
 * plus ".desc", and the game state is written at the path itself. Load reads the descriptor to
 * pick the world map or the game loader scene, resets GlobalInfo, and loads that scene
 * asynchronously, handing the new scene container the buffered shared bindings and the file name.
 * Save builds the descriptor from the open screen and the active mods, then serializes the game
 * state through the container. Subclasses only choose the paths and display names.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

public abstract class AbstractSaver
{
    [JetBrains.Annotations.NotNull]
    public string extension => ".save";

    [JetBrains.Annotations.NotNull, Inject]
    private DiContainer diContainer;

    [JetBrains.Annotations.NotNull, Inject]
    private ZenjectSceneLoader sceneLoader;

    [JetBrains.Annotations.NotNull, Inject]
    private GlobalInfo globalInfo;

    [JetBrains.Annotations.NotNull, Inject]
    protected PathLibrary pathLibrary;

    [JetBrains.Annotations.NotNull, Inject]
    private UserModRepo userModRepo;

    [JetBrains.Annotations.NotNull, Inject]
    private SignalBus signalBus;

    [JetBrains.Annotations.NotNull, Inject]
    private Localization localization;

    /// <summary>
    /// The descriptor must be readable, because its worldMapSave flag decides which scene is
    /// loaded.
    /// </summary>
    public void Load([JetBrains.Annotations.NotNull] string fullfilename)
    {
        if (fullfilename == null)
        {
            throw new ArgumentNullException(nameof(fullfilename));
        }

        if (!File.Exists(fullfilename + ".desc"))
        {
            Debug.LogError("File not found: " + fullfilename + ".desc");
        }

        var desc = JsonUtility.FromJson<SaveFileDesc>(File.ReadAllText(fullfilename + ".desc"));

        if (File.Exists(fullfilename))
        {
            Debug.Log("Loading from " + fullfilename);

            globalInfo.Reset();
            globalInfo.filename = fullfilename;

            // Shared bindings are buffered here, before the scene load starts, and attached to the
            // new container in SetupContainer.
            CodeReflectionBinder.BufferSharedBindings(null);

            // Resets the time scale so the loaded scene runs at normal speed even if the scale was
            // changed before loading.
            Time.timeScale = 1;

            // The callback receives the new scene's container; a null container is skipped.
            sceneLoader.LoadSceneAsync(desc.worldMapSave ? SceneNames.WorldMap : SceneNames.GameLoader, extraBindings: c =>
            {
                if (c != null)
                {
                    SetupContainer(c, fullfilename);
                }
            });

            Debug.Log("Loading done.");
        }
        else
        {
            Debug.LogError("File not found: " + fullfilename);
        }
    }

    private static void SetupContainer([JetBrains.Annotations.NotNull] DiContainer Container, [JetBrains.Annotations.NotNull] string filename)
    {
        CodeReflectionBinder.AttachSharedBindings(Container);

        // The scene's own GlobalInfo also gets the file name, in addition to the one set before
        // loading.
        Container.Resolve<GlobalInfo>().filename = filename;
    }

    public void Save([JetBrains.Annotations.NotNull] string fullfilename, [JetBrains.Annotations.NotNull] string givenname)
    {
        Directory.CreateDirectory(pathLibrary.Directory);
        // A save counts as a world map save when a WorldMapScreenController exists in the scene;
        // Load uses this flag to choose the scene.
        var isMap = GameObject.FindObjectOfType<WorldMapScreenController>() != null;

        var sn = new SaveFileDesc()
        {
            name = givenname,
            version = PatchInfo.Version,
            worldMapSave = isMap,
            activeMods = userModRepo.Select(e =>
            {
                if (e == null)
                {
                    return null;
                }

                return e.modinfo?.ModName;
            }).ToList()
        };


        var s = JsonUtility.ToJson(sn);

        // A failure to write the descriptor is rethrown with the path, and the game state is then
        // never written.
        try
        {
            File.WriteAllText(fullfilename + ".desc", s);
        }
        catch (Exception e)
        {
            throw new Exception("Error writing save desc to " + fullfilename + ".", e);
        }

        // Created through the container so that its injected dependencies are filled.
        var srogs = diContainer.Instantiate<SerializableRepresentationOfGameState>();

        srogs.Serialize(isMap);

        WorldExporterImporter.SerializeToFile(fullfilename, srogs);

        signalBus.Fire(new Signal.EventHappened(localization.Get("Message.GameSaved"), "Save", null, null, MessageInfo.EJingle.None, true));
    }
}
