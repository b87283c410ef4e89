using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Actions {
    /// <summary>
    /// Sits an actor at a social building, fully meeting its Social need and any food or drink the
    /// building offers.
    /// </summary>
    [Serializable]
    public class Socialize : AbstractAction, ISerializationCallbackReceiver {
        #region Fields
        [NotNull]
        public SocialBuildingCC socialBuilding;
        [NotNull]
        public BuildingCC<SocialBuildingInfo>.Seat seat;

        [SerializeField] private string _socialBuilding;
        [SerializeField] private int _seatnum;
        #endregion

        #region Properties
        public override Vector3 GizmoPosition {
            get {
                if(this != null && socialBuilding != null && socialBuilding.transform != null) {
                    return socialBuilding.transform.position;
                }
                return Vector3.zero;
            }
        }

        public override float Duration {
            get {
                return 10;
            }
        }

        public override string Animation {
            get {
                if(socialBuilding != null) {
                    return socialBuilding.type.Animation;
                }
                return "Sit";
            }
        }
        #endregion

        #region Constructors
        public Socialize Init([NotNull] SocialBuildingCC __socialBuilding, [NotNull] BuildingCC<SocialBuildingInfo>.Seat __seat) {
            if(__socialBuilding == null) {
                throw new ArgumentNullException("__socialBuilding");
            }
            socialBuilding = __socialBuilding;
            if(__seat == null) {
                throw new ArgumentNullException("__seat");
            }
            seat = __seat;
            return this;
        }
        #endregion

        #region AbsctractAction Implementation
        public override void RequestResources(List<object> Resources) {
            // Claiming the seat as a resource keeps other actors off it while this action runs.
            Resources.Add(seat);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance) {
            // Time.time is scaled game time, so the ten seconds stop while the game is paused.
            float waitUntil = Time.time+Duration;
            if(socialBuilding!=null) {
                socialBuilding.Register(actor);
            }

            while(Time.time<waitUntil){
                yield return null;
            }

            if(socialBuilding != null) {
                socialBuilding.Unregister(actor);
            }

            if (actor != null && socialBuilding != null) {
                actor.needCollection.Get("Social").Fulfill(100f, 100f);
            }

            if (socialBuilding != null && socialBuilding.gameObject != null) {

                SocialBuildingInfo info = socialBuilding.type;

                if (info.SatisfiesDrink) {
                    // Not every actor has a Drink or Food need, so check that it exists before
                    // Get.
                    if(actor.needCollection.needs.Any(n => n.needtype != null && n?.needtype.name == "Drink")) {
                        actor.needCollection.Get("Drink").Fulfill(100f, 100f);
                    }
                }
                if (info.SatisfiesFood) {
                    if(actor.needCollection.needs.Any(n => n != null && n.needtype.name == "Food")) {
                        actor.needCollection.Get("Food").Fulfill(100f, 100f);
                    }
                }
            }
        }
        #endregion
        #region ISerializeCallbackReceiver Implementation
        public void OnBeforeSerialize() {
            // Seats are saved as a position in the building's list, not as an object, so they can
            // be found again after loading.
            _seatnum = socialBuilding.Seats.IndexOf(seat);
            SerializationUtil.MonoBehaviourToString(socialBuilding, ref _socialBuilding);
        }

        public override void OnDelayedDeserialize() {
            SerializationUtil.StringToMonoBehaviour(_socialBuilding, ref socialBuilding);
            // The saved index only finds the same seat if the building's Seats list keeps its
            // order between save and load. The building must be resolved on the line above first.
            BuildingCC<SocialBuildingInfo>.Seat socialBuildingSeat = socialBuilding.Seats[_seatnum];
            if(socialBuildingSeat == null) {
                throw new ArgumentNullException("socialBuildingSeat");
            }
            seat = socialBuildingSeat;
        }
        #endregion
    }
}
