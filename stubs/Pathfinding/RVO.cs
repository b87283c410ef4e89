// Stand-in for the A* Pathfinding Project's local avoidance components (Pathfinding.RVO); avoidance is cosmetic and not simulated here.
namespace Pathfinding.RVO
{
    public class RVOController : VersionedMonoBehaviour
    {
        public float radius { get; set; } = 0.5f;
        public int maxNeighbours = 10;
    }

    public class RVOSimulator : VersionedMonoBehaviour
    {
        public float symmetryBreakingBias = 0.1f;
        public float desiredSimulationFPS = 20;
        public bool doubleBuffering;
    }
}
