/*
 * Scatters spawn points over a size by size grid split into square buckets of at most 64 cells.
 * Each bucket is filled by best-candidate sampling, so points spread out within it. The result is
 * cached for an editor gizmo that paints the points into a small texture.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public class SpawnPointGenerator : MonoBehaviour
{
    public int size = 128;
    public int ntry = 20;
    /// <summary>
    /// Compared with squared distances, so 25 means a spacing of 5 cells.
    /// </summary>
    public int mindist = 25;
    public float frequency = 0.01f;
    public bool drawgizmo;
    private Texture2D? texture;

    private bool requiresupdate;
    private List<Vector2>? spawnpoints;

    [NotNull]
    public List<Vector2> GetSpawns()
    {
        var spawns = new List<Vector2>();

        var bucketsize = Mathf.Min(size, 64);
        var bordersize = 2;

        // For example, size 128 gives buckets of 64, 2 per side and a pixelsize of 0.5.
        var nbuckets = Mathf.CeilToInt((float)size / bucketsize);

        var pixelsize = 1.0f / nbuckets;

        for (var i = 0; i < nbuckets; i++)
        for (var j = 0; j < nbuckets; j++)
        {
            var cellspawns = new List<Vector2>();

            // With frequency 0.01, a 64-cell bucket aims for (int)40.96 = 40 points, with up to
            // 200 attempts.
            var cellgoal = (int)(frequency * bucketsize * bucketsize);

            for (var k = cellgoal * 5; k-- > 0 && cellspawns.Count < cellgoal;)
            {
                Vector2? best = null;
                Vector2 candidate = default;

                var bestdist = 0f;

                for (var l = 0; l < ntry; l++)
                {
                    // Maps the bucket's share into the inner area inside the two-cell border; for
                    // i = 0 and size 128, x runs from 2 to 64.
                    candidate.Set(
                        Mathf.RoundToInt(
                            pixelsize * (i + Random.value) * (size - 2 * bordersize) +
                            bordersize),
                        Mathf.RoundToInt(
                            pixelsize * (j + Random.value) * (size - 2 * bordersize) +
                            bordersize));

                    // The score is the squared distance to the nearest point already in this
                    // bucket; points in neighbouring buckets are not considered.
                    float? cand = GetScore(candidate, cellspawns);

                    if (best == null || cand > bestdist)
                    {
                        bestdist = cand.Value;
                        best     = candidate;
                    }
                }

                // A bucket's first point is always taken; later ones only when they are far enough
                // from the others.
                if (best != null && (bestdist >= mindist || !cellspawns.Any())) cellspawns.Add(best.Value);
            }

            Debug.Log($"Spawnpoints found = {cellspawns.Count()} / {cellgoal}");
            spawns.AddRange(cellspawns);
        }

        // Marks the gizmo texture for redraw.
        requiresupdate = true;
        spawnpoints    = spawns;
        return spawns;
    }

    private float GetScore(Vector2 v, [NotNull] List<Vector2> points)
    {
        return points.Any() ? points.Select(b => (v - b).sqrMagnitude).Min() : 0;
    }

    private void UpdateTexture()
    {
        if (spawnpoints == null) spawnpoints = GetSpawns();

        if (texture == null)
        {
            texture = new Texture2D(size, size, TextureFormat.ARGB32, false);
            texture.name = "Spawn Point";
        }

        // Pixels are only added between updates, never cleared.
        foreach (Vector2 p in spawnpoints)
            texture.SetPixel(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y), Color.yellow);

        texture.Apply();
        requiresupdate = false;
    }

    private void OnDrawGizmos()
    {
        if (drawgizmo)
        {
            if (texture == null || requiresupdate) UpdateTexture();
            Gizmos.DrawGUITexture(new Rect(0, 0, 50, 50), texture!);
        }
    }
}
