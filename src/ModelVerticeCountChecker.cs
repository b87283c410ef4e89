/*
 * Reports object types whose first model frame has too many vertices, measuring items and other
 * objects differently. Types without DrawShadows are skipped, as are actors and carriages; items
 * are judged by vertices times stack count, everything else by vertices per tile. Above the upper
 * limit a type belonging to a mod warns through that mod, other types log an error or exception,
 * and the band between the two limits gets a plain warning. Reading modelInfo.Prefabs may load the
 * models.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public static class ModelVerticeCountChecker {
    public static void CheckModel([NotNull] ObjectType type) {
        if (type == null) throw new ArgumentNullException("type");

        if (type.itemInfo != null) {
            if (!type.modelInfo.DrawShadows) return;
            // First variation here, then its first frame below.
            var con = type.modelInfo.Prefabs.FirstOrDefault();
            if (con != null && con.Length > 0) {
                var mod = con[0];
                if (mod == null) throw new NullReferenceException("mod");
                var count = mod.mesh.vertexCount;
                // For items a shadow mesh, when present, supplies the count: 100 vertices with
                // StackCount 5 gives 500, above the 450 limit.
                if (mod.shadowMesh != null) count = mod.shadowMesh.vertexCount;
                var vstack = count * type.itemInfo.StackCount;

                if (vstack > 450) {
                    if (type.mod != null) {
                        type.mod.LogWarning($"Warning: Model for {type} has too many vertices ({vstack} per stack). Recommended is <450.");
                    }
                    else {
                        Debug.LogError(new Exception($"{type.name} size={type.itemInfo.StackCount} verts={mod.mesh.vertexCount} vertsPerStack={vstack} "));
                    }
                }
                else if (vstack > 300) {
                    Debug.LogWarning($"{type.name} size={type.itemInfo.StackCount} verts={mod.mesh.vertexCount} vertsPerStack={vstack} ");
                }
            }
        }
        else if (type.actorInfo != null) {
            return; //don't check actors
        }
        else if (type.carriageInfo != null) {
            return; //don't check carriages
        }
        else {
            if (!type.modelInfo.DrawShadows) return;
            var con = type.modelInfo.Prefabs.FirstOrDefault();
            if (con != null && con.Length > 0) {
                var mod = con[0];
                if (mod == null) throw new NullReferenceException("mod");
                // Non-item models that have a shadow mesh are not checked at all.
                if (mod.shadowMesh != null) return;

                // Integer division by Size twice: 2100 vertices at Size 2 gives 1050, then 525 per
                // tile, above 500.
                var vperTile = mod.mesh.vertexCount / type.baseInfo.Size / type.baseInfo.Size;

                if (vperTile > 500) {
                    if (type.mod != null) {
                        type.mod.LogWarning($"Warning: Model for {type} has too many vertices ({vperTile} per tile). Recommended is <500.");
                    }
                    else {
                        Debug.LogException(new Exception($"{type.name} size={type.baseInfo.Size} verts={mod.mesh.vertexCount}"));
                    }
                }
                else if (vperTile > 250) {
                    Debug.LogWarning($"{type.name} size={type.baseInfo.Size} verts={mod.mesh.vertexCount}");
                }
            }
        }
    }
}
