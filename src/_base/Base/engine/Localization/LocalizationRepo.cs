/*
 * Holds every language's key-to-text dictionary and the current language choice. LoadFromFiles
 * runs at injection and reads each .txt file under the StreamingAssets Localization subfolders
 * through AddLanguage, naming each language after its file. ApplyLanguage then picks the saved
 * language, or guesses one from the system language, and has TextLocalizer components refresh.
 * curDict and FallbackDict supply the lookup tables for Localization and KeyWordProcessor.
 * ParseLocalizationInfo and Put layer extra entries over loaded languages, and load problems
 * gathered in errors feed LocalizationMissingStringFinder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace _base.Base.engine.Localization {
    [Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, true)]
    public class LocalizationRepo {
        /// <summary>
        /// Maps a language name (the file name without extension) to its key-to-text table.
        /// </summary>
        [NotNull]
        public readonly Dictionary<string, Dictionary<string, string>> allDicts = new();

        /// <summary>
        /// Load errors per language name, filled by LogError.
        /// </summary>
        [NotNull]
        public readonly Dictionary<string, List<string>> errors = new();

        [NotNull] [Inject] PlayerSettings settings;

        [NotNull] [Inject] NextFrameManager5 nextFrameManager5;

        /// <summary>
        /// The language most recently pushed to the scene by ApplyLanguage.
        /// </summary>
        public string appliedLanguage = "";

	    [NotNull]
	    public List<string> AvailableLanguages = new();

        public void AddLanguage(string path) {
            var name = Path.GetFileNameWithoutExtension(path);

            if (name == null) {
                throw new NullReferenceException(nameof(name));
            }

            // Files with the same name in different folders share one dictionary.
            var dict = allDicts.SafeGetByKey(name);

            if (dict == null) {
                dict = new Dictionary<string, string>();
                allDicts.Add(name, dict);
            }

            try {
                foreach (var l in File.ReadAllLines(path, Encoding.UTF8)) {
                    try {
                        // Lines without '=', such as blank lines, are skipped silently.
                        if (!l.Contains("=")) {
                            continue;
                        }

                        var tmp = l.Split('=');

                        var key = tmp[0].Trim();
                        // Only the text between the first and second '=' is kept as the value, so
                        // "a = b = c" stores "b".
                        var val = tmp[1]?.Trim();

                        if (key == null) {
                            throw new NullReferenceException(nameof(key));
                        }

                        if (val == null) {
                            throw new NullReferenceException(nameof(val));
                        }

                        // Keys longer than 60 characters are dropped without an error entry.
                        if (key.Length > 60) {
                            continue;
                        }

                        // For a duplicate key, the first value is kept and the duplicate is
                        // recorded in errors for the missing-string report.
                        if (dict.ContainsKey(key)) {
                            LogError(name, "Error: Duplicate entries for key " + key);
                        } else {
                            dict.Add(key, val);
                        }
                    } catch (Exception e) {
                        // A bad line is logged and reading continues with the next line.
                        Debug.LogException(new Exception("Error reading localization " + name + ": line " + l, e));
                    }
                }
            } catch (Exception e) {
                Debug.LogException(new Exception("Error reading localization " + name, e));
            }

            // The name is listed as available even when reading the file failed.
            AvailableLanguages.Add(name);
        }

        public void LogError([NotNull] string dict, [NotNull] string message) {
            // Null arguments leave errors unchanged.
            if (dict != null && message != null) {
                if (!errors.ContainsKey(dict)) {
                    errors.Add(dict, new List<string>());
                }

                errors[dict].Add(message);
            }
        }

        public void ApplyLanguage([NotNull] PlayerSettings s) {
            settings = s;

            // Guessing happens when no language is saved or the saved one was not loaded, and the
            // guess is stored back into the settings.
            if (s.Language.valueString == null || !AvailableLanguages.Contains(s.Language.valueString)) {
                var l = "English";

                Debug.Log($"Guessing language for {Application.systemLanguage}");

                // System languages without an assignment here stay "English". Chinese and
                // ChineseSimplified both map to "SimplifiedChinese", and French maps to
                // "Francais". curDict later needs the chosen name to be a loaded language.
                switch (Application.systemLanguage) {
                    case SystemLanguage.Unknown:
                        break;

                    case SystemLanguage.Afrikaans:
                        break;
                    case SystemLanguage.Arabic:
                        break;
                    case SystemLanguage.Basque:
                        break;
                    case SystemLanguage.Belarusian:
                        break;
                    case SystemLanguage.Bulgarian:
                        break;
                    case SystemLanguage.Catalan:
                        break;
                    case SystemLanguage.Chinese: l = "SimplifiedChinese";
                        break;
                    case SystemLanguage.Czech:
                        break;
                    case SystemLanguage.Danish:
                        break;
                    case SystemLanguage.Dutch: l = "Dutch"; break;
                    case SystemLanguage.English:
                        break;
                    case SystemLanguage.Estonian:
                        break;
                    case SystemLanguage.Faroese:
                        break;
                    case SystemLanguage.Finnish: break;
                    case SystemLanguage.French: l = "Francais"; break;
                    case SystemLanguage.German: l = "German";
                        break;
                    case SystemLanguage.Greek:
                        break;
                    case SystemLanguage.Hungarian: l = "Hungarian"; break;
                    case SystemLanguage.Icelandic:
                        break;
                    case SystemLanguage.Indonesian:
                        break;
                    case SystemLanguage.Italian:
                        break;
                    case SystemLanguage.Japanese: l = "Japanese";
                        break;
                    case SystemLanguage.Korean:
                        break;
                    case SystemLanguage.Latvian:
                        break;
                    case SystemLanguage.Lithuanian:
                        break;
                    case SystemLanguage.Norwegian:
                        break;
                    case SystemLanguage.Polish: break;
                    case SystemLanguage.Portuguese: l = "Portuguese"; break;
                    case SystemLanguage.Romanian:
                        break;
                    case SystemLanguage.Russian: l = "Russian"; break;
                    case SystemLanguage.SerboCroatian:
                        break;
                    case SystemLanguage.Slovak:
                        break;
                    case SystemLanguage.Slovenian:
                        break;
                    case SystemLanguage.Spanish: l = "Spanish";
                        break;
                    case SystemLanguage.Swedish:
                        break;
                    case SystemLanguage.Thai:
                        break;
                    case SystemLanguage.Turkish: l = "Turkish"; break;
                    case SystemLanguage.Ukrainian:
                        break;
                    case SystemLanguage.Vietnamese:
                        break;
                    case SystemLanguage.ChineseSimplified: l = "SimplifiedChinese"; break;
                    case SystemLanguage.ChineseTraditional: l = "TraditionalChinese"; break;
                }

                s.Language.Set(l);
            }

            if (s.Language.valueString == null) {
                throw new NullReferenceException("s.Language.valueString");
            }

            ApplyLanguage();
        }

        void ApplyLanguage() {
            appliedLanguage = settings.Language.valueString;

            // The refresh is deferred through NextFrameManager5, and each TextLocalizer found in
            // the scene has OnEnable called again.
            nextFrameManager5.Register(
                delegate {
                    var tls = GameObject.FindObjectsOfType<TextLocalizer>().NN("foot");

                    foreach (var testLocalie in tls) {
                        if (testLocalie != null) {
                            testLocalie.OnEnable();
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Each access reads the language from settings, so changing settings.Language switches
        /// lookups at once, even before ApplyLanguage runs. The name must be a key of allDicts, or
        /// the indexer throws KeyNotFoundException.
        /// </summary>
        [NotNull]
        public Dictionary<string, string> curDict {
            get {
                if (settings.Language.valueString == null) {
                    throw new NullReferenceException(("settings.Language.valueString"));
                }

                var dict = allDicts[settings.Language.valueString];

                if (dict == null) {
                    throw new ArgumentNullException("allDict");
                }

                return dict;
            }
        }

        public void Reload() {
            // Drops every table, including entries added by ParseLocalizationInfo, then reloads
            // the files and reapplies the language. The last log line needs a "language" key in
            // the current dictionary.
            allDicts.Clear();
            AvailableLanguages.Clear();

            LoadFromFiles();

            Debug.Log($"AvailableLanguages.Count() = {AvailableLanguages.Count}");
            Debug.Log($"settings.Language.valueString = {settings.Language.valueString}");
            Debug.Log($"curDict[Language] = {curDict["language"]}");
        }

        [Inject]
        public void LoadFromFiles() {
            var streamingAssetsPath = Application.streamingAssetsPath;
            if (streamingAssetsPath == null) {
                throw new ArgumentNullException(nameof(streamingAssetsPath));
            }
            // Only files one folder level below Localization are read; files directly inside
            // Localization are not.
            foreach (var file in Directory.GetDirectories(Path.Combine(streamingAssetsPath, "Localization")).SelectMany(Directory.GetFiles)) {
                var extension = Path.GetExtension(file);

                if (extension == null) {
                    throw new ArgumentNullException(nameof(extension));
                }

                // The extension check is case-insensitive, so ".TXT" is accepted.
                if (extension.ToLower() != ".txt") {
                    continue;
                }
                AddLanguage(file);
            }

            ApplyLanguage(settings);
        }

        public void ParseLocalizationInfo([NotNull] LocalizationInfo li, [CanBeNull] UserModInfoCollection umic = null) {
            if (li == null) {
                throw new NullReferenceException(nameof(li));
            }

            if (li.Content == null || li.Language == null) {
                return;
            }

            // Blank lines are skipped here too, but a non-blank line without '=' throws on
            // strings[1]. The catch then logs it to the mod collection when one is given, and to
            // the Unity console.
            var lines = li.Content.Split('\n');

            foreach (var l in lines) {
                try {
                    if (l.Trim() == "") {
                        continue;
                    }

                    var strings = l.Split('=');

                    var s1 = strings[0];
                    var s2 = strings[1];

                    if (s1 == null) {
                        throw new NullReferenceException(nameof(s1));
                    }

                    if (s2 == null) {
                        throw new NullReferenceException(nameof(s2));
                    }

                    // Values override existing keys through Put. The language must already be
                    // loaded, or Put throws and the line is logged as an error.
                    Put(li.Language, s1.Trim(), s2.Trim());
                } catch (Exception e) {
                    if (umic != null) {
                        umic.LogError("Error parsing localization line " + l + " - " + e.Message);
                    }

                    Debug.LogError("Error parsing localization line " + l + " - " + e.Message);
                }
            }
        }

        void Put([NotNull] string language, [NotNull] string key, [NotNull] string value) {
            if (language == null) {
                throw new ArgumentNullException(nameof(language));
            }

            if (key == null) {
                throw new ArgumentNullException(nameof(key));
            }

            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }

            var dict = allDicts.SafeGetByKey(language);

            if (dict == null) {
                throw new NullReferenceException($"dict language not found {language}");
            }

            // Replaces an existing key, whereas AddLanguage keeps the first value.
            if (dict.ContainsKey(key)) {
                dict.Remove(key);
            }

            dict.Add(key, value);
        }

        [NotNull]
        public Dictionary<string, string> FallbackDict() {
            if (curDict == null) {
                throw new NullReferenceException(nameof(curDict));
            }

            // The current dictionary's "fallback" entry names the fallback language. Without it,
            // English is used and a warning is logged on each call, which means on every key
            // missing from the current language.
            var dictName = "English";

            if (curDict.ContainsKey("fallback")) {
                var fb = curDict["fallback"];

                if (fb == null) {
                    throw new NullReferenceException(nameof(fb));
                }

                dictName = fb;
            } else {
                Debug.LogWarning("No fallback dictionary specified.");
            }

            // A fallback language that was named but never loaded throws.
            if (!allDicts.ContainsKey(dictName)) {
                throw new Exception("Fallback dictionary " + dictName + " not found.");
            }

            var dict = allDicts[dictName];

            if (dict == null) {
                throw new NullReferenceException(nameof(dict));
            }

            return dict;
        }
    }
}
