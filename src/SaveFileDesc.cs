/*
 * Descriptor stored next to each save as JSON; the "?" defaults remain when a descriptor lacks
 * those fields.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveFileDesc
{
    public string version = "?";
    public string name = "?";
    public List<string> activeMods;
    public bool worldMapSave;

    public string ToString(DateTime creationTime)
    {
        // The truncation writes back to name, so the instance keeps the shortened name with its
        // ellipsis.
        if (name.Length >= 60)
        {
            name = name.Substring(0, 60) + "...";
        }

        return name + "  <i><color=#777777>(" + creationTime.ToString("dd.MM.yy HH:mm") + ")";
    }
}
