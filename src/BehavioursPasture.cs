using System.Collections.Generic;
using JetBrains.Annotations;
using KeyValue.Runtime;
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
}
