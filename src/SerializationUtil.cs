/*
 * Saves object references as their names and resolves names back to objects on load, passing
 * results through ref parameters. The ToString helpers write a GameObject name, or an empty string
 * for null, and the list forms drop null entries. The String-to helpers look names up in
 * MetaRepository.GoDict, some falling back to ZoneManager by name. They differ in how they handle
 * a missing name: some throw, others log it and skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public static class SerializationUtil
{
    public static void GameObjectToString( [CanBeNull] this GameObject gameObject, ref string rep )
    {
        rep = gameObject != null!
                  ? gameObject.name
                  : "";
    }

    /// <summary>
    /// Also writes an empty string when the behaviour's gameObject is null.
    /// </summary>
    public static void MonoBehaviourToString( [CanBeNull] this MonoBehaviour behaviour, ref string rep )
    {
        if ( behaviour != null && behaviour.gameObject != null )
        {
            rep = behaviour.gameObject.name;
        }
        else
        {
            rep = "";
        }
    }

    public static void ZoneToString( [CanBeNull] ZoneCC zone, ref string rep )
    {
        rep = zone != null!
                  ? zone.gameObject.name
                  : "";
    }

    public static void GameObjectListToString( [NotNull] IEnumerable<GameObject> gameObjects, ref System.Collections.Generic.List<string> rep )
    {
        // Order is kept and nulls are dropped, so [A, null, B] becomes ["A", "B"]; the ref list is
        // replaced with a new one.
        rep = gameObjects
              .Where( e => e != null! )
              .Select( go => go.name )
              .ToList();
    }

    public static void MonoBehaviourListToString( [NotNull] IEnumerable<MonoBehaviour> behaviours, [NotNull] ref System.Collections.Generic.List<String> rep )
    {
        if ( behaviours == null! )
        {
            throw new ArgumentNullException(nameof(behaviours));
        }

        GameObjectListToString( behaviours
                                .Where( e => e != null! )
                                .Select( mb => mb.gameObject )
                              , ref rep );
    }

    public static void ComponentListToString( [NotNull] IEnumerable<dynamic> behaviours, [NotNull] ref System.Collections.Generic.List<String> rep )
    {
        if ( behaviours == null! )
        {
            throw new ArgumentNullException(nameof(behaviours));
        }

        GameObjectListToString( behaviours
                                .NotNull()
                                .Select( mb => ( (Component) mb ).NN( "?" ).gameObject )
                              , ref rep );
    }

    /// <summary>
    /// A null or empty name leaves gameObject unchanged. A name found neither in GoDict nor among
    /// zones throws, unlike the extension Deserialize, which logs and returns null.
    /// </summary>
    public static void StringToGameObject( [CanBeNull] this string rep, ref GameObject gameObject )
    {
        if ( !string.IsNullOrEmpty( rep ) )
        {
            gameObject = MetaRepository.GoDict.SafeGetByKey( rep );
            if ( gameObject == null! )
            {
                gameObject = ZoneManager.Instance.GetByNameNonGeneric( rep )?.gameObject;
            }

            if ( gameObject == null! )
            {
                throw new NullReferenceException("gameObject " + rep);
            }
        }
    }

    /// <summary>
    /// There is no zone fallback here. A missing object is logged and behaviour keeps its previous
    /// value; a found object without a T component sets behaviour to null and is logged.
    /// </summary>
    public static void StringToMonoBehaviour<T>( [CanBeNull] this string rep, ref T behaviour ) where T : MonoBehaviour
    {
        if ( !string.IsNullOrEmpty( rep ) )
        {
            var go = MetaRepository.GoDict.SafeGetByKey( rep );
            if ( go == null! )
            {
                Debug.LogException( new Exception( "gameObject " + rep ) );
                return;
            }

            behaviour = go.GetComponent<T>();

            if ( behaviour == null! )
            {
                Debug.LogException( new Exception( "gameObject " + rep ) );
            }
        }
    }

    public static void StringToGameObjectList( [CanBeNull] System.Collections.Generic.List<string> rep, [NotNull] System.Collections.Generic.List<GameObject> gameObjects )
    {
        // The list is cleared first, so a null rep leaves the target empty rather than holding old
        // entries. Names are looked up only in GoDict, and unknown names are logged and skipped.
        gameObjects.Clear();

        if ( rep == null! )
        {
            Debug.LogException( new Exception( "Could not deserialize GameObjectList" ) );
            return;
        }

        foreach ( var r in rep.Where(e=>!string.IsNullOrEmpty(e)) )
        {
            GameObject go = MetaRepository.GoDict.SafeGetByKey( r );
            if ( go == null! )
            {
                Debug.LogException( new Exception( "go not found for " + r ) );
            }
            else
            {
                gameObjects.Add( go );
            }
        }
    }

    public static void StringToMonoBehaviourList<T>( [CanBeNull] this System.Collections.Generic.List<string> rep, [NotNull] System.Collections.Generic.List<T> behaviours ) where T : MonoBehaviour
    {
        if ( behaviours == null! )
        {
            throw new ArgumentNullException(nameof(behaviours));
        }

        behaviours.Clear();

        if ( rep == null! )
        {
            Debug.LogException( new Exception( "Could not deserialize MonoBehaviourList" ) );
            return;
        }

        // Each name tries GoDict first, then zones of type T. An object lacking T, or a name found
        // nowhere, throws and leaves the list partly filled.
        foreach ( var r in rep.Where(e=>!string.IsNullOrEmpty(e)) )
        {
            GameObject go = MetaRepository.GoDict.SafeGetByKey( r );
            if ( go != null! )
            {
                T mb = go.GetComponent<T>();

                if ( mb == null!)
                {
                    throw new NullReferenceException($"mb {r}");
                }

                behaviours.Add( mb );
            }
            else
            {
                var zone     = ZoneManager.Instance.GetByName<T>( r );
                if ( zone != null! )
                {
                    behaviours.Add( zone );
                    continue;
                }
                     
                if ( go == null! )
                {
                    throw new NullReferenceException($"go {r}");
                }
            }
        }
    }

    public static void StringToComponentList<T>( [NotNull] IEnumerable<string> rep, ref System.Collections.Generic.List<T> behaviours, bool forceNull = false) where T:class
    {
        if (rep is null) throw new ArgumentNullException(nameof(rep));

        // With forceNull, an empty rep leaves behaviours as it was, possibly null; without it, an
        // empty rep gives a new empty list. Any other call replaces behaviours with a new list.
        if( !rep.Any() && forceNull ) return;
        
        behaviours = new System.Collections.Generic.List<T>();
        

        foreach( var r in rep.Where(e=>!string.IsNullOrEmpty(e)) )
        {
            GameObject go = MetaRepository.GoDict.SafeGetByKey( r );
            if ( go != null! )
            {
                T mb = go.GetComponent<T>();

                if ( mb == null!)
                {
                    throw new NullReferenceException($"mb {r}");
                }

                behaviours.Add( mb );
            }
            else
            {
                var zone     = ZoneManager.Instance.GetByName<T>( r );
                if ( zone != null! )
                {
                    behaviours.Add( zone );
                }
                else
                {
                    // Unlike StringToMonoBehaviourList, a name found nowhere is only logged here,
                    // while an object missing T still throws.
                    Debug.LogException( new Exception($"No element found for name {r}" ) );
                }
                    
            }
        }
        
    }
}
