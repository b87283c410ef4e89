/*
 * Puts a VoxTemplate's meshes and materials onto rendered objects, either through components
 * cached in a VoxelModelInfo or by looking the components up on GameObjects. Both Apply paths
 * first have ObjectMaterialCombiner update the template's mesh when meshUpdated is false. They
 * then assign the main mesh and, if there is a shadow target, the shadow mesh with the same
 * material. SetBuildProgress turns a 0–1 progress into a build frame, picks that template and
 * applies it, finding the shadow object through VoxelInitializer.shadowObjects.
 */
using System;
using Zenject;
using UnityEngine;
using UnityEngine.Rendering;
using JetBrains.Annotations;
using System.Runtime.CompilerServices;



[Bind]
public class UniversalVoxelModelUpdater {
    [Inject][NotNull]
    private VoxelInitializer voxelInitializer;
    [NotNull]
    private readonly ObjectMaterialCombiner objectMaterialCombiner;
    public UniversalVoxelModelUpdater([NotNull]ObjectMaterialCombiner objectMaterialCombiner)
    {
        this.objectMaterialCombiner = objectMaterialCombiner;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Apply(VoxelModelInfo vmi, [NotNull] VoxTemplate voxTemplate, int materialID = 0) {
        if (!voxTemplate.meshUpdated) {
            objectMaterialCombiner.UpdateMesh(voxTemplate);
        }
        vmi.meshFilter.mesh = voxTemplate.mesh;
        vmi.meshRenderer.material = objectMaterialCombiner.GetMaterial(materialID);
        if (vmi.hasShadow) {
            vmi.meshFilterS.mesh = voxTemplate.shadowMesh;
            vmi.meshRendererS.material = objectMaterialCombiner.GetMaterial(materialID);
        }
    }



    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Apply([NotNull] GameObject gameObject, [CanBeNull] GameObject shadowGameObject, [NotNull] VoxTemplate voxTemplate) {
        if (gameObject == null) {
            throw new ArgumentNullException(nameof(gameObject));
        }
        if (!voxTemplate.meshUpdated) {
            objectMaterialCombiner.UpdateMesh(voxTemplate);
        }
        gameObject.GetComponentNotNull<MeshFilter>().mesh = voxTemplate.mesh;
        // This overload always uses material 0, unlike the VoxelModelInfo overload, which takes a
        // material id.
        gameObject.GetComponentNotNull<MeshRenderer>().material = objectMaterialCombiner.GetMaterial(0);
        if (shadowGameObject != null) {
            shadowGameObject.GetComponentNotNull<MeshFilter>().mesh = voxTemplate.shadowMesh;
            shadowGameObject.GetComponentNotNull<MeshRenderer>().material = objectMaterialCombiner.GetMaterial(0);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetBuildProgress([NotNull] GameObject gameObject, float progress, int variation) {
        if (gameObject == null) {
            throw new NullReferenceException(nameof(gameObject));
        }
        var info = gameObject.Meta().type.modelInfo;
        // The 0.99 factor keeps progress 1 inside the frame range: with BuildFrames 10, progress 1
        // gives floor(9.9) = 9, the last build frame, and progress 0.5 gives floor(4.95) = 4.
        int k = Mathf.FloorToInt(progress * 0.99f * info.BuildFrames);
        var prefabs = info.GetPrefabs(variation);
        // A frame past the end of the prefab list is logged and the object is left unchanged.
        if (prefabs.Length <= k) {
            Debug.LogException(new Exception($"Invalid frame {k} for {gameObject.name}"));
            return;
        }
        var animationCc = gameObject.GetComponent<AnimationCC>();
        if (animationCc != null) {
            // The animation frame is set before the template null check, so it changes even if
            // that check throws.
            animationCc.currentFrame = k;
        }
        var voxTemplate = prefabs[k];
        if (voxTemplate == null) {
            throw new ArgumentNullException(nameof(voxTemplate));
        }

        GameObject shadow = null;
        // Only objects created by VoxelInitializer.Instantiate from a template with a shadow mesh
        // are in this map; for any other object shadow stays null and no shadow is updated.
        if (voxelInitializer.shadowObjects.ContainsKey(gameObject)) {
            shadow = voxelInitializer.shadowObjects[gameObject];
        }
        Apply(gameObject, shadow,voxTemplate);
    }

}
