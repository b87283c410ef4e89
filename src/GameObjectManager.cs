/*
 * Keeps one container GameObject per object type name as children of this manager. A container is
 * created on first request and reused afterwards, so spawned objects can be grouped by type. On a
 * ClearWorldRequest signal, subscribed in Initialize and dropped in Dispose, every child is passed
 * to objectDestroyer. When a MapSizeInfo is injected, the manager moves to the map centre.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

[Bind(Bind.From.NewComponentOnNewGameObject, lazy: false)]
public class GameObjectManager : MonoBehaviour, IInitializable, IDisposable
{
    [NotNull]
    Dictionary<string, GameObject> typeList = new Dictionary<string, GameObject>();

    [Inject] [NotNull] private SignalBus signalBus;
    [Inject] [NotNull] private ObjectDestroyer objectDestroyer;
    [InjectOptional] [CanBeNull] private MapSizeInfo mapSize;
    
    [Inject]
    private void Init()
    {
        if(this == null)
            throw new NullReferenceException("this");
        if(gameObject == null)
            throw new NullReferenceException("gameObject");
        if(transform == null)
            throw new NullReferenceException("transform");
        
        if(mapSize != null)
                transform.position = new Vector3((int) mapSize / 2f, 0, (int) mapSize / 2f);
    }

    private void ClearChildren()
    {
        if(this == null)
            throw new NullReferenceException("this");
        foreach (Transform child in transform)
        {
            if(child == null)
                throw new NullReferenceException("child");
            // Each child is destroyed in its own try block, so a failure is logged and the
            // remaining children are still processed.
            try {
                objectDestroyer.Destroy(child.gameObject, true);
            } catch (Exception e) {  
                Debug.LogWarning($"Error deleting {child}: " + e);
            }
        }
    }

    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CanBeNull]
    public GameObject GetParentFor([NotNull] ObjectType type)
    {
        if(type == null)
            throw new ArgumentNullException(nameof(type));
        
        if(typeList == null)
            throw new NullReferenceException("typeList");
        
        // A cached container that has been destroyed compares equal to null under Unity's check.
        // It is then rebuilt and stored under the same name through AddReplace.
        if (!typeList.ContainsKey(type.name) || typeList[type.name] == null)
        {
            var goc = new GameObject();
            if(this == null)
                throw new NullReferenceException("this");
            
            if(goc == null)
                throw new NullReferenceException("goc");
            
            if(transform == null)
                throw new NullReferenceException("transform");
            
            if(gameObject == null)
                throw new NullReferenceException("gameObject");
            
            // Parenting under this manager places every container among the children ClearChildren
            // destroys.
            goc.SetParent(gameObject);
            goc.name = type.name;
            typeList.AddReplace(type.name, goc);
        }

        var parentFor = typeList[type.name];
        if(parentFor == null)
            throw new ArgumentNullException(nameof(parentFor));
        return parentFor;
    }
    

    public void Initialize()
    {
        signalBus.Subscribe<Signal.ClearWorldRequest>(ClearChildren);
    }

    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(ClearChildren);
    }
}
