/*
 * Creates a static GameObject for a VoxTemplate with a MeshFilter and a MeshRenderer. When the
 * template has a shadow mesh, it also adds a static child named ShadowCaster that renders shadows
 * only, while the parent casts none. The parent and child are recorded in shadowObjects, and the
 * template is applied through the injected updater.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;
[Bind]
public class VoxelInitializer {
    [Inject][NotNull]
    private UniversalVoxelModelUpdater universalVoxelModelUpdater;
    [NotNull]
    public GameObject Instantiate([NotNull] VoxTemplate voxTemplate) {
        if (voxTemplate == null) {
            throw new ArgumentNullException(nameof(voxTemplate));
        }
        ObjectMaterialCombiner.CheckPresent(voxTemplate);
        var gameObject = new GameObject { name = voxTemplate.name };
        gameObject.AddComponent<MeshFilter>();
        var meshRenderer = gameObject.AddComponentNotNull<MeshRenderer>();
        GameObject shadowGo = null;
        if (voxTemplate.shadowMesh != null) {
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            // VoxelModel.Init finds the shadow child by this exact name.
            shadowGo = new GameObject("ShadowCaster");
            shadowGo.SetParent(gameObject, false);
            shadowGo.AddComponent<MeshFilter>();
            shadowGo.AddComponentNotNull<MeshRenderer>().shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            shadowGo.isStatic = true;
            // UniversalVoxelModelUpdater.SetBuildProgress reads this map to find the shadow
            // object.
            shadowObjects.Add(gameObject, shadowGo);
        }
        universalVoxelModelUpdater.Apply(gameObject, shadowGo, voxTemplate);
        gameObject.isStatic = true;
        return gameObject;
    }
    [NotNull]
    public Dictionary<GameObject, GameObject> shadowObjects = new Dictionary<GameObject, GameObject>();
}
