/*
 * Counts one cargo type in three numbers: content is the units held, tounload the units ordered
 * for unloading, and beingunloaded the units already planned. An order is raised by
 * TryToIssueUnloadOrder. MarkUnloadAsPlanned then shifts one unit from tounload to beingunloaded,
 * and TryExecuteUnload takes it out of content, while CancelMarkUnloadAsPlanned reverses the
 * middle step. Every count change fires ShipCargoChanged except AddUnit.
 */
using System;
using Zenject;
using UnityEngine;
using JetBrains.Annotations;
using Signal;

[Serializable]
public class ItemStorage : ISerializationCallbackReceiver
{
    [Inject]
    [NotNull]
    private SignalBus signalBus;

    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    public string type;
    private ObjectType _objectType;
    /// <summary>
    /// Resolved lazily from the type name and cached. It injects itself if the repo is missing and
    /// throws when the name or the repo is absent.
    /// </summary>
    public ObjectType objectType
    {
        get
        {
            if (_objectType == null)
            {
                if (type == null)
                    throw new NullReferenceException(nameof(type));
                if (objectTypeRepo == null)
                {
                    this.Inject();
                    if (objectTypeRepo == null)
                        throw new NullReferenceException(nameof(objectTypeRepo));
                }

                _objectType = objectTypeRepo.Get(type);
            }

            return _objectType;
        }
    }
    public int content;
    public int tounload;
    public int beingunloaded;

    public void IssueOrderToUnloadAll()
    {
        // Orders every unit not already in progress; for example, content 10 with 2 being unloaded
        // sets tounload to 8.
        tounload = content - beingunloaded;
        signalBus?.Fire<ShipCargoChanged>();
    }

    public void IssueOrderToHaltUnloadAll()
    {
        tounload = 0;
        signalBus?.Fire<ShipCargoChanged>();
    }

    public void TryToCancelUnloadOrder()
    {
        if (tounload > 0)
        {
            tounload--;
            signalBus?.Fire<ShipCargoChanged>();
        }
    }

    public void TryToIssueUnloadOrder()
    {
        if (CanUnload())
        {
            tounload++;
            signalBus?.Fire<ShipCargoChanged>();
        }
    }

    /// <summary>
    /// Ordered plus in-progress units must stay below content. For example, content 10 with
    /// tounload 3 and beingunloaded 2 sums to 5, which still allows another order.
    /// </summary>
    [Pure]
    public bool CanUnload() => tounload + beingunloaded < content;

    public bool TryExecuteUnload()
    {
        if (content > 0)
        {
            content--;
            beingunloaded--;
            signalBus?.Fire<ShipCargoChanged>();
            // Like the other signals, this one is fired with a null check on signalBus.
            signalBus?.Fire<ItemUnLoadedFromShip>();
            return true;
        }

        return false;
    }

    public void MarkUnloadAsPlanned()
    {
        beingunloaded++;
        tounload--;
        signalBus?.Fire<ShipCargoChanged>();
    }

    public void AddUnit() => content++;

    public void CancelMarkUnloadAsPlanned()
    {
        tounload++;
        beingunloaded--;
        signalBus?.Fire<ShipCargoChanged>();
    }
    public void OnBeforeSerialize()
    {

    }

    /// <summary>
    /// Injects again so that signalBus and objectTypeRepo are set on deserialized instances.
    /// </summary>
    public void OnAfterDeserialize() => this.Inject();
}
