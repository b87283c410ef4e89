/*
 * Base class for map generators: subclasses supply the terrain type name per integer tile, and the
 * base maps vector positions to tiles and looks up each type's TileInfo through objectTypeRepo.
 */
using System.Collections;
using System.Collections.Generic;
using Base;
using EntroPi;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public abstract class AbstractMapGenerator : MonoBehaviour
{
    [Inject] [NotNull] private ObjectTypeRepo objectTypeRepo;
    [NotNull] public abstract string GetTerrainType(int x, int y);

    [NotNull]
    public string GetTerrainType(Vector2 v) => GetTerrainType(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
    
    [NotNull]
    public TileInfo GetTerrainTileInfo(Vector2 v) => objectTypeRepo.Get(GetTerrainType(v)).CINN<TileInfo>();
    
    public virtual void Initialize(int seed)
    {
    }

    [NotNull]
    public virtual IEnumerator GenerateObjects()
    {
        yield break;
    }
}
