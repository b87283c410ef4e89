using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind]
public class RecruitmentService {
  [Inject, NotNull]
  SignalBus signalBus;

  [Inject, NotNull]
  Localization localization;

  public void Recruit([NotNull] IEnumerable<ActorCC> actorsToRecruit, [CanBeNull] GameObject source) {
    // Each living actor is activated, switched to Player and has its work system reset.
    foreach (ActorCC actor in actorsToRecruit.Where(e => e != null && !e.dead)) {
      if (actor == null) continue;
      actor.idle = false;
      actor.Activate();
      actor.SetFaction(Faction.Player);
      actor.ResetWorkSystem();
    }
    // The message names every non-null actor, including dead ones, joined with ", ".
    signalBus.Fire(new Signal.EventHappened(
      localization.Get("Message.RecruitmentSuccess")
      + "\n#person"
      + actorsToRecruit.Where(a => a != null).Select(a => a.Meta().givenname).Cat(", "),
      "Chat", source, TileManager.Get(source), MessageInfo.EJingle.None, true)
    );
  }
}
