/*
 * Holds the state of one mod: its parsed UserModInfo, authors, names of added content, and
 * accumulated error text. Init takes the components parsed from ModInfo.xml. LogError and
 * LogWarning both append to ErrorMessages, and for mods marked own they rewrite errors.txt in the
 * mod directory. StatusIcon turns to "Close" once any message is recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class UserModInfoCollection {
    [CanBeNull]
    public UserModInfo modinfo;
    [CanBeNull]
    public List<UserModAuthor> authors;

    [NotNull]
    public List<string> thingsAdded = new List<string>();

    public bool own;

    [CheckInjection]
    [NotNull]
    public string Directory;

    [CanBeNull]
    public string ErrorMessages;

    public void Init([NotNull] IEnumerable<ComponentInfo> comps, bool _own) {
        own = _own;
        var modInfos = comps.OfType<UserModInfo>();
        // Zero entries, or more than one, throw before modinfo is set, so modinfo stays null.
        if (modInfos.Count() != 1) {
            throw new ArgumentException("Modinfo requires exactly one UserModInfo");
        }

        modinfo = modInfos.Single().NN("ModInfo");
        authors = comps.OfType<UserModAuthor>().ToList();

        InjectionChecker.CheckInjection(this);
    }

    /// <summary>
    /// Directory is the fallback for mods whose ModInfo failed to parse and whose modinfo is
    /// therefore null.
    /// </summary>
    public override string ToString() => "Mod " + (modinfo?.name ?? Directory);

    public void LogError([NotNull] string message) {
        if (message == null) {
            throw new ArgumentNullException(nameof(message));
        }

        if (this.ErrorMessages == null) {
            ErrorMessages = message;
        } else {
            // Messages are separated by two blank lines. For example, "a" then "b" becomes
            // "a\n\n\nb".
            ErrorMessages += "\n\n\n" + message;
        }

        Debug.LogError(new Exception(message));
        if (own) {
            // WriteAllText overwrites the file, so errors.txt always holds the full accumulated
            // text, not just the newest message.
            File.WriteAllText(Path.Combine(Directory, "errors.txt"), this.ErrorMessages);
        }
    }

    public void LogWarning([NotNull] string message) {
        if (message == null) {
            throw new ArgumentNullException(nameof(message));
        }

        if (this.ErrorMessages == null) {
            ErrorMessages = message;
        } else {
            // Warnings share ErrorMessages with errors, so a warning alone also switches
            // StatusIcon to "Close".
            ErrorMessages += "\n\n\n" + message;
        }

        Debug.LogWarning(new Exception(message));
        if (own) {
            File.WriteAllText(Path.Combine(Directory, "errors.txt"), this.ErrorMessages);
        }
    }

    public string StatusIcon() {
        if (ErrorMessages == null) {
            return "Check";
        }

        return "Close";
    }
}
