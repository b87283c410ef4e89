/*
 * Saves the world map to one fixed file, worldmapautosave.save, overwriting the previous one.
 */
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, (short)63)]
public class WorldMapAutoSaver : AbstractSaver
{
    public void Save()
    {
        this.Save(pathLibrary.Directory + "/worldmapautosave" + this.extension, "World Map auto save");
    }
}
