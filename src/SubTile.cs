/*
 * Pairs a Tile with a high or low flag, converts explicitly back to its Tile, and prints as the
 * tile followed by "+" for high or "-" for low.
 */
using System;
using JetBrains.Annotations;

public class SubTile {
    [NotNull] public readonly Tile tile;

    private readonly bool high;

    public SubTile([NotNull] Tile tile, bool high) {
        this.tile = tile ?? throw new ArgumentNullException(nameof(tile));
        this.high = high;
    }

    [NotNull]
    public static explicit operator Tile([NotNull] SubTile st) => st.tile;

    public override string ToString() {
        return tile + (high ? "+" : "-");
    }
}
