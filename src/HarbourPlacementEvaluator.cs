/*
 * Decides where a harbour fits for each of the four rotations. Evaluate needs a tile below level
 * 2, a line of water from one step ahead to 79 steps back at a right offset of 1, and land of
 * level 2 or more two tiles to the left. Every offset is rotated through Check, and results are
 * cached per rotation and tile. Initialize then marks every cell within 2 tiles of a valid origin,
 * and EvaluateConnected reads that grid.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New)]
public class HarbourPlacementEvaluator : BuildingPlacementEvaluator {
	[NotNull]
	readonly Dictionary<int, Dictionary<Tile, bool>> buffer = new Dictionary<int, Dictionary<Tile, bool>>();
	[NotNull]
	readonly Dictionary<int, bool[,]> bufferConnected = new Dictionary<int, bool[,]>();

	[NotNull]
	[Inject]
	LazyInject<MapSizeInfo> mapSizeInfo;

	/// <summary>
	/// Resets the per-tile caches for the keys 0, 90, 180 and 270, the only rotations Evaluate can
	/// look up.
	/// </summary>
	void ClearBuffer() {
		buffer.Clear();
		buffer.Add(0, new Dictionary<Tile, bool>());
		buffer.Add(90, new Dictionary<Tile, bool>());
		buffer.Add(180, new Dictionary<Tile, bool>());
		buffer.Add(270, new Dictionary<Tile, bool>());
	}

	[Inject]
	void Init() {
		ClearBuffer();
	}

	/// <summary>
	/// Treats the map as MapSizeInfo by MapSizeInfo cells. Run it once, after injection: a second
	/// call throws, because Add rejects keys that already exist.
	/// </summary>
	public void Initialize() {
		MapSizeInfo i = mapSizeInfo.Value;
		const int range = 2;
		for(int j = 0; j <= 270; j += 90) {
			bool[,] connectedBuffer = new bool[i, i];
			for(int x = 0; x < i; x++) {
				for(int y = 0; y < i; y++) {
					Tile t = TileManager.Get(x, y)!;
					if(Evaluate(t, j)) {
						for(int x2 = Mathf.Max(0, x - range); x2 <= Mathf.Min(i - 1, x + range); x2++) {
							for(int y2 = Mathf.Max(0, y - range); y2 <= Mathf.Min(i - 1, y + range); y2++) {
								connectedBuffer[x2, y2] = true;
							}
						}
					}
				}
			}

			bufferConnected.Add(j, connectedBuffer);
		}
	}

	bool Evaluate([CanBeNull] Tile? tile, int rotation) {
		if(tile == null) {
			return false;
		}

		if(tile.type == null) {
			return false;
		}
		
		if(tile.type.Level >= 2) {
			return false;
		}

		// Mathf.Repeat folds the angle into 0 to 360, so -90 reads the 270 cache. Angles that are
		// not multiples of 90 find no cache.
		Dictionary<Tile, bool> buf = buffer[(int)Mathf.Repeat(rotation, 360)].NN($"Buffer for {rotation}");

		if(!buf.ContainsKey(tile)) {
			bool canPlace = true;
			int i;
			for(i = -1; i < 80; i++) {
				// Offsets run from (right 1, forward 1) at i = -1 to (right 1, back 79) at i = 79.
				// A tile off the map counts as water, but a tile holding objects fails.
				if(!Check(tile, rotation, Vector3.back * i + Vector3.right, IsWater)) {
					canPlace = false;
					break;
				}
			}

			canPlace = canPlace &&
			           Check(tile, rotation, Vector3.left * 2, t => t != null && t.type.Level >= 2);

			buf.Add(tile, canPlace);
		}

		return buf[tile];
	}

	public bool EvaluateConnected(Tile tile, int rotation) {
		// rotation must be exactly 0, 90, 180 or 270, and Initialize must already have run. A tile
		// with a building is rejected even inside the marked area.
		return bufferConnected[rotation][tile.x, tile.y] && tile.building == null;
	}
}
