/*
 * Holds a track position tied to its TrackCC and converts implicitly to Vector3. The controller
 * reference is saved as a string before serialization and resolved back through a scheduled
 * callback after deserialization.
 */
using System;
using UnityEngine.Serialization;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class TrackPoint : ISerializationCallbackReceiver
{
    public Vector3 pos;

    [NotNull] public TrackCC trackController;

    public static implicit operator Vector3([NotNull] TrackPoint tp) => tp.pos;

    public TrackPoint(Vector3 pos, [NotNull] TrackCC trackController)
    {
        this.pos = pos;
        this.trackController = trackController;
        // ReSharper disable once JoinNullCheckWithUsage
        if (trackController == null)
            throw new System.ArgumentNullException(nameof(trackController));
    }

    [SerializeField] string _trackController;

    public void OnBeforeSerialize()
    {
        SerializationUtil.MonoBehaviourToString(trackController, ref _trackController);
    }

    public void OnAfterDeserialize()
    {
        // The lookup is scheduled rather than done inside the deserialization callback itself.
        DelayedDeserializationBehaviour.Schedule(() =>
        {
            SerializationUtil.StringToMonoBehaviour(_trackController, ref trackController);
        });
    }
}
