/*
 * Saves to and loads from one fixed quicksave file in the save directory, so each quick save
 * overwrites the previous one.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short)63)]
public class QuickSaver : AbstractSaver
{
    public void Load()
    {
        this.Load(pathLibrary.Directory + "/quicksave" + extension);
    }

    public void Save()
    {
        this.Save(pathLibrary.Directory + "/quicksave" + this.extension, "Quick save");
    }
}
