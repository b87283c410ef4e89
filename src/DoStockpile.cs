using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[UsedImplicitly]
public class DoStockpile : AbstractZoneDo {
	public override Texture2D? CursorIcon() {
		return cursorRepo.zone;
	}

	public override string IconName() {
		return "Stockpile";
	}

	public override string ButtonID() {
		return "Stockpile";
	}

	public override Func<Tile, bool>? TileValidBool() {
		return StockpileZoneCC._TileValid;
	}

	/// <summary>
	/// The zone grows from the tile where the drag began, or from the selected tile nearest to it
	/// when that start tile is outside the selection.
	/// </summary>
	public override void OnSelect(GameObject? go, System.Collections.Generic.IEnumerable<Tile> tiles) {
		signalBus.Fire(new Signal.SoundEvent("PlaceZone"));

		Tile? startdragtile = TileManager.Get(DragProcessor.startdragpos);
		if(startdragtile != null && !tiles.Contains(startdragtile)) {
			startdragtile = tiles
				.Where(t => t != null)
				.OrderBy(t => t.Dist2(startdragtile))
				.FirstOrDefault();
		}

		ZoneCC? existingzone = startdragtile?.zone;

		// Holding control saves the selection as a diorama instead of creating a stockpile, and
		// the placement sound has already played.
		if(inputUtil.control()) {
			dioramaCapturer.Capture(tiles);
			return;
		}

		zoneManager.CreateOrExpandZone<StockpileZoneCC>(tiles, existingzone, true);
	}
}
