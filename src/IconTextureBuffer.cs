/*
 * Caches icon textures by name: Get loads from the Resources folder "myicons" on first request,
 * and mod files can add or replace entries keyed by their file name without extension.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

public static class IconTextureBuffer
{
    [NotNull]
    private static readonly Dictionary<string, Texture2D> dict = new Dictionary<string, Texture2D>();

    [CanBeNull]
    public static Texture2D Get([CanBeNull] string name)
    {
        if (name == null)
        {
            return null;
        }
        // A missing resource is cached as null and not looked up again.
        if (!dict.ContainsKey(name))
        {
            dict.Add(name, Resources.Load<Texture2D>("myicons/" + name));
        }
        return dict[name];
    }

    public static void AddTextureFromModFile([NotNull] string filename)
    {
        byte[] data = System.IO.File.ReadAllBytes(filename);
        Texture2D texture2D = new Texture2D(2, 2);
        texture2D.LoadImage(data);
        // LoadImage resizes the 2x2 placeholder to the image size; an image that is not 128x128
        // throws before the cache is touched.
        if (texture2D.width != 128 || texture2D.height != 128)
        {
            throw new System.Exception("Texture must be 128x128.");
        }
        string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filename);
        if (dict.ContainsKey(fileNameWithoutExtension))
        {
            dict.Remove(fileNameWithoutExtension);
        }
        dict.Add(fileNameWithoutExtension, texture2D);
    }
}
