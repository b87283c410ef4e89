/*
 * Resolves a key to display text. It looks in the current language first, then in the fallback
 * dictionary named by the repo, and otherwise returns "?" + key, or "??null" for a null key. A
 * found string gets literal \n turned into <br>, underscores into soft hyphens, and $1, $2, …
 * replaced by the matching arguments.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace _base.Base.engine.Localization {
    [Bind(Bind.From.New)]
    public class Localization {
        [NotNull] [Inject] LocalizationRepo repo;

        [NotNull]
        public string Get([CanBeNull] string key, [NotNull] params string[] par) {
            if (par == null) {
                throw new ArgumentNullException(nameof(par));
            }

            if (key == null) {
                return "??null";
            }

            if (repo.curDict.ContainsKey(key)) {
                var s = repo.curDict[key];

                if (s == null) {
                    throw new ArgumentNullException(nameof(s));
                }

                var result = ApplyHyphenation(s);

                // Example: "Build $1 in $2" with ("hut", "north") gives "Build hut in north".
                for (var i = 0; i < par.Length; i++) {
                    result = result.Replace("$" + (i + 1), par.SafeGetByIndex(i));
                }

                return result;
            }

            if (repo.FallbackDict()
                .ContainsKey(key)) {
                var fb = repo.FallbackDict()[key];

                if (fb == null) {
                    throw new NullReferenceException(nameof(fb));
                }

                var result = ApplyHyphenation(fb);

                for (var i = 0; i < par.Length; i++) {
                    result = result.Replace("$" + (i + 1), par.SafeGetByIndex(i));
                }

                return result;
            }

            return "?" + key;
        }

        [NotNull]
        string ApplyHyphenation([NotNull] string s) {
            return s.Replace("\\n", "<br>")
                .Replace("_", "\u00AD");
        }

        [CanBeNull]
        public string SafeGet([NotNull] string key) {
            // Only the current language is checked, so a key that exists only in the fallback
            // yields null.
            return repo.curDict.ContainsKey(key) ? Get(key) : null;
        }
    }
}
