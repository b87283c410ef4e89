/*
 * Manages zone components: each zone is a component on its own GameObject under one shared
 * container object, and each one is registered with the dynamic object repository when it is
 * created. Zones can be created or grown from tiles, looked up by GameObject name, and torn down,
 * and the manager reacts to world-clear and zone-removed signals on the signal bus. The rest of
 * the file drives dependency injection through attributes. The Bind attribute marks a class,
 * CodeReflectionBinder scans the assembly and binds each marked class into a Zenject container
 * according to a scene bitmask, and cross-scene instances are carried into a new container.
 * ExtInjection keeps the static active container that the Inject and AddComponentInject extensions
 * rely on, including the Inject call made by this manager.
 */
using System;
using Cinemachine;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;
using Zenject;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Bound as a lazily created single instance through the reflection binder below, so the
/// constructor runs on first resolve. Zenject then calls Initialize and Dispose through the
/// interfaces.
/// </summary>
[Bind(Bind.From.New, Bind.As.Single, lazy: true)]
public class ZoneManager : IInitializable, IDisposable
{
    /// <summary>
    /// Publishes itself as the static Instance and creates the parent object for all zones. Any
    /// earlier Instance is overwritten each time a new manager is constructed.
    /// </summary>
    [Inject]
    private ZoneManager()
    {
        Instance = this;
        // Every zone GameObject is parented here, which is what AllZones, GetZoneName and Clear
        // enumerate.
        zoneContainer = new GameObject("Zone Container");
    }

    [JetBrains.Annotations.NotNull]
    public static ZoneManager Instance;

    [NotNull]
    private readonly GameObject zoneContainer;

    [Inject, NotNull]
    private DiContainer diContainer;

    [Inject, NotNull]
    private SignalBus signalBus;

    [Inject, NotNull]
    private DynamicObjectRepo dynamicObjectRepo;

    /// <summary>
    /// These four injected lists back the name lookups and Clear. CheckRemove removes entries from
    /// them when a ZoneRemoved signal arrives.
    /// </summary>
    [Inject, NotNull, ItemNotNull]
    private List<FarmZoneCC> farmZones;

    [Inject, NotNull, ItemNotNull]
    private List<GroveZoneCC> groveZones;

    [Inject, NotNull, ItemNotNull]
    private List<StockpileZoneCC> stockpileZones;

    [Inject, NotNull, ItemNotNull]
    private List<PastureZoneCC> pastureZones;
    
    [ItemCanBeNull, NotNull]
    public IEnumerable<ZoneCC> AllZones()
    {  
        if (this == null || zoneContainer == null)
        {
            yield break;
        }
        for (var i = 0; i < zoneContainer.transform.NN("?").childCount; i++ )
        {
            yield return zoneContainer.transform.NN("?").GetChild(i).NN("?").GetComponent<ZoneCC>();
        }
    }

    [NotNull]
    public T CreateOrExpandZone<T>([NotNull] IEnumerable<Tile> tiles, [CanBeNull] ZoneCC startZone = null, bool checkValid = true) where T : ZoneCC
    {        
        ZoneCC zone = startZone as T ?? CreateNewZone<T>();
        zone.AddTiles(tiles, checkValid);

        if (zone is T t)
        {
            return t;
        }

        // Only reachable if the zone that received the tiles is not a T. Both branches above
        // produce a T, so the type test normally succeeds.
        throw new Exception($"Zone {zone.name} of type {zone.GetType()} cannot be cast to {typeof(T)}");
    }

    [NotNull]
    public T Create<T>([NotNull] params Tile[] tiles) where T : ZoneCC
    {
        return CreateOrExpandZone<T>(tiles);
    }
    
    [NotNull]
    private string GetZoneName([NotNull] string basename)
    {
        var i = 1;
        var zones = AllZones().NotNull().ToList();
        while (zones.Any(z => z != null && z.gameObject != null && z.gameObject.name == basename + i))
        {
            i++;
        }
        return basename + i;
    }
    
