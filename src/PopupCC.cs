using System;
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class PopupCC : WorldObjectController<PopupInfo> {
  [NotNull]
  VoxelModel voxelModel;

  bool skip;

  public override void InjectFrom(InjectionFastPath injectionFastPath) {
    voxelModel = injectionFastPath.VoxelModel(this);
  }

  void Start() {
    WelmeraThreadDispatcher.Register(StartAnimation());
  }

  IEnumerator StartAnimation() {
    // Waits one frame before reading objectType and the MeshRenderer.
    yield return null;
    if (this == null) yield break;
    if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
    if (objectType == null) throw new NullReferenceException(nameof(objectType));
    var modelInfo = objectType.modelInfo;
    if (modelInfo == null) throw new NullReferenceException(nameof(modelInfo));
    var meshRenderer = gameObject.GetComponent<MeshRenderer>();
    if (meshRenderer == null) throw new NullReferenceException(nameof(meshRenderer));
    while (meshRenderer != null) {
      meshRenderer.enabled = false;
      float waitUntil = Time.time + (type.Interval * (0.5f + UnityEngine.Random.value));
      while (Time.time < waitUntil && !skip) yield return null;
      // MakeVisible ends only the current wait; the flag is cleared so the next wait runs in full.
      skip = false;
      if (meshRenderer == null) yield break;
      {
        // Each frame lasts a quarter of 1/AnimationSpeed; a speed of 2 gives 0.125 seconds per
        // frame.
        var taskExecute = OneCycle(meshRenderer, modelInfo, 1f / modelInfo.AnimationSpeed / 4f);
        while (taskExecute.MoveNext()) {
          yield return null;
        }
      }
    }
  }

  [NotNull]
  IEnumerator OneCycle([NotNull] MeshRenderer meshRenderer, [NotNull] ModelInfo modelInfo,
                       float waitForSeconds) {
    if (this == null) yield break;
    if (transform == null) yield break;
    // Off screen or on a hidden tile the cycle is skipped and the renderer stays disabled until
    // the next attempt.
    if (!transform.IsVisible()) yield break;
    var tile = TileManager.Get(this);
    if (tile == null || !tile.visible) yield break;
    if (meshRenderer == null) {
      yield break;
    }
    meshRenderer.enabled = true;
    for (int i = 0; i < modelInfo.AnimationFrames; i++) {
      voxelModel.SetAnimationFrame(i, modelInfo);
      float waitUntil = Time.time + waitForSeconds;
      while (Time.time < waitUntil) yield return null;
    }
  }

  public void MakeVisible() => skip = true;
}
