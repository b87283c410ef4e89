/*
 * Merges a game object's child meshes into fewer combined meshes, static-batches the result, then
 * destroys this component. InjectFrom must supply the dependencies before BeginCombinationProcess
 * registers the work as a coroutine on WelmeraThreadDispatcher. Children are bucketed into 16-unit
 * map cells and grouped greedily by distance within each cell. Each group becomes one "Batch n"
 * child with the object type's material, and the original children are destroyed. processCounter
 * is static and shared by every combiner, so the yield every 50 batches spreads work across frames
 * globally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

using JetBrains.Annotations;

public class ObjectMeshCombiner : MonoBehaviour
{
    #region Fields

    private const int MaxGroupDistance = 3;
    /// <summary>
    /// This is the squared grouping radius, compared against sqrMagnitude to avoid square roots; 3
    /// squared is 9.
    /// </summary>
    private const int MaxGroupDistance2 = 9;
    private static int processCounter;

    public bool CombineMeshes = true;

    [NotNull] private ObjectMaterialCombiner objectMaterialCombiner;
    [NotNull] private ObjectTypeRepo objectTypeRepo;
    [NotNull] private ObjectDestroyer objectDestroyer;
    [NotNull] public MapSizeInfo mapSize;

    #endregion

    #region Methods

    public void InjectFrom([NotNull] InjectionFastPath injectionFastPath)
    {
        objectMaterialCombiner = injectionFastPath.objectMaterialCombiner;
        objectTypeRepo = injectionFastPath.objectTypeRepo;
        objectDestroyer = injectionFastPath.objectDestroyer;
        // ReSharper disable once PossibleNullReferenceException
        mapSize = injectionFastPath.mapSize ?? throw new NullReferenceException("mapSize");
    }

    private CombineInstance ToCombineInstance([NotNull] MeshFilter mf)
    {
        if (mf == null) throw new ArgumentNullException(nameof(mf));
        return new CombineInstance
        {
            mesh = mf.sharedMesh,
            transform = mf.transform.NN().localToWorldMatrix
        };
    }

    /// <summary>    Begins a combination process. </summary>
    public void BeginCombinationProcess()
    {
        WelmeraThreadDispatcher.Register(ExecuteCombine());
    }

    private void BatchAfterCombine()
    {
        gameObject.isStatic = true;
        foreach (var child in gameObject.GetComponentsInChildren<Transform>()) child.gameObject.isStatic = true;
        StaticBatchingUtility.Combine(gameObject);
    }

    private IEnumerator ExecuteCombine()
    {
        // The dispatcher's first MoveNext stops here, so the real work begins on its following
        // Update.
        yield return null; // important!

        if (CombineMeshes)
        {
            List<MeshFilter[]> MeshFilters = GetGroupedMeshes();

            yield return null; // important!

            // Unity's overloaded equality makes this true if the component was destroyed while the
            // coroutine was suspended.
            if (this == null) throw new NullReferenceException("this");

            if (gameObject == null) throw new NullReferenceException("gameObject");

            ObjectType type = objectTypeRepo.Get(gameObject.name);

            List<GameObject> oldmodels = new List<GameObject>();
            // The original children are captured before any batch is added, so the new "Batch"
            // objects are never destroyed below.
            foreach (Transform m in gameObject.transform.NN()) oldmodels.Add(m.gameObject);


            int i = 0;
            foreach (var batch in MeshFilters)
            {
                i = CombineMesh(i, batch, type);

                processCounter++;
                if (processCounter%50 == 0) yield return null;
            }

            var first = oldmodels.FirstOrDefault();
            // Only the first child is checked for a meta entry. If it has one, an error is logged
            // and all children are removed through objectDestroyer instead of Destroy.
            bool hasMeta = first != null && MetaRepository.Dict.ContainsKey(first);
            if (hasMeta)
                Debug.LogException(new Exception("Should not have meta info " + gameObject.name));

            foreach (GameObject g in oldmodels)
            {
                if (hasMeta) objectDestroyer.Destroy(g, true);
                else Destroy(g);
            }
        }

        BatchAfterCombine();

        Destroy(this);
    }

    private int CombineMesh(int i, [NotNull] MeshFilter[] batch, [NotNull] ObjectType type)
    {
        // The post-increment names the batch with the current i and returns i+1, giving "Batch 0",
        // "Batch 1", and so on.
        GameObject go = new GameObject("Batch " + i++);

        if (go == null) throw new NullReferenceException("go");
        if (this == null) throw new NullReferenceException("this");

        go.SetParent(gameObject);

        // Types that do not draw shadows put the batch on layer 9. Shadow casting is switched off
        // on every batch's renderer regardless.
        if (!type.modelInfo.DrawShadows)
        {
            if (go.gameObject != null) go.gameObject.layer = 9;
            go.layer = 9;
        }

        MeshFilter f = go.AddComponentNotNull<MeshFilter>();

        f.mesh = new Mesh();
        // Each source mesh keeps its world placement because its localToWorldMatrix is baked into
        // the combined mesh.
        CombineInstance[] combine = batch.Select(ToCombineInstance).ToArray();
        f.mesh.CombineMeshes(combine);

        MeshRenderer r = go.AddComponentNotNull<MeshRenderer>();
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        // A custom material named in the model info, loaded from Resources, takes precedence over
        // the shared material looked up by MaterialID.
        if (!string.IsNullOrEmpty(type.modelInfo.CustomMaterial))
        {
            r.material = Resources.Load<Material>(type.modelInfo.CustomMaterial);
        }

        else r.material = objectMaterialCombiner.GetMaterial(type.modelInfo.MaterialID);

        go.isStatic = true;
        return i;
    }

    [NotNull]
    private List<MeshFilter[]> GetGroupedMeshes()
    {
        List<MeshFilter[]> groupedMeshes = new List<MeshFilter[]>();

        int cellSize = 16;

        // For a map size of 100 this gives ceil(100/16) = 7 cells per side, covering 0 to 112.
        int numCells = Mathf.CeilToInt((int)mapSize/(float)cellSize);
        List<MeshFilter>[,] filtersByCell =
            new List<MeshFilter>[numCells, numCells];
        for (int r = 0; r < numCells; r++)
        {
            for (int c = 0; c < numCells; c++)
            {
                filtersByCell[r, c] = new List<MeshFilter>();
            }
        }

        MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();

        for (int k = 0; k < filters.Length; k++)
        {
            MeshFilter filter = filters[k];
            if (filter == null) throw new NullReferenceException("filter");
            Vector3 pos = filter.transform.position;
            // Every filter must lie within the map's non-negative x/z extent. A position outside
            // it yields an index outside the array and throws.
            filtersByCell[Mathf.FloorToInt(pos.x/cellSize), Mathf.FloorToInt(pos.z/cellSize)].Add(filter);
        }

        // Groups never span cells, so two meshes one unit apart on either side of a 16-unit line
        // land in different batches.
        foreach (var cellFilters in filtersByCell)
        {
            TroToGroupTheseMeshes(cellFilters, groupedMeshes);
        }

        return groupedMeshes;
    }

    private static void TroToGroupTheseMeshes([NotNull] List<MeshFilter> remaining, [NotNull] List<MeshFilter[]> GroupedMeshes)
    {
        Dictionary<MeshFilter, Vector3> Positions = remaining.ToDictionary(e => e, e => e.SafePosition());

        while (remaining.Any())
        {
            MeshFilter start = remaining.First();

            if (start == null) throw new NullReferenceException("start");

            Vector3 startPos = Positions[start];

            // The first remaining filter seeds a group, which collects the others closer than
            // radius 3, nearest first, and appends the seed last. With a seed at the origin,
            // filters at x=2 (sqr 4) and z=2.9 (sqr 8.41) join, while one at x=3 (sqr 9) does not.
            MeshFilter[] closeFilters = remaining.Skip(1).Where(m =>
                    m != null && m.transform != null && (Positions[m] - startPos).sqrMagnitude < MaxGroupDistance2)
                .OrderBy(m => (Positions[m] - startPos).sqrMagnitude)
                .Append(start).NN().ToArray();

            GroupedMeshes.Add(closeFilters);

            // The seed is always in the group, so each pass shrinks the list and the loop ends.
            remaining.RemoveAll(closeFilters);
        }
    }

    #endregion
}
