/*
 * Decides what a right click on a tile does, given the current selection. It first cancels the
 * current input action and, when nothing is hovered, substitutes the tile's zone or building
 * object. Selected robots, or a single selected combat robot, are sent to the tile. Otherwise link
 * handlers are tried in a fixed order until one returns true, and the last one clears the
 * selection. Handlers toggle output, input, schedule, logistics, conveyor or filter links and fire
 * arrow-update and sound signals.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63)]
public class RightClickProcessor
{
    [Inject] [NotNull] private InputManager inputManager;
    [Inject] [NotNull] private InputUtil inputUtil;
    [Inject] [NotNull] private SelectionController selectionController;
    [Inject] [NotNull] private SignalBus signalBus;
    [Inject] [NotNull] private PlayerSettings settings;
    [Inject] [NotNull] private TaskFactory taskFactory;
    [Inject] [NotNull] private TileEnumerator tileEnumerator;
    [Inject] [NotNull] private ObjectFactory objectFactory;
    [Inject] [NotNull] private AttackUtil attackUtil;

    /// <summary>
    /// Returns true when a move or link was applied, and false when nothing applied or the
    /// selection was cleared.
    /// </summary>
    public bool ProcessRightClick([CanBeNull] GameObject hoverobject, [CanBeNull] Tile hovertile)
    {
        inputManager.Cancel(false);
        if (hoverobject == null && hovertile != null && hovertile.zone != null)
            hoverobject = hovertile.zone.gameObject;
        if (hoverobject == null && hovertile != null && hovertile.building != null)
            hoverobject = hovertile.building;

        // The substitution above runs first, but without a tile no command is issued.
        if (hovertile == null) return false;

        if (selectionController.SelectedRobots.Any())
        {
            attackUtil.ProcessRobotMove(selectionController.SelectedRobots, hovertile);
            return true;
        }

        if (selectionController.SelectedObject == null) return false;

        if (selectionController.SelectedObject.HasComponent<CombatRobotCC>())
        {
            attackUtil.ProcessRobotMove(new List<CombatRobotCC> {selectionController.SelectedObject.GetComponent<CombatRobotCC>()}, hovertile);
            return true;
        }

        // Evaluation stops at the first handler that returns true. If none match, UnSelect clears
        // the selection and its false becomes the result.
        return ProcessOutput(selectionController.SelectedObject, hovertile) ||
               ProcessInput(selectionController.SelectedObject, hovertile, hoverobject) ||
               ProcessSchedule(selectionController.SelectedObject, hovertile, hoverobject) ||
               ProcessLogisticsClients(selectionController.SelectedObject, hoverobject, hovertile) ||
               ProcessOverheadConveyorStations(hoverobject, hovertile) ||
               ProcessAssignToStockpileOrDepot(hoverobject, hovertile) ||
               UnSelect();
    }


    private bool UnSelect()
    {
        selectionController.ClearSelection();
        inputManager.Cancel(false);
        return false;
    }

    /// <summary>
    /// Toggles the tile's container in the selected object's output stockpiles, then calls
    /// PropagateToOutputs with the same target.
    /// </summary>
    private bool ProcessOutput([NotNull] GameObject from, [CanBeNull] Tile to)
    {
        if (to != null)
        {
            var hasOutputStockpiles = from.GetComponent<IOutputStockpiles>();
            var target = to.GetComponentOnStuff<IGoodContainer>();
            if (hasOutputStockpiles.IsNotNull() && target.IsNotNull())
            {
                hasOutputStockpiles.OutputStockpiles.Toggle(target);
                hasOutputStockpiles.PropagateToOutputs(target);

                signalBus.Fire<Signal.ArrowUpdateRequest>();
                signalBus.Fire(new Signal.SoundEvent("Paper"));
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Both branches can apply on one click: the selected item type is added to the hover object's
    /// filter and to the stockpile zone's filter, and true is returned if either applied.
    /// </summary>
    private bool ProcessAssignToStockpileOrDepot([CanBeNull] GameObject hoverobject, [CanBeNull] Tile hovertile)
    {
        bool b = false;
        if (selectionController.SelectedObject != null && selectionController.SelectedObject.HasMeta())
        {
            var type = selectionController.SelectedObject.GetObjectType(); //do not cache, object type can change
            if (type.IsItem)
            {
                if (hoverobject != null)
                {
                    var h = hoverobject.GetComponent<ITypeFilterOwner>();
                    if (h != null)
                    {
                        h.GetTypeFilter().AddType(type);
                        b = true;
                    }
                }

                if (hovertile != null && hovertile.zone != null)
                {
                    if (hovertile.zone is StockpileZoneCC s)
                    {
                        s.typeFilter.AddType(type); //do not cache, object type can change
                        b = true;
                    }
                }
            }
        }

        return b;
    }


    /// <summary>
    /// A locomotive is linked to a train station and a carriage to a carriage station, both found
    /// on the tile. A hover object is still required before either check runs.
    /// </summary>
    private bool ProcessSchedule([NotNull] GameObject from, [NotNull] Tile hovertile, [CanBeNull] GameObject to)
    {
        if (to != null)
        {
            var locomotiveFrom = from.GetComponent<LocomotiveCC>();
            var locomotiveTarget = hovertile.GetComponentOnStuff<TrainStationCC>();
            if (locomotiveFrom != null && locomotiveTarget != null)
            {
                AddToScheduleIfPossible(locomotiveFrom, locomotiveTarget);
                signalBus.Fire(new Signal.SoundEvent("ClickConfirm"));
                signalBus.Fire(new Signal.TrainScheduleChanged(locomotiveFrom.train));
                return true;
            }
        }

        if (to != null)
        {
            var carriageFrom = from.GetComponent<CarriageCC>();
            var carriageTarget = hovertile.GetComponentOnStuff<CarriageStationCC>();
            if (carriageFrom != null && carriageTarget != null)
            {
                AddToScheduleIfPossible(carriageFrom, carriageTarget);
                signalBus.Fire(new Signal.SoundEvent("ClickConfirm"));
                signalBus.Fire(new Signal.TrainScheduleChanged(null));
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Caps the schedule at 5 entries and skips the target when it is already the last entry.
    /// Clicking B on [A, B] leaves it unchanged, while clicking A gives [A, B, A].
    /// </summary>
    private void AddToScheduleIfPossible<T, R>([CanBeNull] T                  carrything,
        [CanBeNull] R target) where T : IScheduleOwner<R> where R : MetaWorldObjectController
    {
        if (carrything == null || carrything.Equals(default(T))) return;
        if (target     == null || target.    Equals(default(T))) return;
        var schedule = carrything.GetSchedule();
        if (schedule != null && schedule.Count < 5)
        {
            if (schedule.Count == 0 || schedule.Last() != target)
            {
                schedule.Add(target);
                signalBus.Fire(new Signal.TrainScheduleChanged(null));
                signalBus.Fire<Signal.ArrowUpdateRequest>();
            }
        }
    }

    /// <summary>
    /// The selected object's container is toggled in the input stockpiles of whatever on the tile
    /// owns IInputStockpiles.
    /// </summary>
    private bool ProcessInput([NotNull] GameObject from, [NotNull] Tile tile, [CanBeNull] GameObject to)
    {
        if (to != null && from != null)
        {
            var target = from.GetComponent<IGoodContainer>();
            var hasInputStockpilesTile = tile.GetComponentOnStuff<IInputStockpiles>();
            if (target.IsNotNull() && hasInputStockpilesTile.IsNotNull())
            {
                hasInputStockpilesTile.InputStockpiles.Toggle(target);
                signalBus.Fire<Signal.ArrowUpdateRequest>();
                signalBus.Fire(new Signal.SoundEvent("ClickConfirm"));
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// With a hover object, only that object is considered; if it is not a station, the handler
    /// returns false without scanning the tile. Without one, only the first station found on the
    /// tile is toggled before returning.
    /// </summary>
    private bool ProcessOverheadConveyorStations([CanBeNull] GameObject hoverobject, [CanBeNull] Tile hovertile)
    {
        var from = selectionController.SelectedObject;
        if (from == null || hovertile == null) return false;
        var fromOverheadConveyorCC = from.GetComponent<OverheadConveyorCC>();
        if (fromOverheadConveyorCC != null)
        {
            if (hoverobject != null)
            {
                OverheadConveyorCC toOverheadConveyorCC = hoverobject.GetComponent<OverheadConveyorCC>();
                if (toOverheadConveyorCC != null && toOverheadConveyorCC.type.Station)
                {
                    fromOverheadConveyorCC.linkedStations.Toggle(toOverheadConveyorCC);
                    signalBus.Fire<Signal.ArrowUpdateRequest>();
                    return true;
                }
            }
            else
            {
                foreach (OverheadConveyorCC overheadConveyorCC in
                    from s in hovertile.stuffOnTile
                    select s.GetComponent<OverheadConveyorCC>()
                    into e
                    where e != null
                    where e.type.Station
                    select e)
                {
                    fromOverheadConveyorCC.linkedStations.Toggle(overheadConveyorCC);
                    signalBus.Fire<Signal.ArrowUpdateRequest>();
                    signalBus.Fire(new Signal.SoundEvent("ClickConfirm"));
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The target is any logistics client on the tile, with the tile's stockpile zone as a
    /// fallback, and a link to itself is refused. With a modifier key the link is set on both
    /// sides; without one, only the selected side is toggled. Carriage stations on either side
    /// refresh their schedules, and logistics paths are invalidated.
    /// </summary>
    private bool ProcessLogisticsClients([NotNull] GameObject from, [CanBeNull] GameObject to, [CanBeNull] Tile totile)
    {
        if (to.IsNotNull() && totile != null)
        {
            var fromLogistics = from.GetComponent<ILogisticsClient>();
            var toLogistics = totile.GetComponentOnStuff<ILogisticsClient>();
            if (toLogistics.IsNull() && totile != null) toLogistics = totile.zone as StockpileZoneCC;
            if (fromLogistics.IsNotNull() && toLogistics.IsNotNull() && toLogistics != fromLogistics)
            {
                if (inputUtil.anyModifier())
                {
                    // Membership on the selected side alone decides whether both directions are
                    // removed or both are added.
                    if (fromLogistics.GetLogisticsTargets().Contains(toLogistics))
                    {
                       
                        fromLogistics.GetLogisticsTargets().SafeRemove(toLogistics);
                        toLogistics.GetLogisticsTargets().SafeRemove(fromLogistics);
                    }
                    else
                    {
                        fromLogistics.GetLogisticsTargets().SafeAdd(toLogistics);
                        toLogistics.GetLogisticsTargets().SafeAdd(fromLogistics);
                    }
                }
                else fromLogistics.GetLogisticsTargets().Toggle(toLogistics);

                if (fromLogistics is CarriageStationCC fromCarriageStationCC)
                {
                    fromCarriageStationCC.UpdateCarriageSchedule();
                }

                if (toLogistics is CarriageStationCC toCarriageStationCC)
                {
                    toCarriageStationCC.UpdateCarriageSchedule();
                }

                signalBus.Fire<Signal.ArrowUpdateRequest>();
                signalBus.Fire(new Signal.SoundEvent("ClickConfirm"));
                signalBus.Fire<Signal.InvalidateLogisticsPaths>();
                return true;
            }
        }

        return false;
    }
}
