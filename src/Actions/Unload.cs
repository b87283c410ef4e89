using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

using JetBrains.Annotations;
using Zenject;



namespace Actions
{

	/// <summary>
	/// Moves one cargo type off the ship onto a tile. The hold entry is marked as planned when
	/// resources are requested and unmarked on Cancel.
	/// </summary>
	[System.Serializable]
	public class Unload : AbstractAction, ISerializationCallbackReceiver
	{
		[Inject][NotNull] private ObjectTypeRepo objectTypeRepo = default;
		[Inject][NotNull] private SignalBus signalBus = default;

		[NotNull] private ObjectType type;
		[NotNull] private Tile unloadTile;

		/// <summary>
		/// Serialized so that a restored action does not mark the same unload a second time.
		/// </summary>
		[SerializeField] private bool marked;

		[SerializeField] private string _type;
		[SerializeField] private Vector3 _unloadtile;

		//---------------------

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{
			objectTypeRepo = injectionFastPath.objectTypeRepo;
			signalBus = injectionFastPath.signalBus;
		}

		public override float Duration => 1f;
        public override string Animation => "Work";

		public override GameObject GizmoObject => null;

		//---------------------

		public Unload Init([NotNull] ObjectType __type, [NotNull] Tile _unloadTile)
		{
			this.type = __type ?? throw new ArgumentNullException(nameof(__type));
			this.marked = false;
			this.unloadTile = _unloadTile ?? throw new ArgumentNullException(nameof(_unloadTile));
			return this;
		}

		public override void RequestResources(List<System.Object> Resources)
		{
			Resources.Add(unloadTile);

			// RequestResources can run more than once, so this flag keeps it to one planned mark
			// per action.
			if(!marked)
			{
				if(ShipCC.instance!=null)
                {
					ShipCC.instance.cargoHold.Get(type).MarkUnloadAsPlanned();
				}
				marked=true;
			}
		}


		/// <summary>
		/// Releases the planned mark taken in RequestResources.
		/// </summary>
		public override void Cancel()
		{
			if(marked && ShipCC.instance!=null)
			{
				ShipCC.instance.cargoHold.Get(type).CancelMarkUnloadAsPlanned();
			}
			marked=false;
		}


		public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
		{
			// Waits the whole Duration in one block, then checks the actor.
			float waitUntil = Time.time + this.Duration;
			while (Time.time < waitUntil) yield return null;

			if(actor==null)
			{
				yield break;
			}

			signalBus.Fire(new Signal.WorkSoundEvent("Unload", actor.gameObject));

			if(ShipCC.instance!=null)
			{
				// The ship may return a follow-up task, built with the actor's current task. It is
				// queued on the same actor.
				Task _task=ShipCC.instance.TryUnloadCargo(actor, type, unloadTile, actor.workSystem.task);
				if(_task!=null)
				{
					actor.workSystem.QueueTask(_task);
				}
			}

			yield return null;
		}

		// -----------------------------

		public void OnBeforeSerialize()
		{
			_type = type.name;
			_unloadtile = unloadTile;
		}
		public override void OnDelayedDeserialize()
		{
			base.OnDelayedDeserialize();

			// A type name is needed to resolve the type through objectTypeRepo, so loading stops
			// here without one.
			if(_type == null) throw new NullReferenceException(nameof(_type));
			type = objectTypeRepo.Get(_type);
			unloadTile = TileManager.GetNotNull(_unloadtile);
		}
	}
}
