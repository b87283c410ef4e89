/*
 * Runs a harbour crane that moves goods between the harbour's storage and a docked SupplyingShip,
 * building on the PickerCC crane logic. CreateJob asks for an exit job first. That is a ship
 * export job, which carries an exportable stored item onto a ship tile with room, or else the base
 * exit job. Only when neither exists does it ask for an entry job, which also strikes the item off
 * the ship's import cargo list. Ship tiles come from the harbour's transform, and the per-tile
 * export lists on the ship's cargoShip decide which tile can take an item. Stockpile collections
 * and import tile reservations are saved as JSON strings and parallel lists, and export items are
 * reserved again one frame after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;

[Serializable]
public class HarbourCC : PickerCC<HarbourInfo>, IInputStockpiles, IOutputStockpiles, IWarningFlagTarget
{
    [Inject] [NotNull] private ItemInfoTool itemInfoTool;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private DiContainer diContainer;
    [Inject] [NotNull] private GlobalInfo globalInfo;
    [Inject] [NotNull] private NextFrameManager nextFrameManager;
    [Inject] [NotNull] public StockpileCollection outputStockpiles;
    [Inject] [NotNull] public StockpileCollection inputStockpiles;

    public SupplyingShip supplyingShip;

    public bool import = true;
    public bool export = true;
    public bool automationMode;
    /// <summary>
    /// Passed as the start bias to both the ship export job and the fallback base exit job.
    /// </summary>
    private const float shipHeightBias = 0.25f;

    /// <summary>
    /// Tiles kept per object type for imported goods. They are saved as one type name and one tile
    /// position per tile in the two lists below.
    /// </summary>
    [NotNull] public Dictionary<ObjectType, List<Tile>> ReservedTilesForImportGoods = new Dictionary<ObjectType, List<Tile>>();
    [SerializeField] private string _outputstockpiles;
    [SerializeField] private string _inputstockpiles;
    [SerializeField] private List<string> _reservingInputTypes;
    [SerializeField] private List<Vector3> _reservingInputTiles;

    public override bool CanUseConveyorLogisticsMode() => false;

    /// <summary>
    /// Fills dependencies without the container, and a missing itemInfoTool throws at once.
    /// Stockpile collections are created only when none exist, so existing ones are kept.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        base.InjectFrom(injectionFastPath);

        itemInfoTool = injectionFastPath.itemInfoTool ?? throw new NullReferenceException(nameof(injectionFastPath.itemInfoTool));
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        diContainer = injectionFastPath.diContainer;
        nextFrameManager = injectionFastPath.nextFrameManager;
        globalInfo = injectionFastPath.globalInfo;
        if (outputStockpiles == null)
            outputStockpiles = new StockpileCollection();
        if (inputStockpiles == null)
            inputStockpiles = new StockpileCollection();
    }

    /// <summary>
    /// Takes the first type.ExportTiles tiles of the storage in allTiles order; a count larger than
    /// the tile list simply yields them all.
    /// </summary>
    [NotNull]
    public IEnumerable<Tile> ExportTiles => storage.allTiles.Take(type.ExportTiles);

    /// <summary>
    /// The ship is built through the DI container so that its own injected fields are filled, and
    /// Init then binds it to this harbour.
    /// </summary>
    public override void OnFinalize()
    {
        base.OnFinalize();

        supplyingShip = diContainer.Instantiate<SupplyingShip>();
        supplyingShip.Init(this);
    }

    /// <summary>
    /// An item qualifies when it has meta, is either free or reserved by this component or its
    /// GameObject, and its type passes CanBeExported. Items reserved by anyone else are excluded.
    /// ReserveAfterLoad reserves this same set after loading.
    /// </summary>
    [NotNull]
    [Pure]
    public IEnumerable<GameObject> ItemsForExport() => storage.StoredItems().Where(i =>
        i != null && i.HasMeta() &&
        (
            i.Available() ||
            i.ReservedBy<GameObject>() == this ||
            i.ReservedBy<GameObject>() == gameObject
        ) &&
        itemInfoTool.CanBeExported(i.GetObjectType()));

    /// <summary>
    /// The type's docking offset is rotated by the harbour's rotation so it follows the building's
    /// facing. For example, an offset of (0,0,-3) under a 90 degree yaw ends up 3 units along
    /// negative world x.
    /// </summary>
    public Vector3 DockingPoint()
    {
        if (transform == null) throw new NullReferenceException(nameof(transform));
        return transform.position + (transform.rotation *type.DockingPoint);
    }

    /// <summary>
    /// Walks local x from -2 to 2 and local z of -2 and -1, giving ten positions with x in the
    /// outer loop, each rotated with the harbour. Positions without a tile are skipped, so callers
    /// index the yielded order, not the grid slot.
    /// </summary>
    [NotNull]
    [ItemNotNull]
    [Pure]
    public IEnumerable<Tile> GetShipTiles()
    {
        if (this == null || transform == null) throw new NullReferenceException(nameof(transform));

        for (float x = -2; x <= 2; x++)
            for (float y = -2; y < 0; y++)
            {
                var tilePosition = transform.position + (transform.rotation * new Vector3(x, 0, y));
                Tile tile = TileManager.Get(tilePosition);
                if (tile != null)
                    yield return tile;
            }
    }

    /// <summary>
    /// True when there is no ship or cargo ship, or when nothing remains in its import cargo.
    /// </summary>
    public bool ShipUnloaded() => supplyingShip == null || supplyingShip.cargoShip == null || supplyingShip.cargoShip.importCargo.Count == 0;

    /// <summary>
    /// Exit jobs take priority, so an entry job is generated only when no exit job exists.
    /// </summary>
    [CanBeNull]
    protected override Depot.AbstractCraneJob CreateJob() => GenerateExitJob() ?? GenerateEntryJob();

    /// <summary>
    /// When the base entry job carries an item still listed in the ship's import cargo, that item
    /// is removed from the list and its type is recorded as already imported. Outside automation
    /// mode the item also stays reserved after the job ends.
    /// </summary>
    protected override Depot.DepotCraneTransportJob GenerateEntryJob()
    {
        Depot.DepotCraneTransportJob depotCraneTransportJob = base.GenerateEntryJob();
        if (depotCraneTransportJob != null)
        {
            GameObject item = depotCraneTransportJob.itemToTransport;
            if (item != null)
                if (supplyingShip != null && supplyingShip.cargoShip != null && supplyingShip.cargoShip.importCargo.Contains(item))
                {
                    if (!automationMode)
                        depotCraneTransportJob.UnreserveOnEnd = false;
                    supplyingShip.cargoShip.importCargo.Remove(item);
                    supplyingShip.cargoShip.alreadyImported.Add(item.GetObjectType());
                }
        }

        return depotCraneTransportJob;
    }

    /// <summary>
    /// The ship export job wins; otherwise the base exit job runs with shipHeightBias as its start
    /// bias.
    /// </summary>
    protected override Depot.DepotCraneTransportJob GenerateExitJob(float startbias = 0f, float endbias = 0f) =>
        ShipExportJobGenerate() ?? base.GenerateExitJob(shipHeightBias);

    /// <summary>
    /// Picks the first exportable item and the first ship tile whose export slot can take one more
    /// of its type, but only while the ship is in Export or Import state. With reserve set, the
    /// item is appended to that tile's export list, so a later call sees the slot as fuller.
    /// Returns default, with every element null, when nothing fits.
    /// </summary>
    private (GameObject item, Tile shipTile, Vector3? pickupPos) ShipExportJob(bool reserve = false)
    {
        if (this != null && crane != null && supplyingShip != null && (supplyingShip.shipState == SupplyingShip.ShipState.Export || supplyingShip.shipState == SupplyingShip.ShipState.Import))
        {
            if (transform != null)
            {
                var item = ItemsForExport().FirstOrDefault();

                if (item != null && item.HasMeta())
                {

                    ObjectType objectTypeItem = item.GetObjectType();

                    // Pairs tiles with indices 0 to 7. Zip stops at the shorter sequence, so only
                    // the first eight yielded tiles are considered even though up to ten can be
                    // yielded.
                    var shipWithTile = GetShipTiles().Zip(Enumerable.Range(0, 8), (tile, tileindex) => (tile, tileindex))
                        .FirstOrDefault(t => ShipCanTakeOneMoreOf(objectTypeItem, t.tileindex));
                    Tile shipTile = shipWithTile.tile;
                    if (shipTile != null)
                    {
                        //no need to check for null this as we check earlier
                        if (reserve && supplyingShip.cargoShip != null)
                            supplyingShip.cargoShip.exportCargo[shipWithTile.tileindex]?.Add(item);

                        // The pickup point is the tile position plus a fixed offset rotated with
                        // the harbour: a quarter unit up, half a unit along local z and slightly
                        // along negative local x.
                        Vector3 pickupPos =
                            (Vector3)shipTile +
                            (transform.rotation * new Vector3(-0.1875f, 0.5f / 2f, 0.5f)); //Using not animated elft docking position

                        return (item, shipTile, pickupPos);
                    }
                }
            }
        }

        return default;
    }

    /// <summary>
    /// A slot refuses an item if any of its tile's import cargo is still waiting to be imported, if
    /// its export list is null, or if the list already holds a different type or a full stack. For
    /// example, with StackCount 5, a slot holding three of type A accepts a fourth A but refuses
    /// any B, and it refuses A once it holds five. Without a ship or cargo ship it returns true.
    /// </summary>
    [Pure]
    private bool ShipCanTakeOneMoreOf([NotNull] ObjectType objectTypeItem, int argTileindex)
    {
        if (supplyingShip != null && supplyingShip.cargoShip != null)
        {
            List<List<GameObject>> cargoByTile = supplyingShip.cargoShip.importCargoByTile;
            if (cargoByTile != null && cargoByTile.Count > argTileindex && cargoByTile[argTileindex].NN().Intersect(supplyingShip.cargoShip.importCargo).Any())
                return false;

            var cargo = supplyingShip.cargoShip.exportCargo[argTileindex];
            if (cargo == null)
                return false;
            if (cargo.Any())
            {
                GameObject ifAlreadySending = cargo.First();
                if (ifAlreadySending == null)
                    return false;
                if (!ifAlreadySending.HasMeta())
                    return false;
                if (ifAlreadySending.GetObjectType() != objectTypeItem)
                    return false;
                if (objectTypeItem.itemInfo == null)
                    return false;
                if (cargo.Count >= objectTypeItem.itemInfo.StackCount)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// This is the reserving use of ShipExportJob. On success the item's price is added to
    /// globalInfo.Money as soon as the job is created, and the callback handed to the job reserves
    /// the item for this harbour.
    /// </summary>
    [CanBeNull]
    private Depot.DepotCraneTransportJob ShipExportJobGenerate()
    {
        var (item, tile, pickupPos) = ShipExportJob(true);
        GameObject itemFromShip = item;

        if (itemFromShip != null && crane != null)
        {
            globalInfo.Money += itemInfoTool.Price(item.GetObjectType());
            return new Depot.DepotCraneTransportJob(crane, item, tile, pickupPos,
                () =>
                {
                    if (itemFromShip != null)
                        this.ReserveSafe(itemFromShip);
                },
                startbias: shipHeightBias);
        }

        return null;
    }

    /// <summary>
    /// Uses the non-reserving ShipExportJob, so this check leaves export lists untouched. It is
    /// true once storage is initialized, no stored item fits any ship tile and the crane has no
    /// current job.
    /// </summary>
    public bool ShipLoaded() => storage.initialized && ShipExportJob().item == null && currentJob == null;

    [ItemNotNull]
    public override IEnumerable<GameObject> ItemsWaitingForEntry()
    {
        //If we waiting for something while importing it means that ship is full so lest act like we have nothing to do
        if (supplyingShip != null && supplyingShip.cargoShip != null && supplyingShip.shipState == SupplyingShip.ShipState.Import && supplyingShip.cargoShip.importCargo.Any())
            return supplyingShip.cargoShip.importCargo;
        return base.ItemsWaitingForEntry();
    }

    /// <summary>
    /// Aborts the supplying ship together with the harbour.
    /// </summary>
    private void OnDestroy()
    {
        if (supplyingShip != null)
            supplyingShip.Abort();
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure is returned as a status key. Import comes
    /// first, checking exit hoppers in automation mode and otherwise import stockpiles, then export
    /// stockpiles, then the base warnings. Each side needs at least one target and at least one
    /// type that can be imported or exported.
    /// </summary>
    public override (bool, string) Warning()
    {
        if (import)
        {
            if (automationMode)
            {
                if (!hoppers.ExitHoppers.Any())
                    return (true, "ShippingPort.Status.NoExitHopper");
                if (!hoppers.ExitHoppers.Where(e => e != null).SelectMany(s => s.typeFilter.acceptedtypes)
                    .Any(itemInfoTool.CanBeImported))
                    return (true, "ShippingPort.Status.NoExitHopperValidType");
            }
            else
            {
                if (!outputStockpiles.Any())
                    return (true, "ShippingPort.Status.NoImportStockpile");
                if (!outputStockpiles.Where(e => e != null).SelectMany(s => s.RequestedTypes())
                    .Any(itemInfoTool.CanBeImported))
                    return (true, "ShippingPort.Status.NoImportValidType");
            }
        }

        if (export)
        {
            if (!inputStockpiles.AnyValid())
                return (true, "ShippingPort.Status.NoExportStockpile");
            if (!inputStockpiles.Where(e => e != null).SelectMany(s => s.RequestedTypes()).Any(itemInfoTool.CanBeExported))
                return (true, "ShippingPort.Status.NoExportValidType");
        }

        return base.Warning();
    }

    /// <summary>
    /// Flattens the reservation dictionary into two parallel lists with one entry per tile,
    /// repeating the type name. For example, type A with two tiles gives two A names and two
    /// positions. Tiles with a zero x or y are left out, the same filter the load side applies.
    /// </summary>
    public override void OnBeforeSerialize()
    {
        base.OnBeforeSerialize();

        _outputstockpiles = JsonUtility.ToJson(outputStockpiles);
        _inputstockpiles = JsonUtility.ToJson(inputStockpiles);

        _reservingInputTypes = new List<string>();
        _reservingInputTiles = new List<Vector3>();

        foreach (var entry in ReservedTilesForImportGoods)
        {
            foreach (var tile in entry.Value.NN("entry.Value").Where(t => t != null && t.x != 0 && t.y != 0))
            {
                _reservingInputTypes.Add(entry.Key?.name);
                _reservingInputTiles.Add(tile);
            }
        }
    }

    public override void OnAfterDeserialize()
    {
        base.OnAfterDeserialize();
        // Injection runs first so that objectTypeRepo can resolve the saved type names below.
        this.Inject();

        if (!string.IsNullOrEmpty(_outputstockpiles))
            outputStockpiles = JsonUtility.FromJson<StockpileCollection>(_outputstockpiles).NN("outputstockpiles");
        if (!string.IsNullOrEmpty(_inputstockpiles))
            inputStockpiles = JsonUtility.FromJson<StockpileCollection>(_inputstockpiles).NN("inputstockpiles");

        if (_reservingInputTiles != null && _reservingInputTypes != null)
        {
            // Names and tiles are popped in pairs to keep them aligned. A position that no longer
            // resolves to a tile, or whose tile has a zero x or y, is dropped.
            while (_reservingInputTiles.Any())
            {
                var type = objectTypeRepo.Get(_reservingInputTypes.Pop().NN("type"));
                var c = _reservingInputTiles.Pop();
                var tile = TileManager.Get(c);
                if (tile != null && tile.x != 0 && tile.y != 0)
                {
                    if (!ReservedTilesForImportGoods.ContainsKey(type))
                        ReservedTilesForImportGoods.Add(type, new List<Tile>());

                    ReservedTilesForImportGoods[type]?.Add(tile);
                }
            }
        }
    }

    public override void OnDelayedDeserialize()
    {
        base.OnDelayedDeserialize();
        // Registers ReserveAfterLoad with nextFrameManager instead of reserving during
        // deserialization.
        nextFrameManager.Register(ReserveAfterLoad);
    }

    //It's just because reservations are not deserialized on this moment
    private void ReserveAfterLoad()
    {
        // Reserves every item ItemsForExport returns, including those this harbour already holds.
        if (this != null)
            foreach (var item in ItemsForExport())
                this.Reserve(item);
    }

    public StockpileCollection InputStockpiles => inputStockpiles;
    public StockpileCollection OutputStockpiles => outputStockpiles;
    public void PropagateToOutputs([CanBeNull] IGoodContainer stockpileZoneCc)
    {

    }

    /// <summary>
    /// Lists every known object type that passes CanBeImported, regardless of what the ship
    /// carries.
    /// </summary>
    public IEnumerable<ObjectType> DeliveringTypes() => objectTypeRepo.All.Where(itemInfoTool.CanBeImported);

    /// <summary>
    /// These explicit interface members return a default position or a null transform when this
    /// instance or its transform compares equal to null.
    /// </summary>
    Vector3 IOutputStockpiles.GetCenter() => this != null && transform != null ? transform.SafePosition() : default;
    Transform IOutputStockpiles.GetTransform() => this != null ? transform : null;
    Vector3 IInputStockpiles.GetCenter() => this != null && transform != null ? transform.SafePosition() : default;
    Transform IInputStockpiles.GetTransform() => this != null ? transform : null;
}
