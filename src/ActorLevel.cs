/*
 * Tracks one actor's skill in each task group as a float, where the integer part is the level and
 * the fraction is progress toward the next level. Init must supply the actor first. Looking up a
 * level creates its entry on first use, and AddTaskGroupLevelXP raises it by smaller steps as the
 * level grows, capped at 10. When the whole-number level changes, LevelupDisplay announces it.
 * Unity cannot serialize a dictionary keyed by TaskGroupInfo, so the serialization callbacks
 * flatten it into parallel name and value lists and rebuild it through TaskGroupRepo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using Zenject;

[Serializable]
[Bind(Bind.From.New, Bind.As.Transient)]
public class ActorLevel : ISerializationCallbackReceiver
{
    private ActorCC actor;
    private const int MAXLEVEL = 10;

    [Inject, NotNull]
    private PopupFactory popupFactory;

    [Inject, NotNull]
    private SignalBus signalBus;

    [Inject, NotNull]
    private Localization localization;

    [Inject, NotNull]
    private TaskGroupRepo taskGroupRepo;

    /// <summary>
    /// Bonus added to the starting value of entries created from now on for player actors; entries
    /// that already exist keep their value.
    /// </summary>
    private float add;

    public void AddToAllLevels(float ociAddXpLevels)
    {
        add += ociAddXpLevels;
    }

    [NotNull]
    public Dictionary<TaskGroupInfo, float> taskgroup = new Dictionary<TaskGroupInfo, float>();

    [SerializeField]
    private List<string> _taskgrouplevelK;

    [SerializeField]
    private List<float> _taskgrouplevelV;

    public void Init([NotNull] ActorCC _actor)
    {
        if (_actor == null) throw new ArgumentNullException(nameof(_actor));
        actor = _actor;
    }

    public float GetTaskGroupLevelBaseUnprocessed([CanBeNull]TaskGroupInfo tg)
    {
        if (tg == null)
        {
            return 0;
        }


        // A lookup also writes: a missing entry is seeded with 0 to 4 plus add for a player actor,
        // because Random.value lies in 0..1, and with 0 for any other actor or when Init has not
        // run.
        if (!taskgroup.ContainsKey(tg))
        {
            if (actor != null && actor.faction == Faction.Player)
            {
                taskgroup.Add(tg, UnityEngine.Random.value * 4 + add);
            }
            else
            {
                taskgroup.Add(tg, 0f);
            }
        }

        return taskgroup[tg];
    }

    public float GetTaskGroupLevelBase([NotNull] TaskGroupInfo tg)
    {
        // Drops the progress fraction, so a stored value of 2.7 reads as level 2.
        return Mathf.Floor(GetTaskGroupLevelBaseUnprocessed(tg));
    }

    public void AddTaskGroupLevelXP([NotNull]TaskGroupInfo tg, float amount = .25f)
    {
        if (ExtGameObject.IsNull(tg) || ExtGameObject.IsNull(actor))
        {
            return;
        }

        if (!actor.type.GainsExperience)
        {
            return;
        }

        if (actor.faction != Faction.Player)
        {
            return;
        }

        float currentValue = GetTaskGroupLevelBaseUnprocessed(tg);

        if (currentValue < MAXLEVEL)
        {
            // The cost doubles with each whole level: at 2.4 the floor is 2, so difficulty is 3 +
            // 4 = 7, and the default amount 0.25 with an ExperienceFactor of 1 adds about 0.036.
            int difficulty = 3 + (int)Mathf.Pow(2, Mathf.FloorToInt(currentValue));
            currentValue += amount * tg.ExperienceFactor / difficulty;

            if (currentValue > MAXLEVEL)
            {
                currentValue = MAXLEVEL;
            }

            // taskgroup[tg] still holds the value from before the gain, because the write happens
            // below. The display therefore fires only when the floor changes, for example from
            // 2.98 to 3.01. Storing the value first would hide every level-up.
            if (    actor != null
                 && actor.transform != null
                 && (int)Mathf.Floor(taskgroup[tg]) != (int)Mathf.Floor(currentValue) )
            {
                LevelupDisplay(currentValue, tg.LocalizedName);
            }
        }

        // This runs even at the cap, where it writes back the unchanged value of 10.
        taskgroup.AddReplace(tg, currentValue);
    }

    /// <summary>
    /// Queues a thought bubble if the actor has a spawner, fires an EventHappened and a
    /// VictoryEvent signal with the localized message, then shows a yellow popup. The message
    /// rounds the level and the popup floors it, and both give 3 for a value just past 3, such as
    /// 3.01.
    /// </summary>
    private void LevelupDisplay(float level, [CanBeNull]string tgLocalizedName)
    {

        if (actor != null && actor.gameObject != null)
        {
            ThoughtBubbleSpawnerCC tbs = actor.gameObject.GetComponent<ThoughtBubbleSpawnerCC>();

            if (tbs != null)
            {
                tbs.EnQueue("levelup");
            }

            string msg = localization.Get(
                "Message.LevelUp",
                 actor.GetName() ?? "",
                 Mathf.RoundToInt(level).ToString(),
                 tgLocalizedName ?? ""
                );

            signalBus.Fire(new Signal.EventHappened(
                msg,
            "star",
            actor.gameObject,
            actor.GetTile(),
            MessageInfo.EJingle.Positive,
            true
            ));

            signalBus.Fire(new Signal.VictoryEvent("levelup", msg));

            popupFactory.Create(actor.SafePosition(), Color.yellow, $"{tgLocalizedName}\nLVL↑ {Mathf.FloorToInt(level)}");
        }
    }


    public void OnBeforeSerialize()
    {
        // Both lists apply the same filter to the same dictionary, so index i in the names matches
        // index i in the values. Entries with null keys are lost.
        _taskgrouplevelK = taskgroup.Where(e => e.Key != null).Select((e) => e.Key.name).ToList();
        _taskgrouplevelV = taskgroup.Where(e => e.Key != null).Select(e => e.Value).ToList();
    }

    public void OnAfterDeserialize()
    {
        // The map is always replaced, and it stays empty when either list is missing.
        taskgroup = new Dictionary<TaskGroupInfo, float>();

        if (_taskgrouplevelK != null && _taskgrouplevelV != null)
        {
            for (int i = 0; i < _taskgrouplevelK.Count; i++)
            {
                string e = _taskgrouplevelK.ElementAt(i);

                if (e == null)
                {
                    throw new NullReferenceException(nameof(e));
                }
                // A null name throws. Two names that resolve to the same TaskGroupInfo make Add
                // throw, and a values list shorter than the names list makes ElementAt throw.
                taskgroup.Add(taskGroupRepo.Get(e), _taskgrouplevelV.ElementAt(i));
            }
        }
    }
}
