/*
 * Builds the farming and grove jobs that player-faction actors can take: clearing items out of
 * zones, watering, planting, harvesting and tilling. Each public method chooses the farm or grove
 * zone list and passes it to a shared private worker. The worker skips zones with negative
 * priority, finds the first suitable item or tile, and builds a Task from goto and action steps
 * through the injected TaskFactory. Every method returns null for non-player actors and when
 * nothing qualifies, so callers must handle null. The only state kept between calls is the lazily
 * filled list of water bucket types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9)]
public class BehavioursAgriculture
{
    [Inject][NotNull] [ItemNotNull] private List<FarmZoneCC> farmZones;
    /// <summary>
    /// Grove zones go to the same workers as farm zones, because a List&lt;GroveZoneCC&gt; converts
    /// to IEnumerable&lt;FarmZoneCC&gt; through covariance, which requires GroveZoneCC to derive
    /// from FarmZoneCC.
    /// </summary>
    [Inject][NotNull] [ItemNotNull] private List<GroveZoneCC> groveZones;
    [Inject][NotNull]               private TagRepo tagRepo;
    [Inject][NotNull]               private ObjectTypeRepo objectTypeRepo;
    [Inject][NotNull]               private TileEnumerator tileEnumerator;
    [Inject][NotNull]               private TaskFactory taskFactory;

    /// <summary>
    /// Filled from ObjectTypeRepo.WaterTypes on the first Water call and reused after that, so
    /// later changes to the repo's water types are not picked up.
    /// </summary>
    private List<ObjectType> waterBucketTypes;

    [CanBeNull]
    public Task GroveClear([NotNull] ActorCC actor)
    {
        return Clear(actor, groveZones);
    }

    [CanBeNull]
    public Task FarmClear([NotNull] ActorCC actor)
    {
        return Clear(actor, farmZones);
    }

    [CanBeNull]
    private Task Clear([NotNull] ActorCC actor, [NotNull] [ItemNotNull] IEnumerable<FarmZoneCC> zonelist)
    {
        if (actor.faction != Faction.Player) return null;
        // Pools the in-the-way items of all active zones, keeps only available and reachable ones,
        // and visits them nearest first.
        foreach (var item in zonelist
            .Where(e => e != null && e.GetPriority() >= 0)
            .SelectMany(z => z.ItemsInTheWay())
            .AvailableElements()
            .Where(actor.CanAccess)
            .OrderByDistanceTo(actor)
        )
        {
            // If the nearest item has nowhere free to be dropped, the loop moves on to the
            // next-nearest item rather than returning null.
            var farmland = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(item, actor);
            if (farmland != null)
                return taskFactory.Task().Init(
                    taskFactory.Goto().Init(item),
                    taskFactory.Pickup().Init(item),
                    taskFactory.Goto().Init(farmland, false, 300, 0.9f, true),
                    taskFactory.Drop().Init(farmland, item)
                ).SetTexts(item.GetObjectType().localizedName).GivesNoXP();
        }
        return null;
    }

    [CanBeNull]
    public Task FarmWater([NotNull] ActorCC actor)
    {
        return Water(actor, farmZones);
    }

    [CanBeNull]
    private Task Water([NotNull] ActorCC actor, [NotNull] IEnumerable<FarmZoneCC> zonelist)
    {
        if (actor.faction != Faction.Player) return null;
        if (waterBucketTypes == null) waterBucketTypes = objectTypeRepo.WaterTypes.ToList();

        var bucket = waterBucketTypes
            .SelectMany(tagRepo.AllByType)
            .Where(actor.CanAccess)
            .AvailableElements()
            .OrderByDistanceTo(actor)
            .FirstOrDefault();
        // With no reachable, available bucket no watering job is possible, so zones are not even
        // checked.
        if (bucket == null) return null;

        var waterTile = bucket.GetTile();
        // The bucket must lie on a tile, because that tile is the reference point for ranking
        // zones.
        if (waterTile == null) return null;

        // Zones are tried closest first, measured by Dist2 from the bucket's tile to each zone's
        // first tile; zones without tiles are dropped before ordering.
        foreach (var zone in zonelist
            .Where(e => e != null && e.GetPriority() >= 0 && e.tiles.Any())
            .OrderBy(z => waterTile.Dist2(z.tiles.First().NN("?")))
        )
        {
            if (zone == null) throw new NullReferenceException(nameof(zone));
            // A zone is chosen only if some reachable tilled tile reports NeedsWater, but the
            // tiles actually watered are those that CanBeWatered, so less thirsty tiles can be
            // topped up in the same trip.
            if (zone.tiles.Any(t => t.farmLand != null && t.IsTilled() && t.farmLand.Available() && t.farmLand.NeedsWater && actor.CanAccess(t)))
            {
                // Takes at most the 10 driest tiles, ordered by GetWater ascending; a zone with 14
                // waterable tiles yields 10 tiles and a task of 2 + 2×10 = 22 steps.
                var watertiles = zone.tiles
                    .Where(t => t.farmLand != null && t.IsTilled() && t.farmLand.Available() && t.farmLand.CanBeWatered && actor.CanAccess(t))
                    .OrderBy(t => t.farmLand.GetWater()).Take(10);
                if (watertiles.Count() != 0)
                {
                    var task = taskFactory.Task().Init();
                    task.Add(taskFactory.Goto().Init(bucket));
                    task.Add(taskFactory.Pickup().Init(bucket));
                    foreach (var e in watertiles)
                    {
                        task.Add(taskFactory.Goto().Init(e, false, 300, 0.9f, true));
                        // The last argument is true only for the final tile in the batch, which
                        // marks the end of the watering run.
                        task.Add(taskFactory.Water().Init(e.farmLand.NN("farmland"), bucket, e == watertiles.Last()));
                    }
                    task.GivesNoXP();
                    return task;
                }
            }
        }
        return null;
    }

    [CanBeNull]
    public Task HarvestCrop([NotNull] ActorCC actor)
    {
        return Harvest(actor, farmZones);
    }

    [CanBeNull]
    public Task HarvestTree([NotNull] ActorCC actor)
    {
        return Harvest(actor, groveZones);
    }



    [CanBeNull]
    public Task PlantCrop([NotNull] ActorCC actor)
    {
        return Plant(actor, farmZones);
    }

    [CanBeNull]
    public Task PlantTree([NotNull] ActorCC actor)
    {
        return Plant(actor, groveZones);
    }

    [CanBeNull]
    private Task Plant([NotNull] ActorCC actor, [NotNull] [ItemNotNull] in IEnumerable<FarmZoneCC> zonelist)
    {
        if (actor.faction != Faction.Player) return null;
        foreach (var zone in zonelist
            .Where(e => e != null && e.GetPriority() >= 0 && e.planttype != null)
        )
        {
            // A tile qualifies only if it has farmland when the zone needs tilling, and, when the
            // zone needs watering, its farmland must not currently need water; the first available
            // such tile is used.
            foreach (var tile in zone.ToPlant()
                .Where(t =>
                (!zone.NeedsTilling || t.farmLand != null)
                && (!zone.NeedsWatering || (t.farmLand != null && !t.farmLand.NeedsWater))
                && actor.CanAccess(t))
                .AvailableElements())
            {
                // Experience scales with the plant type's tier, falling back to tier 1 when no
                // plant type is set.
                return taskFactory.Task().Init(
                    taskFactory.Goto().Init(tile, false, 300, 0.9f, false),
                    taskFactory.Plant().Init(tile)
                ).SetTexts(zone.planttype?.localizedName).SetExperienceFactorTier(zone.planttype?.baseInfo.Tier ?? 1);
            }
        }
        return null;
    }

    [CanBeNull]
    private Task Harvest([NotNull] ActorCC actor, [NotNull] [ItemNotNull] IEnumerable<FarmZoneCC> zonelist)
    {
        if (actor.faction != Faction.Player) return null;
        // Tiles are scanned in zone order, not by distance, and a plant counts only if it is a
        // live PlantCC with meta on its GameObject and fully grown.
        foreach (var tile in zonelist
            .Where(e => e != null && e.GetPriority() >= 0)
            .SelectMany(z => z.tiles)
            .Where(t => t != null && t.plant is PlantCC e && e && e.gameObject.HasMeta()
                && e.IsGrown
                && actor.CanAccess(t)
                )
            .AvailableElements()
        )
        {
            return taskFactory.Task().Init(
                taskFactory.Goto().Init(tile, true),
                taskFactory.Harvest().Init(tile.plant.NN("?"))
            ).SetTexts(tile.plant?.GetObjectType().localizedName);
        }
        return null;
    }

    [CanBeNull]
    public Task Till([NotNull] ActorCC actor)
    {
        if (actor.faction != Faction.Player) return null;
        foreach (var zone in farmZones
            .Where(e => e != null && e.GetPriority() >= 0)
        )
        {
            // Returns the job for the first zone in list order that has a reachable, available
            // tile to till; unlike the other jobs, it sets no texts and no XP override.
            var tile = zone
                .ToTill()
                .Where(actor.CanAccess)
                .FirstOrDefault(ExtGameObjectReservation.Available);
            if (tile != null)
                return taskFactory.Task().Init(
                    taskFactory.Goto().Init(tile, false, 300, 0.9f, false),
                    taskFactory.Till().Init(tile)
                );
        }
        return null;
    }

}
