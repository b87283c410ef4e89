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

        List<(string key, string val, string desc)> KeywordSetRaw;

        List<(string key, string val, string desc)> KeywordSet;

        public void Reset() {
            KeywordSet = null;
            KeywordSetRaw = null;
        }

        [NotNull]
        public string Process([CanBeNull] string text, out List<string> hints, [NotNull] string pre = "", [NotNull] string post = "") {
            hints = new List<string>();

            if (text == null) {
                return "";
            }

            if (pre == null) {
                throw new ArgumentNullException(nameof(pre));
            }

            if (post == null) {
                throw new ArgumentNullException(nameof(post));
            }

            var splitters = "\"().,:; ".ToCharArray();

            foreach (var (key, val, desc) in GetKeywordSet()) {
                // The match test is case-sensitive while IndexOf is not, and only the first
                // occurrence decides the suffix kept.
                if (text.Contains(key)) {
                    var idx = text.IndexOf(key, StringComparison.OrdinalIgnoreCase);
                    var startIdx = idx + key.Length;

                    // The suffix runs from the end of the keyword to the nearest splitter
                    // character or the end of text; for "##Ore, more" and key "##Or" the suffix is
                    // "e".
                    var nextIdx = splitters.Select(c => text.IndexOf(c, startIdx))
                        .Where(e => e != -1)
                        .Concat(new[] {
                            text.Length
                        })
                        .OrderBy(e => e)
                        .FirstOrDefault();

                    var replacer = text.Substring(startIdx, nextIdx - startIdx);

                    // Every occurrence of keyword plus that same suffix is replaced, keeping the
                    // suffix inside pre and post.
                    text = text.Replace(key + replacer, pre + val + replacer + post);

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
                KeywordSet = GetKeywordSetRaw()
                    .Concat(GetKeywordSetRaw().Select(e => ("##" + e.key.Substring(2).Capitalize(), e.val.Capitalize(), e.desc)))
                    .ToList();
            }

            return KeywordSet;
        }

        [NotNull]
        IEnumerable<(string key, string val, string desc)> GetKeywordSetRaw() {
            if (KeywordSetRaw == null) {
                // A "##" key counts as a keyword only if a matching ".Desc" entry exists;
                // underscores become soft hyphens so long words can wrap.
                KeywordSetRaw = repo.curDict.Where(e => e.Key != null && e.Key.StartsWith("##") && repo.curDict.ContainsKey(e.Key + ".Desc"))
                    .Select(e => (e.Key, e.Value?.Replace("_", "\u00AD"), repo.curDict[e.Key + ".Desc"]?.Replace("_", "\u00AD")))
                    .ToList();
            }

            return KeywordSetRaw;
        }
    }
}
