using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class NeedCollection : ISerializationCallbackReceiver {
  [Inject, NotNull]
  NeedRepo needRepo;

  [NotNull, SerializeField, ItemNotNull]
  public List<Need> needs = new List<Need>();

  [Inject, NotNull]
  DiContainer diContainer;

  [Inject, NotNull]
  MapInfo mapInfo;

  [NonSerialized, NotNull]
  public ActorCC actor;

  [NonSerialized, CanBeNull]
  public Need housingNeed;

  public float preventsleep;

  [NotNull]
  public NeedCollection Init([NotNull] ActorCC actorCC) {
    if (actorCC == null) throw new NullReferenceException(nameof(actorCC));
    actor = actorCC;
    CreateAllNeeds();
    try {
      // Get throws for an actor without a Housing need; swallowing it leaves housingNeed null.
      housingNeed = Get("Housing");
    } catch (Exception) {}
    return this;
  }

  public bool HasNeed([NotNull] string s) {
    return needs.Any(n => n != null && n.needtype.name == s);
  }

  [CanBeNull]
  public Need SafeGet([NotNull] string s) {
    if (needs == null) throw new NullReferenceException(nameof(needs));
    // SingleOrDefault throws if two needs share a name; Get behaves the same way.
    return needs.SingleOrDefault(n => n != null && n.needtype.name == s);
  }

  [NotNull]
  public Need Get([NotNull] string s) {
    var need = needs.SingleOrDefault(n => n != null && n.needtype.name == s);
    if (need == null) throw new ArgumentNullException("Null need for " + s);
    return need;
  }

  public void Update(float needFactor) {
    // Counts down by one per Update with no lower bound.
    preventsleep--;
    foreach (var need in needs.Where(n => n != null)) {
      need.Execute(needFactor);
    }
    if (actor == null) throw new NullReferenceException(nameof(actor));
    // Runs after the drain, so a housed actor ends every Update with housing at 100.
    if (housingNeed != null && actor.house != null) {
      housingNeed.Fulfill(100f, 100f);
    }
  }

  void CreateAllNeeds() {
    needs.Clear();
    // Only player and neutral actors get needs; every other faction is left with an empty list.
    if (actor.faction == Faction.Player || actor.faction == Faction.Neutral) {
      // Need names listed by the map's DisableNeedInfo entries are skipped, compared
      // case-insensitively.
      var disables = mapInfo.CIs<DisableNeedInfo>().SelectMany(e => e.Identifiers); 
      foreach (var needname in actor.type.Needs) {
        if (disables.Any(d => d != null && d.ToLower() == needname.ToLower())) {
          continue;
        }
        var type = needRepo.Needs.SingleOrDefault(n => n != null && n.name == needname);
        if (type == null) throw new NullReferenceException("needtype for " + needname);
        // Neutral actors keep only needs whose type sets AffectsNeutrals.
        if (actor.faction == Faction.Neutral && !type.AffectsNeutrals) {
          continue;
        }
        // Built through the container so each Need gets its NeedRepo injected.
        needs.Add(diContainer.InstantiateParams<Need>(type)); 
      }
    }
  }

  public void OnBeforeSerialize() {}

  public void OnAfterDeserialize() {
    // Need has null needtype because it couldn't find the needtype, this happens when removing a need from needs.json (needs modifying)
    var nullNeed = needs.Where(n => n.needtype == null).ToList();
    if (nullNeed.Any()) {
      // remove it
      Debug.Log("Removing deprecated needs");
      needs.RemoveAll(nullNeed);
    }
  }
}
