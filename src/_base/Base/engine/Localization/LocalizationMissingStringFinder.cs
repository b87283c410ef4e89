/*
 * When the LocalizationHelp setting is on, Init hands Export to NextFrameManager5. For every
 * loaded language, Export builds a report of the load errors LocalizationRepo logged for it and of
 * every English key that language lacks, as "key = value" lines sorted by key. The report is
 * written to Missing_<language>.txt under pathLibrary.Directory.
 */
using System;
using System.IO;
using System.Linq;
using _base.Base.engine.Localization;
using JetBrains.Annotations;
using Zenject;

namespace _base.Base.engine.Localization
{
    [Bind(Bind.From.New, Bind.As.Single)]
    public class LocalizationMissingStringFinder
    {
        [NotNull] [Inject] PathLibrary pathLibrary;

        [NotNull] [Inject] LocalizationRepo localizationRepo;

        [NotNull] [Inject] LocalizationStyleChecker localizationStyleChecker;

        [NotNull] [Inject] NextFrameManager5 nextFrameManager5;

        [NotNull] [Inject] PlayerSettings playerSettings;

        [Inject]
        void Init() {
            if (playerSettings.LocalizationHelp) {
                nextFrameManager5.Register(Export);
            }
        }

        void Export() {
            // The style checker is initialised before any report is assembled.
            localizationStyleChecker.Init();

            foreach (var entry in localizationRepo.allDicts) {
                if (entry.Key == null) {
                    throw new NullReferenceException("entry.Key");
                }

                if (entry.Value == null) {
                    throw new NullReferenceException("entry.Value");
                }

                var output = "### Errors and warnings for " + entry.Key + "\n\n";

                if (localizationRepo.errors.ContainsKey(entry.Key)) {
                    foreach (var err in localizationRepo.errors[entry.Key].NN("errors")) {
                        output += "# " + err + "\n";
                    }
                }

                output += "\n\n\n### Missing strings for " + entry.Key + "\n\n";

                var doit = false;

                // English is the reference, so its own report never lists missing keys; an absent
                // "English" dictionary makes this indexer throw.
                foreach (var e in localizationRepo.allDicts["English"].NN("?")
                             .Where(e => e.Key != null && !entry.Value.ContainsKey(e.Key))
                             .OrderBy(e => e.Key ?? "")) {
                    output += e.Key + " = " + e.Value + "\n";
                    doit = true;
                }

                // A file is written only when at least one key is missing. A language with errors
                // but no gaps gets no file, and an older file is left in place.
                if (doit) {
                    Directory.CreateDirectory(pathLibrary.Directory);

                    File.WriteAllText(Path.Combine(pathLibrary.Directory, "Missing_" + entry.Key + ".txt"), output);
                }
            }
        }
    }
}
