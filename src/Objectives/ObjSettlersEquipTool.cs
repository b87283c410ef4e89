using System.Linq;
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: One of the Colonists Equipped a tool
    /// </summary>
    public class ObjSettlersEquipTool : AbstractCountingObjective
    {
        [Inject]
        [NotNull] private FactionUtil factionUtil;

        /// <summary>
        /// Counts player colonists with at least one tool equipped.
        /// </summary>
        public override int Current()
        {
            return this.factionUtil.All(Faction.Player).Count(ac =>
                ac != null && ac.workSystem.skillEvaluator.equippedTools.Any());
        }
    }
}
