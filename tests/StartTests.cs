/*
 * Checks that the scene starts with its info bar, builder buttons and a running clock, and that
 * Pathfinder picks the least-cost route and gives no path to an isolated node.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests {
  [Fact]
  public void SceneComesUpWithInfoBarBuilderBarAndRunningClock() {
    Play play = new Play();
    DateTime before = play.Singletons.time.time;
    play.Run(10);
    Assert.True(play.Shows("Funds: $20,000"));
    Assert.True(play.Shows("Tower Population: 0"));
    foreach (string unit in new[] { "[Office ($1,000)]", "[Cafe ($2,000)]", "[Stairs ($500)]", "[Elevator ($3,000)]", "[Menu]" }) {
      Assert.True(play.Shows(unit), unit);
    }
    Assert.True(play.Singletons.time.time > before);
  }

  /// <summary>Nodes 0-1-2 cost 1 + 1 by one way and 5 by the direct edge 0-2; node 3 is cut off.</summary>
  [Fact]
  public void PathfinderFindsTheLeastCostPathAndNoneToAnUnreachableNode() {
    Play play = new Play().Run();
    Pathfinder pathfinder = play.Singletons.pathfinder;
    PathNode[] nodes = {
      new PathNode(new Vector3(10, 0.5f, 0)), new PathNode(new Vector3(11, 0.5f, 0)),
      new PathNode(new Vector3(12, 0.5f, 0)), new PathNode(new Vector3(20, 0.5f, 0)) };
    bool[,] edges = new bool[4, 4];
    float[,] weights = new float[4, 4];
    edges[0, 1] = edges[1, 2] = edges[0, 2] = true;
    weights[0, 1] = weights[1, 2] = 1f;
    // The direct edge costs 2.5, more than 1 + 1 through node 1, so the cheaper route goes through
    // three nodes.
    weights[0, 2] = 2.5f;
    GraphNode<PathNode>[] graphNodes = pathfinder.AddNodesAndEdges(nodes, edges, weights);

    Path path = pathfinder.FindPath(graphNodes[0], graphNodes[2]);
    Assert.Equal(new[] { nodes[0], nodes[1], nodes[2] }, Assert.Single(path.Segments));
    // Node 3 has no edges, so the path found for it has null Segments.
    Assert.Null(pathfinder.FindPath(graphNodes[0], graphNodes[3]).Segments);
  }
}
