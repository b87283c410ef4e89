/*
 * Has an actor plant the crop chosen by the farm zone that owns a tile. TaskExecute waits on the
 * actor's animation clock for Duration work beats, firing sound and smoke on each beat, and
 * repeats the whole round after each failed success roll. It then spawns the plant through the
 * injected ObjectFactory. The tile is saved as a Vector3 and looked up again through TileManager
 * on delayed deserialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    [Serializable]
    public class Plant : AbstractAction, ISerializationCallbackReceiver
    {
        public Tile tile;
        [Inject, NotNull] private ObjectFactory objectFactory;
        [Inject, NotNull] private SignalBus signalBus;

        /// <summary>
        /// Duration is used as the count of beats per attempt, so 8 means eight two-frame sync
        /// waits.
        /// </summary>
        public override float Duration => 8;
        public override String Animation => "Work";
        public override Vector3 GizmoPosition => tile;

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            objectFactory = injectionFastPath.objectFactory;
            signalBus = injectionFastPath.signalBus;
        }

        [NotNull]
        public Plant Init ([NotNull]Tile __tile)
        {
            if (__tile == null) throw new ArgumentNullException(nameof(__tile));
            tile = __tile;
            return this;
        }

        public override void RequestResources (List<object> Resources)
        {
            
            Resources.Add(tile);
        }


        public override IEnumerator TaskExecute (ActorCC actor, float successChance, float critChance)
        {
            if (tile == null) throw new NullReferenceException(nameof(tile));

            FarmZoneCC farm = tile.zone as FarmZoneCC;
            // A tile outside a farm zone ends the action quietly with nothing planted.
            if(farm == null) yield break;

            AnimationCC animationCc = actor.GetComponent<AnimationCC>();
            ClockSignal clockSignal = animationCc?.RequestClockSignal();
            if(clockSignal == null) throw new NullReferenceException(nameof(clockSignal));

            // Each pass of this loop is one attempt. A failed roll against successChance fires a
            // FailEvent and starts another full set of beats, so with successChance 0.5 two
            // attempts are expected on average.
            while (true)
            {
                for (int i = 0; i < Duration; i++)
                {
                    IEnumerator wait = clockSignal.WaitForSyncFramewise(2);
                    while (wait.MoveNext()) yield return null;

                    // The actor can be destroyed during the wait, so it is checked after each one.
                    if (actor == null || actor.gameObject == null) yield break;

                    signalBus.Fire(new Signal.WorkSoundEvent("Harvest", actor.gameObject));
                    signalBus.Fire(new Signal.SmokeCloudEvent(tile, 0f, "PlantCloud"));
                }

                if (UnityEngine.Random.value < successChance) break;
                signalBus.Fire(new Signal.FailEvent(actor));
            }
            

            
            // Plant type and terrain are read again here because they may have changed while the
            // actor worked.
            if( farm!=null && farm.planttype!=null && !farm.InvalidTerrain() 
                                                   && actor != null && actor.gameObject != null)
            {
                if(tile == null) throw new NullReferenceException(nameof(tile));
                int randomRotation = 0;
                if (farm.planttype.plantInfo!=null && farm.planttype.plantInfo.RandomOrientation)
                {
                    // Integer Range(0,4) returns 0 to 3, which gives a rotation of 0, 90, 180 or
                    // 270 degrees.
                    randomRotation= UnityEngine.Random.Range(0,4)*90;                
                }
                Transform pTransform = objectFactory.Create(
                    farm.planttype, 
                    tile.x,
                    tile.y, 
                    rot: randomRotation).transform;
                if(pTransform == null) throw new ArgumentNullException(nameof(pTransform));
                // Lifts the new plant one twelfth of a unit above its spawned height.
                pTransform.localPosition += Vector3.up/12f*1;
                signalBus.Fire(new Signal.WorkSoundEvent("Plant", actor.gameObject));
            }
        }

        public void OnBeforeSerialize()
        {
            _tile = tile;
        }

        public override void OnDelayedDeserialize()
        {
            Tile t = TileManager.Get(in _tile);
            if(t == null) throw new NullReferenceException(nameof(t));
            tile = t;
        }

        [SerializeField] private Vector3 _tile;
    }
}
