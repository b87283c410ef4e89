/*
 * Implements consuming a food or drink item. After waiting Duration (2 seconds), the actor's Drink
 * and/or Food needs are fulfilled from the item's food value. The item is then destroyed through
 * the object destroyer. The item is claimed through RequestResources and saved as a string that is
 * resolved on delayed deserialize.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    /// <summary>
    /// Eats the target.
    /// </summary>
    [Serializable]
    public class Eat : AbstractAction, ISerializationCallbackReceiver
    {
        public GameObject food;

        [Inject, NotNull]
        ObjectDestroyer objectDestroyer;

        [UnityEngine.SerializeField]
        private string _food;
        public override void InjectFrom(InjectionFastPath injectionFastPath)
        {
            objectDestroyer = injectionFastPath.objectDestroyer;
        }

        public override float Duration => 2;
        public override string Animation => "Idle";
        public override Vector3 GizmoPosition { get => this != null && food != null && food.transform != null ? food.transform.position : Vector3.zero; }

        public Eat Init([NotNull] GameObject __food)
        {
            if (__food == null)
                throw new System.ArgumentNullException("__food");
            food = __food;
            return this;
        }

        public override void RequestResources(System.Collections.Generic.List<object> Resources)
        {
            Resources.Add(food);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            float waitUntil = Time.time + Duration;
            while (Time.time < waitUntil)
            {
                yield return null;
            }
            // Checked after the wait because the item or actor may have gone meanwhile. In that
            // case nothing is fulfilled or destroyed.
            if (food == null || actor == null) yield break;

            if (food != null)
            {
                if (food.HasMeta())
                {
                    ObjectType objectType = food.GetObjectType();
                    if (objectType.itemInfo != null)
                    {
                        // One item can satisfy both needs. A drink, or an item this actor type can
                        // drink, counts toward Drink, and the check below can add Food as well.
                        // Each need is touched only when the actor has a need of that type name.
                        if (objectType.itemInfo.IsDrink || actor.type.CanDrink(food, emptyIsYes: false))
                        {
                            if (actor.needCollection.needs.Any(n => n != null && n.needtype.name == "Drink"))
                                actor.needCollection.Get("Drink").Fulfill(1000, objectType.itemInfo.FoodValue);
                        }
                        if (objectType.itemInfo.IsFood || actor.type.CanEat(food, emptyIsYes: false))
                        {
                            if (actor.needCollection.needs.Any(n => n != null && n.needtype.name == "Food"))
                                actor.needCollection.Get("Food").Fulfill(1000, objectType.itemInfo.FoodValue);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("No meta for " + food.name);
                }
                // The item is destroyed whenever it still exists, even without meta or item info.
                // Such items are consumed with no effect on needs.
                objectDestroyer.Destroy(food); // destroy the food
            }

            yield return null;
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.GameObjectToString(food, ref _food);
        }

        public override void OnDelayedDeserialize()
        {
            SerializationUtil.StringToGameObject(_food, ref food);
        }
    }
}
