/*
 * Reduces a mesh in place to its topmost triangles. It finds the highest vertex y and keeps each
 * triangle whose three corners all lie within 0.01 of that height. It then gives the used vertices
 * new, compact indices and rewrites the mesh with those vertices, their UVs and the kept
 * triangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public static class MeshSimplifier
{
public static void CutMesh([NotNull] Mesh mesh)
{
    if (mesh == null) throw new ArgumentNullException(nameof(mesh));
    var meshVertices = mesh.vertices;
    if (meshVertices is null) throw new ArgumentNullException(nameof(meshVertices));
    // On a mesh with no vertices, FirstOrDefault gives 0.
    var maxHeight = meshVertices
                             .Select(v => v.y)
                             .OrderByDescending(b=>b)
                             .FirstOrDefault();

    var vertices = new List<Vector3>();
    var uv = new List<Vector2>();
    var tris = new List<int>();

    var remapper = new Dictionary<int, int>();

    var ids = new List<int>();
    var faces = new List<int>();
    var meshTriangles = mesh.triangles;
    if (meshTriangles is null) throw new ArgumentNullException(nameof(meshTriangles));
    for (var i = 0; i < meshTriangles.Length; i+= 3)
    {
        // Example: with maxHeight 2.0, a triangle with corners at y 2.0, 1.995 and 2.0 is kept,
        // while any corner at 1.5 drops it.
        if (Math.Abs(meshVertices[meshTriangles[i]].y - maxHeight) < 0.01f &&
            Math.Abs(meshVertices[meshTriangles[i + 1]].y - maxHeight) < 0.01f &&
            Math.Abs(meshVertices[meshTriangles[i + 2]].y - maxHeight) < 0.01f)
        {
            faces.Add(i);
            ids.SafeAdd(meshTriangles[i]);
            ids.SafeAdd(meshTriangles[i + 1]);
            ids.SafeAdd(meshTriangles[i + 2]);
        }
    }

    foreach (var id in ids)
    {
        // Kept vertices get new indices 0, 1, 2… in the order of ids; Dictionary.Add throws if ids
        // holds an index twice.
        remapper.Add(id, vertices.Count);
        vertices.Add(meshVertices[id]);
        var meshUv = mesh.uv;
        if (meshUv is null) throw new ArgumentNullException(nameof(meshUv));
        uv.Add(meshUv[id]);
    }
    foreach (var t in faces)
    {
        tris.Add(remapper[meshTriangles[t]]);
        tris.Add(remapper[meshTriangles[t + 1]]);
        tris.Add(remapper[meshTriangles[t + 2]]);
    }

    // Clearing first means the smaller vertex array is never paired with old triangles that point
    // past its end, and vertices must be assigned before triangles.
    mesh.Clear();
    mesh.vertices = vertices.ToArray();
    mesh.uv = uv.ToArray();
    mesh.triangles = tris.ToArray();
    mesh.RecalculateNormals();
}
}
