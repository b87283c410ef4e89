/*
 * Runs a modal save/load screen that lists existing save files newest first as buttons and lets
 * the player pick one into the filename field. Each button's icon and warning come from a JSON
 * ".desc" file stored beside the save. Choosing an entry stores its name, fires
 * SelectedFileChanged so every entry re-checks its active and warning state, and recomputes button
 * enablement from whether a file with the typed name exists. Load fades out through whichever
 * controller was injected, shows a loading screen, then passes the path to the saver. Save cleans
 * the typed name and asks before overwriting, and Delete asks before deleting and then rebuilds
 * the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class SaveScreenController : ModalPanel
{
    // the input field to show the file name in
    [NotNull] public TMP_InputField ifFilename;

    // the scroll view where all the files go
    [NotNull] public GameObject filelist;

    // disable saving (for use as a reference that shows the current save name)
    public bool disableSave;

    /// <summary>
    /// Bare name of the last chosen entry; list entries compare against it to show as active. It
    /// stays null until SelectSaveGame runs, and LoadProc stops early while it is null.
    /// </summary>
    private string? selectedFileNameWithoutExtenion;
    [NotNull] public WelmeraButton saveButton;
    [NotNull] public WelmeraButton loadButton;
    [NotNull] public WelmeraButton deleteButton;
    [Inject, NotNull] private NormalSaver saver;
    [Inject, NotNull] private PathLibrary pathLibrary;
    [Inject, NotNull] private UserModRepo userModRepo;
    /// <summary>
    /// Either controller may be absent; LoadProc fades through the main menu one if present,
    /// otherwise the game one.
    /// </summary>
    [Inject(Optional = true)] private MainMenuController mainMenuController;
    [Inject(Optional = true)] private GameController gameController;

    public override string ButtonID => null;

    void OnEnable()
    {
        // Fails at once on missing inspector references, before the listener below and
        // UpdateButtonStates dereference them.
        if (ifFilename == null) throw new NullReferenceException(nameof(ifFilename));
        if (filelist == null) throw new NullReferenceException(nameof(filelist));
        if (saveButton == null) throw new NullReferenceException(nameof(saveButton));

        // Every edit of the name re-checks whether that file exists, so load and delete follow
        // what is typed.
        ifFilename.onValueChanged?.AddListener(_ => UpdateButtonStates());

        UpdateButtonStates();
    }

    private void UpdateButtonStates()
    {
        // Uses the raw field text, so typing "slot1" checks Directory/slot1 plus the saver's
        // extension.
        var exists = File.Exists(Path.Combine(pathLibrary.Directory, ifFilename.text + saver.extension));
        // Save depends only on disableSave; load and delete need an existing file.
        if (saveButton != null)
            saveButton.SetButtonEnabled(!disableSave);
        if (loadButton != null)
            loadButton.SetButtonEnabled(exists);
        if (deleteButton != null)
            deleteButton.SetButtonEnabled(exists);
    }

    public override void UpdateUI()
    {
        // The list is rebuilt before selecting, so the selection signal reaches the new entries.
        ShowPage();
        // In reference mode the most recent save is preselected; otherwise the saver proposes an
        // unused name.
        if (disableSave)
        {
            var file = saver.GetLatestSaveFile();
            if (file != null)
                SelectSaveGame(Path.GetFileNameWithoutExtension(file)); // the full path's bare name, as the list's entries select
        }
        else
        {
            SelectSaveGame(saver.FindNextAvailableFile());
        }
    }

    void ShowPage()
    {
        ClearFileList();
        // Snapshots the listing, then sorts by last write time, newest at the top.
        foreach (var path in saver.ListExistingSaveFiles().ToList()
            .OrderByDescending(File.GetLastWriteTime))
        {
            // remove the extension from the file name at the end
            var file = path.Substring(0, path.Length - saver.extension.Length);
            // Fallbacks shown when the desc can't be read: a plain "file" icon and no warning.
            var anymissing = false;
            var iconName = "file";
            try
            {
                var sfd = GetSaveFileDesc(file);
                // World map saves get "world", others "mountain"; a missing mod then overrides
                // either with "warning".
                iconName = sfd.worldMapSave ? "world" : "mountain";
                anymissing = AnyModMissing(sfd);
                if (anymissing)
                {
                    iconName = "warning";
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Error loading desc for {file}: {e}");
            }

            var filename = Path.Combine(pathLibrary.Directory, file + saver.extension);

            // The lambdas capture this iteration's file and anymissing; warning, enabled and
            // active re-evaluate on SelectedFileChanged, the text is built once here and the
            // tooltip on demand.
            uiRepo.ButtonLabelIcon(filelist)
                .UIIcon(iconName)
                .UIWarning(() => anymissing, typeof(Signal.SelectedFileChanged))
                .UIEnabled(() => true, typeof(Signal.SelectedFileChanged))
                .UIAction(() => SelectSaveGame(file))
                .UITextWidth(800, false)
                .UIActive(() => file == selectedFileNameWithoutExtenion, typeof(Signal.SelectedFileChanged))
                .UIText(GetDisplayName(file, File.GetLastWriteTime(filename)))
                .UITooltip(() => GetDisplayTooltip(file, File.GetLastWriteTime(filename)));
        }
    }

    [NotNull]
    private string GetDisplayName([NotNull] string file, DateTime creationTime)
    {
        // The desc file sits beside the save, named as the save path plus ".desc".
        var filename = Path.Combine(pathLibrary.Directory, file + saver.extension + ".desc");
        try
        {
            // A null parse result is turned into an exception so the catch falls back to the bare
            // file name.
            var sfd = JsonUtility.FromJson<SaveFileDesc>(File.ReadAllText(filename));
            if (sfd == null)
                throw new NullReferenceException(nameof(sfd));
            return sfd.ToString(creationTime);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Error loading info: {filename}\n{e}");
            return file;
        }
    }

    [NotNull]
    private SaveFileDesc GetSaveFileDesc([NotNull] string file)
    {
        var sfd = JsonUtility.FromJson<SaveFileDesc>(
            File.ReadAllText(Path.Combine(pathLibrary.Directory, file + saver.extension + ".desc")));
        if (sfd == null)
            throw new NullReferenceException(nameof(sfd));
        return sfd;
    }

    [NotNull]
    private ToolTipInfo GetDisplayTooltip([NotNull] string file, DateTime creationTime)
    {
        try
        {
            var sfd = GetSaveFileDesc(file);
            var type = localization.Get(sfd.worldMapSave ? "Savegame.Type.World" : "Savegame.Type.Island");
            string mods;
            // Each listed mod goes through CheckMod, so missing ones appear marked in red.
            if (sfd.activeMods != null && sfd.activeMods.Any())
                mods = localization.Get("Savegame.ModsInUse") + "\n" + sfd.activeMods?.Select(CheckMod).Cat("\n");
            else
                mods = localization.Get("Savegame.ModsInUse.None");
            // The save time is shown as day.month.two-digit-year hours:minutes.
            return new ToolTipInfo(
                sfd.name, type,
                localization.Get("Savegame.TimeSaved") + "\n" + creationTime.ToString("dd.MM.yy HH:mm"),
                localization.Get("Savegame.Version") + "\n" + sfd.version, mods);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Error getting tooltip for file " + file + ": " + e);
            // On any failure the tooltip holds only the file name.
            return new ToolTipInfo(file);
        }
    }

    private bool AnyModMissing([NotNull] SaveFileDesc sfd)
    {
        if (sfd == null)
            throw new ArgumentNullException(nameof(sfd));
        var mods = sfd.activeMods;
        // A desc with no mod list counts as having no missing mods.
        if (mods == null) return false;
        return mods.Any(ModMissing);
    }

    [NotNull]
    private string CheckMod([NotNull] string modname)
    {
        if (modname == null)
            throw new ArgumentNullException(nameof(modname));
        if (ModMissing(modname))
            return "<color=\"red\">" + modname + " (" + localization.Get("UI.Mod.Missing") + ")<color=\"white\">";
        return modname;
    }

    private bool ModMissing(string? modname)
    {
        // A mod is missing when no installed mod's ModName equals it; with an empty repo every mod
        // counts as missing.
        return userModRepo.All(m => m?.modinfo?.ModName != modname);
    }

    private void SelectSaveGame([NotNull] string file)
    {
        // Stored first so the signal's active checks see the new name; the explicit
        // UpdateButtonStates covers the case where the field text did not change.
        selectedFileNameWithoutExtenion = file;
        // display the chosen file name in the field
        ifFilename.text = selectedFileNameWithoutExtenion;
        signalBus.Fire<Signal.SelectedFileChanged>();
        UpdateButtonStates();
    }

    // clears all the files from the list
    private void ClearFileList()
    {
        // Children are gathered first and destroyed afterwards, so the transform isn't changed
        // while being iterated.
        var objects = new List<GameObject>();
        if (filelist.transform == null)
            throw new ArgumentNullException("filelistTransform");
        foreach (Transform go in filelist.transform)
            objects.Add(go.gameObject);
        objects.ForEach(Destroy);
    }

    // tries to load a save
    public void Load()
    {
        // Runs as a coroutine so fading and the loading screen can span several frames.
        WelmeraThreadDispatcher.Register(LoadProc());
    }

    IEnumerator LoadProc()
    {
        if (selectedFileNameWithoutExtenion == null)
        {
            Debug.LogWarning("no file selected");
            yield break;
        }

        // Waits one frame before starting the fade.
        yield return null;
        if (mainMenuController != null)
        {
            // The fade enumerator is advanced one step per frame until it finishes.
            var taskExecute = mainMenuController.FadeOut();
            while (taskExecute.MoveNext()) yield return null;
        }
        else if (gameController != null)
        {
            var taskExecute = gameController.FadeOut();
            while (taskExecute.MoveNext()) yield return null;
        }

        // get the filename
        var filename = Path.Combine(pathLibrary.Directory, ifFilename.text + saver.extension);
        // The path comes from the field text, not the stored selection; panels are closed before
        // the loading screen shows.
        DeactivateAll();
        // The loading screen is optional; without one, loading starts in the same frame.
        var lsc = FindObjectOfType<LoadingScreenController>();
        if (lsc != null)
        {
            lsc.Activate();
            yield return null; // let a frame render, to display loading screen
        }

        // tell archivist to load
        saver.Load(filename);
    }

    // trashes the file
    public void Delete()
    {
        if (ifFilename.text != null)
        {
            var directory = pathLibrary.Directory + "/";
            switch (ifFilename.text)
            {
                default:
                    var filename = directory + ifFilename.text + saver.extension;
                    // Prompts only when the file exists; deletion runs only on confirmation, then
                    // UpdateUI rebuilds the list and reselects.
                    if (File.Exists(filename))
                    {
                        ConfirmationController.Open(
                            () =>
                            {
                                saver.Delete(filename);
                                UpdateUI();
                            },
                            () => { }, localization.Get("UI.AreYouSure.Delete"));
                    }

                    break;
            }
        }
    }

    // saves to the file listed in the input box
    public void Save()
    {
        var filename = ifFilename.text;
        if (filename != null)
        {
            // Each character invalid in a file name becomes '_', so "a/b" is saved as "a_b".
            foreach (var ch in Path.GetInvalidFileNameChars())
                filename = filename.Replace(ch, '_');
            // An existing file is overwritten only after confirmation; cancelling does nothing.
            if (File.Exists(pathLibrary.Directory + "/" + filename + saver.extension))
            {
                ConfirmationController.Open(
                    () =>
                    {
                        // The cleaned name is also passed to the saver alongside the path, and the
                        // panels close after saving.
                        saver.Save(pathLibrary.Directory + "/" + filename + saver.extension, filename);
                        DeactivateAll();
                    }, () => { }, localization.Get("UI.AreYouSure.Overwrite"));
            }
            else
            {
                saver.Save(pathLibrary.Directory + "/" + filename + saver.extension, filename);
                DeactivateAll();
            }
        }
    }
}
