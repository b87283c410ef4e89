/*
 * Records which game object each name in the exact spawner points to, and rebuilds that mapping on
 * load. Serialize walks the spawner's namedObjects and writes two parallel lists: the keys, and
 * the objects turned into strings by SerializationUtil. Deserialize clears namedObjects and
 * refills it pair by pair. The two lists must therefore stay the same length and in the same
 * order.
 */
using System;


using System.Collections.Generic;
using System.Collections;

using Zenject;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class SerializedExactSpawns {
    
    [Inject, NotNull]
    private ExactSpawner exactSpawner;

    [SerializeField]
    private List<string> names;

    [SerializeField]
    private List<string> objectNames;

    [NotNull]
    public SerializedExactSpawns Serialize(){
        this.names = new List<string>();
        this.objectNames = new List<string>();

        foreach(var entry in exactSpawner.namedObjects){
            string oname = null;
            // A null object is skipped with a warning, and its key is skipped too, so the two
            // lists stay aligned.
            if (entry.Value == null)
            {
                Debug.LogWarning(String.Format("SerializedExactSpawns.Serialize: entry.Value is null for key {0}", entry.Key));
            }
            else
            {
                SerializationUtil.GameObjectToString(entry.Value, ref oname);

                names.Add(entry.Key);
                objectNames.Add(oname);
            }
        }

        return this;
    }


    [NotNull]
    public IEnumerator Deserialize(){

        if(names!=null && objectNames != null){

            // Unequal lengths mean the pairs can no longer be matched, so loading stops before
            // namedObjects is cleared.
            if(names.Count != objectNames.Count){
                throw new ArgumentException(string.Format("{0} != {1}",names.Count,objectNames.Count));
            }
            exactSpawner.namedObjects.Clear();
            for(int i=0;i<names.Count && i<objectNames.Count;i++){

                var name = names[i];

                GameObject go=null;
                SerializationUtil.StringToGameObject(objectNames[i],ref go);

                // A null name or an unresolved object throws partway through the loop, leaving
                // namedObjects holding only the pairs restored so far.
                if(name == null)
                    throw new NullReferenceException("name");
                if(go==null)
                    throw new NullReferenceException("go");
                    
                exactSpawner.namedObjects.Add(name,go);

            }
            
        }

        yield return null;
    }
}