    [NotNull]
    private ZoneCC CreateNewZone<T>() where T : ZoneCC
    {
        var zoneinfo = GetZoneInfo(typeof(T).Name);
        if (zoneinfo == null)
        {
            throw new NullReferenceException(nameof(zoneinfo));
        }
        var go = SetupZoneGameObject(zoneinfo);
        return InitZone<T>(go, zoneinfo);
    }
    
    [NotNull]
    private T InitZone<T>([NotNull] GameObject go, [NotNull] ZoneInfo zoneinfo) where T : ZoneCC
    {
        if (diContainer == null)
        {
            throw new NullReferenceException(nameof(diContainer));
        }
        var zonecon = diContainer.InstantiateComponent<T>(go);
        if (zonecon == null)
        {
            throw new NullReferenceException(nameof(zonecon));
        }
        zonecon.Init(zoneinfo);
        if (dynamicObjectRepo == null)
        {
            throw new NullReferenceException(nameof(dynamicObjectRepo));
        }
        dynamicObjectRepo.Add(zonecon);
        return zonecon;
    }

    [NotNull]
    private GameObject SetupZoneGameObject([NotNull] ZoneInfo zoneinfo)
    {
        var go = new GameObject();
        go.SetParent(zoneContainer, true);
        go.name = GetZoneName(zoneinfo.name);
        if (go == null)
        {
            throw new NullReferenceException(nameof(go));
        }
        return go;
    }
    
    [NotNull]
    private ZoneInfo GetZoneInfo(string type)
    {
        switch (type)
        {
            case nameof(PastureZoneCC):
            {
                return new ZoneInfo("PastureZoneCC", "misc/FencePasture");
            }

            case nameof(FarmZoneCC):
            case "FarmZoneController":
            {
                return new ZoneInfo("FarmZoneCC", "misc/FenceFarm");
            }

            case nameof(GroveZoneCC):
            case "GroveZoneController":
            {
                return new ZoneInfo("GroveZoneCC", "misc/Fence");
            }

            case nameof(StockpileZoneCC):
            case "StockpileZoneController":
            {
                return new ZoneInfo("StockpileZoneCC", "misc/FenceSP");
            }

            default:
            {
                throw new ArgumentException($"type: {type}");
            }
        }
    }

    /// <summary>
    /// Builds a zone from a type string and uses the caller's name exactly as given, with no
    /// uniqueness suffix. An unknown type throws in GetZoneInfo before any GameObject exists.
    /// </summary>
    public ZoneCC CreateNewZone([NotNull] string name, [NotNull] string type)
    {
        if (name == null)
        {
            throw new ArgumentNullException(nameof(name));
        }
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }
        var zoneinfo = GetZoneInfo(type);

        var go = new GameObject();
        if (go == null)
        {
            throw new NullReferenceException(nameof(go));
        }
        go.SetParent(zoneContainer, true);
        go.name = name;

        // The type is mapped to the CC name held in the zone info, so a Controller name yields
        // the CC variant.
        type = zoneinfo.name;
        // After the remap, type is always one of the four canonical names, so one branch below
        // always assigns zonecon.
        ZoneCC zonecon = null;

        if (type == nameof(FarmZoneCC))
        {
            zonecon = diContainer.InstantiateComponent<FarmZoneCC>(go);
        }
        else if (type == nameof(GroveZoneCC))
        {
            zonecon = diContainer.InstantiateComponent<GroveZoneCC>(go);
        }
        else if (type == nameof(PastureZoneCC))
        {
            zonecon = diContainer.InstantiateComponent<PastureZoneCC>(go);
        }
        else if (type == nameof(StockpileZoneCC))
        {
            zonecon = diContainer.InstantiateComponent<StockpileZoneCC>(go);
        }

