/*
 * Holds one game object's saved form: its type, name, placement, faction, mining and spawn data,
 * and the state of each component that implements ISerializeComponent. FromWorld captures a live
 * object. Loading goes through DeserializeBase, which creates and registers the object and sets
 * go, then DeserializeComponents, which restores component state onto go, then FinalizeObject,
 * which runs the build finalizer. Dependencies are not container-injected; FastInject copies them
 * from an InjectionFastPath, and it must run before any of the three load steps.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AI;
using Zenject;
using Object = UnityEngine.Object;

[Serializable]
public class SerializableWorldObject
{
    [NotNull] private ObjectFactory               objectFactory     = null!;
    [NotNull] private MetaRepositoryRegistrationService metaRepository    = null!;
    [NotNull] private DiContainer                 diContainer       = null!;
    [NotNull] private InjectionFastPath               injectionFastPath = null!; //DiProcessing Fastway
    [NotNull] private ObjectTypeRepo              objectTypeRepo    = null!;
    [NotNull] private UnlockChecker               unlockChecker     = null!;
    [NotNull] private ObjectBuildFinalizer        buildFinalizer    = null!;
    [NotNull] private NextFrameManager5               nextFrameManager5 = null!;

    public string name;
    public string type;
    public string givenname;
    public string spawnOnMine;
    public System.Collections.Generic.List<String> mineableContentLeft;
    public bool    mineableContentLeftNull;
    public System.Collections.Generic.List<String> additionalSpawns;
    public int     prefabNum;
    public Faction faction;
    public Vector3 position;
    public Quaternion rotation;
    public bool randemMiningContent;

    public System.Collections.Generic.List<SerializableComponent> components;

    /// <summary>
    /// Set by DeserializeBase; DeserializeComponents and FinalizeObject both work on it, so they
    /// must be called after it.
    /// </summary>
    public GameObject go;
    
    //factory pattern
    public void FastInject([NotNull] InjectionFastPath _injectionFastPath)
    {
        injectionFastPath = _injectionFastPath;
        objectFactory     = injectionFastPath.objectFactory;
        metaRepository    = injectionFastPath.metaRepository;
        diContainer       = injectionFastPath.diContainer;
        objectTypeRepo    = injectionFastPath.objectTypeRepo;

        // unlockChecker is the only dependency checked for null here; if it is missing, this
        // throws ArgumentNullException.
        unlockChecker = injectionFastPath.unlockChecker??throw new ArgumentNullException("unlockchecker");

        buildFinalizer    = injectionFastPath.buildFinalizer;
        nextFrameManager5 = injectionFastPath.nextFrameManager5;
    }

    
    //factory method
    [NotNull]
    public static SerializableWorldObject FromWorld([NotNull] InjectionFastPath _injectionFastPath,  [NotNull] GameObject go)
    {
        if ( go == null!)
        {
            throw new ArgumentNullException(nameof(go));
        }

        MetaInfo meta = go.Meta() ;

        // mineableContentLeftNull keeps a null list apart from an empty one; DeserializeBase
        // restores null when the flag is set.
        var result = new SerializableWorldObject
        {
            position               = go.SafePosition(),
            rotation               = go.SafeRotation(),
            name                   = go.name,
            type                   = go.GetObjectType().name,
            faction                = meta.faction,
            givenname              = meta.givenname,
            prefabNum              = meta.prefabNum,
            randemMiningContent    = meta.randomMineableContent,
            mineableContentLeft    = meta.mineableContentLeft,
            mineableContentLeftNull = meta.mineableContentLeft == null,
            spawnOnMine            = meta.SpawnOnMine,
            components             = new System.Collections.Generic.List<SerializableComponent>(),
            additionalSpawns       = meta.additionalSpawns.Serialize()
        };

        result.FastInject(_injectionFastPath);
        // Each component is serialized on its own, so one that throws is logged and left out while
        // the rest are still saved.
        foreach ( var c in (go.GetComponents<ISerializeComponent>()).NN( "GetComponents" ) )
        {
            try
            {
                result.components.Add( new SerializableComponent().Serialize( c ) );
            }
            catch ( Exception e )
            {
                Debug.LogException( new Exception( $"Error serializing {c}", e ) );
            }
        }

        return result;
    }

    //the prefab instantiate
    public void DeserializeBase()
    {
        if ( type == null! )
        {
            throw new NullReferenceException(nameof(type));
        }

        // The factory receives only x, z and the yaw angle, so the full saved position and
        // rotation are written onto the transform afterwards.
        go = objectFactory.Create( type, position.x,  position.z, null, 0, rotation.eulerAngles.y, prefabNum, faction );
        
        if ( go == null! )
        {
            throw new System.NullReferenceException(nameof(go));
        }

        // The new object is unregistered from its tile and the meta repository, then renamed and
        // moved, then registered again in the meta repository with the saved type, faction and
        // prefab number. Its tile is next touched by RegisterDrop below.
        TileManager.Get( in go )
          ?.Unregister( in go ); //remove from Grid World
        metaRepository.UnRegister( go );             //remove from old metaRepo
        go.name = name ?? throw new System.NullReferenceException(nameof(name));
                                                 
        go.transform.NN( "?" ).position = position;
        go.transform.NN( "?" ).rotation = rotation;

        metaRepository.Register( go, objectTypeRepo.Get( type ), faction, prefabNum );

        MetaInfo metaInfo = go.Meta();

        // A null givenname is logged, and the givenname already on the meta info is left as it is.
        if (givenname == null)
        {
            Debug.LogException(new Exception("Given name is null for " + name));
        }
        else
        {
            metaInfo.givenname = givenname;
        }
        

        metaInfo.mineableContentLeft = mineableContentLeft;
        if ( mineableContentLeftNull ) metaInfo.mineableContentLeft = null;

        metaInfo.randomMineableContent = randemMiningContent;

        metaInfo.SpawnOnMine = spawnOnMine;

        // The lookup is deferred to DelayedDeserializationBehaviour, which
        // SerializableRepresentationOfGameState executes after all parts are restored; at that
        // point the meta list is rebuilt as a new list.
        if( additionalSpawns != null )
        {
            DelayedDeserializationBehaviour.Schedule(() =>
            {
                metaInfo.additionalSpawns = new System.Collections.Generic.List<GameObject>();
                SerializationUtil.StringToGameObjectList( additionalSpawns, metaInfo.additionalSpawns );
            });
            
        }
        
        //force unlocks:
        TileManager.Get( in go )?.RegisterDrop(go);
        // The callback checks again that go still exists, and registers its type with
        // unlockChecker only if its tile belongs to the player faction at that time.
        nextFrameManager5.Register( () =>
        {
            if ( go != null )
            {
                if ( TileManager.Get( in go )?.faction == Faction.Player )
                {
                    unlockChecker.RegisterType( go );
                }
            }
        } );
    }

    public void DeserializeComponents()
    {
        if ( components == null! )
        {
            throw new System.NullReferenceException(nameof(components));
        }

        // Each saved component gets the container and fast path before its Deserialize runs; one
        // that throws is logged and the rest still load.
        foreach ( var s in components )
        {
            try
            {
                s.diContainer = diContainer;
                s.injectionFastPath = injectionFastPath;
                s.Deserialize( go );
            }
            catch ( Exception e )
            {
                Debug.LogException( new Exception( $"Error deserializing {s}", e ) );
            }
        }
    }

    public void FinalizeObject()
    {
        if ( go == null! )
        {
            throw new System.NullReferenceException(nameof(go));
        }

        // Objects still carrying ConstructionJobCC skip the build finalizer.
        if ( go.GetComponent<ConstructionJobCC>() == null ) buildFinalizer.Process( go );
    }
}
