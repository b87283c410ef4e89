/*
 * Runs one recipe at a manual workshop. The actor works in timed rounds, moving across the
 * workshop's seats, and once a success roll passes, ExecuteProduction builds a follow-up task that
 * is queued on the actor. Output tiles arrive already reserved, and the normal and cancelled exits
 * of TaskExecute call UnreserveTiles to give those reservations back. The workshop's recipe,
 * completion, effects and scale are updated during the work, and the recipe and effects are
 * cleared again in Finish. Runtime references are NonSerialized; they are stored as strings and
 * Vector3s and restored in OnDelayedDeserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using SyncItemsToAnimation = System.Action<string, UnityEngine.Sprite, float>;

namespace Actions
{
    [Serializable]
    public class Produce : AbstractAction, ISerializationCallbackReceiver
    {
        [NonSerialized]
        [NotNull] public ManualWorkshopCC workshop;
        [NonSerialized]
        [NotNull] public List<Tile> outputPlaces;
        [NonSerialized]
        [NotNull] public List<GameObject> inputs;
        [NotNull][SerializeField] public Recipe job;
        [Inject, NotNull] private PlayerSettings playerSettings;
        [Inject, NotNull] private SignalBus signalBus;

        // delayed deserialization
        [SerializeField]              private List<string> _inputs;
        [SerializeField]              private string       _workshop;
        [SerializeField]              private List<Vector3> _outputPlaces;

        public override void InjectFrom (InjectionFastPath injectionFastPath)
        {
            playerSettings = injectionFastPath.playerSettings;
            signalBus = injectionFastPath.signalBus;
        }

        public override String Animation => "Work";
        public override Vector3 GizmoPosition => workshop.SafePosition(); 

        public Produce Init ([NotNull]ManualWorkshopCC __workshop, [NotNull]Recipe _job, [NotNull]List<GameObject> __inputs, [NotNull]List<Tile> __outputPlaces)
        {
            if (__workshop == null) throw new ArgumentNullException(nameof(__workshop));
            if (_job == null) throw new ArgumentNullException(nameof(_job));
            if (__inputs == null) throw new ArgumentNullException(nameof(__inputs));
            if (__outputPlaces == null) throw new ArgumentNullException(nameof(__outputPlaces));

            workshop = __workshop;
            job = _job;
            inputs = __inputs;
            outputPlaces = __outputPlaces;

            // Each recipe output needs exactly one place, matched by position; a recipe with two
            // outputs needs a list of two tiles.
            if (outputPlaces.Count != job.outputs.Length) throw new ArgumentException(outputPlaces.Count + " != " + job.outputs.Length);
            return this;
        }

        public override void RequestResources (List<object> Resources)
        {
            Resources.AddRange(inputs.NotNull());
            Resources.Add(workshop);
            // The output list is added as a single object, not tile by tile.
            Resources.Add(outputPlaces);
        }

        public override void Finish()
        {
            base.Finish();
            if (workshop != null)
            {
                workshop.effects.StopProductionEffects();
                // Clearing currentRecipe marks the workshop idle again, whether or not production
                // happened.
                workshop.currentRecipe = null;
            }
        }
        
        /// <summary>
        /// Each call lowers the reservation count of every non-null output tile by one, so it must
        /// run only once per execution.
        /// </summary>
        private void UnreserveTiles()
        {
            foreach(Tile t in outputPlaces)
            {
                if (t != null)
                {
                    t.reservationCount--;
                }
            }
        }

        public override IEnumerator TaskExecute (ActorCC actor, float successChance, float critChance)
        {
            if (actor == null || workshop == null)
            {
                UnreserveTiles();
                yield break;
            }

            workshop.currentRecipe = job;
            workshop.currentRecipeCompletion = 0;
            workshop.effects.StartProductionEffects();

            // Parent to workshop
            foreach (GameObject i in inputs)
            {
                // Inputs are parented to the workshop so they move with it while being processed.
                if(i != null && i.transform != null)
                    i.transform.SetParent(workshop.transform);
            }

            // Fill seats 25%,50%,75%,100%
            int seats = workshop.Seats.Count;
            // -1 matches no seat, so the first pass always places the actor.
            int currentSeat = -1;

            while(true)
            {
                float starttime = Time.time;
                // One round lasts Duration times the recipe's buildtime, in seconds.
                float endtime = starttime + Duration*job.buildtime;
                while (Time.time < endtime)
                {
                    if (actor == null || workshop == null)
                    {
                        cancelled = true;
                        UnreserveTiles();
                        yield break;
                    }
                    // Maps the elapsed fraction of the round to a seat. With 4 seats, a fraction
                    // of 0.3 gives floor(1.2) = 1, and the clamp keeps a fraction of exactly 1 on
                    // seat 3 rather than 4.
                    int seat = Mathf.Clamp(Mathf.FloorToInt(Mathf.Clamp01((Time.time-starttime)/(endtime-starttime))*seats), 0, seats-1);

                    if (seat != currentSeat)
                    {
                        workshop.PlaceOnSeat(actor.transform, seat);
                        currentSeat = seat;
                    }

                    AnimationCC ac = actor.GetComponent<AnimationCC>();
                    if (ac == null) throw new ArgumentNullException(nameof(ac));

                    ClockSignal acClockSignal = ac.RequestClockSignal();
                    if (acClockSignal == null) throw new ArgumentNullException(nameof(acClockSignal));

                    // Waits two synced animation frames between work beats, so the body runs once
                    // per beat rather than every frame.
                    IEnumerator syncWait = acClockSignal.WaitForSyncFramewise(2);
                    while (syncWait.MoveNext()) yield return null;

                    // The workshop or actor may have been destroyed during the wait.
                    if (workshop == null || workshop.transform == null || actor == null)
                    {
                        cancelled = true;
                        UnreserveTiles();
                        yield break;
                    }

                    workshop.currentRecipeCompletion = Mathf.Clamp01((Time.time - starttime) / (endtime - starttime));
                    workshop.effects.SetProductionProgress(workshop.currentRecipeCompletion);

                    if(workshop.gameObject.transform != null)
                        signalBus.Fire(new Signal.SmokeCloudEvent(workshop.gameObject.transform.position, 0f, "MineCloud"));
                    
                    if(workshop.type is ManualWorkshopInfo type2 && !string.IsNullOrEmpty(type2.CraftingSound))
                    {
                        signalBus.Fire(new Signal.WorkSoundEvent(type2.CraftingSound, actor.gameObject));
                    }
                    else
                    {
                        signalBus.Fire(new Signal.WorkSoundEvent("Construct", actor.gameObject));
                    }

                    // With a base size of 2, size is 24 and the scale becomes 23/24, a slight
                    // shrink while the workshop is working.
                    int size = workshop.GetObjectType().baseInfo.Size * 12;
                    if(workshop.transform != null) workshop.transform.localScale = ((size - 1) / (float) size) * Vector3.one;

                    // Hands the workshop the actor clock's next-frame wait.
                    workshop.waiter = acClockSignal.WaitForFrameFramewise();

                    if (playerSettings.HitAnimations && workshop != null && workshop.type != null && workshop.type.HitAnimation)
                        WelmeraThreadDispatcher.Register(workshop.HitAnimation());
                }
                // A failed roll fires a FailEvent and restarts the round timing. currentSeat is
                // kept, so the actor is only moved when the computed seat differs.
                if (UnityEngine.Random.value < successChance) break;
                signalBus.Fire(new Signal.FailEvent(actor));
            }

            // Reservations are released before ExecuteProduction receives the output places.
            UnreserveTiles();


            if (actor == null || workshop == null) yield break;

            // ExecuteProduction may return no task, in which case nothing is queued.
            Task task = workshop.ExecuteProduction(actor, job, inputs, outputPlaces, out _);
            
            if (task != null)
                actor.workSystem.QueueTask(task);

        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.GameObjectListToString(inputs, ref _inputs);
            SerializationUtil.MonoBehaviourToString(workshop, ref _workshop);
            // Tiles are stored as Vector3 and resolved back through TileManager.GetNotNull.
            _outputPlaces = outputPlaces.Select(e => (Vector3)e).ToList();
        }
        public override void OnDelayedDeserialize()
        {
            if (_outputPlaces != null)
                outputPlaces = _outputPlaces.Select(TileManager.GetNotNull).ToList();
            
            // A fresh list is filled on restore, so restored inputs never append to an earlier
            // list.
            inputs = new List<GameObject>();
            SerializationUtil.StringToGameObjectList(_inputs, inputs);
            SerializationUtil.StringToMonoBehaviour<ManualWorkshopCC>(_workshop, ref workshop);
        }
    }
}