        zonecon.Init(zoneinfo);
        // If the repository was never injected, it is injected now from the static active
        // container, which must already be set.
        if (dynamicObjectRepo == null)
        {
            this.Inject();
        }
        dynamicObjectRepo.Add(zonecon);
        return zonecon;
    }
    
    [CanBeNull]
    public T GetByName<T>([NotNull] string r) where T : class
    {
        if (r == null)
        {
            throw new ArgumentNullException(nameof(r));
        }
        T result = farmZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r) as T;
        if (result == null)
        {
            result = stockpileZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r) as T;
            if (result == null)
            {
                result = groveZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r) as T;
            }
        }
        return result;
    }

    [CanBeNull]
    public ZoneCC GetByNameNonGeneric([NotNull] string r)
    {
        if (r == null)
        {
            throw new ArgumentNullException(nameof(r));
        }
        ZoneCC result = farmZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r);
        if (result == null)
        {
            result = stockpileZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r);
            if (result == null)
            {
                result = groveZones.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.name == r);
            }
        }
        return result;
    }

    public bool NotStored([NotNull] GameObject item)
    {
        return !Stored(item);
    }

    /// <summary>
    /// Finds the tile under go and prefers a stockpile zone on it over the tile's depot storage.
    /// The item counts as stored only if that container's type filter accepts it, and a tile with
    /// neither container returns false.
    /// </summary>
    public bool Stored([NotNull] GameObject go)
    {
        var nt = TileManager.GetNotNull(go);
        IGoodContainer stockpile = nt.zone as StockpileZoneCC;
        IGoodContainer storage = stockpile ?? nt.depotStorage;
        if (storage == null)
        {
            return false;
        }
        return storage.GetTypeFilter().AcceptsItem(go);
    }

    /// <summary>
    /// Follows the same priority as the GameObject overload, but it reads the stockpile's
    /// typeFilter field directly and checks a type rather than an item instance.
    /// </summary>
    public bool Stored([NotNull] Tile currentTile, [NotNull] ObjectType type)
    {
        if (currentTile.zone is StockpileZoneCC szone)
        {
            return szone.typeFilter.AcceptsType(type);
        }
        if (currentTile.depotStorage == null)
        {
            return false;
        }
        return currentTile.depotStorage.GetTypeFilter().AcceptsType(type);
    }

    public void CheckForNull()
    {
        foreach (var fz in farmZones)
        {
        }

        foreach (var sz in stockpileZones)
        {
        }

        foreach (var gz in groveZones)
        {
        }

        foreach (var pz in pastureZones)
        {
        }
    }

    /// <summary>
    /// Subscribed to ClearWorldRequest. It removes every zone, then destroys whatever children
    /// remain under the container.
    /// </summary>
    private void Clear()
    {
        if (this != null)
        {
            // ToList takes a snapshot, so the loop is unaffected if a removal changes the list, as
            // CheckRemove does on a ZoneRemoved signal.
            foreach(var fc in farmZones.ToList())
            {
                if (fc != null)
                {
                    fc.Remove();
                }
            }
            foreach(var sc in stockpileZones.ToList())
            {
                if (sc != null)
                {
                    sc.Remove();
                }
            }
            foreach(var gc in groveZones.ToList())
            {
                if (gc != null)
                {
                    gc.Remove();
                }
            }
            foreach(var pc in pastureZones.ToList())
            {
                if (pc != null)
                {
                    pc.Remove();
                }
            }
            zoneContainer.ClearChildren();
        }
    }
    
    /// <summary>
    /// Drops the removed zone from whichever typed list matches its runtime type. A null signal or
    /// null zone matches none of the tests.
    /// </summary>
    private void CheckRemove([NotNull] Signal.ZoneRemoved z)
    {
        if (z?.zone is StockpileZoneCC sz)
        {
            stockpileZones.SafeRemove(sz);
        }
        if (z?.zone is FarmZoneCC fz)
        {
            farmZones.SafeRemove(fz);
        }
        if (z?.zone is GroveZoneCC gz)
        {
            groveZones.SafeRemove(gz);
        }
        if (z?.zone is PastureZoneCC pz)
        {
            pastureZones.SafeRemove(pz);
        }
    }

    /// <summary>
    /// Selects the list by comparing T with each zone type. SingleOrDefault throws if two zones
    /// share the name, and a missing name, or a T that is not one of the four types, raises
    /// ArgumentException.
    /// </summary>
    public void StringToZone<T>([NotNull] string stringrep, out T ret) where T : ZoneCC
    {
        if (stringrep == null)
        {
            throw new ArgumentNullException(nameof(stringrep));
        }
        T zone = default(T);

        if (typeof(T) == typeof(FarmZoneCC))
        {
            zone = farmZones.SingleOrDefault(z => z != null && z.gameObject != null && z.gameObject.name == stringrep) as T;
        }
        if (typeof(T) == typeof(StockpileZoneCC))
        {
            zone = stockpileZones.SingleOrDefault(z => z != null && z.gameObject != null && z.gameObject.name == stringrep) as T;
        }
        if (typeof(T) == typeof(GroveZoneCC))
        {
            zone = groveZones.SingleOrDefault(z => z != null && z.gameObject != null && z.gameObject.name == stringrep) as T;
        }
        if (typeof(T) == typeof(PastureZoneCC))
        {
            zone = pastureZones.SingleOrDefault(z => z != null && z.gameObject != null && z.gameObject.name == stringrep) as T;
        }

        if (zone == null)
        {
            throw new ArgumentException($"Zone with name {stringrep} as Type {typeof(T)} not found.");
        }

        ret =  zone;
    }

    /// <summary>
    /// Returns true if at least one non-null tile belonged to a zone. Each such tile is removed
    /// from its own zone, so the tiles may span several zones.
    /// </summary>
    public bool RemoveTiles([NotNull] IEnumerable<Tile> tiles)
    {
        var any = false;
        foreach (var tile in tiles.Where(t => t != null))
        {
            if (tile.zone != null)
            {
                tile.zone.RemoveTile(tile);
                any = true;
            }
        }
        return any;
    }

    /// <summary>
    /// Both subscriptions must be in place before zones are removed, or the typed lists keep stale
    /// entries.
    /// </summary>
    public void Initialize()
    {
        signalBus.Subscribe<Signal.ClearWorldRequest>(Clear);
        signalBus.Subscribe<Signal.ZoneRemoved>(CheckRemove);
    }

    public void Dispose()
    {
        // TryUnsubscribe tolerates a missing subscription, so Dispose is safe to call even if
        // Initialize never ran.
        signalBus.TryUnsubscribe<Signal.ZoneRemoved>(CheckRemove);
        signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(Clear);
    }
}

