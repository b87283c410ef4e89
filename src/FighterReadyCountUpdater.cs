/*
 * Shows how many player-faction actors have a work preference that marks them as fighters,
 * refreshing the text once a second through EverySecondManager. It also lets the UI move the
 * camera to the next combat robot while selecting the robots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

public class FighterReadyCountUpdater : MonoBehaviour
{
    [Inject]
    [NotNull]
    FactionUtil factionUtil;

    [Inject]
    [NotNull]
    CameraTarget cameraTarget;

    [Inject]
    [NotNull]
    SelectionController selectionController;

    [Inject]
    [NotNull]
    List<CombatRobotCC> combatRobots;

    [Inject]
    void Init([NotNull]EverySecondManager ehs)
    {
        var text = this.GetComponentInChildren<TextMeshProUGUI>();
        if (text == null)
        {
            throw new ArgumentNullException(nameof(text));
        }

        // The text component is looked up once and captured, and the registration is tied to this
        // game object.
        ehs.Register(() => text.text = this.GetString(), this.gameObject, nameof(FighterReadyCountUpdater));
    }

    public void Cycle()
    {
        if (this.combatRobots.Any())
        {
            // Null robots are filtered out for camera following, but the selection receives the
            // unfiltered list.
            this.cameraTarget.FollowNext(this.combatRobots.Where(e => e != null).Select(r => r.gameObject));
            this.selectionController.SelectRobots(this.combatRobots);
        }
    }

    /// <summary>
    /// Skips null actors when counting.
    /// </summary>
    int AllFighters => this.factionUtil.All(Faction.Player).Count(a => a != null && a.workSystem.preference.IsFighter);

    string GetString()
    {
        return $"{this.AllFighters}";
    }
}
