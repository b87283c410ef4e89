/*
 * Builds game objects from object types. The convenience overloads turn a type name, a tile or an
 * existing object into coordinates and pass them to the main Create. That method picks a prefab
 * variation, instantiates it, then names, registers, places, scales and parents it before applying
 * the material, the modifier stack and the components. The object then goes into mesh-combining
 * groups or tag lists, may be moved off the shadow layer, is added to the dynamic repository and,
 * for registered types, is placed on the tiles it covers. The combiner's Initialize must run
 * before any type with a nonzero MaterialID is created, because GetMaterial indexes the materials
 * it builds.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class ObjectFactory
{
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject] [NotNull] private GameObjectManager gameObjectManager;
    [Inject] [NotNull] private VoxelInitializer voxelInitializer;
    [Inject] [NotNull] private TagRepo tagRepo;
    [Inject] [NotNull] private MetaRepositoryRegistrationService metaRepository;
    [Inject] [NotNull] private DynamicObjectRepo dynamicObjectRepo;
    [Inject] [NotNull] private ObjectPositionManager positionManager;
    [Inject] [NotNull] private ObjectComponentFactory componentFactory;
    [Inject] [NotNull] private TileEnumerator tileEnumerator;
    [Inject] [NotNull] private ObjectCounter objectCounter;
    [Inject] [NotNull] private InjectionFastPath injectionFastPath;
    [Inject] [NotNull] private TransparencyManager transparencyManager;
    [Inject] [NotNull] private ObjectMaterialCombiner objectMaterialCombiner;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public GameObject Create(
        [NotNull] ObjectType type,
        [NotNull] GameObject at)
    {
        if (type == null) throw new ArgumentNullException(nameof(type));
        if (at == null) throw new ArgumentNullException(nameof(at));

        var atTransform = at.transform;
        if (atTransform == null) throw new ArgumentNullException(nameof(atTransform));

        // The reference object's world x and z become the plane coordinates x and y, and only its
        // yaw is kept. A height of 0 makes SetupPosition take the ground height from the tile.
        return Create(
            type,
            atTransform.position.x,
            atTransform.position.z,
            null,
            height: 0,
            rot: atTransform.rotation.eulerAngles.y);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [NotNull]
    public GameObject Create(
        ObjectType type,
        Tile at)
    {
        if (type == null) throw new NullReferenceException(nameof(type));
        if (at == null) throw new NullReferenceException(nameof(at));

        // The tile's x and y are used as plane coordinates. Every other argument keeps its
        // default: no parent, derived height, random variation and neutral faction.
        return Create(type, at.x, at.y);
    }

    [NotNull]
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public GameObject Create(
        [NotNull] string type,
        float x = 0,
        float y = 0,
        [CanBeNull] GameObject parent = null,
        float z = 0,
        float rot = 0,
        int variation = -1,
        Faction faction = Faction.Neutral,
        bool addedSpawns = true)
    {
        if (type == null) throw new ArgumentNullException(nameof(type));

        // The z argument is passed on as the height, so a nonzero value overrides the ground
        // height in SetupPosition.
        return Create(
            objectTypeRepo.Get(type),
            x,
            y,
            parent,
            z,
            rot,
            variation,
            faction,
            addedSpawns);
    }

    [NotNull]
    public GameObject Create(
        ObjectType type,
        float x,
        float y,
        [CanBeNull] GameObject parent = null,
        float height = 0,
        float rot = 0,
        int variation = -1,
        Faction faction = Faction.Neutral,
        bool addedSpawns = true)
    {
        if (type.IsNull()) throw new NullReferenceException(nameof(type));

        // A variation of -1 means pick one at random. With 3 prefabs, a roll of 7523 gives 7523 %
        // 3 = 2. Prefabs must not be empty, or the modulo by zero throws.
        if (variation == -1)
        {
            variation = UnityEngine.Random.Range(0, 10000) % type.modelInfo.Prefabs.Count;
        }

        // VariationBasedOnTile is a comma-separated list of tileName=number pairs. A pair whose
        // name matches the tile under the rounded position overrides even an explicit variation,
        // and a later matching pair wins. For "grass=1,sand=2" on a sand tile the variation
        // becomes 2. Pieces without exactly one '=' are skipped, and a non-numeric number makes
        // int.Parse throw.
        if (type.buildingRecipeInfo != null && type.buildingRecipeInfo.VariationBasedOnTile != null)
        {
            var split = type.buildingRecipeInfo.VariationBasedOnTile.Split(
                new[] { ',' });
            foreach (var s in split)
            {
                var split2 = s.Split(new[] { '=' });
                if (split2.Length == 2
                    && split2[0] == TileManager.GetNotNull(Mathf.RoundToInt(x), Mathf.RoundToInt(y)).type.name)
                {
                    variation = int.Parse(split2[1]);
                }
            }
        }

        var go = CreateGameObject(type.modelInfo, variation);
        SetupGameObject(go, type, x, y, parent, height, rot, faction, variation);

        // Check required components
        if (go.Meta() == null) throw new NullReferenceException("go.Meta()");

        // MaterialID 0 keeps the prefab's own material. Other IDs index the combiner's list, where
        // Initialize adds the opaque material at 0 and the translucent one at 1.
        if (type.modelInfo.MaterialID != 0)
            go.GetComponentNotNull<MeshRenderer>().material = objectMaterialCombiner.GetMaterial(type.modelInfo.MaterialID);

        ParseModifierStack(go, type.modelInfo.ModifierStack);

        componentFactory.Setup(go, type, addedSpawns);

        // Types that combine meshes only mark their group parent for combining. Only types that
        // don't combine meshes are added to tag lists.
        if (type.modelInfo.CombineMeshes)
        {
            var parentFor = gameObjectManager.GetParentFor(type);
            parentFor?.AddSingleComponent<ObjectMeshCombiner>();
        }
        else
        {
            var isImmobile = type.IsImmobile;
            if (type.baseInfo.RegisterToRepository)
                tagRepo.AddToTagLists(go);
        }

        if (type.modelInfo.DrawShadows == false)
        {
            DeactivateShadows(go);
        }

        if (type.RequiresLogisticsBufferUpdate)
        {
            LogisticsConveyorConnectionFinder.InvalidateBuffer();
        }

        // Each IDynamicRepo component on the object is added to the dynamic repository here.
        AddToCollections(go);

        // Registered types become a drop on every tile the object covers. Other types are taken
        // out of the meta repository again, after the Meta() check made following
        // SetupGameObject's registration has passed.
        if (type.baseInfo.RegisterToRepository)
            foreach (var tile in tileEnumerator.GetCoveredTiles(go, type, 0))
                tile.RegisterDrop(go);
        else
            metaRepository.UnRegister(go);

        return go;
    }

    /// <summary>
    /// Moves the object and its descendants to layer 9, except children that carry a Light.
    /// GetComponentsInChildren includes the root, and the root is set to layer 9 afterwards even if
    /// it has a Light.
    /// </summary>
    private static void DeactivateShadows([NotNull] GameObject go)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));

        if (go.transform != null)
        {
            foreach (var componentsInChild in go.transform.GetComponentsInChildren<Transform>().NN("?"))
            {
                if (componentsInChild == null) throw new NullReferenceException(nameof(componentsInChild));
                var childgo = componentsInChild.gameObject;
                if (childgo.HasComponent<Light>()) continue;
                childgo.layer = 9;
            }

            go.layer = 9;
        }
    }

    /// <summary>
    /// An object with several IDynamicRepo components is added once for each of them.
    /// </summary>
    private void AddToCollections([NotNull] GameObject go)
    {
        var components = go.GetComponents<IDynamicRepo>();
        if (components == null) return;
        foreach (var component in components) dynamicObjectRepo.Add((Component) component);
    }


    [NotNull]
    private GameObject CreateGameObject([NotNull] ModelInfo mi, int variation)
    {
        if (mi.Prefabs == null) throw new NullReferenceException("mi.Prefabs");
        if (mi.PrefabFull == null) throw new NullReferenceException("mi.PrefabFull");

        // A template missing from the atlas only logs an error, and the object is still
        // instantiated.
        var voxtemp = mi.PrefabFullForVariation(variation);
        ObjectMaterialCombiner.CheckPresent(voxtemp);
        return voxelInitializer.Instantiate(voxtemp);
    }

    private void SetupGameObject(
        [NotNull] GameObject go,
        [NotNull] ObjectType type,
        float x,
        float y,
        [CanBeNull] GameObject parent,
        float z,
        float rot,
        Faction faction,
        int variation)
    {
        if (type.IsNull()) throw new Exception("SetupGameObject: Type is null.");
        // The name is the type name followed by the counter's next number for that type.
        go.name = type.name + " " + objectCounter.FindNextNumber(type.name);
        metaRepository.Register(go, type, faction, variation);
        SetupPosition(go, x, y, z, rot);
        SetupScale(go, type);
        SetupParent(go, type, parent);
    }

    private void SetupParent(
        [NotNull] GameObject go,
        [NotNull] ObjectType type,
        [CanBeNull] GameObject parent)
    {
        if (parent != null)
        {
            go.SetParent(parent, false);
        }
        else
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            go.SetParent(gameObjectManager.GetParentFor(type), true);
        }
    }

    private void SetupScale([NotNull] GameObject go, [NotNull] ObjectType type)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));

        // The scale is only overwritten when some axis differs from 1 by more than 0.0001, so the
        // prefab's own scale is kept otherwise.
        if (System.Math.Abs(type.modelInfo.ScaleY - 1) > 0.0001f ||
            System.Math.Abs(type.modelInfo.ScaleX - 1) > 0.0001f ||
            System.Math.Abs(type.modelInfo.ScaleZ - 1) > 0.0001f)
            if (go.transform != null)
                go.transform.localScale = new Vector3(type.modelInfo.ScaleX, type.modelInfo.ScaleY, type.modelInfo.ScaleZ);
    }

    private void SetupPosition(
        [NotNull] GameObject go,
        float x,
        float y,
        float z,
        float rot)
    {
        if (go == null) throw new ArgumentNullException(nameof(go));
        if (positionManager.IsNull()) throw new NullReferenceException(nameof(positionManager));
        if (go.transform == null) throw new NullReferenceException(nameof(go.transform));

        // Off the map (tile null) the height stays 0. An explicit height is only honoured when its
        // magnitude exceeds 0.01, so 0.005 is treated as "derive from ground".
        var t = TileManager.Get(x, y);
        var height = 0f;
        if (t != null)
            height = System.Math.Abs(z) > 0.01f ? z : positionManager.GetHeightForObject(t, go);
        // A jitter of less than 0.0001 units on x and z keeps objects created at the same
        // coordinates from having exactly the same position.
        go.transform.SetPositionAndRotation(
            new Vector3(x + 0.0001f * UnityEngine.Random.value, height, y + 0.0001f * UnityEngine.Random.value), Quaternion.AngleAxis(rot, Vector3.up));
    }

    /// <summary>
    /// The stack is a '+'-separated list of tokens, and unknown tokens are ignored. "rr" turns the
    /// object by 0, 90, 180 or 270 degrees about up. "rtx", "rty" and "rtz" shift it by (value -
    /// 0.5) * 2 / 12, i.e. up to ±1/12 unit. Translate works in local space, so after an "rr" the
    /// shifts follow the rotated axes.
    /// </summary>
    private void ParseModifierStack([NotNull] GameObject cgo, [CanBeNull] string stack)
    {
        if (cgo == null) throw new ArgumentNullException(nameof(cgo));

        var cgoTransform = cgo.transform;

        if (cgoTransform == null) throw new NullReferenceException(nameof(cgoTransform));
        if (stack == null) return;

        foreach (var split in stack.Split(new[] { '+' }))
        {
            if (split == "rr") cgoTransform.Rotate(UnityEngine.Random.Range(0, 4) * 90 * Vector3.up);
            if (split == "rtx") cgoTransform.Translate((UnityEngine.Random.value - .5f) * 2f * 1f / 12 * Vector3.right);
            if (split == "rty") cgoTransform.Translate((UnityEngine.Random.value - .5f) * 2f * 1f / 12 * Vector3.up);
            if (split == "rtz") cgoTransform.Translate((UnityEngine.Random.value - .5f) * 2f * 1f / 12 * Vector3.forward);
        }
    }
}
