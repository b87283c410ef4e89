/*
 * Shows or hides an object's mesh renderer and child particle system according to fog of war on
 * its tile. Start hooks CheckVisibility to the everySecondManager, the ForceVisibilityUpdate
 * signal and the nextFrameManager. Each check reads the tile's visibility, inverted if configured,
 * and forces it off for an actor sleeping in a house that disappears while sleeping. It then
 * applies only changes, and with StayRevealed the first reveal removes the component.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Base
{
  [Serializable]
  public class VisibilityUpdater : WorldObjectController<VisibilityUpdaterInfo>
  {
    public bool visible = true;

    [Inject]
    [NotNull]
    SignalBus signalBus;
    [Inject]
    [NotNull]
    EverySecondManager everySecondManager;
    [Inject]
    [NotNull]
    NextFrameManager nextFrameManager;

    ActorCC actor;

    /// <summary>
    /// Forces the first ApplyVisibility to act even when the computed value equals the initial
    /// value of visible.
    /// </summary>
    private bool applied;
    /// <summary>
    /// Set once Start has subscribed, so OnDestroy only unsubscribes what was subscribed.
    /// </summary>
    private bool added;

    public override void InjectFrom(InjectionFastPath injectionFastPath)
    {
      signalBus = injectionFastPath.signalBus;
      everySecondManager = injectionFastPath.everySecondManager;
      nextFrameManager = injectionFastPath.nextFrameManager;
    }

    private void OnDestroy()
    {
      if (added)
      {
        signalBus.TryUnsubscribe<Signal.ForceVisibilityUpdate>(CheckVisibility);
      }
    }

    void Start()
    {
      actor = GetComponent<ActorCC>();
      everySecondManager.Register(CheckVisibility, gameObject, nameof(CheckVisibility));
      signalBus.Subscribe<Signal.ForceVisibilityUpdate>(CheckVisibility);
      added = true;

      nextFrameManager.Register(CheckVisibility);
    }

    public void CheckVisibility()
    {
      // Unity's overloaded equality reports a destroyed component as null, so callbacks arriving
      // after Destroy stop here.
      if (this == null || gameObject == null || type == null)
        return;
      var v = GetTileVisibility(gameObject.GetTile());
      v = ApplyActorVisibility(v);
      ApplyVisibility(v);
    }

    private bool ApplyActorVisibility(bool v)
    {
      try
      {
        if (this != null && actor != null && actor.IsSleeping
            && actor.house != null && actor.house.type != null &&
            actor.house.type.DisappearWhileSleeping)
          v = false;
      }
      catch (Exception e)
      {
        Debug.LogException(new Exception(nameof(ApplyActorVisibility), e));
      }

      return v;
    }

    bool GetTileVisibility([CanBeNull] Tile tile)
    {
      // A null tile yields false even with InverseFogOfWar; for example, inverse mode on a tile
      // whose visible is false yields true.
      var v = false;
      if (tile != null)
        if (type.InverseFogOfWar)
          v = !tile.visible;
        else
          v = tile.visible;
      return v;
    }

    private void ApplyVisibility(bool v)
    {
      if (visible != v || !applied)
      {
        applied = true;
        visible = v;
        if (this == null)
          throw new NullReferenceException("this");
        if (visible)
        {
          MakeVisible(gameObject);
          // Unregistering and destroying this component stops all further checks, so the object
          // stays visible; OnDestroy then drops the signal subscription.
          if (type.StayRevealed)
          {
            everySecondManager.Unregister(gameObject, nameof(CheckVisibility));
            Destroy(this);
          }
        }
        else
        {
          MakeInvisible(gameObject);
        }
      }
    }

    public static void MakeInvisible([NotNull] GameObject go)
    {
      // Objects with meta whose base info ignores fog of war are never hidden, while MakeVisible
      // has no such check.
      if (!go.HasMeta() || !go.GetObjectType().baseInfo.IgnoreFogOfWar)
      {
        var mesh = go.GetComponent<MeshRenderer>();
        if (mesh != null)
          mesh.enabled = false;
        var particle = go.GetComponentInChildren<ParticleSystem>();
        if (particle != null)
          particle.Stop();
      }
    }


    public static void MakeVisible([NotNull] GameObject go)
    {
      if (go == null)
        throw new NullReferenceException(nameof(go));
      var mesh = go.GetComponent<MeshRenderer>();
      if (mesh != null)
        mesh.enabled = true;
      var particle = go.GetComponentInChildren<ParticleSystem>();
      if (particle != null)
        particle.Play();
    }
  }
}
