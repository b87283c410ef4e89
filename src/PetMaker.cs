using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class PetMaker {
  [Inject, NotNull, ItemNotNull]
  List<ActorCC> actors;

  [Inject, NotNull]
  DiContainer diContainer;

  /// <summary>
  /// Turns an actor into a pet: its ActorCC is destroyed and removed from the shared actor list,
  /// then a PetCC is added.
  /// </summary>
  public void Apply([NotNull] GameObject go) {
    if (go == null) throw new System.ArgumentNullException(nameof(go));
    var actor = go.GetComponentNotNull<ActorCC>();
    Object.Destroy(actor);
    actors.Remove(actor);
    diContainer.InstantiateComponent<PetCC>(go);
  }
}
