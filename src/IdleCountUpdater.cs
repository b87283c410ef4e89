/*
 * Runs the idle-colonist label, its tooltip and a cycle action. The label is refreshed from
 * IdleColonistCounter on each registered tick. The tooltip lists selectable task groups in
 * priority order with worker counts, and Cycle moves the camera to the next idle colonist and
 * selects it.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class IdleCountUpdater : MonoBehaviour
{
    [Inject, NotNull] private IdleColonistCounter actorCounter;

    [Inject, NotNull] private CameraTarget cameraTarget;
    [Inject, NotNull] private SelectionController selectionController;

    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private TaskGroupRepo taskGroupRepo;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private System.Collections.Generic.List<ActorCC> actors;

    [UsedImplicitly]
    [Inject]
    private void Init([NotNull] EverySecondManager ehs)
    {
        TextMeshProUGUI text = GetComponentInChildren<TextMeshProUGUI>();
        if (text == null) throw new ArgumentNullException("text");

        ehs.Register(() => { text.text = actorCounter.GetString(); }, gameObject, "IdleCountUpdater");

        ToolTipShower sh = GetComponent<ToolTipShower>();
        if (sh != null)
        {
            sh.Init(ToolTipGenerator);
        }
    }

    ToolTipInfo ToolTipGenerator()
    {
        string iroc = localization.Get("UI.IdleColonists");
        System.Collections.Generic.List<string> g = new System.Collections.Generic.List<string>();
        g.Add(localization.Get("UI.IdleColonists.Desc"));

        string tg = localization.Get("UI.IdleColonists.ListTaskGroups") + "\n";
        // Each line reads "num / pri": the player actors currently working a task of that group,
        // then the actors whose preferences enable it, for example 2 / 5.
        foreach (TaskGroupInfo taskGroup in taskGroupRepo.taskgroups.Where(tg=>tg != null && tg.Selectable).OrderBy(tg=>tg.Priority))
        {
            int num = actors.Count(a => a!=null && a.faction == Faction.Player && a.workSystem.currentTask?.taskGroup == taskGroup);
            int pri = actors.Count(a => a!=null && a.faction == Faction.Player && a.workSystem.preference.GetTaskPriority(taskGroup));
            tg +=$"#{taskGroup.Icon}# {localization.Get("TaskGroup." + taskGroup.name)}: {num} / {pri}\n";
        }
        

        g.Add(tg.TrimEnd());

        return new ToolTipInfo(iroc, g.ToArray());
    }

    public void Cycle()
    {
        // This sequence is lazy, so it is evaluated once by Any and again inside FollowNext.
        System.Collections.Generic.IEnumerable<GameObject> idleColonists = actorCounter.IdleColonists().Where(e => e != null).Select(e => e.gameObject).Where(e => e != null);
        if (idleColonists.Any())
        {
            // Selection changes only when the camera target returns an object.
            GameObject go = cameraTarget.FollowNext(idleColonists);
            if (go != null)
            {
                selectionController.SelectObject(go);
            }
        }
    }
}
