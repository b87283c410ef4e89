/*
 * Saves every world object whose type is marked serializable and recreates those objects on load
 * in three passes. Serialize builds a SerializableWorldObject snapshot from each object in the tag
 * repository. Deserialize announces a loading phase, then runs base deserialization for all
 * objects, then component deserialization, then finalisation. Each pass therefore sees every
 * object already through the previous step. A failure in one object is logged and the others
 * continue. After the passes, queued delayed work runs and the optional track segment manager is
 * invalidated.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using System.Collections;

using Zenject;

using System.Linq;

[Serializable]
public class SerializedGameObjects {
    

    [Inject, NotNull]
    private TagRepo tagRepo;
    
    [Inject, NotNull]
    private DiContainer diContainer;

    [Inject, NotNull]
    private SignalBus signalBus;

    [Inject, NotNull]
    private Localization localization;

    [Inject, NotNull]
    private InjectionFastPath injectionFastPath;

    [InjectOptional]
    private TrackSegmentManager trackSegmentManager;

    public List<SerializableWorldObject> objects;

    [NotNull]
    public SerializedGameObjects Serialize(){
        this.Inject();

        this.objects = tagRepo.ALLTHEOBJECTS.Where(go => go != null && go.Meta().type.baseInfo.Serializable).Select(go => SerializableWorldObject.FromWorld(injectionFastPath, go)).NotNull().ToList();


        return this;
    }

    [NotNull]
    public IEnumerator Deserialize(){

        signalBus.Fire(new Signal.LoadingPhaseChanged(localization.Get("LoadingPhase.InitialisingObjects")));

        // A missing list stops loading, while a null entry in the list is only logged and skipped.
        if(objects==null){
            throw new NullReferenceException("objects");
        }

        foreach (var o in objects)
        {
            if(o == null){
                Debug.LogException(new Exception("Null object in Deserialize 1"));
                continue;
            }
            // Injection happens only in this first pass, so the component and finalise passes rely
            // on it already being done.
            o.FastInject(injectionFastPath);
            try {
                o.DeserializeBase();
            } catch(Exception e){
                Debug.LogException(new Exception("error deserializing object "+o.name+": ",e));
            }
        }
        foreach (var o in objects)
        {
            if(o == null){
                Debug.LogException(new Exception("Null object in Deserialize 2"));
                continue;
            }
            try {
                o.DeserializeComponents();
            } catch(Exception e){
                Debug.LogException(new Exception("error deserializing component "+o.name,e));
            }
        }
        foreach (var o in objects)
        {
            if(o == null){
                Debug.LogException(new Exception("Null object in Deserialize 3"));
                continue;
            }
            try {
                o.FinalizeObject();
            } catch(Exception e){
                Debug.LogException(new Exception("error finalizing object "+o.name,e));
            }
        }

        // Runs the work queued through DelayedDeserializationBehaviour.Schedule, now that every
        // object has been finalised.
        DelayedDeserializationBehaviour.Execute();

        if(trackSegmentManager!=null){
            trackSegmentManager.Invalidate();
        }

        yield return null;
    }
}
