using System.Collections.Generic;
using JetBrains.Annotations;

namespace BuildTools
{
    /// <summary>
    /// Finds a path between two tiles while avoiding the tiles in except.
    /// </summary>
    public interface IPathFinder<T>
    {
        /// <summary>
        /// Try to find a way from start to target
        /// </summary>
        /// <returns>The way or null</returns>
        [CanBeNull]
        List<T> FindWay([NotNull] Tile start, [NotNull] Tile targetTile, [NotNull] IEnumerable<Tile> except);
    }
}
