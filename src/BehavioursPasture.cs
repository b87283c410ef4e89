using System.Collections.Generic;
using System.Linq;
using Actions;
using JetBrains.Annotations;
using Zenject;

/// <summary>
/// Holds the pasture zones, the pasture animals, the object type repository and the task factory,
/// all injected as a single instance.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, true, null, null, 9, false)]
[UsedImplicitly]
// ReSharper disable twice ClassNeverInstantiated.Global
public class BehavioursPasture {
  [Inject] [NotNull] [ItemNotNull] private List<PastureZoneCC> pastureZones;
  [Inject] [NotNull] private List<PastureAnimalCC> pastureAnimals;
  [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
  [Inject] [NotNull] private TaskFactory taskFactory;

  /// <summary>
  /// Leads the nearest untamed animal of a pasture's chosen kind into that pasture while it has
  /// room; the animal must stand where the colonist may go.
  /// </summary>
  [CanBeNull]
  public Task Tame([NotNull] ActorCC actor) {
    if (actor.faction != Faction.Player) return null;
    // A pasture being tamed into is held by that Tame action, so it takes one animal at a time.
    foreach (var pasture in pastureZones.Where(z => z != null && z.animalType != null && z.CanAcceptMoreAnimals)
                                        .AvailableElements()) {
      var animal = pastureAnimals
                   .Where(a => a != null && a.pasture == null && a.GetObjectType() == pasture.animalType)
                   .AvailableElements()
                   .Where(actor.CanAccess)
                   .OrderByDistanceTo(actor)
                   .FirstOrDefault();
      if (animal == null) continue;

      return taskFactory.Task().Init(
                            taskFactory.Goto().Init(animal.gameObject),
                            taskFactory.Tame().Init(animal, pasture))
                        .SetTexts(animal.GetObjectType().localizedName, null);
    }

    return null;
  }

  /// <summary>
  /// Collects from the nearest animal whose yield is due, when an output stockpile of its pasture
  /// has a free tile for the yield.
  /// </summary>
  [CanBeNull]
  public Task YieldAnimal([NotNull] ActorCC actor) {
    if (actor.faction != Faction.Player) return null;
    foreach (var animal in pastureAnimals
                           .Where(a => a != null && a.CanBeYielded && !string.IsNullOrEmpty(a.type.Yield))
                           .AvailableElements()
                           .Where(actor.CanAccess)
                           .OrderByDistanceTo(actor)) {
      var yieldType = objectTypeRepo.Get(animal.type.Yield);
      var outputPlace = animal.pasture.NN("pasture").outputStockpiles.FreeTile(yieldType, actor);
      if (!outputPlace.Available()) continue;

      return taskFactory.Task().Init(
                            taskFactory.Goto().Init(animal.gameObject),
                            taskFactory.YieldAnimal().Init(animal, outputPlace))
                        .SetTexts(yieldType.localizedName, animal.GetObjectType().localizedName);
    }

    return null;
  }
}
