/*
 * Decides whether a building, track, conveyor, road or stockpile may go on given tiles. Valid
 * expands an object type and rotation into its covered tiles with TilesCoveredByBuilding and
 * requires CanBuild on every one. The path finders use CanBuildTrack and CanBuildRoad to filter
 * tiles. The track, conveyor and road checks share BuildableBase, which requires walkable,
 * buildable, zone-free ground owned by the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

#nullable enable
namespace UI.BuildingEvaluators
{
    [Bind(Bind.From.New, Bind.As.Single, true)]
    public class BuildabilityChecker
    {
        [Inject] [NotNull] private HarbourPlacementEvaluator harbourPlacementEvaluator;
        [Inject] [NotNull] private SemaphorePlacementEvaluator semaphorePlacementEvaluator;
        [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
        [Inject] [NotNull] private TileEnumerator tileEnumerator;
        [Inject] [NotNull] private List<HarbourCC> harbours;

        public bool Valid([NotNull] ObjectType type, [NotNull] Tile tile, int rotation)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (tile == null) throw new ArgumentNullException(nameof(tile));
            return TilesCoveredByBuilding(type, tile, rotation).All(t => CanBuild(type, t, rotation));
        }

        [NotNull]
        [ItemNotNull]
        public IEnumerable<Tile> TilesCoveredByBuilding(
            [NotNull] ObjectType type, [NotNull] Tile tile, int rotation, int padding = 0)
        {
            // A SizeWidth of 0 means a square footprint built from Size alone. Otherwise rotations
            // 0 and 180 pass (Size, SizeWidth), and any other rotation swaps them. For example,
            // Size 3 and SizeWidth 2 give (3, 2) at 0 and (2, 3) at 90. Padding is added to both
            // sides.
            if (type.baseInfo!.SizeWidth == 0)
                return tileEnumerator.TilesAroundSquare(tile.x, tile.y, type.baseInfo.Size + padding);
            switch (rotation)
            {
                case 0:
                case 180:
                    return tileEnumerator.TilesAroundRect(
                        tile.x, tile.y, type.baseInfo.Size + padding,
                        type.baseInfo.SizeWidth + padding);
                default:
                    return tileEnumerator.TilesAroundRect(
                        tile.x, tile.y, type.baseInfo.SizeWidth + padding,
                        type.baseInfo.Size + padding);
            }
        }

        public bool CanBuild([CanBeNull] ObjectType type, [CanBeNull] Tile t, int rotation = 0,
            bool checkGround = true,
            bool checkFaction = true)
        {
            if (type == null || t == null) return false;
            // Harbour-placement types take their own branch and skip the ground, road, BuildAbove
            // and faction-option checks. The tile must connect for this rotation, have no harbour
            // within 2 tiles on the checked axis, be neutral, and hold only available items.
            if (type.recipeInfo?.HarborPlacement ?? false)
            {
                if (!harbourPlacementEvaluator.EvaluateConnected(t, rotation)) return false;
                if (harbours.Any(h => h != null && HarbourInWay(h, t, rotation)))
                    return false;
                if (t.faction != Faction.Neutral) return false;
                if (t.stuffOnTile.Count() > t.itemsOnTile.Count()) return false;
                if (t.itemsOnTile.Any(i => !i.Available())) return false;
                return true;
            }

            if (checkGround && !t.type.Walkable) return false;

            // When BuildAbove is set, requiredground replaces the generic IsBuildable check below,
            // and the branch at 478 decides the result.
            IEnumerable<ObjectType>? requiredground = null;
            if (!string.IsNullOrEmpty(type.recipeInfo?.BuildAbove))
                requiredground = Util.ParseRecipeString(type.recipeInfo!.BuildAbove)
                    .Select(objectTypeRepo.Get);
            var depotInfo = type.depotInfo;
            // Only the Entry and Exit depot types take the depot branch. Other depot types fall
            // through to the generic checks.
            var isDepot = depotInfo != null && (depotInfo.Type == "Entry" || depotInfo.Type == "Exit");
            if (t.road != null) return false;
            // Semaphores are decided entirely by the semaphore evaluator once the road check has
            // passed.
            if (type.semaphoreInfo != null) return semaphorePlacementEvaluator.Evaluate(t, rotation);
            var buildOnAnyFlatLand = t.type.SolidGround &&
                                     (type.recipeInfo?.CanBuildOnAllSolidGround ?? false);
            if ((type.recipeInfo?.RequireFertileGround ?? false) && !t.IsFertile) return false;
            if (checkGround && requiredground == null && !t.IsBuildable &&
                !buildOnAnyFlatLand)
                return false;
            // Entry and exit depots must sit inside a depot, harbour or garbage dump storage area, with
            // at most one depot object already there.
            if (isDepot)
                return
                    (t.depotStorage != null && t.depotStorage.storage.allTiles.Contains(t)
                     || t.harbour != null && t.harbour.storage.allTiles.Contains(t)
                     || t.garbageDump != null && t.garbageDump.storage.allTiles.Contains(t))
                    && t.stuffOnTile.Count(s => s != null
                                                && s.HasMeta()
                                                && s.GetObjectType().depotInfo != null)
                    <= 1;
            // The tile must be player-owned or the recipe must allow building outside the
            // territory. With checkFaction false this is ignored.
            var canPlaceOutsideTerritory = t.faction == Faction.Player || (type.recipeInfo?.CanBuildOutsideTerritory ?? false);
            if (requiredground != null && requiredground.Any())
            {
                // groundBellow means the tile holds exactly one object and that object is of a
                // required type. groundItself means the tile's own ground type name matches a
                // required type, the tile is empty and it has no foundation.
                var groundBellow = t.stuffOnTile.Any(s => requiredground.Contains(s.GetObjectType()))
                                   && t.stuffOnTile.Count() == 1;
                var groundItself = requiredground.Any(g => g != null && g.name == t.type.name) && !t.stuffOnTile.Any();
                return (!checkFaction || canPlaceOutsideTerritory) && (groundBellow ||
                                                                       groundItself && t.foundation == null &&
                                                                       t.stuffOnTile.Count() ==
                                                                       t.itemsOnTile.Count());
            }

            // In the generic case the stuff and item counts must match, so the tile holds only
            // items, and each item must be available.
            return t.stuffOnTile.Count() == t.itemsOnTile.Count()
                && !t.itemsOnTile.Any(i => !i.Available())
                && (!checkFaction || canPlaceOutsideTerritory);
        }

        [Pure]
        private bool HarbourInWay([NotNull] HarbourCC harbourCc, [NotNull] Tile tile, int rotation)
        {
            switch (rotation % 360)
            {
                case 90:
                case 270:
                    if (Mathf.Abs(harbourCc.GetTile().x - tile.x) <= 2) return true;
                    break;
                case 0:
                case 180:
                    if (Mathf.Abs(harbourCc.GetTile().y - tile.y) <= 2) return true;
                    break;
                default:
                    Debug.LogException(new Exception($"Invalid angle: {rotation} {tile}"));
                    return false;
            }

            return false;
        }

        [Pure]
        public bool CanBuildTrack([CanBeNull] Tile t)
        {
            if (t == null) return false;
            if (!BuildableBase(t)) return false;
            var firstContent = t.stuffOnTile.FirstOrDefault();
            // A tile whose first object is a level conveyor, with in and out heights within 0.1,
            // accepts track at once, before the road check.
            if (firstContent != null && firstContent.GetObjectType().HasCI<ConveyorBeltInfo>(out var info) &&
                info != null && Math.Abs(info.HeightIn - info.HeightOut) < 0.1f)
                return true;
            // Road tiles accept track only when the road's look.var is 2.
            if (t.road != null && t.road!.look.var != 2)
                return false;
            // Otherwise every object must be an item, a track or a conveyor belt. An empty tile
            // passes.
            return t.stuffOnTile.All(s => s.GetObjectType().IsItem
                                          || s.HasComponent<TrackCC>()
                                          || s.HasComponent<ConveyorBeltCC>());
        }

        [Pure]
        public bool CanBuildConv([CanBeNull] Tile t)
        {
            if (t == null) return false;
            if (!BuildableBase(t)) return false;
            var firstContent = t.stuffOnTile.FirstOrDefault();
            // Same level-conveyor shortcut as for track. There is no road check, and other
            // contents may only be items or track, so non-level conveyors block.
            if (firstContent != null && firstContent.GetObjectType().HasCI<ConveyorBeltInfo>(out var info) &&
                info != null && Math.Abs(info.HeightIn - info.HeightOut) < 0.1f)
                return true;
            return t.stuffOnTile.All(s => s.GetObjectType().IsItem
                                          || s.HasComponent<TrackCC>());
        }

        [Pure]
        public bool CanBuildRoad([CanBeNull] Tile t)
        {
            if (t == null) return false;
            if (!BuildableBase(t)) return false;
            // Curved track blocks a road. After that, every object must have meta and be an item,
            // road or track type. A null object fails this second test.
            if (t.stuffOnTile.Any(s =>
            {
                if (s == null) return false;
                var tr = s.GetComponent<TrackCC>();
                if (tr == null) return false;
                return tr.type.Curve;
            })) return false;
            return t.stuffOnTile.All(s => s != null && s.HasMeta() && (s.GetObjectType().IsItem
                                                                       || s.GetObjectType().roadInfo != null ||
                                                                       s.GetObjectType().trackInfo != null));
        }

        [Pure]
        private static bool BuildableBase([CanBeNull] Tile t)
        {
            if (t == null) return false;
            if (!t.type.Walkable) return false;
            if (!t.IsBuildable) return false;
            if (t.zone != null) return false;
            if (t.faction != Faction.Player) return false;
            return true;
        }

        [Pure]
        public bool CanBuildStockpile([NotNull] Tile t) =>
            t.type.Walkable && t.IsBuildable && t.faction == Faction.Player && t.CanPlaceZone;
    }
}
