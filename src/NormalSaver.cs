/*
 * Manages numbered save slots in the save directory: it lists save files, finds the first free
 * game_N name, picks the most recently written save, and deletes a save together with its
 * descriptor.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using System.Linq;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short)63)]
public class NormalSaver : AbstractSaver
{
    [JetBrains.Annotations.NotNull, JetBrains.Annotations.ItemNotNull]
    public IEnumerable<string> ListExistingSaveFiles()
    {
        // Returns bare file names, newest creation time first.
        return Directory.GetFiles(pathLibrary.Directory, $"*{this.extension}")
            .OrderByDescending(File.GetCreationTime).Select(Path.GetFileName);
    }

    [JetBrains.Annotations.NotNull]
    public string FindNextAvailableFile()
    {
        // Tries game_1 up to game_1000 and returns the first name that has no existing save file,
        // without the extension.
        string findNextAvailableFile = Enumerable.Range(1, 1000)
                                        .Select(i => "game_" + i)
                                        .First(
                                            n => !File.Exists(Path.Combine(pathLibrary.Directory, n + this.extension)))
                                    ?? throw new System.NullReferenceException(
                                        nameof(findNextAvailableFile));

        return findNextAvailableFile;
    }

    [JetBrains.Annotations.CanBeNull]
    public string GetLatestSaveFile()
    {
        // Sorts by last write time rather than creation time, and returns a full path, or null
        // when no save exists.
        return
            ListExistingSaveFiles().Select(f => Path.Combine(pathLibrary.Directory, f))
                .OrderByDescending(File.GetLastWriteTime).FirstOrDefault();
    }

    public void Delete([JetBrains.Annotations.NotNull] string s)
    {
        if (s == null)
        {
            throw new System.ArgumentNullException(nameof(s));
        }

        // Each of the two files is deleted only if present, so a save missing its descriptor, or a
        // descriptor missing its save, is still removed.
        if (File.Exists(s))
        {
            File.Delete(s);
        }

        if (File.Exists(s + ".desc"))
        {
            File.Delete(s + ".desc");
        }
    }
}
