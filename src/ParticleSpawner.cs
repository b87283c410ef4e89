/*
 * Spawns particle effect prefabs from Resources as children of its own GameObject when a
 * ParticleColorEvent signal arrives, and removes them all on a ClearWorldRequest signal.
 * Subscriptions are made in Initialize and removed in Dispose.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, (short)1)]
public class ParticleSpawner : MonoBehaviour, IInitializable, System.IDisposable
{
    [Inject, JetBrains.Annotations.NotNull]
    private SignalBus signalBus;

    private void Spawn([JetBrains.Annotations.NotNull] string _name, Vector3 position, Quaternion rotation)
    {
        // Prefabs are expected at particles/<name>/<name> inside a Resources folder.
        var particleSystemPrefab = Resources.Load<GameObject>("particles/" + _name + "/" + _name);

        // Unity reports a destroyed component as equal to null, so a spawn after destruction
        // throws here.
        if (this == null)
        {
            throw new System.NullReferenceException("this");
        }

        // The prefab is instantiated under this transform so OnClear can remove it. The requested
        // rotation is applied to the particle system found below the prefab root, not to the root
        // itself.
        var particleSystem = Instantiate(particleSystemPrefab, position, Quaternion.identity, transform).NN().GetComponentInChildren<ParticleSystem>();

        if (particleSystem == null)
        {
            throw new System.ArgumentNullException("particlesystem");
        }

        particleSystem.transform.NN().rotation = rotation;
    }

    public void Initialize()
    {
        signalBus.Subscribe<Signal.ParticleColorEvent>(OnParticleEvent);
        signalBus.Subscribe<Signal.ClearWorldRequest>(OnClear);
    }

    private void OnClear()
    {
        if (this != null && gameObject != null)
        {
            gameObject.ClearChildren();
        }
    }

    private void OnParticleEvent([JetBrains.Annotations.NotNull] Signal.ParticleColorEvent obj)
    {
        Spawn(obj.name.NN(), obj.position, obj.rotation);
    }

    #region IDisposable Support

    public void Dispose()
    {
        // TryUnsubscribe does not throw when a subscription is absent.
        signalBus.TryUnsubscribe<Signal.ParticleColorEvent>(OnParticleEvent);
        signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(OnClear);
    }

    #endregion
}