# region Code Reflection Resources

public static class DemoState
{
    public static bool DEMO;
}

/// <summary>
/// Read only by CodeReflectionBinder, so it has an effect only for classes in the assembly that
/// binder scans.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class Bind : Attribute
{
    public enum As : int
    {
        Single,
        Transient
    }

    public enum From : int
    {
        New,
        NewComponentOnNewGameObject,
        PrefabInstance,
        ComponentInHierarchy
    }

    /// <summary>
    /// Scene values are bit flags tested with a bitwise AND against a scene mask. 63 sets the six
    /// low bits, covering every named scene. ScenesWithObjects is 11 = Main 1 + Menu 2 + Test 8,
    /// and NoTestScene is 7 = Main + Menu + WorldMap.
    /// </summary>
    private const short SceneAll = 63;
    public const short SceneMain = 1;
    public const short SceneMenu = 2;
    public const short SceneWorldMap = 4;
    public const short SceneTest = 8;
    public const short SceneLoader = 16;
    public const short ScenesWithObjects = 11;
    public const short NoTestScene = 7;
    
    [CanBeNull]
    public string resource;
    public From bindFrom;
    public As bindAs;
    public bool bindLazy;
    [CanBeNull]
    public object[] arguments;
    public short scene;
    public bool useAcrossScenes;

    /// <summary>
    /// The defaults give a lazy single instance created with new, active in all scenes and not
    /// shared across containers. prefab is stored as resource and is used only by the
    /// PrefabInstance path.
    /// </summary>
    public Bind(From bindFrom = From.New,
        As bindAs = As.Single,
        bool lazy = true,
        [CanBeNull] string prefab = null,
        [CanBeNull] object[] arguments = null,
        short scene = SceneAll,
        bool useAcrossScenes = false)
    {
        this.bindFrom = bindFrom;
        this.bindAs = bindAs;
        this.bindLazy = lazy;
        this.resource = prefab;
        this.arguments = arguments;
        this.scene = scene;
        this.useAcrossScenes = useAcrossScenes;
    }
}

