/*
 * Rewrites localized text so that keyword tokens beginning with "##" become their display value,
 * wrapped in caller-supplied pre/post markup, and reports each matched keyword's description as a
 * hint. Keywords come from current-language entries that start with "##" and have a matching
 * ".Desc" entry. GetKeywordSetRaw and GetKeywordSet cache these, and Reset drops both caches so
 * the next Process call rebuilds them from whichever dictionary is current then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace _base.Base.engine.Localization
{
    [Bind(Bind.From.New)]
    public class KeyWordProcessor
    {
        [NotNull] [Inject] LocalizationRepo repo;

        /// <summary>
        /// Cached raw keywords; KeywordSet adds a capitalized variant of each one.
        /// </summary>
        List<(string key, string val, string desc)> KeywordSetRaw;

        List<(string key, string val, string desc)> KeywordSet;

        public void Reset() {
            KeywordSet = null;
            KeywordSetRaw = null;
        }

        [NotNull]
        public string Process([CanBeNull] string text, out List<string> hints, [NotNull] string pre = "", [NotNull] string post = "") {
            hints = new List<string>();

            // A null text returns an empty string with an empty hints list.
            if (text == null) {
                return "";
            }

            if (pre == null) {
                throw new ArgumentNullException(nameof(pre));
            }

            if (post == null) {
                throw new ArgumentNullException(nameof(post));
            }

            // A keyword's suffix runs up to the nearest of these characters, or to the end of the
            // text.
            var splitters = "\"().,:; ".ToCharArray();

            foreach (var (key, val, desc) in GetKeywordSet()) {
                // The match test and the search are case-sensitive, and each occurrence
                // keeps its own suffix.
                if (text.Contains(key)) {
                    var idx = text.IndexOf(key, StringComparison.Ordinal);
                    while (idx != -1) {
                        var startIdx = idx + key.Length;

                        // Example: key "##stone", text "##stones, more", pre "<b>", post "</b>".
                        // startIdx is 7 and the comma is found at 8, so the suffix is "s" and the
                        // text becomes "<b>" + val + "s</b>, more".
                        var nextIdx = splitters.Select(c => text.IndexOf(c, startIdx))
                            .Where(e => e != -1)
                            .Concat(new[] {
                                text.Length
                            })
                            .OrderBy(e => e)
                            .FirstOrDefault();

                        var replacer = text.Substring(startIdx, nextIdx - startIdx);

                        // Each occurrence of the keyword is replaced, keeping its suffix inside
                        // pre and post.
                        var replacement = pre + val + replacer + post;
                        text = text.Substring(0, idx) + replacement + text.Substring(nextIdx);
                        // The next search starts after the inserted replacement, so a value that
                        // contains the key is not matched again.
                        idx = text.IndexOf(key, idx + replacement.Length, StringComparison.Ordinal);
                    }

                    // Each description is added once, even when its keyword occurs several times
                    // or in both variants.
                    if (!hints.Contains(desc)) {
                        hints.Add(desc);
                    }
                }
            }

            return text;
        }

        [NotNull]
        public List<(string key, string val, string desc)> GetKeywordSet() {
            if (KeywordSet == null) {
                // Each raw entry gets a twin whose key has the text after "##" passed through
                // Capitalize, with the value capitalized too, so a capitalized token in the text
                // also matches.
                KeywordSet = GetKeywordSetRaw()
                    .Concat(GetKeywordSetRaw().Select(e => ("##" + e.key.Substring(2).Capitalize(), e.val.Capitalize(), e.desc)))
                    .ToList();
            }

            return KeywordSet;
        }

        [NotNull]
        IEnumerable<(string key, string val, string desc)> GetKeywordSetRaw() {
            if (KeywordSetRaw == null) {
                // Underscores in values and descriptions become soft hyphens (U+00AD), as in
                // Localization.Get.
                KeywordSetRaw = repo.curDict.Where(e => e.Key != null && e.Key.StartsWith("##") && repo.curDict.ContainsKey(e.Key + ".Desc"))
                    .Select(e => (e.Key, e.Value?.Replace("_", "\u00AD"), repo.curDict[e.Key + ".Desc"]?.Replace("_", "\u00AD")))
                    .ToList();
            }

            return KeywordSetRaw;
        }
    }
}
