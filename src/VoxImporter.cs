/*
 * Builds one VoxTemplate per animation frame of a .vox model file, with an optional shadow model
 * taken from a second file. Init must run first to set the file names, template name and options.
 * Import then reads the frame count and asks the injected VoxelModelFileCache for each frame's
 * mesh and texture, wrapping each pair in a template and cutting the main mesh to its top layer
 * when toplayeronly is set.
 */
using System;
using Voxel2Unity;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class VoxImporter {
    [NotNull]
    private string file;
    private bool toplayeronly;
    [NotNull]
    private string name;
    [CanBeNull]
    private string shadowFileName;
    private ObjectType objectType;
    [Inject][NotNull]
    private VoxelModelFileCache fileCache;
    public void Init([NotNull] string _file, [CanBeNull] string _shadowFileName, [NotNull] string _name, bool _toplayeronly, [CanBeNull] ObjectType _objectType) {
        file = _file;
        objectType = _objectType;
        toplayeronly = _toplayeronly;
        shadowFileName = _shadowFileName;
        name = _name;
    }

    public VoxTemplate[] Import() {
        // Frame 1 is loaded only to read the model count; frames are numbered from 1 and stored at
        // index frame − 1.
        int modelCount = VoxFile.LoadVoxel(file, 1).modelcount;
        var voxTemplates = new VoxTemplate[modelCount];
        for (var i = 1; i <= modelCount; i++) {
            try {
                var voxTemplate = CreateVoxTemplateForAnimationFrame(i);
                voxTemplates[i - 1] = voxTemplate;

            } catch (Exception e) {
                throw new Exception($"Error loading model frame {i} for {file}. Did you delete the model cache? :)", e);
            }
        }
        return voxTemplates;
    }

    private VoxTemplate CreateVoxTemplateForAnimationFrame(int animationframe) {
        try {
            var (mesh, texutre) = fileCache.Get(file, animationframe);
            // Without a shadow file, the default tuple leaves shadow null, which VoxTemplate
            // accepts.
            var (shadow,_) = shadowFileName == null ? default : fileCache.Get(shadowFileName, animationframe);
            return CreateTemplate(mesh, texutre, shadow);
        } catch (Exception e) when (objectType?.mod != null) {
            objectType.mod.LogError(e.ToString());
            throw;
        }
    }

    private VoxTemplate CreateTemplate([NotNull] Mesh mainMesh, [NotNull] Texture2D texture, [CanBeNull] Mesh shadowMesh) {
        if (mainMesh == null) {
            throw new ArgumentNullException(nameof(mainMesh));
        }
        if (texture == null) {
            throw new ArgumentNullException(nameof(texture));
        }
        var voxTemplate = new VoxTemplate(name, texture, mainMesh, shadowMesh);
        // CutMesh edits the same Mesh object the template already holds, so the template sees the
        // cut; the shadow mesh stays whole.
        if (toplayeronly) {
            MeshSimplifier.CutMesh(mainMesh);
        }
        return voxTemplate;
    }
}
