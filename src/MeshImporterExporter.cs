using System;
using System.IO;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Stores a mesh as three raw binary files with suffixes _vertices, _triangles and _uvs, in native
/// memory layout.
/// </summary>
internal static unsafe class MeshImporterExporter
{
	/// <summary>
	/// Loads a mesh from native files.
	/// </summary>
	/// <param name="filename">Name of the file to load.</param>
	/// <returns>The loaded mesh.</returns>
	public static Mesh Load([NotNull] string filename)
	{
		if (filename == null) throw new ArgumentNullException(nameof(filename));
		// Element counts come from file length; an empty file makes &vertices[0] throw, as the
		// array has no elements.
		byte[] data = File.ReadAllBytes(filename + "_vertices");
		var vertices = new Vector3[data.Length / sizeof(Vector3)];
		unsafe
		{
			fixed (Vector3* dest = &vertices[0])
			{
				// Copies only whole elements; trailing bytes that do not fill an element are ignored.
				Marshal.Copy(data, 0, new IntPtr(dest), vertices.Length * sizeof(Vector3));
			}
		}

		data = File.ReadAllBytes(filename + "_triangles");
		// 4 bytes per int index; for example a 36-byte file gives 9 indices, which is 3 triangles.
		var triangles = new int[data.Length / 4];
		unsafe
		{
			fixed (int* dest = &triangles[0])
			{
				Marshal.Copy(data, 0, new IntPtr(dest), triangles.Length * 4);
			}
		}

		data = File.ReadAllBytes(filename + "_uvs");
		var uvs = new Vector2[data.Length / sizeof(Vector2)];
		if (uvs.Length > 0)
		unsafe
		{
			fixed (Vector2* dest = &uvs[0])
			{
				Marshal.Copy(data, 0, new IntPtr(dest), uvs.Length * sizeof(Vector2));
			}
		}

		// Triangles are assigned after vertices so Unity can check indices against the vertex
		// count.
		var mesh = new Mesh
				   {
					   vertices = vertices,
					   triangles = triangles,
					   uv = uvs
				   };

		// regenerate optimization data
		mesh.RecalculateNormals();
		// Normals, bounds and tangents are not stored and are rebuilt from positions and UVs here.
		mesh.RecalculateBounds();
		// Tangents need the normals and UVs set first.
		mesh.RecalculateTangents();

		return mesh;
	}

	/// <summary>
	/// Saves a mesh to several binary files.
	/// </summary>
	/// <param name="_name">Filename, may also contain path.</param>
	/// <param name="mesh">Mesh to save.</param>
	public static void Save([NotNull] string _name, [NotNull] Mesh mesh)
	{
		// A bare filename gives an empty directory name, which CreateDirectory rejects.
		var dirname = Path.GetDirectoryName(_name);
		if (dirname == null)
			throw new NullReferenceException(nameof(dirname));
		if (dirname.Length > 0)
			Directory.CreateDirectory(dirname);

		var vertices = mesh.vertices.NN("mesh.vertices");
			var data = new byte[vertices.Length * sizeof(Vector3)];
		{
			unsafe
			{
				// Empty vertex or triangle arrays make &array[0] throw, so a mesh with no
				// geometry cannot be saved; a mesh without UVs gets an empty _uvs file.
				fixed (Vector3* src = &vertices[0])
				{
					Marshal.Copy(new IntPtr(src), data, 0, data.Length);
				}
			}
			File.WriteAllBytes(_name + "_vertices", data);
		}

		var tris = mesh.triangles;
		if (tris == null)
			throw new NullReferenceException(nameof(tris));
		data = new byte[tris.Length * 4];
		unsafe
		{
			fixed (int* src = &tris[0])
			{
				Marshal.Copy(new IntPtr(src), data, 0, data.Length);
			}
		}
		File.WriteAllBytes(_name + "_triangles", data);

		var uvs = mesh.uv;
		if (uvs == null)
			throw new NullReferenceException(nameof(uvs));
		data = new byte[uvs.Length * sizeof(Vector2)];
		if (uvs.Length > 0)
		unsafe
		{
			fixed (Vector2* src = &uvs[0])
			{
				Marshal.Copy(new IntPtr(src), data, 0, data.Length);
			}
		}
		File.WriteAllBytes(_name + "_uvs", data);
	}
}
