/*
 * Marks a counting objective done once its current count reaches the info target.
 */
namespace Objectives {
    public abstract class AbstractCountingObjective : AbstractObjective {
        public override bool Done()
        {
            return Current() >= info.Target;
        }
    }
}
