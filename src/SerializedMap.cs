/*
 * Saves the map description, each tile's type and reservation counts, and the day-night time, then
 * rebuilds the map from them. Serialize stores the MapInfo as JSON. It walks the grid into a flat
 * array of tile type names plus four parallel lists: x, y and the two reservation counts.
 * Deserialize restores the time and copies the JSON map into the injected MapInfo. It then builds
 * the tiles, passing on each step of the builder as one yield, and finally reapplies the
 * reservation counts. When no tile array was stored, tiles are generated by the map-generation
 * factory instead.
 */
using System;
using Zenject;
using System.Collections.Generic;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class SerializedMap {

    [Inject, NotNull]
    private MapSizeInfo mapSize;

    [Inject, NotNull]
    private TileFactoryFromMapGeneration tileFactoryMG;
    
    [Inject, NotNull]
    private TileFactoryFromFile tileFactoryFile;

    [Inject, NotNull]
    public MapInfo map;

    [InjectOptional]
    private DayNight dayNight;

    public string _mapInfo;
    public string[] _tiles;
    public List<int> _reservedX;
    public List<int> _reservedY;
    public List<int> _reservedRes;
    public List<int> _reservedResH;
    public float time;

    [NotNull]
    public SerializedMap Serialize(){
        this.Inject();
        if(map==null){
            throw new NullReferenceException("map");
        }

        if(map.CI<MapSizeInfo>()==null){
            throw new ArgumentException("No MapSizeInfo in scenario "+map.name);
        }
            

        _mapInfo = JsonUtility.ToJson(map);

        if(String.IsNullOrEmpty(_mapInfo))
            throw new NullReferenceException("Serialize._mapInfo");
        
        if(dayNight!=null){
            time = dayNight.time;
        }
        
        // (int)mapSize is the edge length. On a 64-wide map the array holds 64*64 = 4096 names.
        _tiles = new string[(int)mapSize*(int)mapSize];
        _reservedX = new List<int>();
        _reservedY = new List<int>();
        _reservedRes = new List<int>();
        _reservedResH = new List<int>();

        // i runs with x as the outer loop, so tile (x, y) lands at x*size + y. For example, (2, 5)
        // on a 64-wide map is entry 133. Whatever reads _tiles has to use the same order.
        int i = 0;
        for(int x = 0; x<(int)mapSize; x++){
            for(int y=0; y<(int)mapSize; y++){
                var tile = TileManager.tiles[x, y];
                if(tile == null){
                    throw new ArgumentNullException("tile");
                }
                _tiles[i++] = tile.type.name;

                _reservedX.Add(x);
                _reservedY.Add(y);
                _reservedRes.Add(tile.reservationCount);
                _reservedResH.Add(tile.reservationCountHarbour);
            }
        }

        return this;
    }

    [NotNull]
    public IEnumerator Deserialize(){
        if(dayNight!=null){
            dayNight.time = time;
        }

    
        if(!String.IsNullOrEmpty(_mapInfo)){
            var loaded_map = JsonUtility.FromJson<MapInfo>(_mapInfo);

            if(loaded_map==null)
                throw new NullReferenceException("loaded_map");
                
            // Values are copied into the existing injected MapInfo rather than replacing it, so
            // code holding that reference sees the loaded map.
            map.CopyFrom(loaded_map);

            if(loaded_map.CI<MapSizeInfo>()==null){
                throw new ArgumentException("No MapSizeInfo in loaded_map "+map.name);
            }
            if(map.CI<MapSizeInfo>() == null)
            {
                throw new ArgumentException("No MapSizeInfo in map " + map.name);
            }
        }
        else 
        {
            throw new Exception("_mapInfo not defined");
        }    


        if(_tiles == null){
            Debug.LogWarning("Legacy deserialization");
            // Legacy path for old save games.
            var taskMG = tileFactoryMG.BuildMap(false,false,true);
            // Each step of the build enumerator is passed on as one yield, so whoever drives
            // Deserialize advances the build step by step.
            while(taskMG.MoveNext()){
                yield return null;
            }
        } else {
            var taskExecute = tileFactoryFile.BuildTilesFromStringArray(_tiles);
            if(taskExecute == null)
                throw new NullReferenceException("taskExecute");
            while(taskExecute.MoveNext()){
                yield return null;
            }
        }

        // Counts are reapplied only when all four lists exist. The loop is bounded by
        // _reservedRes.Count, so the other three lists must be at least that long.
        if(_reservedRes!=null && _reservedResH!=null && _reservedX!=null && _reservedY!=null)
        for(int i=0;i<_reservedRes.Count;i++){
            var tile = TileManager.GetNotNull(_reservedX[i],_reservedY[i]);
            tile.reservationCount = _reservedRes[i];
            tile.reservationCountHarbour = _reservedResH[i];
        }
    }
}
