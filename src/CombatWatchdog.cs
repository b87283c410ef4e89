/*
 * Raises one notification each time a player-faction actor enters combat. Init registers Check
 * with the EverySecondManager. Check looks for the first player actor in combat and fires an
 * EventHappened signal with that actor's localized name, but only on the change into combat. It
 * clears IsInCombat once no player actor is fighting, so the next fight notifies again.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true, null, null, 1, false)]
public class CombatWatchdog
{
    [Inject, NotNull, ItemNotNull] private List<ActorCC> actors;
    [Inject, NotNull] private Localization localization;
    [Inject, NotNull] private SignalBus signalBus;
    public bool IsInCombat;
    [Inject]
    private void Init([NotNull] EverySecondManager everySecondManager)
    {
        everySecondManager.Register(Check, null, "CombatWatchdog");
    }

    private void Check()
    {
        var aroundActor = actors.FirstOrDefault(PlayerActorInCombat);
        if (aroundActor != null && !IsInCombat)
        {
            IsInCombat = true;
            signalBus.Fire(new Signal.EventHappened(localization.Get("Message.CombatInProgress", aroundActor.Meta().givenname), "Fight", aroundActor.gameObject, TileManager.Get(aroundActor), MessageInfo.EJingle.Neutral, true));
        }

        if (aroundActor == null && IsInCombat)
        {
            IsInCombat = false;
        }
    }

    private bool PlayerActorInCombat([CanBeNull] ActorCC a)
    {
        return a != null && a.faction == Faction.Player && a.IsInCombat();
    }
}
