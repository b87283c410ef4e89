/*
 * Rewrites shorthand in display text into TextMeshPro rich-text tags in three passes: fixed tokens
 * from ALL, then "#name#" as a white sprite for each name known to the sprite sheet updater, then
 * the first pair of "///" markers.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, lazy: false)]
public class IconParser
{
    [NotNull]
    private readonly Dictionary<string, string> ALL = new Dictionary<string, string>
    {
        ["#unhappy"] = "<sprite name=\"Happy\" color=\"#ff8888\">",
        ["#happy"] = "<sprite name=\"Happy\" color=\"#88ff88\">",
        ["#stats"] = "<sprite name=\"Stats\" color=\"#999999\">",
        ["#person"] = "<sprite name=\"People\" color=\"#999999\">",
        ["#product"] = "<sprite name=\"Product\" color=\"#ffff88\">"
    };

    [NotNull]
    [Inject]
    private SpriteSheetUpdater spriteSheetUpdater;

    [CanBeNull]
    public string Parse([CanBeNull] string text)
    {
        if (text == null)
        {
            return null;
        }
        foreach (var kvp in ALL)
        {
            string value = kvp.Key;
            if (value == null)
            {
                throw new ArgumentNullException("oldValue");
            }
            text = text.Replace(value, kvp.Value);
        }
        // Contains is only a quick skip; the replacement needs the name wrapped in #.
        foreach (string name in spriteSheetUpdater.names)
        {
            if (name != null && text.Contains(name))
            {
                string newValue = "#" + name + "#";
                string newValue2 = "<sprite name=\"" + name + "\" color=\"#ffffff\">";
                text = text.Replace(newValue, newValue2);
            }
        }
        if (text.Contains("///"))
        {
            int num = text.IndexOf("///", System.StringComparison.Ordinal);
            // Text after the closing marker is dropped: "Cost ///x2/// end" gives num 5, num2 10,
            // inner "x2", result "Cost <color=#999999>(x2)</color>"; with a single marker num2 is
            // -1 and the text is left as is.
            int num2 = text.IndexOf("///", num + 3, System.StringComparison.Ordinal);
            if (num != -1 && num2 != -1)
            {
                string value2 = text.Substring(num + 3, num2 - num - 3);
                text = text.Substring(0, num) + "<color=#999999>(" + value2 + ")</color>";
            }
        }
        return text;
    }
}
