/*
 * Counting objective whose count is the number of buildable-ground tiles owned by the player.
 */
using UnityEngine;

namespace Objectives {
    public class ObjClaim : AbstractCountingObjective {
        public override int Current() {
            int claimedPlayer = 0;
            int claimed = 0;
            foreach (Tile tile in TileManager.tiles)
            {
                if (tile.type.BuildableGround)
                {
                    claimed++;
                    if (tile.faction == Faction.Player)
                    {
                        claimedPlayer++;
                    }
                }
            }

            // Resets the target on each call to 90% of buildable tiles rounded to the nearest ten:
            // 123 tiles give 110. Done calls Current first, so it compares against the fresh
            // target.
            info.Target = Mathf.RoundToInt((claimed * 0.9f) / 10f) * 10;
            return claimedPlayer;
        }
    }
}
