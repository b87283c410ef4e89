/*
 * Uses the current money in GlobalInfo as the progress value, so progress falls whenever Money
 * falls.
 */
using JetBrains.Annotations;
using Zenject;

namespace Objectives
{
    /// <summary>
    ///     Objective: Earn money.
    /// </summary>
    public class ObjEarnMoney : AbstractCountingObjective
    {
        [Inject]
        [NotNull]
        private GlobalInfo globalInfo;

        public override int Current()
        {
            return this.globalInfo.Money;
        }
    }
}
