/*
 * Spawns one random item type as a child of the raft when it starts, sets it level and slightly
 * above the raft's origin, and reserves it. The item types and object factory come from injection
 * or from InjectFrom.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class BackerRaftCC : WorldObjectController<BackerRaftInfo>
{
    [Inject]
    [NotNull]
    ItemTypes itemTypes;

    [Inject]
    [NotNull]
    ObjectFactory objectFactory;

    GameObject dropObject;
    ObjectType spawnObjectType;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
        this.itemTypes = injectionFastPath.itemTypes;
        this.objectFactory = injectionFastPath.objectFactory;
    }

    void Start()
    {
        this.spawnObjectType = this.itemTypes.Random();

        this.dropObject = this.objectFactory.Create(this.spawnObjectType, this.gameObject);
        _ = this.dropObject.SetParent(this.gameObject, false);
        var dropObjectTransform = this.dropObject.transform;
        if (dropObjectTransform == null)
        {
            throw new System.NullReferenceException(nameof(dropObjectTransform));
        }

        dropObjectTransform.localRotation = Quaternion.identity;
        // Two twelfths of a unit, about 0.167, above the raft's origin.
        dropObjectTransform.localPosition = Vector3.up * (2f / 12f);

        _ = this.Reserve(this.dropObject);
    }
}
