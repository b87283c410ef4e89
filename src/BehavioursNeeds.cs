/*
 * Builds tasks that meet an actor's needs: drinking, eating, taking up and dropping tools, finding
 * a house, sleeping and socializing. Each public method narrows an injected list or tag set to
 * candidates the actor may use and orders them. It returns the first one that passes as a Task
 * from the task factory, usually a Goto followed by the action, or null when nothing fits. The
 * methods keep no state of their own beyond the injected collections. Equip points the actor's
 * work system and preference at the actor before querying them.
 */
using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
[UsedImplicitly]
// ReSharper disable twice ClassNeverInstantiated.Global
public class BehavioursNeeds {
  [Inject] [NotNull] private TagRepo tagRepo;
  [Inject] [NotNull] [ItemNotNull] private List<SocialBuildingCC> socialBuildings;
  [Inject] [NotNull] [ItemNotNull] private List<ToolCC> tools;
  [Inject] [NotNull] [ItemNotNull] private List<HouseCC> houseCollection;
  [Inject] [NotNull] private TileEnumerator tileEnumerator;
  [Inject] [NotNull] private TaskFactory taskFactory;

  [CanBeNull]
  public Task Drink([NotNull] ActorCC actor) {
    // Actor types that declare Drinks search every tagged item, others only items tagged Drink.
    // Candidates must pass CanDrink, be available, not sit on a belt and be reachable. They are
    // ordered by drink preference, then by squared distance to their tile, with a missing tile
    // counting as 0.
    foreach (var f in (actor.type.Drinks != null ? tagRepo.Items : tagRepo.Drink)
                                              .Where(i => i != null && actor.type.CanDrink(i))
                                              .AvailableElements()
                                              .Where(f => f.GetTile()?.belt == null)
                                              .Where(actor.CanAccess)
                                              .OrderBy(actor.GetDrinkPreferenceValue)
                                              .ThenBy(f => f == null
                                                               ? (float)0
                                                               : (float)(f.GetTile() == null
                                                                             ? (float)0
                                                                             : actor.Dist2(
                                                                                 f.GetTile())))) {
      // Forbidden stockpile zones and depot storages are checked inside the loop, so a forbidden
      // best candidate just gives way to the next one in order.
      var stockpileZoneCC = f.GetTile()?.zone as StockpileZoneCC;
      if (stockpileZoneCC != null && stockpileZoneCC.ForbidUsage) continue;

      var depotStorageCC = f.GetTile()?.depotStorage;
      if (depotStorageCC != null && depotStorageCC.ForbidUsage) continue;

      // The task walks to the item and runs the action on it; its text is the item type's
      // localized name.
      return taskFactory.Task().Init(
                            taskFactory.Goto().Init(f),
                            taskFactory.Eat().Init(f))
                        .SetTexts(f.GetObjectType().localizedName, null);
    }

    return null;
  }


  [CanBeNull]
  public Task Eat([NotNull] ActorCC actor) {
    // Same search as Drink, but it uses Eats, the Food tag, CanEat and food preference.
    foreach (var f in (actor.type.Eats != null ? tagRepo.Items : tagRepo.Food)
                                              .Where(i => i != null && actor.type.CanEat(i))
                                              .AvailableElements()
                                              .Where(f => f.GetTile()?.belt == null)
                                              .Where(actor.CanAccess)
                                              .OrderBy(actor.GetFoodPreferenceValue)
                                              .ThenBy(f => f == null
                                                               ? (float)0
                                                               : (float)(f.GetTile() == null
                                                                             ? (float)0
                                                                             : actor.Dist2(
                                                                                 f.GetTile()))))
    {
      // As in Drink, forbidden storage is skipped per candidate rather than filtered out of the
      // query.
      var stockpileZoneCC = f.GetTile()?.zone as StockpileZoneCC;
      if (stockpileZoneCC != null && stockpileZoneCC.ForbidUsage) continue;

      var depotStorageCC = f.GetTile()?.depotStorage;
      if (depotStorageCC != null && depotStorageCC.ForbidUsage) continue;

      return taskFactory.Task().Init(
                            taskFactory.Goto().Init(f),
                            taskFactory.Eat().Init(f))
                        .SetTexts(f.GetObjectType().localizedName, null);
    }

    return null;
  }


  [CanBeNull]
  public Task Equip([NotNull] ActorCC actor) {
    // Only player-faction actors take up tools.
    if (actor.faction != Faction.Player) return null;

    // Sets the work system and its preference to this actor before WantsToEquip is used as the
    // filter below.
    actor.workSystem.actor = actor;
    actor.workSystem.preference.actor = actor;
    // Candidates are available tools with no owner that the preference wants. They are taken in
    // list order, not by distance.
    foreach (var toolCC in tools.AvailableElements()
                                .Where(e => e.owner == null)
                                .Where(actor.workSystem.preference.WantsToEquip)) {
      if (toolCC == null) continue;

      // The Goto step targets the tool's gameObject, so a tool without one is passed over.
      if (toolCC.gameObject == null) continue;

      return taskFactory.Task().Init(
                            taskFactory.Goto().Init(toolCC.gameObject),
                            taskFactory.Equip().Init(toolCC))
                        .SetTexts(toolCC.GetObjectType().localizedName, null);
    }

    return null;
  }


