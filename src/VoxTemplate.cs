/*
 * Holds one imported frame: a required name, texture and main mesh, an optional shadow mesh, and
 * the mutable icon and meshUpdated fields. The constructor rejects null for the three required
 * values.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class VoxTemplate {
    [NotNull]
    public readonly string name;
    [NotNull]
    public readonly Texture2D texture;
    public Texture2D icon;
    [NotNull]
    public readonly Mesh mesh;
    [CanBeNull]
    public readonly Mesh shadowMesh;
    /// <summary>
    /// Starts false; UniversalVoxelModelUpdater calls ObjectMaterialCombiner.UpdateMesh on each
    /// apply while it is false.
    /// </summary>
    public bool meshUpdated;
    public VoxTemplate([NotNull] string name, [NotNull] Texture2D texture, [NotNull] Mesh mesh, [CanBeNull] Mesh shadowMesh) {
        if (name == null) {
            throw new ArgumentNullException(nameof(name));
        }
        if (texture == null) {
            throw new ArgumentNullException(nameof(texture));
        }
        if (mesh == null) {
            throw new ArgumentNullException(nameof(mesh));
        }

        this.name = name;
        this.texture = texture;
        this.mesh = mesh;
        this.shadowMesh = shadowMesh;
    }
}
