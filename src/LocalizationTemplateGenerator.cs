/*
 * When the player settings ask for localization help, an export is scheduled through
 * nextFrameManager5 rather than run during injection. The export writes a template file: header
 * comment lines, then one "key = value" line for every English entry, ordered by key so repeated
 * exports produce the same order. The directory is created first because File.WriteAllText throws
 * when the target directory does not exist.
 */
using System;
using System.IO;
using System.Linq;

using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 2, false)]
public class LocalizationTemplateGenerator
{
    [Inject, NotNull]
    private PathLibrary pathLibrary;

    [Inject, NotNull]
    private LocalizationRepo localizationRepo;

    [Inject, NotNull]
    private NextFrameManager5 nextFrameManager5;

    [Inject, NotNull]
    private PlayerSettings playerSettings;

    [Inject]
    private void Init()
    {
        if (playerSettings.LocalizationHelp) nextFrameManager5.Register(Export);
    }

    private void Export()
    {
        string data = "# Localization template\n\n";
        data += "# Comment the following line out to disable hyphenation checking:\n";
        data += "# disableHyphenationCheck = true\n\n";
        data += "# Change the following two lines:\n";

        foreach (var entry in localizationRepo.allDicts["English"].NN().OrderBy(e=>e.Key))
            data += entry.Key + " = " + entry.Value + "\n";

        Directory.CreateDirectory(pathLibrary.Directory);
        File.WriteAllText(pathLibrary.TemplateFile, data);
    }
}
