/*
 * Runs a mining job on a world object: harvesting trees, crops or stone. Init adds a MiningJobCC
 * through the DI container and records the object and an optional stockpile tile. TaskExecute
 * strikes once per Duration step, each time timed to the actor's animation clock. A strike fires
 * smoke and work-sound signals and resizes the target. Afterwards the action frees the stockpile
 * tile, rolls a crit and calls the job's Mine, queuing any task it returns. The job is saved as a
 * string and the tile as a Vector3.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Base;
using JetBrains.Annotations;
using Zenject;
using UnityEngine;

namespace Actions
{
    [Serializable]
    public class Mine : AbstractAction, ISerializationCallbackReceiver
    {
        [CanBeNull] public MiningJobCC miningjob;


        /// <summary>
        /// Set from miningjob in Init and after deserialization, so both refer to the same object.
        /// </summary>
        [CanBeNull] public GameObject mininggameobject;

        [Inject] [NotNull] private PlayerSettings playerSettings;
        [Inject] [NotNull] private DiContainer diContainer;
        [Inject] [NotNull] private SignalBus signalBus;

        [SerializeField] private string _miningjob;

        /// <summary>
        /// Vector3.zero is read back as no stockpile tile.
        /// </summary>
        [SerializeField] private Vector3 _tile;

        [CanBeNull] public Tile stockpiletile;

        /// <summary>
        /// Used as a strike count. TaskExecute loops while i &lt; Duration, so TimeToMine 2.5 gives
        /// three strikes (i = 0, 1, 2). With no job or type, there is one strike.
        /// </summary>
        public override float Duration => miningjob == null || miningjob.type == null
            ? 1
            : miningjob.type.TimeToMine;

        public override string Animation => "Work";

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            playerSettings = injectionFastPath.playerSettings;
            diContainer = injectionFastPath.diContainer;
            signalBus = injectionFastPath.signalBus;
        }

        public override Vector3 GizmoPosition => miningjob != null && miningjob.transform != null
            ? miningjob.transform.position
            : default(Vector3);

        [NotNull]
        public Mine Init([NotNull] GameObject _go, [CanBeNull] Tile _stockpiletile = null)
        {
            if (_go == null) throw new NullReferenceException(nameof(_go));
            // The container adds the component to _go and injects it. The job is then set up from
            // the object's mineable info and type.
            var _miningjob = diContainer.InstantiateComponent<MiningJobCC>(_go);
            // Equals(null) also catches Unity objects that were destroyed but are still
            // referenced.
            if (_miningjob == null || _miningjob.Equals(null))
                throw new NullReferenceException(nameof(_miningjob));
            var mineableInfo = _go.GetObjectType().mineableInfo;
            if (mineableInfo == null || mineableInfo.Equals(null)) throw new NullReferenceException(nameof(mineableInfo));
            _miningjob.Init(mineableInfo, _go.GetObjectType());
            stockpiletile = _stockpiletile;
            return Init(_miningjob);
        }

        [NotNull]
        public Mine Init([NotNull] MiningJobCC __miningjob)
        {
            if (__miningjob == null || __miningjob.Equals(null)) throw new NullReferenceException(nameof(__miningjob));

            miningjob = __miningjob;
            mininggameobject = __miningjob.gameObject;
            return this;
        }

        /// <summary>
        /// Claims the job, its object and the stockpile tile, skipping any that are missing.
        /// </summary>
        public override void RequestResources(List<object> Resources)
        {
            if (miningjob != null && miningjob.gameObject != null)
            {
                Resources.Add(miningjob);
            }

            if (mininggameobject != null)
            {
                Resources.Add(mininggameobject);
            }

            if (stockpiletile != null)
            {
                Resources.Add(stockpiletile);
            }
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            if (miningjob == null || actor == null || miningjob.gameObject == null)
            {
                yield break;
            }

            var actorTransform = actor.transform;
            var miningjobTransform = miningjob.transform;
            if (actorTransform == null || miningjobTransform == null)
            {
                yield break;
            }

            for (int i = 0;
                i < Duration;
                i++)
            {
                RotateToTarget(miningjobTransform, actorTransform);
                var ac = actor.GetComponent<AnimationCC>();
                if (ac == null) throw new ArgumentNullException(nameof(ac));
                // The actor's animation clock drives the timing. The sync wait is stepped by hand,
                // yielding one frame per step, so each strike lines up with the animation.
                var acClockSignal = ac.RequestClockSignal();

                if (acClockSignal == null) throw new ArgumentNullException(nameof(acClockSignal));
                var taskExecute = acClockSignal.WaitForSyncFramewise(2);
                while (taskExecute.MoveNext())
                {
                    yield return null;
                }

                // Checked again because the job or actor may have been destroyed during the wait.
                if (miningjob == null || actor == null || miningjob.gameObject == null ||
                    miningjobTransform == null)
                {
                    yield break;
                }

                // The smoke cloud is placed midway between the actor and the target.
                var m = (miningjobTransform.position + actor.SafePosition()) / 2;
                signalBus.Fire(new Signal.SmokeCloudEvent(m, "MineCloud"));
                MakeSound(actor);
                // A fixed size of 11/12 of unit scale, set on every strike, not shrunk further
                // each time.
                miningjobTransform.localScale = 11 / 12f * Vector3.one;
                if (miningjob == null || actor == null)
                {
                    yield break;
                }

                // Gives the job a frame wait from the same clock.
                miningjob.waiter = acClockSignal.WaitForFrameFramewise();

                if (playerSettings.HitAnimations)
                {
                    WelmeraThreadDispatcher.Register(miningjob.HitAnimation());
                }
            }

            if (miningjob == null || actor == null) yield break;

            // The tile is freed before Mine is called, and Mine then receives that tile.
            if (stockpiletile != null)
            {
                this.Free(stockpiletile);
            }

            // critChance 0.2 gives about a 20% chance of a crit.
            var isCrit = UnityEngine.Random.value < critChance;
            if (isCrit)
            {
                signalBus.Fire(new Signal.CritEvent {actor = actor});
            }

            // Mine receives the actor's current task. A non-null result is queued as the next
            // task.
            var task = miningjob.Mine(actor, stockpiletile, actor.workSystem.task, isCrit);
            if (task != null)
            {
                actor.workSystem.QueueTask(task);
            }
        }

        /// <summary>
        /// Turns the actor to face the target. It skips the turn when they are closer than about
        /// 0.32 units (squared distance 0.1), so LookRotation never gets a near-zero vector.
        /// </summary>
        private static void RotateToTarget([NotNull] Transform miningjobTransform, [NotNull] Transform actorTransform)
        {
            var directionReverse = miningjobTransform.localPosition - actorTransform.localPosition;
            if (directionReverse.sqrMagnitude > 0.1f)
            {
                actorTransform.localRotation = Quaternion.LookRotation(directionReverse, Vector3.up);
            }
        }

        /// <summary>
        /// Picks the sound by the target's plant info: tree, then crop, otherwise stone. No sound
        /// plays if the job's object is missing from MetaRepository.Dict.
        /// </summary>
        private void MakeSound([NotNull] ActorCC actor)
        {
            if (actor == null) throw new ArgumentNullException(nameof(actor));
            if (miningjob == null || miningjob.Equals(null)) return;
            if (!MetaRepository.Dict.ContainsKey(miningjob.gameObject)) return;
            if (miningjob.GetObjectType().plantInfo?.IsTree ?? false)
            {
                signalBus.Fire(new Signal.WorkSoundEvent("Woodcutting", actor.gameObject));
            }
            else if (miningjob.GetObjectType().plantInfo?.IsCrop ?? false)
            {
                signalBus.Fire(new Signal.WorkSoundEvent("Harvest", actor.gameObject));
            }
            else
            {
                signalBus.Fire(new Signal.WorkSoundEvent("MineStone", actor.gameObject));
            }
        }

        // Before serialization
        public void OnBeforeSerialize()
        {
            // A null tile leaves the previous _tile value in place.
            if (stockpiletile != null)
            {
                _tile = (Vector3)stockpiletile;
            }

            SerializationUtil.MonoBehaviourToString(miningjob, ref _miningjob);
        }

        public override void OnDelayedDeserialize()
        {
            base.OnDelayedDeserialize();
            // A zero vector means no tile, so TileManager is not asked for one.
            if (_tile != Vector3.zero)
                stockpiletile = TileManager.Get(in _tile);

            SerializationUtil.StringToMonoBehaviour(_miningjob, ref miningjob);
            if (miningjob != null)
            {
                mininggameobject = miningjob.gameObject;
            }
        }
    }
}
