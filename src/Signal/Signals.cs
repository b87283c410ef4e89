// ReSharper disable InconsistentNaming

namespace Signal {
	using System.Collections.Generic;
	using JetBrains.Annotations;
	using UnityEngine;

	/// <summary>
	/// Signal payloads carry plain public fields; senders fill them and receivers read them.
	/// </summary>
	public class LoadingPhaseChanged {
		public string name;
		public LoadingPhaseChanged([NotNull] string _name) { name = _name; }
	}


	public class EventHappened : MessageInfo {
		/// <summary>
		/// autodestroy defaults to true.
		/// </summary>
		public EventHappened([NotNull] string text, [CanBeNull] string icon = null, [CanBeNull] GameObject go = null, [CanBeNull] Tile place = null, EJingle jingle = EJingle.None, bool autodestroy = true){
			this.text=text;
			this.icon=icon;
			this.go=go;
			this.place=place;
			this.jingle=jingle;
			this.autodestroy=autodestroy;
		}
	}

	/// <summary>
	/// Has no constructor; the sender sets the MessageInfo fields directly.
	/// </summary>
	public class TutorialMessage : MessageInfo {}

	public class ParticleColorEvent {
		public string name;
		public UnityEngine.Vector3 position;
		public UnityEngine.Quaternion rotation;
		public ObjectType type;

		public ParticleColorEvent([NotNull] string name, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation, [NotNull] ObjectType type) {
			this.name=name;
			this.position=position;
			this.rotation=rotation;
			this.type=type;
		}
	}

	/// <summary>
	/// Has no constructor; the sender sets zone directly.
	/// </summary>
	public class ZoneRemoved {
		public ZoneCC zone;
	}

	/// <summary>
	/// Fired when a game action has to play a sound.
	/// </summary>
	public class SoundEvent {
		public string name;
		public GameObject origin;
		public float volume;

		/// <param name="_name">Name of the sound to be played.</param>
		/// <param name="_origin">GameObject that will play the sound. It is better to specify one if possible.</param>
		/// <param name="volume">Loudness 0-1.</param>
		public SoundEvent([NotNull] string _name, [CanBeNull] GameObject _origin = null, float volume = 1) {
			name=_name;
			origin=_origin;
			this.volume=volume;
		}
	}

	/// <summary>
	/// an input event notifying about possible changes.
	/// </summary>
	public class InputBroadcast {
		public string name;

		public InputBroadcast([NotNull] string _name) { name=_name; }
	}

	/// <summary>
	/// sent by ObjectiveGroup to notify UI to start replacing it by the group that comes next.
	/// </summary>
	public class StartObjectiveGroup {
		public ObjectiveGroup group;
	}

	/// <summary>
	/// sent by Objective to notify about victory.
	/// </summary>
	public class VictoryEvent {
		public string icon;
		public string message;
		public bool particles;

		public VictoryEvent([NotNull] string icon, [NotNull] string message, bool particles = false) {
			this.icon=icon;
			this.message=message;
			this.particles=particles;
		}
	}

	/// <summary>
	/// sent by Objective to notify about failing.
	/// </summary>
	public class FailEvent {
		public ActorCC actor;

		/// <summary>
		/// actor may be null.
		/// </summary>
		public FailEvent([CanBeNull] ActorCC actorCc) { actor=actorCc; }
	}

	/// <summary>
	/// sent by any PlayerCC-knowing class to notify about crit.
	/// </summary>
	public class CritEvent {
		public ActorCC actor;
	}

	public class SmokeCloudEvent {
		public Vector3 position;
		public float height;
		public string type;

		public SmokeCloudEvent(Vector3 _position, float _height, [CanBeNull] string _type) {
			position=_position;
			height=_height;
			type=_type;
		}

		/// <summary>
		/// Same as passing a height of 0.
		/// </summary>
		public SmokeCloudEvent(Vector3 _position, [CanBeNull] string _type) {
			position=_position;
			height=0;
			type=_type;
		}
	}

	/// <summary>
	/// used to keep other views which might be sorta tightly coupled up to date about certain selection state.
	/// </summary>
	public class SelectionChanged {
		public GameObject gameObject;
		public List<Tile> tiles;
		public List<CombatRobotCC> robots;
	}

	/// <summary>
	/// For the view of a border to update itself.
	/// </summary>
	public class BordersChanged {
		public ClaimCC claim;

		public BordersChanged([NotNull] ClaimCC _claim) { claim=_claim; }
	}

	/// <summary>
	/// Carries no data; receivers re-read whatever state they show. The same holds for the other
	/// empty signals below.
	/// </summary>
	public class ActorDied {
	}

	/// <summary>
	/// use to update map update the visibility of enemy claims.
	/// </summary>
	public class EnemyClaimStateChanged {
	}

	public class UIActionChanged {
	}


	/// <summary>
	/// This is a BordersChanged, so a type check for BordersChanged also matches it.
	/// </summary>
	public class ClaimColorChanged : BordersChanged {
		public ClaimColorChanged([NotNull] ClaimCC _claim) : base(_claim) {}
	}

	public class PowerLineBuilt {
	}

	public class MapWon {
	}

	public class ShipCargoChanged {}

	public class TaskPriorityChanged {}

	public class NameChanged {}

	public class ToolChanged {
	}

	public class TamingStateChanged {
	}

	public class ProductionChanged {}

	public class AcceptedGoodsChanged {
	}

	public class TrainStatusChanged {
	}

	public class TrackLayerStateChanged {
	}

	public class BuildableOptionsChanged {
	}

	public class SkirmishSettingsChanged {
	}

	public class GameSettingsChanged {
	}

	public class HouseInhabitantsChanged {
	}

	public class HoverTileChanged {
	}

	public class ColonistManagementScreenFilterChanged {}

	/// <summary>
	/// train may be null.
	/// </summary>
	public class TrainScheduleChanged {
		[CanBeNull]
		public readonly Train train;

		public TrainScheduleChanged([CanBeNull] Train train) { this.train=train; }
	}

	/// <summary>
	/// Carries only a position, passed on to EventWithPosition.
	/// </summary>
	public class BuildingPlaced : EventWithPosition {
		public BuildingPlaced(Vector3 position) : base(position) { }
	}

	public class RoadBuiltOrRemoved : EventWithPosition {
		public RoadBuiltOrRemoved(Vector3 position) : base(position) { }
	}

	public class ConnectedDecorationBuiltOrRemoved : EventWithPosition {
		public ConnectedDecorationBuiltOrRemoved(Vector3 position) :
			base(position) { }
	}
}
