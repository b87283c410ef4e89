/*
 * Controller of a tool object that actors equip. Equip at once moves the tool from its tile to the
 * actor, tilts it and turns its collider off. It then defers the slot bookkeeping and the
 * ToolChanged signal to the next frame. After deserialization the model is reset to animation
 * frame 0.
 */
using System;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;

[Serializable]
public sealed class ToolCC : WorldObjectController<ToolInfo> {
    public ActorCC owner;
    [NotNull]
    private SignalBus signalBus;
    [NotNull]
    private VoxelModel voxelModel;
    [NotNull]
    private NextFrameManager nextFrameManager;
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        signalBus = injectionFastPath.signalBus;
        voxelModel = injectionFastPath.VoxelModel(this);
        nextFrameManager = injectionFastPath.nextFrameManager;
    }
    private void UpdateModel()
    {
      if (voxelModel != null)
        voxelModel.SetAnimationFrame(0, objectType.modelInfo, null);
      else
        Debug.LogError("voxelModel null");
    }

    /// <summary>
    /// Whatever is equipped for the same TaskType is unequipped first. This tool is then added, and
    /// its object is freed and reserved again by the actor.
    /// </summary>
    private void EquipToSlot([NotNull] ActorCC actor) {
        if (this == null)
            throw new NullReferenceException("this");
        if (actor == null)
            throw new NullReferenceException("actor");
        actor.workSystem.skillEvaluator.TryUnequip(type.TaskType);
        actor.workSystem.skillEvaluator.equippedTools.Add(this);
        actor.Free(gameObject);
        actor.Reserve(gameObject);
        AnimationCC component = actor.GetComponent<AnimationCC>();
        if (component != null)
            component.ProcessToolEquipped();
    }

    public void Equip([NotNull] ActorCC actor)
    {
        if (this == null || transform == null)
            return;
        if (gameObject == null)
            throw new NullReferenceException("gameObject");
        TileManager.GetNotNull(gameObject).ProcessPickup(gameObject, actor.gameObject, true);
        transform.localRotation = Quaternion.Euler(0f, 0f, 45f);
        owner = actor;
        BoxCollider component = GetComponent<BoxCollider>();
        if (component != null)
            component.enabled = owner == null;
        nextFrameManager.Register(() => ExecuteEquip(actor));
    }

    /// <summary>
    /// ToolChanged fires even when the actor is null by the time this runs.
    /// </summary>
    private void ExecuteEquip([CanBeNull] ActorCC actor)
    {
      if (actor != null)
        EquipToSlot(actor);
      signalBus.Fire<Signal.ToolChanged>();
    }

    public override void OnDelayedDeserialize() {
      base.OnDelayedDeserialize();
      UpdateModel();
    }
}
