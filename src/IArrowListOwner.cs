/*
 * Contract that hands out the implementer's non-null list of arrow renderers.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

public interface IArrowListOwner
{
    [NotNull]
    List<ArrowRenderer> GetArrowList();
}
