// Stand-in for the Voxel2Unity package's MagicaVoxel reader (VoxFile, VoxData) and mesher (VoxelMesh); the package is not rebuilt here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Voxel2Unity
{
    /// <summary>One model of a .vox file: its size and a palette index per cell (0 = empty), plus the file's model count.</summary>
    public class VoxData
    {
        public int modelcount;
        internal int sizeX, sizeY, sizeZ;
        internal byte[,,] voxels = new byte[0, 0, 0];
        /// <summary>Colour of palette index i (1-255); index 0 is unused.</summary>
        internal Color32[] palette = new Color32[256];
    }

    public static class VoxFile
    {
        /// <summary>Reads a MagicaVoxel file: chunks MAIN, PACK, SIZE, XYZI, RGBA (others are skipped).
        /// <paramref name="modelIndex"/> counts from 1 and is clamped to the models present.</summary>
        public static VoxData LoadVoxel(string path, int modelIndex)
        {
            using var r = new BinaryReader(File.OpenRead(path));
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "VOX ") throw new InvalidDataException("Not a MagicaVoxel file: " + path);
            r.ReadInt32(); // version
            var sizes = new List<int[]>();
            var models = new List<byte[]>();
            Color32[] rgba = null;
            while (r.BaseStream.Position + 12 <= r.BaseStream.Length)
            {
                string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                int content = r.ReadInt32(), children = r.ReadInt32();
                if (id == "MAIN") { r.ReadBytes(content); continue; } // its children follow as the next chunks
                long end = r.BaseStream.Position + content + children;
                if (id == "SIZE") sizes.Add(new[] { r.ReadInt32(), r.ReadInt32(), r.ReadInt32() });
                else if (id == "XYZI") models.Add(r.ReadBytes(r.ReadInt32() * 4));
                else if (id == "RGBA")
                {
                    rgba = new Color32[256];
                    for (int i = 1; i < 256; i++) rgba[i] = new Color32(r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte());
                }
                r.BaseStream.Position = end;
            }
            if (models.Count == 0 || sizes.Count < models.Count) throw new InvalidDataException("No model in " + path);
            int m = Math.Clamp(modelIndex - 1, 0, models.Count - 1);
            var d = new VoxData { modelcount = models.Count, sizeX = sizes[m][0], sizeY = sizes[m][1], sizeZ = sizes[m][2] };
            d.voxels = new byte[d.sizeX, d.sizeY, d.sizeZ];
            var v = models[m];
            for (int i = 0; i + 3 < v.Length; i += 4)
                if (v[i] < d.sizeX && v[i + 1] < d.sizeY && v[i + 2] < d.sizeZ) d.voxels[v[i], v[i + 1], v[i + 2]] = v[i + 3];
            for (int i = 0; i < 256; i++) d.palette[i] = rgba?[i] ?? new Color32(255, 255, 255, 255);
            return d;
        }
    }

    public class VoxelMesh
    {
        // Per face (Unity axes, y up): normal, the two edge directions u and v (v x u = normal), corner offset.
        static readonly int[][] faces =
        {
            new[] { 1, 0, 0,  0, 0, 1,  0, 1, 0,  1, 0, 0 },
            new[] { -1, 0, 0, 0, 1, 0,  0, 0, 1,  0, 0, 0 },
            new[] { 0, 1, 0,  1, 0, 0,  0, 0, 1,  0, 1, 0 },
            new[] { 0, -1, 0, 0, 0, 1,  1, 0, 0,  0, 0, 0 },
            new[] { 0, 0, 1,  0, 1, 0,  1, 0, 0,  0, 0, 1 },
            new[] { 0, 0, -1, 1, 0, 0,  0, 1, 0,  0, 0, 0 },
        };

        /// <summary>Builds one mesh with a quad for every voxel face not covered by a neighbour, and a 256x1 palette
        /// texture the quads' uvs point into. MagicaVoxel's z (up) becomes Unity's y; each voxel is <paramref name="scale"/>
        /// wide and <paramref name="pivot"/> (a fraction of the model size) lands on the origin.</summary>
        public void CreateVoxelMesh(VoxData data, float scale, Vector3 pivot, ref Mesh[] meshes, ref Texture2D texture)
        {
            int sx = data.sizeX, sy = data.sizeZ, sz = data.sizeY;
            byte At(int x, int y, int z) => x < 0 || y < 0 || z < 0 || x >= sx || y >= sy || z >= sz ? (byte)0 : data.voxels[x, z, y];
            var origin = new Vector3(pivot.x * sx, pivot.y * sy, pivot.z * sz);
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            for (int x = 0; x < sx; x++)
                for (int y = 0; y < sy; y++)
                    for (int z = 0; z < sz; z++)
                    {
                        byte c = At(x, y, z);
                        if (c == 0) continue;
                        foreach (var f in faces)
                        {
                            if (At(x + f[0], y + f[1], z + f[2]) != 0) continue;
                            var b = new Vector3(x + f[9], y + f[10], z + f[11]);
                            var u = new Vector3(f[3], f[4], f[5]);
                            var w = new Vector3(f[6], f[7], f[8]);
                            int i = verts.Count;
                            foreach (var p in new[] { b, b + w, b + u + w, b + u }) { verts.Add((p - origin) * scale); uvs.Add(new Vector2((c + 0.5f) / 256f, 0.5f)); }
                            tris.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
                        }
                    }
            var mesh = new Mesh { vertices = verts.ToArray(), uv = uvs.ToArray(), triangles = tris.ToArray() };
            mesh.RecalculateNormals();
            meshes = new[] { mesh };
            texture = new Texture2D(256, 1);
            texture.SetPixels32(data.palette);
            texture.Apply();
        }
    }
}
