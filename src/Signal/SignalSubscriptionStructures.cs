using JetBrains.Annotations;
using UnityEngine;

namespace Signal {
	public class WorkSoundEvent {
		public string name;
		public GameObject origin;
        public float volume;

        /// <summary>
        /// Only the name is required; origin defaults to null and volume to 1. NotNull is an
        /// annotation hint and does not reject null at runtime.
        /// </summary>
        public WorkSoundEvent([NotNull] string _name, [CanBeNull] GameObject _origin = null, float volume = 1) {
            name = _name;
            origin = _origin;
            // The this qualifier is needed because the parameter shares the field's name; without
            // it the field would stay at 0.
            this.volume = volume;
		}
	} // class WorkSoundEvent

    public class AmbienceEvent {
        public string name;
        public GameObject origin;
        public float volume;
        /// <summary>
        /// Unlike WorkSoundEvent, every argument must be passed explicitly.
        /// </summary>
        public AmbienceEvent([NotNull] string name, [CanBeNull] GameObject origin, float volume) {
            this.name = name;
            this.origin = origin;
            this.volume = volume;
        }
    } // class AmbienceEvent


	public class ToggleUIVisibility
	{
		public bool active;
		// if true, then turn active. If False then turn invisible.

        public ToggleUIVisibility(bool uiActive) {
			this.active = uiActive;
		}
	} // class ToggleUIVisibility


		public class EventWithPosition
	{
		public Vector3 position;
		public EventWithPosition(Vector3 position) {this.position=position;}
	} // class EventWithPosition

	/// <summary>
	/// These signals carry no data; subscribers learn only that something changed and must read
	/// current state themselves.
	/// </summary>
	public class RobotModeChanged {}

	public class EveryQuarterSecond {}

	public class EverySecond {}

	public class CombatStateChanged {}

	public class HarbourModeChanged {}


	public class DepotExitModeChanged {}

	public class EveryFifthSecond {}

	public class EverySecondSecond {}

	public class ShowAllToggled {}

	public class InvalidateLogisticsPaths {}

	public class BuildingActivationChanged {}

	public class TrainStationModeChanged {}

	public class InventoryTrackerTypeAdded {}

	public class InventoryTrackerUpdate {}

	public class ClearWorldRequest {}

	public class CargoShipModeChanged {}

	public class ArrowUpdateRequest {}

	public class SettlerColorAssignmentChanged{}

	public class InfoPanelNewSelection {}

	public class PriorityChanged {}

	public class ForceVisibilityUpdate {}

	public class ItemLoadedOntoShip{}
	public class ItemUnLoadedFromShip{}

	public class RallyStateChange{}

	public class TrackCountChanged{}

	public class BuildingCategoryChanged {}

	public class ZoneTilesChanged{}

	public class SelectedFileChanged{}

	public class BuildingRotated{}

	public class HitpointsChanged{}

	public class ChangeInventoryMode{}

	public class MiningTaskExecuted{}

	public class WarningFlagSpawnedOrRemoved{}

	public class MultiPageIPCPageChange{}

    public class ConveyorBeltBuilt {
        /// <summary>
        /// The constructor leaves belt null, so the sender must assign it before firing the signal.
        /// </summary>
        public ConveyorBeltCC belt;
        public ConveyorBeltBuilt() {}
    }

    public class OverheadConveyorBuilt {}

    public class CampaignLoadoutChanged {}

} // namespace Signal
