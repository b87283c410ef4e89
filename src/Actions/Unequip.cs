using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using JetBrains.Annotations;
using UnityEngine.Assertions;
using Zenject;

namespace Actions
{

	/// <summary>
	/// Takes a tool off the actor through its skill evaluator. It finishes after a single frame.
	/// </summary>
	[System.Serializable]
	public class Unequip : AbstractAction, ISerializationCallbackReceiver
	{
		private ToolCC tool;
		[SerializeField] private string _tool;

		//---------------------

		public override float Duration => 0.5f;
        public override string Animation => "Idle";

		//---------------------

		public Unequip Init([NotNull] ToolCC __tool)
		{
			if (__tool==null) throw new ArgumentNullException(nameof(__tool));
			this.tool = __tool;
			return this;
		}

		public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
		{
			// A missing actor is an error here, not a quiet stop.
			if (actor==null) throw new ArgumentNullException(nameof(actor));

			// A tool destroyed before execution is skipped, and the action still completes.
			if (tool!=null)
			{
				actor.workSystem.skillEvaluator.TryUnequip(tool);
			}

			yield return null;
		}

		// -----------------------------

		public void OnBeforeSerialize()
		{
			this.tool.MonoBehaviourToString(ref this._tool);
		}
		public override void OnDelayedDeserialize()
		{
			this._tool.StringToMonoBehaviour(ref this.tool);
		}
	}
}
