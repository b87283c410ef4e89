/*
 * Copies the game's global state into plain fields and back: game type, tutorial number, money
 * values, the won flag, current island, cargo types and colonist data. Serialize reads these from
 * the injected GlobalInfo and stores cargo types by name. Deserialize writes each field back and
 * resolves the cargo names through the object type repository. The serialization callback methods
 * do nothing.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Zenject;
using System.Linq;
[Serializable]
public class SerializedGlobalInfo : UnityEngine.ISerializationCallbackReceiver {
    public List<SerializableActorData> colonists;

    public GlobalInfo.GameType gameType;
    public int tutorialNum;

    public int money;
    public int currentIslandNum = -1;
    public int moneyOnMapstart = -1;

    public bool mapWon;
    
    [Inject, NotNull]
    private GlobalInfo globalInfo;
    
    [Inject, NotNull]
    private ObjectTypeRepo objectTypeRepo;
    
    public List<string> _cargotypes;

    [NotNull]
    public SerializedGlobalInfo Serialize(){
        this.Inject();
        if(globalInfo==null){
            throw new NullReferenceException("globalInfo");
        }
        if(objectTypeRepo==null){
            throw new NullReferenceException("objectTypeRepo");
        }
        
        // Null cargo entries are dropped, so the restored cargo list can be shorter than the one
        // in play when it was saved.
        this._cargotypes = globalInfo.GetCargo().Where(e=>e!=null).Select(e => e.name).ToList().ToList();

        var serializableActorDatas = globalInfo.GetColonists();
        if(serializableActorDatas==null){
            throw new NullReferenceException("serializableActorDatas");
        }
        this.colonists = serializableActorDatas.ToList();

        this.gameType = globalInfo.gameType;
        this.money = globalInfo.Money;
        this.moneyOnMapstart = globalInfo.MoneyOnMapStart;
        this.tutorialNum = globalInfo.tutorialNum;
        this.mapWon = globalInfo.won;
		this.currentIslandNum = globalInfo.currentIsland;

        return this;
    }

    public void Deserialize(){
        this.Inject();
        globalInfo.gameType = gameType;
        globalInfo.tutorialNum = tutorialNum;
        globalInfo.Money = money;
        globalInfo.MoneyOnMapStart = moneyOnMapstart;
        globalInfo.won = mapWon;

        globalInfo.currentIsland = currentIslandNum;
        if(_cargotypes != null){
            // Cargo is replaced, not merged. Each stored name goes through SafeGet, and whatever
            // SafeGet returns is added.
            globalInfo.GetCargo().Clear();
            for(int i=0; i<_cargotypes.Count; i++){
                var type = objectTypeRepo.SafeGet(_cargotypes.ElementAt(i));
                globalInfo.GetCargo().Add(type);
            }
        }

        if(colonists!=null){
            // globalInfo is given this object's list by reference. When the list is null, the
            // colonist data already in globalInfo is kept.
            globalInfo.colonistData = colonists;
        }

    }

    public void OnBeforeSerialize(){
        
    }
        
    public void OnAfterDeserialize(){      
        
    }
}
