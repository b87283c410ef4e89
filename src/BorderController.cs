/*
 * Keeps tile ownership and border markers in step with the enabled player and enemy claims. A
 * BordersChanged or ClaimColorChanged signal at once reassigns the tiles near the changed claim.
 * It also queues a full marker rebuild through nextFrameManager2. The rebuild destroys all earlier
 * markers, then scans the map interior for non-neutral tiles that sit on a faction edge.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Random = UnityEngine.Random;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, scene: 63 - Bind.SceneLoader)]
public partial class BorderController : IInitializable, IDisposable {
	[Inject, NotNull] private TileEnumerator tileEnumerator;
	[NotNull] private readonly List<GameObject> bordermarkers = new List<GameObject>();
	[Inject, NotNull] private MapSizeInfo mapSize;
	[Inject, NotNull] private Localization localization;
	[Inject, NotNull] private DiContainer diContainer;
	[Inject, NotNull] private SimpleObjectCreator simpleObjectCreator;
	[Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
	[Inject, NotNull] private UniversalVoxelModelUpdater voxelUpdater;
	[Inject, NotNull, ItemNotNull] private List<PlayerClaimCC> playerClaimControllers;
	[Inject, NotNull, ItemNotNull] private List<EnemyClaimCC> enemyClaimControllers;
	[Inject, NotNull] private SignalBus signalBus;
	[Inject, NotNull] private NextFrameManager nextFrameManager;
	[Inject, NotNull] private NextFrameManager2 nextFrameManager2;
	[InjectOptional] private WorldController worldController;

	[NotNull, ItemNotNull]
	private IEnumerable<ClaimCC> claimControllers => playerClaimControllers.Concat<ClaimCC>(enemyClaimControllers);

	private void UpdateClaimsAroundLate() {
		RemoveOldMarkers();
		CreateMarkers();
	}

	/// <summary>
	/// Ignores the signal and registers the full rebuild for a later frame instead of running it
	/// inside the signal call.
	/// </summary>
	private void QueueUpdateClaimsAroundLate([CanBeNull] Signal.BordersChanged _) {
		nextFrameManager2.Register(UpdateClaimsAroundLate);
	}

	/// <summary>
	/// Tiles are gathered two beyond the claim range, so with ClaimRange 5 tiles up to 7 away are
	/// reprocessed; a claim without a type is logged as an exception and skipped.
	/// </summary>
	private void UpdateClaimsAround([CanBeNull] Signal.BordersChanged cc) {
		if (cc == null || cc.claim == null) return;
		var claimInfo = cc.claim.type;
		if (claimInfo == null) {
			Debug.LogException(new ArgumentNullException(nameof(claimInfo)));
			return;
		}
		var tiles = tileEnumerator.TilesAround(cc.claim.gameObject, claimInfo.ClaimRange + 2);
		UpdateFactionControl(tiles, cc.claim);
	}

	/// <summary>
	/// A claim owns nothing while it is disabled or while an enabled ConstructionJobCC sits on it.
	/// </summary>
	private static bool CCEnabled([NotNull] ClaimCC cc) {
		var construction = cc.GetComponent<ConstructionJobCC>();
		return cc.enabled && (construction == null || !construction.enabled);
	}

	/// <summary>
	/// Uses a squared comparison: with ClaimRange 3, tiles with Dist2 up to 9 are in range.
	/// </summary>
	public bool TileInRangeOfClaim([NotNull] Tile tile, [NotNull] ClaimCC claimCc) {
		return tile.Dist2(claimCc) <= claimCc.type.ClaimRange * claimCc.type.ClaimRange;
	}

	private int ClaimPriority([NotNull] ClaimCC arg) => arg.type.ClaimPriority;

	/// <summary>
	/// factionTiles snapshots the player tiles before reassignment. diff is a deferred query that
	/// is re-run on each enumeration, yielding player tiles absent from the snapshot. It is
	/// enumerated again when the deferred particle call runs.
	/// </summary>
	private void UpdateFactionControl([NotNull] IEnumerable<Tile> tiles, [NotNull] ClaimCC center) {
		var factionTiles = tiles.Where(t => t != null && t.faction == Faction.Player).ToList();
		var enabledClaims = claimControllers.Where(CCEnabled).ToList();
		foreach (var tile in tiles.Where(t => t != null)) {
			tile.claim.Set(GetClaimOfTile(tile, enabledClaims));
		}
		var diff = tiles.Where(t => t != null && t.faction == Faction.Player && !factionTiles.Contains(t));
		CreateExpansionParticles(center, diff);
		CreateExpansionMessage(diff);
	}

	/// <summary>
	/// Fires only when tiles were won and an injected WorldController reports IsFinished; the event
	/// points at the first won tile.
	/// </summary>
	private void CreateExpansionMessage([NotNull] IEnumerable<Tile> tilesWon) {
		if (tilesWon.Any() && worldController != null && worldController.IsFinished) {
			signalBus.Fire(new Signal.EventHappened(
					localization.Get("Message.AreaExpanded"),
					"Compass",
					place: tilesWon.First()
				)
			);
		}
	}

	public void CreateExpansionParticles([NotNull] ClaimCC center, [NotNull] IEnumerable<Tile> diff) {
		nextFrameManager.Register(() => _CreateExpansionParticles(center, diff));
	}

	/// <summary>
	/// A tile is on a border when its x-1 and x+1 neighbours differ in faction, or it differs from
	/// x+1, or its y-1 and y+1 neighbours differ, or it differs from y+1; absent tiles compare as
	/// null. On a border, claim takes the first non-null claim of x-1, x+1, y+1, y-1, and it may
	/// stay null. Neutral tiles never count, but a Player tile beside a Neutral x+1 does.
	/// </summary>
	bool OnBorder(int x, int y, [CanBeNull] ref ClaimCC claim) {
		bool onBorder = 
			   TileManager.Get(x - 1, y)?.faction != TileManager.Get(x + 1, y)?.faction
			|| TileManager.Get(x, y)?.faction != TileManager.Get(x + 1, y)?.faction
			|| TileManager.Get(x, y - 1)?.faction != TileManager.Get(x, y + 1)?.faction
			|| TileManager.Get(x, y)?.faction != TileManager.Get(x, y + 1)?.faction;
		if (onBorder) {
			claim = (ClaimCC)TileManager.Get(x - 1, y)?.claim;
			if (claim == null) claim = (ClaimCC)TileManager.Get(x + 1, y)?.claim;
			if (claim == null) claim = (ClaimCC)TileManager.Get(x, y + 1)?.claim;
			if (claim == null) claim = (ClaimCC)TileManager.Get(x, y - 1)?.claim;
		}
		return onBorder && TileManager.Get(x, y)?.faction != Faction.Neutral; 

	}
	/// <summary>
	/// Skipping the outer ring keeps every ±1 read in OnBorder inside the map. claim carries over
	/// between iterations, but OnBorder reassigns it whenever it returns true.
	/// </summary>
	private void CreateMarkers() {
		ClaimCC claim = null;
		for (var x = 1; x < mapSize - 1; x++) {
			for (var y = 1; y < mapSize - 1; y++) {
				if (OnBorder(x, y, ref claim) && claim != null) {
					var objectType = objectTypeRepo.Get(claim.type.BorderMarkerPrefab);
					var tile = TileManager.Get(x, y);
					if (tile == null) continue;
					var yAdditional = tile.hasMountain ? 2.0f : tile.type.ChildHeight;
					var got = simpleObjectCreator.Create(objectType, x, y, yAdditional);
					tile.marker = got;
					// Markers on tiles that are not visible start with their MeshRenderer switched
					// off.
					if (!tile.visible) {
						var meshRenderer = got.GetComponent<MeshRenderer>();
						if (meshRenderer != null) {
							meshRenderer.enabled = false;
						}
					}
					bordermarkers.Add(got);
					// Models with variations take the last prefab listed for the claim's colour.
					if (objectType.modelInfo.ModelVariations > 0) {
						var pf = objectType.modelInfo.GetPrefabs(claim.color).Last();
						if (pf == null) throw new ArgumentNullException(nameof(pf));
						voxelUpdater.Apply(got, null, pf);
					}

					var visibilityUpdaterInfo = objectType.visibilityUpdaterInfo;
					if (visibilityUpdaterInfo != null) {
						diContainer.InstantiateComponent<VisibilityUpdater>(got).Init(visibilityUpdaterInfo, objectType);
					}
				}
			}
		}
	}


	private void RemoveOldMarkers() {
		foreach (var marker in bordermarkers.NotNull()) UnityEngine.Object.Destroy(marker);
		bordermarkers.Clear();
	}

	public void Initialize() {
		signalBus.Subscribe<Signal.BordersChanged>(UpdateClaimsAround);
		signalBus.Subscribe<Signal.ClaimColorChanged>(UpdateClaimsAround);
		signalBus.Subscribe<Signal.BordersChanged>(QueueUpdateClaimsAroundLate);
		signalBus.Subscribe<Signal.ClaimColorChanged>(QueueUpdateClaimsAroundLate);
	}

	/// <summary>
	/// Sets every tile within the array bounds to Faction.Player; markers are only removed here,
	/// not rebuilt.
	/// </summary>
	public void ClaimAll() {
		RemoveOldMarkers();
		var tiles = TileManager.tiles;
		var upperBound = tiles.GetUpperBound(0);
		var upperBound1 = tiles.GetUpperBound(1);
		for (var lowerBound = tiles.GetLowerBound(0); lowerBound <= upperBound; ++lowerBound)
		for (var lowerBound1 = tiles.GetLowerBound(1); lowerBound1 <= upperBound1; ++lowerBound1) tiles[lowerBound, lowerBound1].claim.Set(Faction.Player);
	}

	public void Dispose() {
		signalBus.TryUnsubscribe<Signal.BordersChanged>(UpdateClaimsAround);
		signalBus.TryUnsubscribe<Signal.ClaimColorChanged>(UpdateClaimsAround);
		signalBus.TryUnsubscribe<Signal.BordersChanged>(QueueUpdateClaimsAroundLate);
		signalBus.TryUnsubscribe<Signal.ClaimColorChanged>(QueueUpdateClaimsAroundLate);
	}
}