public class CodeReflectionBinder
{
    /// <summary>
    /// Holds instances resolved from the old container between BufferSharedBindings and
    /// AttachSharedBindings. It is static, so it outlives both containers.
    /// </summary>
    [NotNull]
    private static readonly Dictionary<Type, object> buffer = new Dictionary<Type, object>();

    // Get all classes marked with Bind and bind them in the appropriate scope.

    public static void BindAssembly(Assembly assembly, DiContainer container, short scenemask)
    {
        var allClasses = assembly.GetTypes();
        // Example: a class with scene NoTestScene (7) and scenemask SceneTest (8) gives 7 & 8 = 0,
        // so it is skipped. With scenemask SceneMain (1) it is bound, unless a binding already
        // exists.
        foreach (var type in allClasses)
        {
            if (type.GetCustomAttributes(typeof(Bind), true).FirstOrDefault() is Bind b)
            {
                // An existing binding is logged as a duplicate only for classes not marked
                // useAcrossScenes. Cross-scene classes are expected to arrive pre-bound from
                // AttachSharedBindings, and the HasBinding check below stops them being bound
                // twice.
                if (container.HasBinding(type) && !b.useAcrossScenes)
                {
                    Debug.LogException(new Exception($"Duplicate binding for {type.Name}"));
                }
                if ((b.scene & scenemask) != 0 && !container.HasBinding(type))
                {
                    BindType(container, type, b);
                }
            }
        }
    }

    /// <summary>
    /// Must run while the old container is still reachable. It resolves every cross-scene class
    /// that container has bound, creating lazy ones now, and stores the instances. Clearing first
    /// means no stale instances carry over, and buffer.Add cannot hit a duplicate key.
    /// </summary>
    public static void BufferSharedBindings([CanBeNull] DiContainer container = null)
    {
        buffer.Clear();
        container = container ?? ExtInjection.activeContainer;
        if (container == null)
        {
            throw new NullReferenceException(nameof(container));
        }
        var allClasses = typeof(CodeReflectionBinder).Assembly.GetTypes();
        foreach (var type in allClasses)
        {
            if (type.GetCustomAttributes(typeof(Bind), true).FirstOrDefault() is Bind b && b.useAcrossScenes && container.HasBinding(type))
            {
                buffer.Add(type, container.Resolve(type));
            }
        }
    }

    /// <summary>
    /// Re-binds each buffered instance as a single instance in the new container. It checks the
    /// active container's bindings, so it must run before the active container is switched to
    /// newContainer. If no active container is set, nothing is attached.
    /// </summary>
    public static void AttachSharedBindings([CanBeNull] DiContainer newContainer)
    {
        if (newContainer == null)
        {
            throw new NullReferenceException(nameof(newContainer));
        }
        if (ExtInjection.activeContainer != null)
        {
            if (!buffer.Any())
            {
                Debug.LogException(new Exception("buffer not set up"));
            }
            var allClasses = typeof(CodeReflectionBinder).Assembly.GetTypes();
            foreach (var type in allClasses )
            {
                if (type.GetCustomAttributes(typeof(Bind), true).FirstOrDefault() is Bind b && b.useAcrossScenes && ExtInjection.activeContainer.HasBinding(type))
                {
                    if (buffer.ContainsKey(type))
                    {
                        newContainer.Bind(type).FromInstance(buffer[type]).NN("?").AsSingle();
                    }
                }
            }
        }
    }

