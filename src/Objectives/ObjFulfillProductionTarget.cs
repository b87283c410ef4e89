/*
 * Finishes when no group held by the watchdog contains a non-null objective of type "Have" whose
 * Done() returns false.
 */
using System.Linq;
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Fulfill Production Target (done once no "Have" objective is left unfinished)
    /// </summary>
    public class ObjFulfillProductionTarget : AbstractObjective
    {
        [Inject] [NotNull] private ObjectiveWatchdog objectiveWatchdog;

        public override bool Done()
        {
            // Done() is evaluated again on each Have objective rather than read from its done
            // field. With no groups, or no Have objectives, this is already true.
            return !this.objectiveWatchdog.objectiveGroups.Any(og => og != null &&
                                                                     og.objectives.Any(o =>
                                                                         o != null &&
                                                                         o.info.Type == "Have" && !o.Done()));
        }
    }
}
