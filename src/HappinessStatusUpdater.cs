/*
 * Shows player colonists grouped by happiness score as "unhappy / neutral / happy" in a child text
 * label, refreshed through the per-second manager, and supplies a hover tooltip. GetStatus feeds
 * both the label and the tooltip, so they use the same thresholds. The tooltip also collects each
 * colonist's entries from Problematic and Problematic2, merges identical localized texts and lists
 * them with the most common first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class HappinessStatusUpdater : MonoBehaviour
{
    [Inject, NotNull] private SelectionController selectionController;
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private TaskGroupRepo taskGroupRepo;
    [Inject, NotNull] private ObjectTypeRepo objectTypeRepo;
    [Inject, NotNull] private List<ActorCC> actors;
    [Inject, NotNull] private FactionUtil factionUtil;

    [UsedImplicitly]
    [Inject]
    private void Init([NotNull] EverySecondManager ehs)
    {
        // Init throws when no TextMeshProUGUI exists under this object, because the registered
        // callback writes to it on every tick.
        TextMeshProUGUI text = GetComponentInChildren<TextMeshProUGUI>();
        if (text == null) throw new ArgumentNullException("text");

        ehs.Register(() => { text.text = GetString(); }, gameObject, "IdleCountUpdater");

        ToolTipShower sh = GetComponent<ToolTipShower>();
        // The tooltip is optional; without a ToolTipShower only the label updates.
        if (sh != null)
        {
            sh.Init(ToolTipGenerator);
        }
    }

    private string GetString()
    {
        (int un, int neut, int hap) = GetStatus();
        return $"{un} / {neut} / {hap}";
    }

    /// <summary>
    /// Re-queried on every access, so each Count call in GetStatus walks the faction list again.
    /// </summary>
    [NotNull]
    private IEnumerable<ActorCC> Colonists => factionUtil.All(Faction.Player).Where(e => e != null && e.type.Colonist);

    private (int, int, int) GetStatus()
    {
        // Score bands: below 0.9 is unhappy and above 1.1 is happy, with neutral strictly between
        // them; for example, a score of 1.0 counts as neutral.
        int unhappy = Colonists.Count(a => a != null && a.stateCollection.Score < 0.9f);
        int happy = Colonists.Count(a => a != null && a.stateCollection.Score > 1.1f);
        int neutral = Colonists.Count(a => a != null && a.stateCollection.Score > 0.9f && a.stateCollection.Score < 1.1f);
        return (unhappy, neutral, happy);
    }

    ToolTipInfo ToolTipGenerator()
    {
        List<string> strings = new List<string>();


        (int unhappy, int neutral, int happy) = GetStatus();

        strings.Add("  " + localization.Get("ActorState.Sum.Unhappy") + ": " + unhappy + "\n" +
                    "  " + localization.Get("ActorState.Sum.Neutral") + ": " + neutral + "\n" +
                    "  " + localization.Get("ActorState.Sum.Happy") + ": " + happy
        );


        string crit = localization.Get("UI.HappinessSummary.Critical") + "\n";
        // Entries are grouped by their localized string, so colonists with the same effect and
        // parameters share one line; three such colonists give "text (3)".
        foreach ((string, int) x in Colonists
                   .SelectMany(a => a.stateCollection.Problematic())
                   .GroupBy(e => localization.Get(e.negativeEffect, e.para))
                   .Select(e => (e.Key, e.Count()))
                   .OrderByDescending(e => e.Item2))
        {
            crit += $"  {x.Item1} ({x.Item2})\n";
        }

        // Trim drops the trailing newline, so when no colonist has an entry only the header
        // remains.
        strings.Add(crit.Trim());


        string adv = localization.Get("UI.HappinessSummary.Advanced") + "\n";
        foreach ((string, int) x in Colonists
                   .SelectMany(a => a.stateCollection.Problematic2())
                   .GroupBy(e => localization.Get(e.negativeEffect, e.para))
                   .Select(e => (e.Key, e.Count()))
                   .OrderByDescending(e => e.Item2))
        {
            adv += $"  {x.Item1} ({x.Item2})\n";
        }

        strings.Add(adv.Trim());


        return new ToolTipInfo(localization.Get("UI.HappinessSummary"), strings.ToArray());
    }
}