    /// <summary>
    /// The New, NewComponentOnNewGameObject and ComponentInHierarchy cases leave a binder in thing
    /// for the shared scope, arguments and laziness steps at the end. PrefabInstance finishes its
    /// own scope and laziness inside the case and leaves thing null, so the final block is skipped
    /// for it.
    /// </summary>
    private static void BindType([NotNull] DiContainer container, [NotNull] Type type, [NotNull] Bind bind)
    {
        ScopeConcreteIdArgConditionCopyNonLazyBinder thing = null;
        switch (bind.bindFrom)
        {
            case Bind.From.New:
            {
                thing = container.BindInterfacesAndSelfTo(type).FromNew();
                break;
            }
            case Bind.From.NewComponentOnNewGameObject:
            {
                thing = container.BindInterfacesAndSelfTo(type).FromNewComponentOnNewGameObject();
                break;
            }
            case Bind.From.ComponentInHierarchy:
            {
                // Essentially what we're doing here is finding BindInterfacesAndSelfTo(type) <- this is a T not type so 
                // we don't have a type to pass in but at this point we know T is typed as type (Type) so just find the MethodInfo
                var method = container.GetType().GetMethods()
                    .Single(m => m.Name == "BindInterfacesAndSelfTo" && m.IsGenericMethod);
                if (method == null)
                {
                    throw new ArgumentNullException(nameof(method));
                }

                // Calls the generic method with type as its argument, giving a typed
                // ConcreteIdBinderGeneric of type. The matching generic type is then built so its
                // FromComponentInHierarchy can be found and invoked with true as its only
                // argument.
                var bindcall = method.MakeGenericMethod(type).Invoke(container, null);

                var inmethod = typeof(ConcreteIdBinderGeneric<>).MakeGenericType(type)
                    .GetMethod("FromComponentInHierarchy");
                
                if (inmethod == null)
                {
                    throw new ArgumentNullException(nameof(inmethod));
                }

                thing = (ScopeConcreteIdArgConditionCopyNonLazyBinder)inmethod.Invoke(bindcall, new object[] {true});
                
                break;
            }
            case Bind.From.PrefabInstance:
            {
                // Component types are created from a prefab resource and ScriptableObject types
                // from a resource asset. Any other type throws.
                if (type.IsSubclassOf(typeof(Component)))
                {
                    var thing2 = container.BindInterfacesAndSelfTo(type)
                        .FromComponentInNewPrefabResource(bind.resource);
                    
                    ConditionCopyNonLazyBinder thing3 = null;
                    switch (bind.bindAs)
                    {
                        case Bind.As.Single:
                        {
                            thing3 = thing2.AsSingle();
                            break;
                        }

                        case Bind.As.Transient:
                        {
                            thing3 = thing2.AsTransient();
                            break;
                        }
                    }

                    if (thing3 == null)
                    {
                        throw new ArgumentException($"bindAs: {bind.bindAs}");
                    }
                    if (!bind.bindLazy)
                    {
                        thing3.NonLazy();
                    }
                }
                else if (type.IsSubclassOf(typeof(ScriptableObject)))
                {
                    var thing4 = container.BindInterfacesAndSelfTo(type).FromScriptableObjectResource(bind.resource);
                    if (thing4 == null)
                    {
                        throw new ArgumentNullException("thing11");
                    }

                    ConditionCopyNonLazyBinder thing5 = null;
                    switch (bind.bindAs)
                    {
                        case Bind.As.Single:
                        {
                            thing5 = thing4.AsSingle();
                            break;
                        }

                        case Bind.As.Transient:
                        {
                            thing5 = thing4.AsTransient();
                            break;
                        }
                    }

                    if (thing5 == null)
                    {
                        throw new ArgumentException($"bindAs: {bind.bindAs}");
                    }
                    if (!bind.bindLazy)
                    {
                        thing5.NonLazy();
                    }
                }
                else
                {
                    throw new ArgumentException($"type: {type}");
                }
                break;
            }
            default:
            {
                throw new ArgumentException($"bindFrom: {bind.bindFrom}");
            }
        }
        if (thing != null)
        {
            ArgConditionCopyNonLazyBinder thing6 = null;
            switch (bind.bindAs)
            {
                case Bind.As.Single:
                {
                    thing6 = thing.AsSingle();
                    break;
                }
                case Bind.As.Transient:
                {
                    thing6 = thing.AsTransient();
                    break;
                } 
            } 
            if (thing6 == null)
            {
                throw new ArgumentException($"bindFrom: {bind.bindFrom}");
            }

            // NonLazy is applied to the last binder in the chain, so binding with arguments and
            // without arguments both end eagerly when bindLazy is false.
            if (bind.arguments != null)
            {
                var thing7 = thing6.WithArguments(bind.arguments);
                if (thing7 == null)
                {
                    throw new ArgumentNullException("x");
                }
                if (!bind.bindLazy)
                {
                    thing7.NonLazy();
                }
            }
            else
            {
                if (!bind.bindLazy)
                {
                    thing6.NonLazy();
                }
            }
        }
    }
}
#endregion

