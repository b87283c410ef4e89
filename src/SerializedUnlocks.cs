/*
 * Saves the names of the object types the player can currently construct and unlocks them again on
 * load. Serialize stores the name of each constructable type. Deserialize resolves every name
 * through the repository and adds it with SafeAdd, logging any name that fails and moving on to
 * the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Zenject;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class SerializedUnlocks  {

    [Inject, NotNull]
    private UnlockChecker unlockChecker;

    [Inject, NotNull]
    private ObjectTypeRepo objectTypeRepo;    

    [SerializeField, ItemNotNull]
    private List<string> unlockedBuildings;

    [NotNull]
    public SerializedUnlocks Serialize(){
        unlockedBuildings = unlockChecker.ConstructableObjectTypes.Select(ot => ot.name).ToList();
        return this;
    }

    [NotNull]
    public IEnumerator Deserialize(){

        // Unlike some sibling classes, this does not call Inject, so the fields must already be
        // injected before Deserialize runs.
        if(unlockedBuildings!=null){
            foreach(var unlockedBuilding in unlockedBuildings){
                try {
                    var objectType = objectTypeRepo.Get(unlockedBuilding);

                    unlockChecker.ConstructableObjectTypes.SafeAdd(objectType);

                } catch(Exception e){
                    Debug.LogException(new Exception("Error deserializing lock "+unlockedBuilding,e));
                }
            }
        }

        yield return null;
    }
}
