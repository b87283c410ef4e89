/*
 * Implements building a construction job. The action claims the job and its ingredients and
 * consumes the ingredients when it starts. It then advances the voxel build progress in five timed
 * steps with sound and smoke signals, and finally calls Build on the job. If the actor or job is
 * lost before completion, any remaining job gets its ingredients restored. A lower success chance
 * stretches the work, and larger buildings announce completion with a localized event message.
 * Saving stores the job's game object as a string. Loading resolves it and, when the object lacks
 * a ConstructionJobCC, creates and initialises one from the object's recipe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    /// <summary>
    /// Constructs the construction job target. Structurally manipulates the target.
    /// </summary>
    [Serializable]
    public class Construct : AbstractAction, ISerializationCallbackReceiver
    {
        /// <summary>
        /// The job being built. It is a component on the building's own game object, and that game
        /// object is what gets saved.
        /// </summary>
        public ConstructionJobCC task;

        [Inject, NotNull]
        UniversalVoxelModelUpdater voxelModel;
        [Inject, NotNull]
        SignalBus signalBus;
        [Inject, NotNull]
        DiContainer diContainer;
        [Inject, NotNull]
        Localization localization;

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            signalBus = injectionFastPath.signalBus;
            voxelModel = injectionFastPath.voxelModelUpdater;
            diContainer = injectionFastPath.diContainer;
            localization = injectionFastPath.localization;
        }

        [UnityEngine.SerializeField]
        private string _taskobject;
        public override float Duration => 10;
        public override string Animation => "Work";
        public override GameObject GizmoObject => task != null ? task.gameObject : null;

        public Construct Init([NotNull] ConstructionJobCC _task)
        {
            if (_task == null) throw new System.ArgumentNullException("_task");
            task = _task;

            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            if (task == null) return;

            // Claims the job itself and every non-null ingredient.
            Resources.Add(task);

			// Request all needed ingredients.
			if (task.ingredients != null)
				foreach (var go in task.ingredients.NotNull())
					Resources.Add(go);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            if (task == null) yield break;

            // Only jobs with three or more ingredients announce completion. The decision is taken
            // before ConsumeIngredients runs.
            bool message = task.ingredients != null && task.ingredients.Count >= 3; // no message for trivial buildings
            task.ConsumeIngredients();

            // Success chance is clamped to 0.3–1 and divides the base 10 seconds. A value of 1
            // gives 10 s, 0.5 gives 20 s, and anything at or below 0.3 gives about 33 s.
            float duration = Duration / Mathf.Clamp(successChance, 0.3f, 1f);
            for (int i = 0; i < 5; i++)
            {
                if (task == null) yield break;
                // Losing the actor mid-build hands the consumed ingredients back before stopping.
                if (actor == null)
                {
                    task.RestoreIngredients();
                    yield break;
                }
                if (task == null) throw new NullReferenceException("task");
                if (actor == null) throw new NullReferenceException("actor");
                signalBus.Fire(new Signal.WorkSoundEvent("Construct", actor.gameObject));
                signalBus.Fire(new Signal.SmokeCloudEvent((Tile)task.gameObject.GetTile(), "MineCloud"));
                // Progress uses the step index before that step's wait, so it goes 0, 0.2, 0.4,
                // 0.6, 0.8. Full progress is not set here and completion is left to task.Build.
                voxelModel.SetBuildProgress(task.gameObject, (i) / (float)5.0f, task.gameObject.Meta().prefabNum);

                // Each of the five steps waits one fifth of the scaled duration, e.g. 2 s at full
                // success chance.
                float waitUntil = Time.time + duration / 5;
                while (Time.time < waitUntil) { yield return null; }
            }
            // Re-checked after the last wait. An interrupted build restores the ingredients
            // instead of completing.
            if (task == null || actor == null)
            {
                if (task != null)
                {
                    task.RestoreIngredients();
                }
                yield break;
            }
            if (task != null)
            {
                if (message)
                {
                    ObjectType type = task.GetObjectType();
                    signalBus.Fire(new Signal.EventHappened(localization.Get("Message.Building.Complete", actor.Meta().givenname, type.localizedName), "Build", actor.gameObject, actor.GetTile()));
                }
                task.Build();
            }
        }

        public void OnBeforeSerialize()
        {
            if (task != null)
            {
                SerializationUtil.GameObjectToString(task.gameObject, ref _taskobject);
            }
            else
            {
                _taskobject = null;
            }
        }

        public override void OnDelayedDeserialize()
        {
            if (!string.IsNullOrEmpty(_taskobject))
            {
                GameObject go = null;
                SerializationUtil.StringToGameObject(_taskobject, ref go);
                ModestTree.Assert.IsNotNull(go, "go");
                if (go != null)
                {
                    ConstructionJobCC t = go.GetComponent<ConstructionJobCC>();
                    if (t == null)
                    {
                        // A saved site whose component is missing gets a new ConstructionJobCC
                        // from the container, so its injections run. It is initialised from the
                        // object type's recipe, and a type without recipe info throws.
                        t = diContainer.InstantiateComponent<ConstructionJobCC>(go);
                        ObjectType type = go.GetObjectType();
                        if (type.recipeInfo == null) throw new System.NullReferenceException("type.recipeInfo");
                        t.Init(type.recipeInfo, type);
                    }
                    task = t;
                    ModestTree.Assert.IsNotNull(task, "task");
                }
            }
        }
    }
}
