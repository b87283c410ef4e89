/*
 * Per-object mining job controller. On the first Update after its dependencies are set, it adds
 * itself to the shared injected job list and, if markers are shown, puts a "markMine" marker above
 * the object. OnDestroy removes it from that list, destroys the marker and resets the scale. Mine
 * forwards to MiningExecutor, and HitAnimation steps the waiter enumerator before restoring the
 * scale.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Task = Actions.Task;

#endregion

[Serializable]
public class MiningJobCC : WorldObjectController<MineableInfo> {
    [NonSerialized] public GameObject mark;
    [Inject] [NotNull] ObjectFactory objectFactory;
    [Inject] [NotNull] ObjectDestroyer objectDestroyer;
    [Inject] [NotNull] MiningExecutor miningExecutor;
    [Inject] [NotNull] [ItemNotNull] private List<MiningJobCC> miningjobCC;
    [Inject] [NotNull] PlayerSettings playerSettings;
    private bool inited;

    public IEnumerator waiter;

    /// <summary>
    /// Sets dependencies from the fast injection path instead of attributes; a missing
    /// MiningExecutor throws here rather than later in Mine.
    /// </summary>
    public override void InjectFrom(InjectionFastPath injectionFastPath) {
        objectFactory = injectionFastPath.objectFactory;
        objectDestroyer = injectionFastPath.objectDestroyer;
        miningExecutor = injectionFastPath.miningExecutor ?? throw new NullReferenceException(nameof(miningExecutor));
        miningjobCC= injectionFastPath.miningjobs;
        playerSettings = injectionFastPath.playerSettings;
    }

    void OnDestroy() {
        if (this != null && transform != null) {
            transform.localScale = Vector3.one;
            miningjobCC.Remove(this);
            if (mark != null) {
                objectDestroyer.Destroy(mark);
            }
        }
    }


    // Update is called once per frame
    public void Update() {
        // Registration runs once and is put off until the job list has been injected.
        if (!inited && miningjobCC != null) {
            inited = true;
            if (gameObject.AccessMineableContent() == null) {
                throw new NullReferenceException("gameObject.AccessMineableContent()");
            }

            miningjobCC.Add(this);
            if (playerSettings.ShowMarkers) {
                mark = objectFactory.Create("markMine");
                var markTransform = mark.transform;
                if (markTransform == null) throw new NullReferenceException(nameof(markTransform));
                markTransform.SetParent(gameObject.transform, false);
                // The marker sits at the model height above the object's origin; a Height of 2
                // gives local position (0, 2, 0).
                markTransform.localPosition = objectType.modelInfo.Height * Vector3.up;
            }
        }
    }

    [CanBeNull]
    public Task Mine([CanBeNull] ActorCC actor, [CanBeNull] Tile stockpiletile, [CanBeNull] Task originaltask, bool critical) {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));
        // Objects without meta are logged and skipped, because Meta is read below and CleanUp
        // needs it for SpawnOnMine.
        if (!gameObject.HasMeta()) {
            Debug.LogException(new Exception("No meta for " + gameObject.name));
            return null;
        }

        var drop = miningExecutor
            .Mine(gameObject, originaltask, actor, stockpiletile, critical: critical,
                registerType: !gameObject.Meta().randomMineableContent);
        return drop;
    }

    public IEnumerator HitAnimation() {
        // Advances waiter once per frame until it finishes or is null.
        while (waiter != null && waiter.MoveNext()) {
            yield return null;
        }

        // The object may have been destroyed while waiting, so the scale is reset only if it still
        // exists.
        if (this == null || transform == null) {
            yield break;
        }
        transform.localScale = Vector3.one;
    }
}
