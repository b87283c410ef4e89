using System.Linq;
using Pathfinding;
using UnityEngine;
using Voxel2Unity;
using Xunit;

namespace Game.Tests
{
    // The A* and Voxel2Unity stand-ins set up the way NavGraphMaster, NavigationUtil and VoxImporter use them.
    public class PathfindingAndVoxTests : System.IDisposable
    {
        // The graph is global (AstarPath.active): take it down so later tests do not find it.
        public void Dispose()
        {
            if (AstarPath.active != null) Object.DestroyImmediate(AstarPath.active.gameObject);
            EngineLoop.Reset();
        }

        // A 5x5 grid like NavGraphMaster's (node (x, z) at world (x, z)) with a wall at x = 2, z = 0..3.
        static void WalledGrid()
        {
            EngineLoop.Reset();
            var astar = new GameObject("Astar").AddComponent<AstarPath>();
            astar.scanOnStartup = false;
            astar.Init();
            var graph = (GridGraph)astar.data.AddGraph(typeof(GridGraph));
            graph.center = new Vector3(2, 0, 2);
            graph.SetDimensions(5, 5, 1);
            graph.maxClimb = 1;
            astar.Scan();
            for (int z = 0; z < 4; z++) graph.GetNode(2, z).Walkable = false;
            for (int x = 0; x < 5; x++)
                for (int z = 0; z < 5; z++) graph.CalculateConnections(graph.GetNode(x, z));
        }

        [Fact]
        public void PathGoesAroundAnUnwalkableTile()
        {
            WalledGrid();
            var seeker = new GameObject("walker").AddComponent<Seeker>();
            Path found = null;
            var p = seeker.StartPath(new Vector3(0, 0, 0), new Vector3(4, 0, 0), q => found = q);
            Assert.Same(p, found);
            Assert.True(p.IsDone());
            Assert.False(p.error);
            Assert.Equal(new Vector3(4, 0, 0), p.vectorPath.Last());
            Assert.Contains(p.vectorPath, v => v.z >= 4 - 0.01f);                       // through the gap at z = 4
            Assert.DoesNotContain(p.vectorPath, v => Mathf.RoundToInt(v.x) == 2 && v.z < 3.5f);
            // Snapping a point on the wall: the nearest walkable cell, the point clamped into it.
            Assert.Equal(new Vector3(2.5f, 0, 1), AstarPath.active.GetNearest(new Vector3(2.2f, 0, 1), NNConstraint.Default).position);
        }

        class Walker : MonoBehaviour { }

        [Fact]
        public void AgentReachesItsDestinationOverFrames()
        {
            WalledGrid();
            var walker = new GameObject("settler").AddComponent<Walker>();
            var nav = new Actions.NavigationUtil();
            nav.SetupNavigationAgentStuff(walker, true);                                 // as Goto does for the player's settlers
            var ai = walker.GetComponent<AIPath>();
            var path = nav.Path(walker, walker.GetComponent<Seeker>(), ai, new Vector3(4, 0, 0));
            ai.maxSpeed = 3;
            Assert.True(path.IsDone() && !path.error && ai.hasPath);
            Assert.True(ai.remainingDistance > 8);                                      // around the wall, not straight
            int frames = 0;
            while (!ai.reachedEndOfPath && frames < 1000) { EngineLoop.Step(); frames++; }
            Assert.True(frames > 60);                                                   // 3 units a second at 30 frames a second
            Assert.True((walker.transform.position - new Vector3(4, 0, 0)).magnitude < 1e-3f);
            Assert.Equal(0, ai.remainingDistance, 3);
        }

        [Fact]
        public void VoxFileReadsModelCountAndVoxels()
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "two_models_test.vox");
            using (var w = new System.IO.BinaryWriter(System.IO.File.Create(path)))
            {
                void Chunk(string id, params int[] ints)
                {
                    w.Write(System.Text.Encoding.ASCII.GetBytes(id)); w.Write(ints.Length * 4); w.Write(0);
                    foreach (var i in ints) w.Write(i);
                }
                w.Write(System.Text.Encoding.ASCII.GetBytes("VOX ")); w.Write(150);
                Chunk("MAIN");
                Chunk("PACK", 2);
                Chunk("SIZE", 1, 1, 1); Chunk("XYZI", 1, 0x01_00_00_00);                // one voxel at 0,0,0 in colour 1
                Chunk("SIZE", 1, 1, 2); Chunk("XYZI", 2, 0x05_00_00_00, 0x05_01_00_00); // two voxels, one on the other
                Chunk("RGBA", Enumerable.Repeat(unchecked((int)0xFF0000FF), 256).ToArray());
                w.Seek(16, System.IO.SeekOrigin.Begin); w.Write((int)w.BaseStream.Length - 20);  // MAIN's children size
            }
            var first = VoxFile.LoadVoxel(path, 1);
            Assert.Equal(2, first.modelcount);
            Mesh[] meshes = null;
            Texture2D texture = null;
            new VoxelMesh().CreateVoxelMesh(first, 1f / 12, new Vector3(0.5f, 0, 0.5f), ref meshes, ref texture);
            Assert.Equal(24, meshes[0].vertexCount);                                       // a lone cube: six quads
            var red = texture.GetPixels32()[1];                                            // palette index 1
            Assert.True(red.r == 255 && red.g == 0 && red.b == 0 && red.a == 255);
            new VoxelMesh().CreateVoxelMesh(VoxFile.LoadVoxel(path, 2), 1, Vector3.zero, ref meshes, ref texture);
            Assert.Equal(40, meshes[0].vertexCount);                                       // two stacked cubes hide the faces they share
        }
    }
}
