/*
 * Decides whether every walkable cell of a terrain generator's output lies in one 4-connected
 * region. It samples a fixed 64 by 64 grid of normalized coordinates and treats categories 2 and 3
 * as walkable. It seeds a flood fill at a random walkable cell and repeats full-grid sweeps until
 * nothing changes, then looks for any walkable cell left unreached. Any start gives the same
 * answer, because the test fails whenever two separate walkable regions exist.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class TerrainChecker {
    private int size = 64;

    public bool CheckForNoUnreachables([NotNull] PerlinNoiseGenerator terraingenerator) {
        if (terraingenerator == null) throw new ArgumentNullException(nameof(terraingenerator));

        size = 64;
        // Returns false when no cell is walkable. Index i maps to (i / 64, i % 64), so 130 is cell
        // (2,2).
        if (!Enumerable.Range(0, size * size).Any(i => Walk(terraingenerator, i / size, i % size))) return false;
        var connected = new bool[size, size];
        SetStartPoint(connected, terraingenerator);

        while (ExpandConnectedArea(connected, terraingenerator)) { }

        for (var x = 0; x < size; x++) {
            for (var y = 0; y < size; y++) {
                if (Walk(terraingenerator, x, y) && !connected[x, y]) return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Called only once some cell is walkable; with none it would loop forever.
    /// </summary>
    private void SetStartPoint([NotNull] bool[,] connected, [NotNull] PerlinNoiseGenerator terraingenerator) {
        int x, y;
        do {
            x = UnityEngine.Random.Range(0, size);
            y = UnityEngine.Random.Range(0, size);
        } while (!Walk(terraingenerator, x, y));

        connected[x, y] = true;
    }

    private bool Walk([NotNull] PerlinNoiseGenerator terraingenerator, int x, int y) {
        // Cell coordinates are divided by 64, so the grid covers the generator's 0..1 range
        // whatever the map size.
        var cat = terraingenerator.EvaluateCategory(x / (float) size, y / (float) size);
        return cat >= 2 && cat <= 3;
    }

    private bool ExpandConnectedArea([NotNull] bool[,] connected, [NotNull] PerlinNoiseGenerator terraingen) {
        var expanded = false;

        for (var x = 0; x < size; x++) {
            for (var y = 0; y < size; y++) {
                // A cell becomes connected when a 4-neighbour is connected and walkable.
                // Non-walkable cells can be marked this way but never pass it on, and the final
                // check only looks at walkable cells.
                if (connected[x, y]) continue;
                if (x > 0 && connected[x - 1, y] && Walk(terraingen, x - 1, y)) {
                    connected[x, y] = true;
                    expanded = true;
                }

                if (x < size - 1 && connected[x + 1, y] && Walk(terraingen, x + 1, y)) {
                    connected[x, y] = true;
                    expanded = true;
                }

                if (y > 0 && connected[x, y - 1] && Walk(terraingen, x, y - 1)) {
                    connected[x, y] = true;
                    expanded = true;
                }

                if (y < size - 1 && connected[x, y + 1] && Walk(terraingen, x, y + 1)) {
                    connected[x, y] = true;
                    expanded = true;
                }
            }
        }

        return expanded;
    }
}
