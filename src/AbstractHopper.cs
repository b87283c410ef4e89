/*
 * Links a building to the hopper collection owner whose covered tiles include the building's own
 * tile. It registers with that owner at Start and unregisters on destroy. The logistics-request
 * methods always return false or do nothing, and the priority defaults to 2.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public abstract class AbstractHopper : BuildingCC<DepotInfo>, IPriorityOwner, IDeconstructable {
    [NotNull] private List<IHopperCollectionOwner> depots;
    [NotNull] private TileEnumerator tileEnumerator;
    public IHopperCollectionOwner depot;
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        base.InjectFrom(injectionFastPath);
        depots = injectionFastPath.hopperCollectionOwners;
        tileEnumerator = injectionFastPath.tileEnumerator;
    }
    public bool CanRequestFromLogisticsSystem() => false;
    public bool RequestingFromLogisticsSystem() => false;
    public void ToggleRequestingFromLogisticsSystem() { }
    private void Start() => RegisterAtDepotWhenPossible();
    private void OnDestroy() {
        // Skips the lookup when the object is already gone or InjectFrom never set the list,
        // because the lookup reads that list.
        if (this != null && gameObject != null && depots != null) {
            UnregisterFromDepotWhenPossible();
        }
    }
    private void RegisterAtDepotWhenPossible() {
        depot = FindStorageDepotOnSameTile();
        depot?.RegisterHopper(this);
    }
    private void UnregisterFromDepotWhenPossible() {
        // Looks the owner up again instead of reusing the field that was set at Start.
        depot = FindStorageDepotOnSameTile();
        depot?.UnregisterHopper(this);
    }
    /// <summary>
    /// Returns the first non-null owner whose covered tiles, with padding 0, contain this
    /// building's tile, or null when no owner does.
    /// </summary>
    [CanBeNull]
    private IHopperCollectionOwner FindStorageDepotOnSameTile() =>
        depots.FirstOrDefault(s => s != null && tileEnumerator.GetCoveredTiles(((Component)s).gameObject, 0).Contains(TileManager.Get(this)));
    public int GetPriority() => priority;
    public void SetPriority(int val) => priority = val;
    public int priority = 2;
}
