/*
 * Wraps one instantiated voxel object so that frames can be swapped on it. VoxelModel.Init stores
 * the GameObject, finds its ShadowCaster child and caches both objects' MeshFilter and
 * MeshRenderer in a VoxelModelInfo. Apply and SetBuildProgress forward to the injected
 * UniversalVoxelModelUpdater and do nothing while gameObject is null. SetAnimationFrame maps an
 * animation frame to a template index placed after the build frames and applies that template.
 */
using System;
using System.Linq;
using Zenject;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Component references are captured once, at construction; components added or replaced later are
/// not seen.
/// </summary>
public struct VoxelModelInfo
{
    public MeshFilter meshFilter;
    public MeshFilter meshFilterS;
    public MeshRenderer meshRenderer;
    public MeshRenderer meshRendererS;
    public bool hasShadow;
    public VoxelModelInfo([NotNull]VoxelModel voxelModel)
    {
        if (voxelModel == null) throw new ArgumentNullException(nameof(voxelModel));
        meshFilter = voxelModel.gameObject.NN("go")
             .GetComponent<MeshFilter>();
        meshRenderer = voxelModel.gameObject.NN("go")
             .GetComponent<MeshRenderer>();
        if (voxelModel.shadowGameObject != null)
        {
            hasShadow = true;
            meshFilterS = voxelModel.shadowGameObject.GetComponent<MeshFilter>();
            meshRendererS = voxelModel.shadowGameObject.GetComponent<MeshRenderer>();
        }
        else
        {
            hasShadow = false;
            meshFilterS = null;
            meshRendererS = null;
        }
    }
}
public class VoxelModel {
    [Inject][NotNull]
    private UniversalVoxelModelUpdater universalVoxelModelUpdater;

    private VoxelModelInfo voxelModelInfo;
    [CanBeNull]
    public GameObject gameObject;
    [CanBeNull]
    public GameObject shadowGameObject;
    public void Init([NotNull] GameObject go) {
        gameObject = go;
        if (gameObject != null && gameObject.transform != null) {
            shadowGameObject = gameObject.transform.Find("ShadowCaster")?.gameObject;
        }

        if (gameObject != null) {
            // With a null go the cached info stays default, and Apply skips it through its
            // gameObject check.
            voxelModelInfo = new VoxelModelInfo(this);
        }
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Apply([NotNull] VoxTemplate voxTemplate, int materialId) {
        if (this == null) {
            throw new NullReferenceException("this");
        }

        if (gameObject != null) {
            universalVoxelModelUpdater.Apply(voxelModelInfo, voxTemplate,materialId);
        }

    }


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetBuildProgress(float progress, int variation) {
        if (this == null) {
            throw new NullReferenceException("this");
        }

        if (gameObject != null) {
            universalVoxelModelUpdater.SetBuildProgress(gameObject, progress, variation);
        }
    }

    public void SetAnimationFrame(int animationframe, [NotNull] ModelInfo mi, [CanBeNull] IEnumerable<VoxTemplate> prefabs = null) {
        if (mi == null) {
            throw new NullReferenceException(nameof(mi));
        }

        // Animation frames start at the last build frame: with BuildFrames 5, frame 0 maps to
        // index 4 and frame 2 to index 6; with no build frames, the index equals the frame.
        int i = (mi.BuildFrames > 0 ? mi.BuildFrames - 1 : 0) + animationframe;
        prefabs ??= mi.Prefabs[0];
        if (prefabs == null) {
            throw new NullReferenceException(nameof(prefabs));
        }

        // An index past the end is logged and clamped to the last template; for example, 8
        // templates and index 10 give index 7.
        if (i >= prefabs.Count()) {
            Debug.LogException(new Exception($"Invalid frame {i} for {mi.name}"));
            i = prefabs.Count() - 1;
        }
        var elementAt = prefabs.ElementAt(i);
        if (elementAt == null) {
            throw new ArgumentNullException(nameof(elementAt));
        }

        Apply(elementAt, mi.MaterialID);
    }
}
