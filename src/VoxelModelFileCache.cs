/*
 * Turns one frame of a .vox file into a Unity mesh and texture. VoxFile loads the frame's voxel
 * data, VoxelMesh builds meshes and a texture from it, and Get returns the first mesh together
 * with the texture. Each Get call reads the file again, and nothing is kept between calls.
 */
using System;
using Voxel2Unity;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class VoxelModelFileCache {
    [Inject, NotNull]
    private PathLibrary pathLibrary;
    [NotNull]
    private VoxData FileToChunk([NotNull] string filename, int animationframe) {
        return VoxFile.LoadVoxel(filename, animationframe);
    }
    private (Mesh mesh, Texture2D texture2D) ChunkToModel([NotNull] VoxData _chunk) {
        if (_chunk == null)
            throw new ArgumentNullException(nameof(_chunk));
        Mesh[] meshes = null;
        Texture2D texture = null;
        new VoxelMesh().CreateVoxelMesh(_chunk, 1f / 12, new Vector3(0.5f, 0f, 0.5f), ref meshes, ref texture);
        return (meshes[0], texture);
    }

    public (Mesh mesh, Texture2D texutre)
        Get([NotNull] string file, int animationframe) {
        if (file == null) {
            throw new ArgumentNullException(nameof(file));
        }

        var chunk = FileToChunk(file, animationframe);
        var (mesh, texutre) = ChunkToModel(chunk);
        return (mesh, texutre);
    }
}
