/*
 * Base classes for MonoBehaviour controllers bound to an ObjectType. The untyped base stores that
 * type and gives a position that is guarded against destroyed objects. The generic subclass
 * resolves a typed ComponentInfo from it, either through InitType or through Init with both values
 * given. After Unity deserialization it runs fast-path injection and schedules
 * OnDelayedDeserialize for later.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public abstract class MetaWorldObjectController : MonoBehaviour, ISerializeComponent, IDynamicRepo
{
    [NotNull] public ObjectType objectType;

    public abstract void InitType([NotNull] ObjectType objectType);
    public abstract void InjectFrom([NotNull] InjectionFastPath injectionFastPath);

    public Vector3 GetCenter() {
        // Unity's overloaded == makes a destroyed component compare equal to null, so a destroyed
        // controller yields the origin instead of throwing.
        if (this == null || transform == null) return new Vector3();
        return transform.position;
    }
}

[Serializable]
public abstract class WorldObjectController<T> : MetaWorldObjectController, ISerializationCallbackReceiver where T : ComponentInfo
{
    [NonSerialized] [NotNull] public T type;

    public override void InitType(ObjectType _objectType)
    {
        objectType = _objectType;

        try
        {
            // If CINN throws, only a warning is logged: objectType has already been replaced while
            // type keeps its previous value.
            type = objectType.CINN<T>();
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Error at initType {_objectType} for type {typeof(T)}: {e}");
        }
    }

    public virtual void Init([NotNull] T __type, [NotNull] ObjectType __objectType)
    {
        type = __type ?? throw new ArgumentNullException(nameof(__type));
        objectType = __objectType ?? throw new ArgumentNullException(nameof(__objectType));
    }

	[CanBeNull]
	[ContractAnnotation("null => null; notnull => notnull")]
    public SubTile GetSubTileForHeight([CanBeNull] Tile tile) {
        // Heights above 0.5 pick the high sub-tile, and exactly 0.5 or below picks the low one; a
        // null tile gives null either way.
        return !(this.SafePosition().y > 0.5f)
            ? tile?.SubTileLow
            : tile?.SubTileHigh;
    }

    public virtual void OnBeforeSerialize() {
    }

    public virtual void OnAfterDeserialize()
    {
        ExtInjection.InjectFastPath(this);
        try
        {
            // A failure to queue the delayed hook is rethrown with the object's name and type
            // attached.
            DelayedDeserializationBehaviour.Schedule(OnDelayedDeserialize);
        }
        catch (Exception e)
        {
            throw new Exception($"Error deserialising object controller {gameObject.name} of type {type}.", e);
        }
    }

    public virtual void OnDelayedDeserialize() {
    }

    public virtual Vector3 WarningFlagPosition() {
        if (this == null) return Vector3.zero;
        // num stays 1 when objectType is missing and is otherwise Size - 1. A Size 3 object gets
        // num 2 and a flag at position + (-1, 0, 1), and a Size 1 object gets its flag at its own
        // position.
        var num = 1;
        if (objectType != null)
            num = objectType.baseInfo.Size - 1;
        if (transform == null) return Vector3.zero;
        return transform.position + new Vector3(-0.5f * num, 0f, 0.5f * num);
    }
}
