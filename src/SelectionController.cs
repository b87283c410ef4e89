/*
 * Holds the current selection of one object, a set of tiles or a set of combat robots, and each
 * Select or Clear method replaces all three parts. Every change goes through FireSelectionChange:
 * while an input action is current the action receives the object and tiles, otherwise a
 * SelectionChanged signal carries everything. Object and tile selection also request an arrow
 * update and play a click sound once an object is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New)]
public class SelectionController
{
	[Inject] [NotNull] private TileEnumerator tileEnumerator;
	[Inject] [NotNull] private InputManager inputManager;
	[NotNull] public readonly List<Tile> SelectedTiles = new List<Tile>();

	[Inject] [NotNull] private List<ConstructionJobCC> constructionControllers;

	[Inject] [NotNull] private List<CombatRobotCC> combatRobots;
	[NotNull] public readonly List<CombatRobotCC> SelectedRobots = new List<CombatRobotCC>();

	[Inject] [NotNull] private SignalBus signalBus;

	[CanBeNull] public GameObject SelectedObject;

	public void SelectObject([CanBeNull] GameObject go)
	{
		if (go == null) return;

		var tile = go.GetTile();
		// Objects without a tile or on a hidden tile are ignored, leaving the previous selection
		// untouched.
		if (tile == null || !tile.visible) return;

		SelectedObject = go;
		SelectedTiles.Clear();
		SelectedTiles.Add(TileManager.Get(go));
		SelectedRobots.Clear();
		var cc = go.GetComponent<ActorCC>();

		FireSelectionChange();
		signalBus.Fire<Signal.ArrowUpdateRequest>();
		if (SelectedObject != null) signalBus.Fire(new Signal.SoundEvent("Click", SelectedObject, 1));
	}

	public void SelectTile([CanBeNull] Tile tile)
	{
		if (tile == null)
		{
			ClearSelection();
			return;
		}

		SelectedTiles.Clear();
		SelectedTiles.Add(tile);
		// The tile's zone object comes first; otherwise the first construction controller standing
		// on this tile is taken.
		SelectedObject = tile.zone.Real()?.gameObject.Real() ?? constructionControllers.FirstOrDefault(cc => TileManager.Get(cc) == tile)?.gameObject;
		SelectedRobots.Clear();

		// Only when nothing else was found does a claim held by a non-player faction supply its
		// controller object.
		if (SelectedObject == null && SelectedTiles.Count > 0)
		{
			var claim = SelectedTiles.FirstOrDefault()?.claim;
			if (claim != null && claim.claimCC != null && claim.faction != Faction.Player) SelectedObject = claim.claimCC.gameObject;
		}

		FireSelectionChange();
		signalBus.Fire<Signal.ArrowUpdateRequest>();
		if (SelectedObject != null) signalBus.Fire(new Signal.SoundEvent("Click", SelectedObject, 1));
	}

	public void SelectArea(Rect a)
	{
		var rect = a;
		var bounds = rect;
		bounds.x -= 0.5f;
		bounds.y -= 0.5f;
		SelectedTiles.Clear();
		// The tiles come from tileEnumerator over the unshifted rectangle, and any object or robot
		// selection is dropped.
		SelectedTiles.AddRange(tileEnumerator.TilesIn(rect));
		SelectedObject = null;
		SelectedRobots.Clear();

		FireSelectionChange();
		signalBus.Fire<Signal.ArrowUpdateRequest>();
	}

	public void SelectScreenRect(Rect rect)
	{
		// The rectangle is in screen pixels: each robot's world position is projected with the
		// main camera and tested against it.
		var robots = combatRobots.Where(r => r != null && rect.Contains(Camera.main.WorldToScreenPoint(r.transform.position)));
		SelectRobots(robots);
	}

	public void SelectRobots([NotNull] IEnumerable<CombatRobotCC> robots)
	{
		SelectedTiles.Clear();
		SelectedObject = null;
		
		SelectedRobots.Clear();
		if (robots.Any()) SelectedRobots.AddRange(robots);

		FireSelectionChange();
	}

	public void ClearSelection()
	{
		{
			SelectedTiles.Clear();
			SelectedRobots.Clear();
			SelectedObject = null;

			FireSelectionChange();
		}
	}

	private void FireSelectionChange()
	{
		// While an action is current it gets the object and tiles directly, and no
		// SelectionChanged signal is fired, so robots are not passed on.
		if (inputManager.currentAction != null)
		{
			inputManager.OnSelect(SelectedObject, SelectedTiles);
			return;
		}

		signalBus.Fire(new Signal.SelectionChanged
		{
			gameObject = SelectedObject,
			tiles = SelectedTiles,
			robots = SelectedRobots
		});
	}
}
