/*
 * Drives a cargo ship through a fixed cycle, one step per frame. It sails toward its harbour's
 * docking point, waits for the harbour to report it unloaded and then loaded, turns around, and
 * sails on until it is off the tile grid, where it destroys itself. InitShip must run first: it
 * binds the harbour, can place the ship 50 units behind the dock, and creates the deck cargo
 * through Load. Deserialization destroys the saved import items and rebuilds them through
 * InitShip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class CargoShipCC : WorldObjectController<CargoShipInfo> {
    [Inject] [NotNull] private SignalBus? signalBus;
    [Inject] [NotNull] private ObjectPositionManager? objectPositionManager;
    [Inject] [NotNull] private ObjectTypeRepo? objectTypeRepo;
    [Inject] [NotNull] private ObjectFactory? objectFactory;
    [Inject] [NotNull] private ObjectDestroyer? objectDestroyer;
    [Inject] [NotNull] private MapSizeInfo? mapSize;
    /// <summary>
    /// Each entry cancels one item of that type in Load and is then removed, so a type listed twice
    /// suppresses two items. Only InitShip with moveToPosition clears it.
    /// </summary>
    [NotNull] [NonSerialized] public List<ObjectType> alreadyImported = new List<ObjectType>();
    [NotNull] [NonSerialized] public List<GameObject> importCargo = new List<GameObject>();

    /// <summary>
    /// Holds one inner list per accepted Load call, with the items created for that type. The inner
    /// list is empty when every item was suppressed.
    /// </summary>
    [NotNull] [NonSerialized]
    public List<List<GameObject>> importCargoByTile = new List<List<GameObject>>();

    [NonSerialized] private HarbourCC? harbour;
    /// <summary>
    /// Holds the type of each accepted Load call in order, including types whose items were all
    /// suppressed. Saved by name so the cargo can be rebuilt on load.
    /// </summary>
    [NotNull] private List<ObjectType> importCargoTypes = new List<ObjectType>();

    [NotNull] public List<List<GameObject>> exportCargo = new List<List<GameObject>>();

    /// <summary>
    /// Counts the accepted Load calls since InitShip and picks the deck slot for the next type.
    /// </summary>
    private int cargonum;

    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        signalBus = injectionFastPath.signalBus;
        objectPositionManager = injectionFastPath.objectPositionManager;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        objectFactory = injectionFastPath.objectFactory;
        objectDestroyer = injectionFastPath.objectDestroyer;
        // The other services are assigned as they are, but a missing mapSize throws here, since
        // spawn clamping depends on it.
        mapSize = injectionFastPath.mapSize ?? throw new NullReferenceException("injectionFastPath.mapSize");
    }

    public enum ShipMode {
        ENTERHARBOUR,
        IMPORT,
        EXPORT,
        LEAVE
    }

    public ShipMode _currentMode;

    /// <summary>
    /// Every assignment fires CargoShipModeChanged, even when the value is unchanged. Writes to the
    /// public backing field, as serialization does, send no signal.
    /// </summary>
    public ShipMode currentMode {
        get => _currentMode;
        private set {
            _currentMode = value;
            signalBus.Fire<Signal.CargoShipModeChanged>();
        }
    }

    /// <summary>
    /// Produces a key such as "CargoShip.State.IMPORT".
    /// </summary>
    public string GetStatus() => "CargoShip.State." + currentMode.ToString();

    private void MoveToSpawnposition() {
        // Unity's overloaded equality makes this true once the component has been destroyed.
        if (this == null) {
            return;
        }

        if (transform == null) {
            throw new NullReferenceException(nameof(transform));
        }

        if (harbour == null) {
            throw new NullReferenceException(nameof(harbour));
        }

        if (harbour.transform == null) {
            throw new NullReferenceException(nameof(harbour.transform));
        }

        // The ship faces the harbour's yaw plus 90 degrees and starts 50 units behind the docking
        // point along that heading, so moving straight forward leads to the dock.
        float angle = harbour.transform.rotation.eulerAngles.y + 90;

        transform.rotation = Quaternion.AngleAxis(angle, Vector3.up);
        var originalPos = harbour.DockingPoint() + transform.rotation * Vector3.back * 50;

        // Clamps x and z into [0.5, mapSize - 1.5]. For example, with a map size of 64 a computed
        // x of 70 becomes 62.5.
        if (originalPos.x < 0.5f) {
            originalPos.x = 0.5f;
        }

        if (originalPos.z < 0.5f) {
            originalPos.z = 0.5f;
        }

        if (originalPos.x > mapSize - 1.5f) {
            originalPos.x = mapSize - 1.5f;
        }

        if (originalPos.z > mapSize - 1.5f) {
            originalPos.z = mapSize - 1.5f;
        }

        transform.position = originalPos;
    }

    /// <summary>
    /// Creates StackCount items of one type on deck. A type without item info is logged and skipped
    /// without touching any list or cargonum.
    /// </summary>
    private void Load([NotNull] ObjectType loadtype) {
        if (loadtype.itemInfo == null) {
            Debug.LogException(new Exception($"{loadtype} is no item"));
            return;
        }

        importCargoTypes.Add(loadtype);
        List<GameObject> cargoitems = new List<GameObject>();
        importCargoByTile.Add(cargoitems);

        for (int i = 0; i < loadtype.itemInfo.StackCount; i++) {
            // For example, StackCount 4 with the type listed twice in alreadyImported yields 2
            // items and uses up both entries.
            if (alreadyImported.Contains(loadtype)) {
                int index = alreadyImported.IndexOf(loadtype);
                alreadyImported.RemoveAt(index);
                continue;
            }

            if (this == null) {
                throw new NullReferenceException("this");
            }

            GameObject item = objectFactory.Create(loadtype, gameObject);
            var tile = item.GetTile();
            // The new item is taken off its tile so it does not count as stored until EnterHarbour
            // registers it at the dock.
            tile?.Unregister(item);

            if (this != null && transform != null) {
                // x counts down from 7. x % 2 picks the side (±0.5), and floor(x/2) picks the row.
                // For example, cargonum 0 gives x 7 and offset (0.5, 0, -1.5), while cargonum 3
                // gives x 4 and offset (-0.5, 0, -0.5), plus CargoHeight upward.
                int x = 7 - cargonum;
                Vector3 pos = transform.position + transform.rotation * new Vector3(x % 2 - 0.5f, 0, 1.5f - Mathf.Floor(x / 2f)) +
                              type.CargoHeight * Vector3.up;
                if (item.transform != null) {
                    item.transform.position = pos;
                }
            }

            // i is the loop counter over the whole stack, including suppressed positions.
            objectPositionManager.ManualStack(item, loadtype.itemInfo, i);

            if (this == null) {
                throw new NullReferenceException("this");
            }

            item.SetParent(gameObject);
            this.Reserve(item);
            VisibilityUpdater.MakeVisible(item);
            importCargo.Add(item);
            cargoitems.Add(item);
        }

        // Increases once per type, not per item, so all items of a type share one deck slot.
        cargonum++;
    }

    private void Update() {
        // Nothing happens until InitShip or deserialization has set the harbour.
        if (harbour == null) {
            return;
        }

        switch (currentMode) {
            case ShipMode.ENTERHARBOUR:
                EnterHarbour();
                break;
            case ShipMode.IMPORT:
                Import();
                break;
            case ShipMode.EXPORT:
                Export();
                break;
            case ShipMode.LEAVE:
                Leave();
                break;
        }
    }

    /// <summary>
    /// Null entries in goods are skipped. A fresh spawn passes moveToPosition true, which clears
    /// alreadyImported and places the ship. Deserialization passes false, which keeps the position
    /// and lets alreadyImported suppress items that were already unloaded. The ! check uses Unity's
    /// bool conversion, so a destroyed harbour is rejected too.
    /// </summary>
    public void InitShip([NotNull] List<ObjectType?> goods, [NotNull] HarbourCC __harbour, bool moveToPosition) {
        if (!__harbour) {
            throw new ArgumentNullException(nameof(__harbour));
        }

        harbour = __harbour;
        cargonum = 0;
        if (moveToPosition) {
            alreadyImported.Clear();
            MoveToSpawnposition();
        }

        foreach (var goodsType in goods.Where(ot => ot != null)) {
            if (goodsType != null) {
                Load(goodsType);
            }
        }
    }

    private void Leave() {
        if (this == null) {
            return;
        }

        if (transform == null) {
            throw new NullReferenceException(nameof(transform));
        }

        // Near the dock SpeedFactor slows the ship, and it speeds up to full again as the distance
        // grows.
        transform.position += transform.rotation * Vector3.forward * Time.deltaTime * type.Speed * SpeedFactor();

        if (TileManager.Get(gameObject) == null) {
            // it has left the city
            LeaveMap();
        }
    }

    private void Import() {
        if (harbour != null
            && harbour.ShipUnloaded()) {
            currentMode = ShipMode.EXPORT;
        }
    }

    private void Export() {
        if (harbour != null
            && harbour.ShipLoaded()) {
            // The ship turns 180 degrees so that forward motion in Leave heads back the way it
            // came.
            transform.Rotate(0, 180, 0);
            currentMode = ShipMode.LEAVE;
        }
    }

    private void EnterHarbour() {
        if (this == null) return;
        if (transform == null) {
            throw new NullReferenceException(nameof(transform));
        }

        // There is no steering: the ship reaches the dock only because spawn placement aimed it
        // there.
        transform.position += transform.rotation * Vector3.forward * Time.deltaTime * type.Speed * SpeedFactor();
        // target position: harbour.DockingPoint()

        if (harbour == null) {
            throw new NullReferenceException(nameof(harbour));
        }

        if (transform == null) {
            throw new NullReferenceException(nameof(transform));
        }

        // The ship has arrived when its squared distance is under 0.5, which is within about 0.71
        // units. SpeedFactor's minimum of 0.1 makes small steps near the dock.
        if ((harbour.DockingPoint() - transform.position).sqrMagnitude < 0.5f) {
            // pos reached

            foreach (GameObject item in importCargo) {
                // re-register the import cargo into a storage tile
                try {
                    // A failed registration is logged, and the remaining items are still
                    // registered. The mode switches regardless.
                    TileManager.GetNotNull(item).Register(item);
                }
                catch (Exception e) {
                    Debug.LogException(new Exception($"Error registering cargo {item}", e));
                }
            }

            currentMode = ShipMode.IMPORT;
        }
    }

    /// <summary>
    /// Returns 0.1 + distance/5, clamped to [0, 1]. It reaches full speed from 4.5 units away,
    /// gives 0.5 at 2 units and 0.1 at the dock, so the ship never stalls before arriving. A
    /// destroyed component gives 0.
    /// </summary>
    private float SpeedFactor() {
        if (this == null) {
            return 0.0f;
        }

        if (transform == null) {
            throw new NullReferenceException(nameof(transform));
        }

        if (harbour == null) {
            throw new NullReferenceException(nameof(harbour));
        }

        float distance = (harbour.DockingPoint() - transform.position).magnitude;
        return Mathf.Clamp01(0.1f + (distance / 5));
    }

    private void LeaveMap() {
        if (this == null) {
            throw new NullReferenceException("this");
        }

        if (gameObject == null) {
            throw new NullReferenceException(nameof(gameObject));
        }

        objectDestroyer.Destroy(gameObject);
    }

    [SerializeField] private List<string>? _import_cargotypes_types;
    [SerializeField] private List<string>? _import_cargo;
    [SerializeField] private List<string>? _export_cargo;
    [SerializeField] private List<string>? _alreadyImported;
    [SerializeField] private string? _harbour;

    public override void OnBeforeSerialize() {
        // save stuff for later restore
        base.OnBeforeSerialize();
        // Types are saved by name and looked up again through objectTypeRepo after loading.
        _import_cargotypes_types = importCargoTypes.Where(e => e != null).Select(t => t.name).ToList();
        _alreadyImported = alreadyImported.Where(e => e != null).Select(t => t.name).ToList();
        SerializationUtil.GameObjectListToString(importCargo, ref _import_cargo);
        SerializationUtil.MonoBehaviourToString(harbour, ref _harbour);
        // Each inner export list becomes one comma-joined string of object names, with null items
        // left out. This matches the comma split in OnDelayedDeserialize.
        _export_cargo = exportCargo
            .Where(e => e != null)
            .Select(e =>
                e.Where(i =>
                        i != null)
                    .Select(i => i.name)
                    .Cat(","))
            .ToList();
    }

    public override void OnDelayedDeserialize() {
        base.OnDelayedDeserialize();
        // The harbour is resolved first, because the supplying-ship link and InitShip below need
        // it.
        SerializationUtil.StringToMonoBehaviour(_harbour, ref harbour);
        if (_alreadyImported != null) {
            alreadyImported = _alreadyImported.Select(objectTypeRepo.Get).ToList();
        }

        // destroy import stuff
        if (_import_cargo != null) {
            // The saved items are resolved only so they can be destroyed. InitShip recreates the
            // import cargo afterwards from the saved types.
            SerializationUtil.StringToGameObjectList(_import_cargo, importCargo);
            foreach (GameObject item in importCargo) {
                objectDestroyer.Destroy(item);
            }

            importCargo.Clear();
        }

        if (_export_cargo != null) {
            // Empty names and names that resolve to no object are dropped. Each remaining export
            // item is taken off its tile and parented to the ship.
            exportCargo = _export_cargo.Where(e => e != null).Select(e => e.Split(',')
                    .Select(i => {
                        GameObject? obj = null;
                        if (string.IsNullOrEmpty(i)) {
                            return null;
                        }

                        SerializationUtil.StringToGameObject(i, ref obj);
                        return obj;
                    })
                    .NotNull().ToList())
                .ToList();
            foreach (var item in exportCargo.SelectMany(c => c)) {
                if (item != null
                    && item.transform != null
                    && transform != null) {
                    item.GetTile()?.Unregister(item);
                    item.SetParent(gameObject);
                }
            }
        }

        if (harbour != null && harbour.supplyingShip != null) {
            // Links the harbour's supplying ship back to this ship and maps the ship mode onto its
            // state.
            harbour.supplyingShip.cargoShip = this;
            switch (currentMode) {
                case ShipMode.LEAVE:
                    harbour.supplyingShip.shipState = SupplyingShip.ShipState.LeavingHarbor;
                    break;
                case ShipMode.EXPORT:
                    harbour.supplyingShip.shipState = SupplyingShip.ShipState.Export;
                    break;
                case ShipMode.IMPORT:
                    harbour.supplyingShip.shipState = SupplyingShip.ShipState.Import;
                    break;
                case ShipMode.ENTERHARBOUR:
                    harbour.supplyingShip.shipState = SupplyingShip.ShipState.ApproachingHarbor;
                    break;
            }
        }
        else {
            Debug.LogException(new Exception($"Error deserializing harbour: {_harbour} {harbour}"));
        }

        if (_import_cargotypes_types != null) {
            var importTypes = _import_cargotypes_types.Select(objectTypeRepo.Get).ToList();
            if (harbour != null) {
                // moveToPosition is false, so the saved position and alreadyImported are kept.
                InitShip(importTypes, harbour, false);
            }
        }
        else {
            Debug.LogException(new Exception("Error deserializing cargo types"));
        }

        if (harbour == null) {
            // A ship whose harbour cannot be resolved is destroyed, along with the export cargo
            // just parented to it.
            Debug.LogWarning("Destroying ghost ship " + gameObject.name);
            objectDestroyer.Destroy(this.gameObject);
        }
    }
}
