/*
 * Exposes a non-null schedule of targets and the current target, which may be null.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

public interface IScheduleOwner<T> where T : MetaWorldObjectController
{
    [NotNull] List<T> GetSchedule();
    [CanBeNull] T GetCurrentTarget();
}
