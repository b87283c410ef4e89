/*
 * Saves every zone with its tiles, its given name and the settings specific to its kind, and
 * recreates the zones on load. Serialize builds one ZoneItem per zone. Logistics or output links
 * are turned into strings by SerializationUtil, and the stockpile filter is stored as JSON.
 * Deserialize creates each zone through the zone manager, adds its tiles one by one and applies
 * the stockpile, farm or pasture settings. It schedules link restoration through
 * DelayedDeserializationBehaviour, so links are looked up only when that queue runs. A failure in
 * one zone is logged and the rest still load.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;
[Serializable]
public class SerializedZones {

    [Inject, NotNull]
    private ZoneManager zoneManager;
    
    [Inject, NotNull]
    private ObjectTypeRepo objectTypeRepo;

    /// <summary>
    /// The list starts empty and Serialize appends to it without clearing. Calling Serialize twice
    /// on one instance therefore stores every zone twice.
    /// </summary>
    [NotNull, SerializeField]
    private List<ZoneItem> zoneitems = new List<ZoneItem>();

    [NotNull]
    public SerializedZones Serialize(){
        this.Inject();

        foreach(var z in zoneManager.AllZones()){
            if(z==null)
                continue;
            
            // Zones that are none of the three kinds below keep this list empty.
            var logisticspath = new List<string>();
            
            if(z is StockpileZoneCC s){
                SerializationUtil.ComponentListToString(s.logisticsTargets,ref logisticspath);
            }
            
            if(z is FarmZoneCC fz){
                SerializationUtil.ComponentListToString(fz.outputStockpiles,ref logisticspath);
            }
            if(z is PastureZoneCC pz){
                SerializationUtil.ComponentListToString(pz.outputStockpiles,ref logisticspath);
            }
            
            var name = z.gameObject.name;
            var givenName = z.givenname;
                	
            var typename = z.type.name;
            
            // Fields that do not apply to the zone's kind get fallbacks: priority 3, both flags
            // false, and null plant and animal names.
            var zoneitem = new ZoneItem(name,givenName,typename, logisticspath,z.tiles.Select(t => (Vector3)t).ToList(),JsonUtility.ToJson((z as StockpileZoneCC)?.typeFilter).NN("ToJSON1"),(z as FarmZoneCC)?.planttype?.name, (z as PastureZoneCC)?.animalType?.name,((z as StockpileZoneCC)?.priority ?? 3),((z as StockpileZoneCC)?.UseTypeFilterToRequest ?? false),(z as StockpileZoneCC)?.ForbidUsage ?? false);
            zoneitems.Add(zoneitem);
        }

        return this;
    }


    [NotNull]
    public IEnumerator Deserialize(){
        this.Inject();

        foreach(var zi in zoneitems){
            try {
                var zc = zoneManager.CreateNewZone(zi.name,zi.type);
                
                if(!String.IsNullOrEmpty(zi.givenname)){
                    zc.givenname = zi.givenname;
                }

                zc.gameObject.name = zi.name;
                // Tiles were saved as Vector3 and are looked up by x and z, so the y component is
                // ignored.
                var tiles = zi.tiles.Select((Vector3 t) => TileManager.Get(in t.x,in t.z)).ToList();

                foreach(var tile in tiles){
                    // A repeated tile aborts this zone. The exception is caught below and logged,
                    // and the zone already exists with the tiles added before the repeat.
                    if(zc.tiles.Contains(tile)){
                        throw new Exception(string.Format("Duplicate tile {0}",tile));
                    }
                    zc.AddTiles(new [] {tile},false);
                }
                
                zc.requireUpdate = true;
                
                if(zc is StockpileZoneCC stockpile){
                    DeserializeStockpile(zi,stockpile);
                }
                
                if(zc is FarmZoneCC farm){
                    DeserializeFarmZone(zi,farm);
                }
                
                if(zc is PastureZoneCC pasture){
                    DeserializePastureZone(zi,pasture);
                }
            }catch(Exception e){
                Debug.LogException(new Exception("Error deserializing zone "+ zi.name,e));
            }
        }
        yield return null;
    }

    /// <summary>
    /// A type lookup failure is logged on its own, so a bad animal name still lets the output links
    /// be scheduled.
    /// </summary>
    private void DeserializePastureZone([NotNull] ZoneItem zi, [NotNull] PastureZoneCC zc) {
        try {
            if(!String.IsNullOrEmpty(zi.animaltype)){
                zc.animalType = objectTypeRepo.Get(zi.animaltype);
            }
        } catch(Exception e){
            Debug.LogException(new Exception("Error deserializing animaltype",e));
        }
	        
        DelayedDeserializationBehaviour.Schedule(() =>{
            // The scheduled action replaces outputStockpiles with a fresh collection and fills it
            // only from the stored strings.
            zc.outputStockpiles = new StockpileCollection();
            var linkDest = new List<IGoodContainer>();
            
            SerializationUtil.StringToComponentList<IGoodContainer>(zi.outputs,ref linkDest);

            foreach(var container in linkDest){
                zc.outputStockpiles.Add(container);
            }
        });
    }

    /// <summary>
    /// Works like the pasture case, using the plant type instead of the animal type.
    /// </summary>
    private void DeserializeFarmZone([NotNull] ZoneItem zi, [NotNull] FarmZoneCC zc) {
        try {
            if(!String.IsNullOrEmpty(zi.planttype)){
                zc.planttype = objectTypeRepo.Get(zi.planttype);
            }
        } catch(Exception e){
            Debug.LogException(new Exception("Error deserializing planttype",e));
        }
	        
        DelayedDeserializationBehaviour.Schedule(() =>{
            zc.outputStockpiles = new StockpileCollection();
            var linkDest = new List<IGoodContainer>();
            
            SerializationUtil.StringToComponentList<IGoodContainer>(zi.outputs,ref linkDest);

            foreach(var container in linkDest){
                zc.outputStockpiles.Add(container);
            }
        });
    }

    private static void DeserializeStockpile([NotNull] ZoneItem zi, [NotNull] StockpileZoneCC zc) {
        // Settings are applied only when both the filter JSON and the output strings were stored;
        // otherwise the stockpile keeps the values it was created with.
        if(zi.typefilter != null && zi.outputs != null){
            zc.typeFilter = JsonUtility.FromJson<ObjectTypeFilter>(zi.typefilter).NN("typeFilter");
            zc.UseTypeFilterToRequest = zi.reqfromlog;
            zc.priority = zi.priority;
            zc.ForbidUsage = zi.forbidUsage;
            DelayedDeserializationBehaviour.Schedule(() =>{
                DeserializeLinks(zi, zc);
            });
        }
    }

    private static void DeserializeLinks([NotNull] ZoneItem zi, [NotNull] StockpileZoneCC zc) {
        List<ILogisticsClient> linkDest = new List<ILogisticsClient>();
        SerializationUtil.StringToComponentList<ILogisticsClient>(zi.outputs,ref linkDest);

        foreach(var container in linkDest){
            // Resolved targets are added to logisticsTargets as it stands; the collection is not
            // cleared first.
            zc.logisticsTargets.Add(container);
        }
        
    }
}
