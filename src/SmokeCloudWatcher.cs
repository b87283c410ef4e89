/*
 * Listens for smoke cloud signals and places a pooled cloud object at the signalled spot, keeping
 * one list of inactive objects per ObjectType. SpawnCloud resolves the type and takes an object
 * from Spawn, which reuses a pooled one or creates one through objectFactory. It then positions
 * the object and restarts or adds its animation. The animation's OnDelete callback hands the
 * object to Despawn, which deactivates it and puts it back in that type's pool. Initialize
 * subscribes to the signal and Dispose removes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single, false, null, null, 1, false)]
public class SmokeCloudWatcher : IInitializable, IDisposable
{
    [Inject, NotNull] private ObjectFactory objectFactory;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private SignalBus signalBus;
    [Inject, NotNull] private WorldController worldController;
    [NotNull] private Dictionary<ObjectType, List<GameObject>> pools = new Dictionary<ObjectType, List<GameObject>>();

    /// <summary>
    /// Creates the pool for a type on first request, so callers never meet a missing key.
    /// </summary>
    [NotNull]
    private List<GameObject> GetPool([NotNull] ObjectType objectType)
    {
        if (!pools.ContainsKey(objectType)) pools.Add(objectType, new List<GameObject>());
        var gameObject = pools[objectType];

        if (gameObject == null) throw new NullReferenceException("gameObjects");

        return gameObject;
    }

    private void Despawn([CanBeNull] GameObject go, [NotNull] ObjectType type)
    {
        if (go == null) return;
        GetPool(type).Add(go);
        go.SetActive(false);
    }

    [NotNull]
    private GameObject Spawn([NotNull] ObjectType type)
    {
        // A pooled object is reused before the factory is asked; the factory is called with the
        // type's name.
        if (GetPool(type).Any())
        {
            GameObject spawn = GetPool(type).Pop();

            if (spawn == null) throw new NullReferenceException("spawn");

            return spawn;
        }

        GameObject gameObject = objectFactory.Create(type.name);

        if (gameObject == null) throw new NullReferenceException("gameObject");

        return gameObject;
    }

    private void SpawnCloud([NotNull] Signal.SmokeCloudEvent sce)
    {
        try
        {
            // Clouds spawn only while the world is finished and not being left; otherwise the
            // signal is ignored.
            if (worldController.IsLeaving) return;

            if (!worldController.IsFinished) return;

            if (objectTypeRepo == null) throw new NullReferenceException("objectTypeRepo");

            // A signal with no type falls back to the type named SmokeCloud.
            ObjectType type = objectTypeRepo.Get(sce.type ?? "SmokeCloud");

            {
                GameObject go = Spawn(type);

                if (go == null) throw new NullReferenceException("go");

                go.SetActive(true);

                Transform transform = go.transform;

                if (transform != null)
                {
                    transform.position = new Vector3(sce.position.x, sce.height, sce.position.z);
                    // Integer Random.Range excludes its upper bound, so the yaw is 0, 90, 180 or
                    // 270 degrees.
                    transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 4) * 90f, 0);
                }

                SimpleAutoAnimationCC simpleAutoAnimation = go.GetComponent<SimpleAutoAnimationCC>();

                if (simpleAutoAnimation != null)
                {
                    simpleAutoAnimation.Start();
                }
                else
                {
                    simpleAutoAnimation = go.AddComponent<SimpleAutoAnimationCC>();
                }

                // Set again on every spawn, so a reused object's callback refers to the current
                // object and type.
                if (simpleAutoAnimation != null)
                    simpleAutoAnimation.OnDelete = () => { Despawn(go, type); };
            }
        }
        catch (Exception exception)
        {
            // Errors are logged as warnings rather than rethrown, so the signal dispatch carries
            // on.
            Debug.LogWarning($"Error spawning smoke cloud: {exception}");
        }
    }

    public void Initialize()
    {
        signalBus.Subscribe<Signal.SmokeCloudEvent>(SpawnCloud);
    }

    public void Dispose()
    {
        signalBus.TryUnsubscribe<Signal.SmokeCloudEvent>(SpawnCloud);
    }
}