  [CanBeNull]
  public Task Unequip([NotNull] ActorCC actor) {
    if (actor.faction != Faction.Player) return null;

    // Returns a task for the first equipped tool whose task type the preference no longer wants.
    // The task has only the Unequip action and no Goto.
    foreach (var toolCC in actor.workSystem.skillEvaluator.equippedTools)
      if (toolCC != null && !actor.workSystem.preference.WantsToHaveTool(toolCC.type.TaskType))
        return taskFactory.Task().Init(
                              taskFactory.Unequip().Init(toolCC))
                          .SetTexts(toolCC.GetObjectType().localizedName, null);

    return null;
  }


  /// <summary>
  /// Either pair of flags is enough, so a type that is both Animal and Colonist fits a house
  /// allowing either.
  /// </summary>
  private bool CanLiveIn([NotNull] ActorCC actor, [NotNull] HouseCC h)
    => (actor.type.Animal   && h.type.AllowAnimals) ||
       (actor.type.Colonist && h.type.AllowColonists);


  /// <summary>
  /// Used as a method group to drop disabled houses and social buildings.
  /// </summary>
  [Pure]
  private bool BehaviourEnabled([NotNull] Behaviour c)
    => c.enabled;


  [CanBeNull]
  public Task MoveIntoHouse([NotNull] ActorCC actor) {
    // Only player actors without a house look. Houses must be enabled, reachable, suitable and
    // free, and the highest HousingQuality comes first. Only that first house is used.
    if (actor.house == null && actor.faction == Faction.Player)
      foreach (var h in houseCollection.Where(h => h != null)
                                       .AvailableElements()
                                       .Where(BehaviourEnabled)
                                       .Where(actor.CanAccess)
                                       .Where(h => h != null)
                                       .Where(h => CanLiveIn(actor, h))
                                       .Where(HouseCC.Free)
                                       .OrderByDescending(h => h.type.HousingQuality)) {
        // An entrance of Vector3.zero is treated as none, and the walk then targets the house's
        // tile instead.
        var e = h.Entrance();
        if (e != Vector3.zero)
          return taskFactory.Task().Init(
                                taskFactory.Goto().Init(e),
                                taskFactory.MoveIntoHouse().Init(h))
                            .SetTexts(h.GetObjectType().localizedName, null);

        return taskFactory.Task().Init(
                              taskFactory.Goto().Init(h.GetTileNotNull()),
                              taskFactory.MoveIntoHouse().Init(h))
                          .SetTexts(h.GetObjectType().localizedName, null);
      }

    return null;
  }

  [CanBeNull]
  public Task Sleep([NotNull] ActorCC actor) {
    // Any positive preventsleep value blocks sleep entirely.
    if (actor.needCollection.preventsleep > 0f) return null;

    var h = actor.house;
    // A housed actor walks to the entrance and sleeps on the house's tile.
    if (h != null) {
      var e = h.Entrance();
      return taskFactory.Task().Init(
                            taskFactory.Goto().Init(e),
                            taskFactory.Sleep().Init(h.GetTileNotNull(), h))
                        .SetTexts(h.GetObjectType().localizedName, null);
    }

    // Without a house, a pasture animal whose pasture has tiles sleeps on a random pasture tile,
    // and any other actor sleeps where it stands. No texts are set on this task.
    var pasture = actor.GetComponent<PastureAnimalCC>();
    var tile = pasture != null && pasture.pasture != null && pasture.pasture.tiles.Any()
                   ? pasture.pasture.tiles.Random()
                   : actor.GetTile();
    // An actor with no tile gets no sleep task.
    return tile != null
               ? taskFactory.Task().Init(
                   taskFactory.Goto().Init(tile), taskFactory.Sleep().Init(tile, actor.house))
               : null;
  }

  /// <summary>
  /// Takes a free seat in the nearest enabled social building the actor may enter; only actors
  /// that have a Social need go.
  /// </summary>
  [CanBeNull]
  public Task Socialize([NotNull] ActorCC actor) {
    // Matches the need type by the name string; null needs or need types count as no match.
    if (!actor.needCollection.needs.Any(n => n?.needtype?.name == "Social")) return null;

    foreach (var building in socialBuildings.Where(s => s != null)
                                            .Where(BehaviourEnabled)
                                            .Where(actor.CanAccess)
                                            .OrderByDistanceTo(actor)) {
      // Takes the first available seat; a building with none free is skipped in favour of the next
      // nearest.
      var seat = building.Seats.AvailableElements().FirstOrDefault();
      if (seat == null) continue;

      // The walk goes to the seat's interaction spot and rotation in world space, not to the
      // building itself.
      return taskFactory.Task().Init(
                            taskFactory.Goto().Init(building.GetInteractionSpotGlobal(seat),
                                                    building.GetInteractionRotationGlobal(seat), true),
                            taskFactory.Socialize().Init(building, seat))
                        .SetTexts(building.GetObjectType().localizedName, null);
    }

    return null;
  }
}
