using JetBrains.Annotations;
using System;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class TileUtil {
	[Inject,NotNull]
    ObjectDestroyer objectDestroyer;

    // Clear the tile from some things
    public void Clear([NotNull] Tile tile) {

        if (tile.zone != null) {
            tile.zone.RemoveTile(tile);
        }

        if (tile.autoRemoveScenery != null) {
            objectDestroyer.Destroy(tile.autoRemoveScenery,true);
		}

        if (tile.plant != null) {
            objectDestroyer.Destroy(tile.plant.gameObject,true);
		}

	}

    /// <summary>
    /// Matches by rounding the component's world x and z to the nearest integer, so 3.49 counts as
    /// tile 3 and 3.5 as tile 4.
    /// </summary>
    public Boolean OnTile([NotNull] Tile t, [NotNull] Component c) {

        if (c == null)
            throw new System.ArgumentNullException(nameof(c));

        Transform transform = c.transform;
        if (transform == null)
            return false;

        Vector3 position = transform.position;
        return t.x == Mathf.RoundToInt(position.x) && t.y == Mathf.RoundToInt(position.z);
    }


}
