/*
 * Shows a floating arrow above the target of the current objective. A StartObjectiveGroup signal
 * sets the group, and a ClearWorldRequest signal destroys the whole GameObject. Each frame after
 * the world reports IsFinished, Update creates the arrow once. It then places it 2 units above the
 * first open objective's target, or hides it. Initialize subscribes to both signals and Dispose
 * unsubscribes.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Objectives;
using UnityEngine;
using Zenject;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, scene: 1)]
public class CurrentObjectiveIndicationArrow : MonoBehaviour, IInitializable, IDisposable {
    [Inject]
    [NotNull]
    SimpleObjectCreator simpleObjectCreator = default;

    [Inject]
    [NotNull]
    ObjectTypeRepo objectTypeRepo = default;

    [Inject]
    [NotNull]
    WorldController worldController = default;

    [Inject]
    [NotNull]
    SignalBus signalBus = default;

    GameObject arrow;
    ObjectiveGroup objectiveGroup;


    void Update() {
        // `this == null` uses Unity's destroyed-object comparison. Nothing is created or moved
        // until worldController reports IsFinished.
        if (this == null || !worldController.IsFinished) {
            return;
        }

        // The arrow is created lazily and reused. Unity's null comparison also makes it recreate
        // the arrow if the arrow was destroyed.
        if (arrow == null) {
            arrow = simpleObjectCreator.Create(objectTypeRepo.Get("TutorialArrow"));
        }

        if (arrow == null) {
            throw new NullReferenceException(nameof(arrow));
        }

        // Dropping a completed group hides the arrow until the next StartObjectiveGroup signal
        // arrives.
        if (objectiveGroup != null && objectiveGroup.complete) {
            objectiveGroup = null;
        }

        // The list order decides the pick: the first objective that is not Done and HasTarget.
        // With no group, obj is null and the arrow is hidden.
        var obj = objectiveGroup?.objectives.FirstOrDefault(o => o != null && !o.Done() && o.HasTarget());
        if (obj != null) {
            var target = obj.Target();
            if (target != null && arrow.transform != null) {
                arrow.transform.position = target.SafePosition() + Vector3.up * 2;
                arrow.SetActive(true);
            } else {
                arrow.SetActive(false);
            }
        } else {
            arrow.SetActive(false);
        }
    }

    public void Initialize() {
        signalBus.Subscribe<Signal.StartObjectiveGroup>(OnStartGroup);
        signalBus.Subscribe<Signal.ClearWorldRequest>(OnClear);
    }

    void OnClear() {
        // Guards against a signal arriving after Unity has already destroyed this component.
        if (this != null) {
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }

    void OnStartGroup([NotNull] Signal.StartObjectiveGroup obj) {
        if (this != null) {
            objectiveGroup = obj.group;
        }
    }
    public void Dispose() {
        signalBus.TryUnsubscribe<Signal.StartObjectiveGroup>(OnStartGroup);
        signalBus.TryUnsubscribe<Signal.ClearWorldRequest>(OnClear);
    }
}
