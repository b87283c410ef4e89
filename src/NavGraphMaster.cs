/*
 * Builds one A* grid graph sized to the map when injected, adds an RVO simulator, then scans. The
 * graph sits in a static field so the static UpdateTile can reach it without an instance.
 * UpdateTile sets a single tile's node height, traversal penalty and walkability, then
 * recalculates its connections. Until Init has run and AstarPath.active is set, updates are
 * silently ignored.
 */
using System;
using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;
using Zenject;

using JetBrains.Annotations;

[Bind(Bind.From.NewComponentOnNewGameObject, Bind.As.Single, false, null, null, 11, false)]
public class NavGraphMaster : MonoBehaviour
{
    [Inject, NotNull] private MapSizeInfo mapSizeInfo;
    
    private static GridGraph graph;

    private AstarPath astarPath;

    [Inject]
    private void Init()
    {
        astarPath = gameObject.AddComponentNotNull<AstarPath>();
        // Scanning is deferred so it happens only after CreateGraph has configured the graph.
        astarPath.scanOnStartup = false;
        astarPath.Init();
        RVOSimulator rvoc = gameObject.AddComponentNotNull<RVOSimulator>();
        rvoc.symmetryBreakingBias = .25f;
        rvoc.desiredSimulationFPS = 10;
        rvoc.doubleBuffering = true;
        CreateGraph();
    }

    private void CreateGraph()
    {
        if (astarPath == null) throw new NullReferenceException("astarPath");
        astarPath.debugMode = GraphDebugMode.Penalty;
        astarPath.logPathResults = PathLog.OnlyErrors;

        // ReSharper disable once NotNullMemberIsNotInitialized
        graph = astarPath.data.NN("astarPath.data").AddGraph(typeof(GridGraph)) as GridGraph;

        if (graph == null) throw new NullReferenceException("graph");

        // The centre is offset by half a cell so node centres land on integer tile coordinates.
        // For a map size of 64 the centre is 31.5, so node (0,0) sits at 0 and node (63,63) at 63.
        graph.center = new Vector3((int) mapSizeInfo/2f-0.5f, 0, (int)mapSizeInfo/2f-0.5f);


        // This gives a square grid of mapSize by mapSize nodes, with a node size of 1.
        graph.SetDimensions((int) mapSizeInfo, (int) mapSizeInfo, 1);
        graph.maxClimb = 1;
        if (graph == null) throw new NullReferenceException("graph");

        Debug.Log("graph created");

        astarPath.Scan();
    }

    /// <summary>    Gets the node at the given position </summary>
    /// <param name="x">    The x coordinate </param>
    /// <param name="y">    The y coordinate </param>
    /// <returns>    The node. </returns>
    [CanBeNull]
    public GridNodeBase GetNode(int x, int y)
    {
        return graph?.GetNode(x, y);
    }

    public static void UpdateTile([CanBeNull] Tile tile, float height)
    {
        if (tile == null || graph == null || AstarPath.active == null) return;

        try
        {
            GridNode node = graph.GetNode(tile.x, tile.y) as GridNode;
            if (node == null) throw new NullReferenceException($"node for tile {tile}");

            // The height is scaled by 1000 into the integer Int3 coordinates. A height of 1.5
            // becomes 1500.
            node.position = new Int3(node.position.x, (int)(1000 * height), node.position.z);

            // Penalties are chosen in order: a finished road gives 150, then a finished building
            // with meta, then a non-pasture zone gives 3500, and anything else gives 1000.
            if (tile.road != null && tile.road.gameObject != null && !tile.road.gameObject.UnderConstruction())
            {
                node.Penalty = 150;
            }

            else if (tile.building != null && tile.building.HasMeta()
                     && !tile.building.HasComponent<ConstructionJobCC>())
            {
                ObjectType ot = tile.building.GetObjectType();

                if (ot.buildingInfo != null)
                {
                    var om = ot.buildingInfo.ProcessedObstacleMap(ot);

                    if (om != null)
                    {
                        float angle = tile.building.SafeRotation().eulerAngles.y;
                        // The tile's offset is rotated back by the building's yaw, giving a
                        // position in the building's own frame for the obstacle map lookup.
                        Vector3 pos = Quaternion.Euler(0f, -angle, 0f) * (tile - tile.building.SafePosition());

                        int penalty = om.GetPenalty(pos);

                        // An obstacle penalty of 0 becomes 1000 and a penalty of 2 becomes 3000.
                        node.Penalty = (uint) (penalty*1000 + 1000);
                    }

                    else node.Penalty = 8000;
                }

                else node.Penalty = 8000;
            }
            else if (tile.zone != null && !(tile.zone is PastureZoneCC))
            {
                node.Penalty = 3500;
            }

            else
            {
                node.Penalty = 1000;
            }


            // A tile is walkable if its type is walkable or it has a foundation, but a mountain
            // always blocks it.
            node.Walkable = (tile.type.Walkable || tile.foundation != null) &&
                            !tile.hasMountain;

            graph.CalculateConnections(node);
        }

        catch (Exception e)
        {
            // Failures are logged with the tile and swallowed, so one bad tile does not stop the
            // caller.
            Debug.LogException(new Exception($"Error in navgraph update for {tile} ", e));
        }
    }
}
