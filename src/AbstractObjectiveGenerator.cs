/*
 * Interface that turns a named group into a non-null sequence of objectives.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Objectives;

public interface AbstractObjectiveGenerator
{
    [NotNull]
    IEnumerable<AbstractObjective> Generate([NotNull] string group);
}
