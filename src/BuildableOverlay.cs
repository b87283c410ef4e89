/*
 * Colors each tile of an overlay by buildability. Activate wraps the caller's buildable test and
 * optional range test into a per-tile color function and hands it to the base overlay. A tile
 * passing the buildable test gets Buildable even if it would also pass the range test.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, prefab: "ui/BuildableOverlay", scene: 63 - Bind.SceneLoader)]
public class BuildableOverlay : AbstractOverlay {
	public Color ColorHigh;

	public Color Buildable = new Color(0, 0, 1);
	public Color ExtendableBuildable = new Color(0, 0.5f, 0, 0.5f);
	public Color WarnBuildable = new Color(0.75f, 0.75f, 0, 0.5f);
	public Color UnBuildable = new Color(0.5f, 0, 0, 0.5f);

	public void Activate([NotNull] Func<Tile, bool> buildableFunction, [CanBeNull] Func<Tile, bool>? _RangeFunction = null) {
		// ColorHigh is recomputed on every activation, before the base overlay starts coloring.
		ColorHigh = Util.FromHSVA(0.3f, 0.5f, 1, 0.5f);
		base.Activate(t => TileToColor(t, buildableFunction, _RangeFunction));
	}

	Color TileToColor([CanBeNull]Tile? t, [NotNull] Func<Tile, bool> buildableFunction, [CanBeNull] Func<Tile, bool> rangeFunction) {
		// A tile outside the map, or one that fails both tests, gets UnBuildable.
		if(t == null) {
			return UnBuildable;
		}

		if(buildableFunction(t)) {
			return Buildable;
		}

		if(rangeFunction != null && rangeFunction(t)) {
			return ExtendableBuildable;
		}

		return UnBuildable;
	}
}
