using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

public partial class AttackUtil
{
	/// <summary>
	/// Sends the live robots of the selection to the tile; destroyed entries are dropped first.
	/// </summary>
	public void ProcessRobotMove([NotNull] IEnumerable<CombatRobotCC> robots, [NotNull] Tile tile)
	{
		SendTo(robots.Where(r => r != null).ToList(), tile);
	}
}
