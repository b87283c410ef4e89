/*
 * Removes objects from the world and from every registry that tracks them. Destroy gathers the
 * object, its recorded additional spawns and its transform children depth-first. It then reverses
 * that list so descendants go before their parents. Each teardown unregisters from tags, tiles,
 * tick managers, dynamic and system repos, frees reservations and destroys components.
 * Deconstruction either adds a job component or destroys at once, refunding insta-build
 * ingredients. DestroyAll is hooked to ClearWorldRequest between Initialize and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 63, false)]
public class ObjectDestroyer : IInitializable, IDisposable {
    [Inject, NotNull] TileEnumerator                  tileEnumerator                  = default;
    [Inject, NotNull] TagRepo                         tagRepo                         = default;
    [Inject, NotNull] EverySecondManager              everySecondManager              = default;
    [Inject, NotNull] EverySecondSecondManager        everySecondSecondManager        = default;
    [Inject, NotNull] EveryFifthSecondManager         everyFifthSecondManager         = default;
    [Inject, NotNull] ObjectFactory                   objectFactory                   = default;
    [Inject, NotNull] ObjectTypeRepo                  objectTypeRepo                  = default;
    [Inject, NotNull] DynamicObjectRepo               dynamicObjectRepo               = default;
    [Inject, NotNull] MetaRepositoryRegistrationService metaRepository                = default;
    [Inject, NotNull] SignalBus                       signalBus                       = default;
    [Inject, NotNull] DiContainer                     diContainer                     = default;
    [Inject, NotNull] SystemRepo                      systemRepo                      = default;
    
    [Inject, NotNull, ItemNotNull] List<StockpileZoneCC> stockpiles = default;

    public void Destroy([NotNull] IEnumerable<MonoBehaviour> list) {
      if(list == null) throw new ArgumentNullException(nameof(list));
      // The list is copied first so destruction cannot change what is being iterated.
      foreach(var e in list.NotNull().ToList()) {
        if(e == null) throw new NullReferenceException("e");
        Destroy(e.gameObject);
      }
    }

    public void Destroy([CanBeNull] GameObject a, bool checkSpawns = true) {
      var allIncludingChildren = new List<GameObject>();
      AddChildren(allIncludingChildren, a, checkSpawns);
      // The gathered list starts with the parent, so reversing it destroys children and spawns
      // before the objects that own them.
      allIncludingChildren.Reverse();
      foreach(var child in allIncludingChildren) _Destroy(child);
    }

    private void AddChildren(
      [NotNull] List<GameObject> allIncludingChildren, [CanBeNull] GameObject a,
      bool checkSpawns = true
    ) {
      if(a == null) return;
      allIncludingChildren.Add(a);
      if(checkSpawns) {
        // Objects whose meta cannot be read are still destroyed; only their spawn lookup is
        // skipped.
        try {
          var meta = a.Meta();
          if(meta.additionalSpawns != null) {
            foreach(var spawn in meta.additionalSpawns) {
              if(spawn != null) AddChildren(allIncludingChildren, spawn, checkSpawns);
            }
          }
        } catch (Exception) { }
      }
      if(a.transform != null) {
        foreach(Transform child in a.transform) {
          if(child == null) throw new NullReferenceException("child");
          AddChildren(allIncludingChildren, child.gameObject, checkSpawns);
        }
      }
    }

    private void _Destroy([NotNull] GameObject a) {
      // Read before components are destroyed, since the ActorDied signal depends on it.
      bool hadActor = a.HasComponent<ActorCC>();
      tagRepo.RemoveFromTagLists(a);
      // Only objects registered in the meta repository release their covered tiles.
      if(MetaRepository.Dict.ContainsKey(a))
        foreach(var t in tileEnumerator.GetCoveredTiles(a)) t?.ProcessPickup(a, null, true);
      everySecondManager.Unregister(a);
      everySecondSecondManager.Unregister(a);
      everyFifthSecondManager.Unregister(a);
      foreach(var idr in a.GetComponents<IDynamicRepo>().NN()) if(idr != null) dynamicObjectRepo.Remove(idr);
      systemRepo.UnRegister(a);

      if(a.HasComponent<AILerp>())              UnityEngine.Object.Destroy(a.GetComponent<AILerp>());
      if(a.HasComponent<AIPath>())              UnityEngine.Object.Destroy(a.GetComponent<AIPath>());
      if(a.HasComponent<SimpleSmoothModifier>())UnityEngine.Object.Destroy(a.GetComponent<SimpleSmoothModifier>());

      foreach(var e in a.GetComponents<MonoBehaviour>().NN()) UnityEngine.Object.Destroy(e);
      metaRepository.UnRegister(a);
      UnityEngine.Object.Destroy(a);

      ReservedResources.FreeReservationsBy(a);
      
      if(hadActor) signalBus.Fire<Signal.ActorDied>();
    }

    public void DestroyAll() {
      // Keys are copied because Destroy unregisters entries. A failure on one object is logged and
      // the loop continues.
      foreach(var a in MetaRepository.Dict.Keys.ToList()) {
        try {
          Destroy(a);
        } catch (Exception e) {
          Debug.LogException(new Exception($"Error destroying {a}", e));
        }
      }
    }

    public void CreateDeconstructionJobOrDelete([CanBeNull] GameObject go) {
      if(go != null && go.HasMeta()) {
        var r = go.GetObjectType().recipeInfo;
        // Objects without a recipe, or built instantly, vanish at once; others get a single
        // DeconstructCC job, added only if none exists.
        if(r == null || r.InstaBuild) {
          Deconstruct(go);
        } else {
          if(!go.HasComponent<DeconstructCC>())
            diContainer.InstantiateComponent<DeconstructCC>(go);
        }
      }
    }

    public void Deconstruct([CanBeNull] GameObject go) {
      if(go == null) return;
      var type = go.GetObjectType();
      var rinfo = type.recipeInfo;
      var wasJob = go.HasComponent<ConstructionJobCC>();
      // Ingredients are refunded only for insta-build objects that are not still construction
      // jobs. Each parsed ingredient entry creates one object.
      if(rinfo != null && rinfo.InstaBuild && rinfo.Ingredients != null && !wasJob) {
        foreach(var ina in Util.ParseRecipeString(rinfo.Ingredients)) {
          var ingredientType = objectTypeRepo.Get(ina);
          var sp = stockpiles.FirstOrDefault(stockpile =>
            stockpile.CanTakeMoreOf(ingredientType)
          );
          // A refund goes to the first stockpile that takes more of that type. Otherwise it goes
          // to the nearest accessible free tile found with a search value of 30. With no tile, the
          // ingredient is not created.
          var tile = sp != null
            ? sp.GetFreeTiles(ingredientType).First()
            : tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(go, 30);
          if(tile != null) objectFactory.Create(ingredientType, tile);
        }
      }
      Destroy(go);
    }

    public void Initialize() =>
      signalBus.Subscribe<Signal.ClearWorldRequest>(DestroyAll);

    public void Dispose() =>
      signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(DestroyAll);
}
