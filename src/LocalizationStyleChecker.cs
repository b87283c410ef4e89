/*
 * Validates the loaded localization dictionaries once, on the first Init call. The style pass runs
 * over every dictionary and flags over-long unbroken words and over-long ObjectType strings. The
 * missing-key pass then reports object types that need localization but lack a name or description
 * string. Every finding goes to repo.LogError under a language name and nothing is thrown for it.
 * Exceptions come only from null languages or values.
 */
using System;
using System.Linq;
using Zenject;

using JetBrains.Annotations;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 3, true)]
public class LocalizationStyleChecker
{
    [Inject, NotNull]
    private LocalizationRepo repo;

    [Inject, NotNull]
    private ObjectTypeRepo objectTypeRepo;

    private bool inited;

    public void Init()
    {
        // Later calls return at once, so each finding is logged a single time.
        if (inited) return;
        inited = true;

        CheckStyle();
        FindMissings();
    }

    private void FindMissings()
    {
        foreach (string language in repo.AvailableLanguages)
        foreach (ObjectType ot in objectTypeRepo.All.Where(e => e.NeedsLocalization))
        {
            // Both the name key and its ".Desc" key are looked up in repo.curDict, and each
            // missing one is logged separately under the current language.
            if (!repo.curDict.ContainsKey("ObjectType."+ot.name)) repo.LogError(language, "Missing string ObjectType."+ot.name);
            if (!repo.curDict.ContainsKey("ObjectType."+ot.name+".Desc"))
                repo.LogError(language, "Missing string ObjectType."+ot.name+".Desc");
        }
    }
    
    private void CheckStyle()
    {
        // A dictionary that contains the key "disableHyphenationCheck" is skipped whole, so its
        // length checks are skipped too.
        foreach (var dict in repo.allDicts.Where(d => d.Value != null && !d.Value.ContainsKey("disableHyphenationCheck")))
        {
            foreach (var entry in dict.Value.NN("dict.value"))
            {
                var language = dict.Key;
                if (language == null) throw new NullReferenceException("language");
                if (entry.Value == null) throw new NullReferenceException("entry.Value");

                
                int length = entry.Value.Length;

                // The text is split on spaces, then hyphens, then underscores, and any fragment
                // containing '#' or '<' is dropped. For example, "Lumber-Millworkshopyard" yields
                // "Lumber" and "Millworkshopyard".
                var missingHypens = entry.Value.Split(' ').Where(e => e != null).SelectMany(e => e.Split('-')).Where(e => e != null).SelectMany(e => e.Split('_')).Where(e => e != null && e.IndexOf('#')==-1 && e.IndexOf('<')==-1);
                if (missingHypens.Any())
                {
                    // Only the first fragment over 12 characters is reported. In the example,
                    // "Millworkshopyard" (16) is logged as "(16/12)".
                    var biggest = missingHypens.FirstOrDefault(e=>e != null && e.Length > 12);
                    if (biggest != null) repo.LogError(language, $"Style: Excessive word length without hyphenation in {entry.Key}: {biggest} ({biggest.Length}/12)");
                }

                if (entry.Key.NN("?").Contains("ObjectType") && length > 90)
                    repo.LogError(language, $"Style: Excessive length for {entry.Key} ({length}/90)");

                // Names, meaning ObjectType keys without "Desc", get the tighter 25 limit. A
                // 95-character name triggers both this message and the 90 one.
                if (entry.Key.NN("?").Contains("ObjectType") && !entry.Key.NN("?").Contains("Desc") && length > 25)
                    repo.LogError(language, $"Style: Excessive length for {entry.Key} ({length}/25)");
            }
        }
    }
}
