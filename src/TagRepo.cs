/*
 * Keeps registries of live game objects: one list per ObjectType plus category lists for items,
 * tools, drink, food and buildings. Count and existence queries are answered from these lists.
 * They stay consistent only if AddToTagLists and RemoveFromTagLists are called as objects appear
 * and disappear. Adding a logistics client fires a path invalidation signal, and removing a type
 * that needs it invalidates the conveyor buffer. Building ingredient lists are derived through a
 * lookup created in the injected Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class TagRepo {
    [NotNull, ItemNotNull] public readonly List<GameObject> Items = new List<GameObject>();
    [NotNull, ItemNotNull] public readonly List<GameObject> Tools = new List<GameObject>();
    [NotNull, ItemNotNull] public readonly List<GameObject> Drink = new List<GameObject>();
    [NotNull, ItemNotNull] public readonly List<GameObject> Food  = new List<GameObject>();

    [NotNull, ItemNotNull]
    private readonly List<GameObject> Buildings = new List<GameObject>();

    [NotNull]
    private readonly Dictionary<ObjectType, List<GameObject>>
        ByType = new Dictionary<ObjectType, List<GameObject>>();

    [NotNull] private LookupGenerator<GameObject, List<ObjectType>> BuildingIngredients;

    [Inject] [NotNull] private SignalBus   signalBus;
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;

    /// <summary>
    /// Flattens every per-type list, so it covers all registered objects.
    /// </summary>
    [NotNull, ItemNotNull]
    public IEnumerable<GameObject> ALLTHEOBJECTS => ByType.SelectMany(e => e.Value);

    /// <summary>
    /// An unknown type gets an empty list added on first request. The stored list itself is
    /// returned, and AddToTagLists adds to it directly.
    /// </summary>
    [NotNull, ItemNotNull]
    public List<GameObject>
        AllByType([NotNull] ObjectType type) {
        if (!ByType.ContainsKey(type)) ByType.Add(type, new List<GameObject>());
        var allByType = ByType[type];
        if (allByType == null) throw new NullReferenceException(nameof(allByType));
        return allByType;
    }

    public int CountObjects([NotNull] ObjectType type, Faction faction) =>
        AllByType(type).Count(o => o.Meta().faction == faction);

    /// <summary>
    /// Scans the whole Items list with IsOfType, rather than using the per-type list as ThingExists
    /// does.
    /// </summary>
    public bool ItemExists([CanBeNull] ObjectType type) => type != null && Items.Any(type.IsOfType);

    public int CountItems([CanBeNull] ObjectType type) => type != null ? AllByType(type).Count : 0;

    /// <summary>
    /// Substitutes is a comma-separated list of type names. For example, "a,b" adds the counts of a
    /// and b to the type's own count.
    /// </summary>
    public int CountBuildings([NotNull] ObjectType type, bool includeSubstitutes) {
        var       count = AllByType(type).Count;
        if (includeSubstitutes && type.baseInfo.Substitutes != null) {
            foreach (var good in type.baseInfo.Substitutes.CommaSplit()) {
                count += AllByType(objectTypeRepo.Get(good)).Count;
            }
        }
        return count;
    }

    public bool ThingExists([CanBeNull] ObjectType objectType) => objectType != null && AllByType(objectType).Any();

    public bool ThingExistsAndIsBuilt([CanBeNull] ObjectType objectType) =>
        objectType != null && AllByType(objectType).Any(e => e != null && !e.HasComponent<ConstructionJobCC>());

    public void AddToTagLists([NotNull] GameObject go) {
        // Unity's truth test also rejects destroyed objects.
        if (!go) throw new ArgumentNullException(nameof(go));
        var type = go.GetObjectType();
        AllByType(type).Add(go);
        // The signal fires when any attached MonoBehaviour implements ILogisticsClient.
        if (go.GetComponents<MonoBehaviour>().NN("?").Any(m => m && m is ILogisticsClient)) {
            signalBus.Fire<Signal.InvalidateLogisticsPaths>();
        }

        if (type.toolInfo != null) Tools.Add(go);
        if (type.IsItem) Items.Add(go);
        if (type.IsDrink) Drink.Add(go);
        if (type.IsFood) Food.Add(go);
        if (type.buildingInfo != null) Buildings.Add(go);
    }

    public void RemoveFromTagLists([NotNull] GameObject go) {
        // Objects no longer in MetaRepository.Dict are ignored without a message.
        if (MetaRepository.Dict.ContainsKey(go)) {
            var type = go.GetObjectType();
            // A missing per-type entry is logged rather than thrown, and the category removals
            // below still run.
            if (AllByType(type).Contains(go)) AllByType(type).SafeRemove(go);
            else Debug.LogException(new Exception(go.name + " not in AllByType list"));
            if (type.IsItem) Items.Remove(go);
            if (type.toolInfo != null) Tools.Remove(go);
            if (type.IsDrink) Drink.Remove(go);
            if (type.IsFood) Food.Remove(go);
            if (type.buildingInfo != null) Buildings.Remove(go);
            if (type.RequiresLogisticsBufferUpdate) {
                LogisticsConveyorConnectionFinder.InvalidateBuffer();
            }
        }
    }


    /// <summary>
    /// Flattens the ingredient lists of every registered building, keeping repeated types.
    /// </summary>
    [NotNull]
    public IEnumerable<ObjectType> GetItemsInConstructions() {
        return Buildings.SelectMany(BuildingIngredients.Get);
    }

    /// <summary>
    /// Runs at injection, so BuildingIngredients is unset before injection has happened.
    /// </summary>
    [Inject]
    private void Init() {
        BuildingIngredients = new LookupGenerator<GameObject, List<ObjectType>>(IngredientListGenerator);
    }

    [NotNull, ItemNotNull]
    private List<ObjectType>
        IngredientListGenerator([CanBeNull] GameObject go) {
        // A destroyed or missing object, or a type without a recipe or ingredients, yields an
        // empty list.
        if (!go) return new List<ObjectType>();
        var t = go.GetObjectType();
        if (t.recipeInfo == null) return new List<ObjectType>();
        if (t.recipeInfo.Ingredients == null) return new List<ObjectType>();
        return t.recipeInfo.Ingredients.ParseRecipeString().Select(objectTypeRepo.Get).ToList();
    }
}