/// <summary>
/// Holds the container that the static extension methods below use. SetActiveContainer must be
/// called before them, or they throw.
/// </summary>
public static class ExtInjection
{
    public static DiContainer activeContainer;

    public static InjectionFastPath injectionFastPath;

    public static void SetActiveContainer([NotNull] DiContainer container)
    {
        activeContainer = container;
        // Requires InjectionFastPath to be bound in the container, since it is resolved straight
        // away.
        injectionFastPath = activeContainer.Resolve<InjectionFastPath>();
    }

    [NotNull]
    public static T AddComponentInject<T>([NotNull] this GameObject go) where T : Component
    {
        if (go == null)
        {
            throw new ArgumentNullException(nameof(go));
        }
        if (activeContainer == null)
        {
            throw new NullReferenceException(nameof(activeContainer));
        }
        var comp = activeContainer.InstantiateComponent<T>(go);
        if (comp == null)
        {
            throw new NullReferenceException($"comp for {typeof(T)}");
        }
        if (comp is MetaWorldObjectController mc && injectionFastPath != null)
        {
            mc.InjectFrom(injectionFastPath);
        }
        return comp;
    }

    [NotNull]
    public static T Inject<T>([NotNull] this T go)
    {
        if (go == null)
        {
            throw new ArgumentNullException(nameof(go));
        }
        if (activeContainer == null)
        {
            throw new NullReferenceException(nameof(activeContainer));
        }
        activeContainer.Inject(go);
        return go;
    }

    /// <summary>
    /// Despite its name, this performs a plain container Inject. It does not use injectionFastPath.
    /// </summary>
    public static void InjectFastPath<T>([NotNull] this T go) where T : MetaWorldObjectController
    {
        if (go == null)
        {
            throw new ArgumentNullException(nameof(go));
        }
        if (activeContainer == null)
        {
            throw new NullReferenceException(nameof(activeContainer));
        }
        activeContainer.Inject(go);
    }

}

#region misc
/// <summary>
/// Wraps a scene bitmask that uses the Bind scene flags. StartScene is Menu (2) and Fight is Test
/// (8), and Unknown (0) matches no scene in a bitwise AND test.
/// </summary>
public class ActiveSceneType
{
    // ReSharper disable once InconsistentNaming
    public short mask;
    public const short Unknown = 0, StartScene = Bind.SceneMenu, Fight = Bind.SceneTest;
    
    /// <summary>
    /// The implicit conversion lets an instance be passed wherever a short mask is expected, such
    /// as the scenemask of BindAssembly. A null instance throws on access to mask.
    /// </summary>
    public static implicit operator short([NotNull] ActiveSceneType msi)
    {
        return msi.mask;
    }
}
#endregion
