using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using JetBrains.Annotations;
using Zenject;
using ModestTree;

namespace Actions
{
	/// <summary>
	/// Upgrades a building. Ingredients are consumed up front, each attempt shows five
	/// build-progress steps, and the ingredients are returned if the actor is lost.
	/// </summary>
	[System.Serializable]
	public class UpgradeBuilding : AbstractAction, ISerializationCallbackReceiver
	{
		[Inject][NotNull] private UniversalVoxelModelUpdater voxelModel = default;
		[Inject][NotNull] private SignalBus signalBus = default;
		[Inject][NotNull] private DiContainer diContainer = default;
		[Inject][NotNull] private Localization localization = default;

		public UpgradeableBuildingCC task;
		
		[SerializeField] private string _taskobject;
		
		//---------------------

		public override void InjectFrom(InjectionFastPath injectionFastPath)
		{
			signalBus = injectionFastPath.signalBus;
			voxelModel = injectionFastPath.voxelModelUpdater;
			diContainer = injectionFastPath.diContainer;
			localization = injectionFastPath.localization;
		}

		public override float Duration => 10f;
        public override string Animation => "Work";

		public override GameObject GizmoObject => task ? task.gameObject : null;

		//---------------------

		public UpgradeBuilding Init([NotNull] UpgradeableBuildingCC _task)
		{
			if (_task == null) throw new ArgumentNullException(nameof(_task));
			this.task = _task;
			return this;
		}

		public override void RequestResources(List<System.Object> Resources)
		{
			// With no building, nothing is reserved. Otherwise its non-null ingredients are
			// reserved along with it.
			if (task == null) return;
			Resources.Add(task);
			if (task.ingredients != null)
			{
				foreach (var thing in task.ingredients.NotNull())
				{
					Resources.Add(thing);
				}
			}
		}

		//---------------------

		public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
		{
			if (task == null)
			{
				yield break;
			}

			bool remove = task.ingredients != null && task.ingredients.Count >= 2;

			// Ingredients are taken before the first step. If the actor is lost while the building
			// still exists, they are given back.
			task.ConsumeIngredients();

			while (true)
			{
				for (int i = 0; i < 5; i++)
				{
					if(task==null)
					{
						yield break;
					}
					if(actor==null)
					{
						task.RestoreIngredients();
						yield break;
					}

					if(task==null)
					{
						throw new NullReferenceException(nameof(task));
					}
					if(actor==null)
					{
						throw new NullReferenceException(nameof(actor));
					}
					signalBus.Fire(new Signal.WorkSoundEvent("Construct", actor.gameObject));
					signalBus.Fire(new Signal.SmokeCloudEvent(task.gameObject.GetTile(), "MineCloud"));



					// Shows progress i/5, so 0, 0.2, 0.4, 0.6 and 0.8 before each wait. It never
					// reaches 1 in the loop, and each new attempt restarts at 0.
					voxelModel.SetBuildProgress(task.gameObject, i / 5f, task.gameObject.Meta().prefabNum);

					// Five waits of Duration/5 make 10 s per attempt. The other actions use
					// Duration/10 per round instead.
					float waitUntil = Time.time + this.Duration / 5f;
					while (Time.time < waitUntil)
					{
						yield return null;
					}
					
					
				}

				// Checked again after the last wait, since either one may be destroyed during it.
				if(task==null||actor==null)
				{
					if(task!=null)
					{ 
						task.RestoreIngredients();
					}
					yield break;
				}

				if (UnityEngine.Random.value < successChance)
				{
					break;
				}
				signalBus.Fire(new Signal.FailEvent(actor));
			}

			if(task!=null)
			{
				var ot=task.GetObjectType();
				signalBus.Fire(new Signal.EventHappened(localization.Get("Message.Building.Complete", actor.Meta().givenname, ot.localizedName), "Build", actor.gameObject, actor.GetTile(), MessageInfo.EJingle.Positive, true));
				task.Upgrade();
			}
		}


		/// <summary>
		/// The building is saved through its GameObject, or as null when there is none.
		/// </summary>
		public void OnBeforeSerialize()
		{
			if(task!=null)
            {
				task.gameObject.GameObjectToString(ref this._taskobject);
			}
			else
            {
				this._taskobject=null;
            }
		}
		public override void OnDelayedDeserialize()
		{
			if(!string.IsNullOrEmpty(this._taskobject))
			{
				GameObject go=null;
				this._taskobject.StringToGameObject(ref go);
				Assert.IsNotNull(go, "go");

				if(go!=null)
				{
					var _task=go.GetComponent<UpgradeableBuildingCC>();

					// If the loaded object lacks the component, one is added through the container
					// so its injections run. It is then initialised from the object's type.
					if(_task==null)
					{
						_task=diContainer.InstantiateComponent<UpgradeableBuildingCC>(go);

						//Retroactively set the building info
						var type=go.GetObjectType();
						// Init needs recipeInfo, so a type without it stops loading.
						if(type.recipeInfo == null) throw new NullReferenceException("type.recipeInfo");
						_task.Init(type.CINN<UpgradeableBuildingInfo>(), type);
					}
					
					this.task=_task;
					Assert.IsNotNull(this.task, "task");
				}
			}
		}
	}
}
