/*
 * Has an actor work a recycling workshop on one item. TaskExecute runs rounds of five timed beats
 * with smoke and sound, repeats the whole round after each failed success roll, and then queues
 * the task returned by the workshop's ExecuteRecycling on the actor. The workshop and item are
 * stored as strings and the tiles as Vector3s, and all three are resolved again in
 * OnDelayedDeserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    [Serializable]
    public class Recycle : AbstractAction , ISerializationCallbackReceiver
    {
        [NotNull] public RecyclingWorkshopCC workshop;
        [NotNull] 
        public GameObject item;
        [NotNull] public List<Tile> tiles;

        [Inject, NotNull] private SignalBus signalBus;

        // delayed deserialization
        [SerializeField] private string _workshop;
        [SerializeField] private string _item;
        [SerializeField] private List<Vector3> _tiles;

        public override String Animation => "Work";
        public override Vector3 GizmoPosition => workshop.SafePosition();

        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            signalBus = injectionFastPath.signalBus;
        }

        public new AbstractAction Init ([NotNull]RecyclingWorkshopCC upgradeWorkshopCc, [NotNull]GameObject __item, [NotNull]List<Tile> __tiles)
        {
            if (upgradeWorkshopCc == null) throw new ArgumentNullException(nameof(upgradeWorkshopCc));
            workshop = upgradeWorkshopCc;
            // Uses Unity's object truth test, so a destroyed GameObject is rejected as well as a
            // null one.
            item = __item ? __item : throw new ArgumentNullException(nameof(__item));
            tiles = __tiles ?? throw new ArgumentNullException(nameof(__tiles));
            return this;
        }

        public override void RequestResources (List<object> Resources)
        {
            Resources.Add(workshop);
            Resources.Add(item);
            // Each tile is claimed as its own resource.
            foreach (Tile t in tiles)
            {
                Resources.Add(t);
            }
        }

        public override IEnumerator TaskExecute (ActorCC actor, float successChance, float critChance)
        {
            if (actor == null || workshop == null || item == null) yield break;

            // Five beats make one round; a failed roll repeats all five.
            int stepsToProduce = 5;
            while(true)
            {
                for(int i=0;i<stepsToProduce;i++)
                {
                    // Checked on every beat because any of these objects can be destroyed between
                    // waits.
                    if (actor == null || workshop == null || item == null || workshop.gameObject == null)
                        yield break;

                    signalBus.Fire(new Signal.SmokeCloudEvent(workshop.gameObject.GetTile(), "MineCloud"));
                    signalBus.Fire(new Signal.WorkSoundEvent("Construct", actor.gameObject));

                    // Waits in game time, so each beat takes Duration seconds.
                    float waitUntil = Time.time + this.Duration;
                    while (Time.time < waitUntil)
                        yield return null;
                }
                if (UnityEngine.Random.value < successChance) break;
                signalBus.Fire(new Signal.FailEvent(actor));
            }

            // Checked again because the last wait may have outlived the actor, workshop or item.
            if (actor == null || workshop == null || item == null) yield break;
            actor.workSystem.QueueTask(workshop.ExecuteRecycling(item, tiles, actor));
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.GameObjectToString(item, ref _item);
            SerializationUtil.MonoBehaviourToString(workshop, ref _workshop);
            _tiles = tiles.Select(t=>(Vector3)t).ToList();
        }

        public override void OnDelayedDeserialize()
        {
            // Only the x and z of each stored position are used to find the tile.
            tiles = _tiles.Select(t => TileManager.Get(in t.x, in t.z)).ToList();
            SerializationUtil.StringToGameObject(_item, ref item);
            SerializationUtil.StringToMonoBehaviour<RecyclingWorkshopCC>(_workshop, ref workshop);
        }
    }
}
