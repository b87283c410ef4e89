/*
 * Holds completed tutorial scenario names, read at injection from a one-name-per-line file and
 * rewritten in full on each addition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class CompletedTutorials : List<string>
{
    [Inject]
    [NotNull]
    private PathLibrary pathLibrary;

    [Inject]
    private void Load()
    {
        if (File.Exists(pathLibrary.CompletedTutorialsFile))
        {
            // Blank or whitespace-only lines are dropped, and a missing file leaves the list
            // empty.
            AddRange(File.ReadAllLines(pathLibrary.CompletedTutorialsFile).Where(l => l != null && l.Trim().Length > 0));
        }
    }

    public bool Completed([NotNull]ScenarioInfo s)
    {
        return Contains(s.name);
    }

    public void MarkAsCompleted([NotNull]ScenarioInfo s)
    {
        Add(s.name);
        // Creating the directory first lets the rewrite work when the folder does not exist yet; a
        // name that is already present is stored twice.
        Directory.CreateDirectory(pathLibrary.Directory);
        File.WriteAllLines(pathLibrary.CompletedTutorialsFile, this);
    }
}
