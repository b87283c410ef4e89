namespace Actions {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using JetBrains.Annotations;
	using UnityEngine;
	using Zenject;
	#pragma warning disable 649

	[Serializable]
	public class Task : ISerializationCallbackReceiver {
		[NotNull] [ItemNotNull] [NonSerialized] public readonly List<AbstractAction> actions = new List<AbstractAction>();
		[Inject] [NotNull] TaskTypeRepo taskCollection;
		[Inject] [NotNull] DiContainer diContainer;
		[Inject] [NotNull] TileEnumerator tileEnumerator;
		[Inject] [NotNull] InjectionFastPath injectionFastPath;
		[NonSerialized] [NotNull] [ItemNotNull] readonly List<AbstractAction> finishedtasks = new List<AbstractAction>();
		[NonSerialized] public AbstractAction activetask;
		public float XPfactor = 1;
		[NonSerialized] public TaskType tasktype;
		[SerializeField] public bool aborted;
		static int count;
		public int id;
		public string text1, text2;
		[SerializeField] string _tasktype;
		[SerializeField] List<string> _actiontype;
		[SerializeField] List<string> _actionrep;

		#region injection

		public void InjectFrom([NotNull] InjectionFastPath _injectionFastPath) {
			injectionFastPath=_injectionFastPath;
			taskCollection=injectionFastPath.taskCollection??throw new NullReferenceException(nameof(taskCollection));
			diContainer=injectionFastPath.diContainer;
			tileEnumerator=injectionFastPath.tileEnumerator;
			foreach(var a in actions.NotNull()) a.InjectFrom(injectionFastPath);
			foreach(var a in finishedtasks.NotNull()) a.InjectFrom(injectionFastPath);
			if(activetask!=null) activetask.InjectFrom(injectionFastPath);
		}

		#endregion

		[NotNull]
		public Task SetTexts([CanBeNull] string _text1=null, [CanBeNull] string _text2=null) {
			text1=_text1;
			text2=_text2;
			return this;
		}

		[NotNull]
		public Task SetExperienceFactorTier(int tier) {
			// Doubles per tier: tier 1 gives 1, tier 3 gives 4, tier 0 gives 0.5.
			XPfactor=Mathf.Pow(2, tier-1);
			return this;
		}

		public override string ToString() => this.finishedtasks.Concat(this.actions).Select(a => a.ToString()).Cat(", ");

		[NotNull]
		public Task Init([NotNull] params AbstractAction[] ats) {
			actions.Clear();
			finishedtasks.Clear();
			aborted=false;
			activetask=null;
			tasktype=null;
			XPfactor=1;
			// The counter is static, so ids grow with each Init in this process.
			id=count++;
			text1=text2="";
			foreach(AbstractAction a in ats) actions.Add(a);
			return this;
		}

		[NotNull]
		public Task GivesNoXP() {
			XPfactor=0;
			return this;
		}

		[NotNull]
		public Task SetXPFactor(float factor) {
			XPfactor=factor;
			return this;
		}

		public Task Add([NotNull] AbstractAction init) {
			if(init==null) throw new ArgumentNullException(nameof(init));
			actions.Add(init);
			return this;
		}

		public void Abort([NotNull] ActorCC actor) {
			// Set before anything else so an Execute loop that checks aborted stops after its
			// current action.
			aborted=true;
			AbortTasks();
			foreach(var a in actions) {
				a.Cancel();
			}
			if(actor!=null) {
				var carryCC=actor.GetComponent<CarryCC>();
				if(carryCC!=null&&carryCC.carrying!=null)
				{
					// Carried goods go to the nearest free tile; if none is found they stay
					// carried.
					var t = tileEnumerator.NearestAccessibleFreeSolidUnreservedTile(actor);     
                    if(t != null) carryCC.Drop(t);       
				}
			} 
			activetask=null;
		}

		void AbortTasks() {
			foreach(AbstractAction t in finishedtasks)
				if(!t.finished)
					t.Finish();
			foreach(AbstractAction t in actions)
				if(!t.finished)
					t.Finish();
		}

		public void ReserveResources() {
			foreach(AbstractAction a in actions) a.Reserve();
		}

		[NotNull]
		public IEnumerator Execute(ActorCC actor, float successChance, float critChance) {
			if(actor==null) throw new NullReferenceException(nameof(actor));
			if(actions==null) throw new NullReferenceException(nameof(actions));
			while(actions.Count>0) {
				activetask=actions[0];
				if(activetask==null) throw new NullReferenceException(nameof(activetask));
				if(actor==null) yield break;
				actor.gameObject.GetComponent<AnimationCC>()?.SetAnimation(activetask.Animation);
				IEnumerator taskExecute = activetask.TaskExecute(actor, successChance, critChance);
				while(activetask!=null&&!activetask.finished&&taskExecute.MoveNext()) yield return null;
				// activetask is cleared only from outside during a yield, as Abort does, so treat
				// that as an abort.
				if(activetask==null) {
					Abort(actor);
					yield break;
				}
				 
				activetask.Finish();
				finishedtasks.Add(activetask);
				actions.Remove(activetask);
				// A cancelled action, or an abort set while it ran, ends the whole task and drops
				// carried goods.
				if(activetask==null||activetask.cancelled||aborted) {
					Abort(actor);
					yield break;
				}
				// Reservations are renewed for the remaining actions after each step.
				ReserveResources();
			}
		}
		public void OnBeforeSerialize() {
			// Only pending actions are written; finished ones are not saved. Null entries are
			// skipped so both lists keep matching indexes.
			_tasktype = tasktype?.name;
			_actiontype = new List<string>();
			_actionrep = new List<string>();
			foreach (AbstractAction abstractAction in actions.ToList()) {
				if(abstractAction == null)
					continue;
				_actiontype.Add(abstractAction.GetType().Name);
				_actionrep.Add(JsonUtility.ToJson(abstractAction));
			}
		}

		public void OnAfterDeserialize() {
			// Must run first, because taskCollection and diContainer below come from this
			// injection.
			InjectFrom(ExtInjection.injectionFastPath);
			if (string.IsNullOrEmpty(_tasktype) == false) {
				tasktype=taskCollection.Get(_tasktype);
			}
			finishedtasks.Clear();
			actions.Clear();
			if (_actiontype!=null && _actionrep!=null) {
				for (int i = 0; i < _actiontype.Count; i++) {
					// Saved names are short class names resolved inside the Actions namespace;
					// renaming an action class makes saves that hold it throw here.
					var typename = "Actions."+_actiontype[i];
					Type type= Type.GetType(typename);
					if(type==null) throw new NullReferenceException("type " + typename);
					// Created through the container so injected fields are filled, then the saved
					// JSON overwrites the serialized fields.
					var o=diContainer.Instantiate(type) as AbstractAction;
					if(o==null) throw new NullReferenceException(nameof(o));
					JsonUtility.FromJsonOverwrite(_actionrep[i],o);
					actions.Add(o);
				}	
			}
			foreach (AbstractAction abstractAction in actions.NotNull()) {
				abstractAction.InjectFrom(injectionFastPath);
				DelayedDeserializationBehaviour.Schedule(abstractAction.OnDelayedDeserialize);
			}
			foreach (AbstractAction abstractAction in finishedtasks.NotNull()) {
				abstractAction.InjectFrom(injectionFastPath);
			}
			if(activetask!=null) activetask.InjectFrom(injectionFastPath);
		}
	}
}
