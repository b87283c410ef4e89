/*
 * Loads every asset of one InfoCollection type from StreamingAssets. It looks under a folder named
 * after the type, goes two directory levels deep, and builds one instance per asset folder through
 * the DI container. Each instance is then initialised from the XML component list in that folder,
 * and an optional callback is invoked for it. The first asset that fails to parse stops the whole
 * load, and the failure is wrapped with the asset path.
 */
using System;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Transient, true, scene: 63)]
public class AssetLoader
{
    [NotNull] private readonly XMLReflectionReader xmlrr;
    [NotNull] private readonly DiContainer diContainer;


    public AssetLoader([NotNull] XMLReflectionReader xmlrr, [NotNull] DiContainer diContainer)
    {
        this.xmlrr = xmlrr;
        this.diContainer = diContainer;
    }

    public void LoadAll<T>([CanBeNull] Action<T> action = null) where T : InfoCollection
    {
        if (Application.streamingAssetsPath == null) throw new NullReferenceException("Application.streamingAssetsPath");
        // The layout is StreamingAssets/<TypeName>/<group>/<asset>, and only directories at the
        // second level below the type folder are treated as assets.
        var paths = Directory.GetDirectories(Path.Combine(Application.streamingAssetsPath, typeof(T).Name))
            .SelectMany(d => Directory.GetDirectories(d));
        foreach (var path in paths)
        {
            var name = Path.GetFileName(path);
            if (name == null) throw new ArgumentNullException(nameof(name));
            // For the folder .../Units/Soldier, actualpath is .../Units/Soldier/Soldier, and the
            // XML read is .../Soldier/Soldier.xml.
            var actualpath = Path.Combine(path, name); //assetname is the same as filename
            // The path and the name are passed as extra constructor arguments. This happens
            // outside the try, so a failure here is not wrapped with the file path.
            var instance = diContainer.InstantiateParams<T>(actualpath, name);
            try
            {
                instance.Init(xmlrr.XMLToComponentList(actualpath + ".xml"));
                action?.Invoke(instance);
            }
            catch (Exception ex)
            {
                // Rethrown with the path and the inner exception, so no further assets are loaded
                // after the first failure.
                throw new Exception($"File {actualpath} could not be parsed.", ex);
            }
        }
    }
}
