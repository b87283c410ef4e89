/*
 * Implements taking up a tool. The actor waits Duration (half a second), then, if both still
 * exist, the tool's Equip is called with the actor and one more frame passes. The tool is claimed
 * through RequestResources and saved as a string that OnDelayedDeserialize resolves back to the
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace Actions
{
    /// <summary>
    /// Equips a tool.
    /// </summary>
    [Serializable]
    public class Equip : AbstractAction, ISerializationCallbackReceiver
    {
        public ToolCC tool;
        [UnityEngine.SerializeField]
        private string _tool;

        public override float Duration => 0.5f;

        public override string Animation => "Idle";

        public override Vector3 GizmoPosition { get => tool != null && tool.transform != null ? tool.transform.position : Vector3.zero; }

        public Equip Init([NotNull] ToolCC __tool)
        {
            if (__tool == null)
                throw new System.ArgumentNullException("__tool");
            tool = __tool;
            return this;
        }

        public override void RequestResources(List<object> Resources)
        {
            Resources.Add(tool);
        }

        public override IEnumerator TaskExecute(ActorCC actor, float successChance, float critChance)
        {
            float waitUntil = Time.time + Duration;
            while (Time.time < waitUntil)
            {
                yield return null;
            }
            // Re-checked after the wait, since the tool or actor may be gone by then. Either
            // missing ends the action without equipping.
            if (tool == null || actor == null) yield break;
            tool.Equip(actor);

            yield return null;
        }

        public void OnBeforeSerialize()
        {
            SerializationUtil.MonoBehaviourToString(tool, ref _tool);
        }

        public override void OnDelayedDeserialize()
        {
            SerializationUtil.StringToMonoBehaviour(_tool, ref tool);
        }
    }
}
