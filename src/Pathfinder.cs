/*
 * Maintains the pathfinding graph of PathNodes shared by buildings, floors and outside entry
 * points. A node added at a position already in the graph merges into the existing node and pools
 * its corner buildings and transit units, and this is how buildings join each other. AddBuilding
 * links a building that shares no node to the closest same-height node with a costlier special
 * edge. RemoveBuilding drops nodes that no building lists any more and cuts floor-to-floor edges
 * that lost their shared building. The rest answers queries on nearest nodes, shortest paths and
 * reachability, mostly by forwarding to the graph.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[SerializeAll]
public class Pathfinder : Singleton {
    private Graph<PathNode> nodeGraph = new Graph<PathNode>();
    /// <summary>
    /// Entry points set with SetOutsideNode; they must already be in the graph.
    /// </summary>
    private List<GraphNode<PathNode>> outsideNodes = new List<GraphNode<PathNode>>();

    public List<GraphNode<PathNode>> OutsideNodes {get {return outsideNodes;}}
    public int NodeCount {get {return nodeGraph.Count;}}
    public int EdgeCount {get {return nodeGraph.EdgeCount;}}

    public void AddBuilding(BuildingUnit building) {
        PathNode[] nodes;
        bool[,] edges;
        float[,] weights;

        building.GetPointsAndEdges(out nodes, out edges, out weights);
        GraphNode<PathNode>[] gNodes;

        /* Special overlap check for graph connecting.
         * Find closest node relative to overlapping GraphNodes and connect directly. */
        GraphNode<PathNode>[] nearestNodes = new GraphNode<PathNode>[nodes.Length];
        // Nearest nodes are looked up before the building's nodes are added; otherwise each lookup
        // could find the building's own new node at distance zero.
        for (int i = 0; i < nodes.Length; i++) {
            nearestNodes[i] = NearestNode(nodes[i].Position);
        }

        gNodes = AddNodesAndEdges(nodes, edges, weights);
        // The building's node list must end with its root node, which FindPath starts and ends at.
        building.rootNode = gNodes[gNodes.Length - 1];
        bool overlap = false;

        for (int i = 0; i < gNodes.Length; i++) {
            // A node with anything but exactly one corner building counts as overlap; a merged
            // node holds more than one, so the building is already joined.
            if (gNodes[i].nodeValue.CornerBuildings.Count != 1) {
                overlap = true;
                break;
            }
        }

        if (!overlap) {
            int indexToConnect = -1;
            float shortestDistance = float.PositiveInfinity;
            // Among building nodes that have a same-height nearest node, the closest pair is
            // chosen: distances 1.5 and 0.5 pick the second.
            for (int i = 0; i < gNodes.Length; i++) {
                if (nearestNodes[i] != null) {
                    float newDistance = Vector3.Distance(nearestNodes[i].nodeValue.Position, gNodes[i].nodeValue.Position);
                    if (newDistance < shortestDistance) {
                        shortestDistance = newDistance;
                        indexToConnect = i;
                    }
                }
            }
            if (indexToConnect != -1) {       
                AddSpecialEdge(gNodes[indexToConnect], nearestNodes[indexToConnect]);
            } else {
                Debug.LogError("Unable to connect this building to anything else.");
            }
        }
    }
    
    public void RemoveBuilding(BuildingUnit building) {
        lock (nodeGraph) {
            // Every node listing the building loses it; nodes left with no corner building leave
            // the graph, and the rest are checked below.
            List<GraphNode<PathNode>> nodesToRemove = nodeGraph.Nodes.FindAll(
                (GraphNode<PathNode> gnn) => {return gnn.nodeValue.CornerBuildings.Contains(building);});
            
            List<GraphNode<PathNode>> nodesToConsiderCleaning  = new List<GraphNode<PathNode>>();
            
            foreach (GraphNode<PathNode> gnode in nodesToRemove) {
                gnode.nodeValue.CornerBuildings.Remove(building);
                if (gnode.nodeValue.CornerBuildings.Count == 0) {
                    nodeGraph.Remove(gnode);
                } else {
                    nodesToConsiderCleaning.Add(gnode);
                }
            }
            
            // Remove existing redundant directed edges.
            foreach (GraphNode<PathNode> gnode in nodesToConsiderCleaning) {
                for (int i = 0 ; i < gnode.Neighbors.Count ; i++) {
                    // Orphaned node
                    if (outsideNodes.Contains(gnode.Neighbors[i])) {
                        // Edges to outside nodes are always kept.
                        continue;
                    }
                    // If floors are not the same, search common buildings for a node.
                    if (gnode.nodeValue.Floor != gnode.Neighbors[i].nodeValue.Floor) {
                        // A cross-floor edge survives only if both ends share a corner building
                        // other than the foundation; the grid nodes FloorManager adds all list the
                        // foundation's unit, so sharing it links nothing.
                        bool keepNodes = gnode.nodeValue.CornerBuildings.Exists(
                            (BuildingUnit cb) => {
                                return !(cb is Foundation) &&
                                        gnode.Neighbors[i].nodeValue.CornerBuildings.Contains(cb);});

                        // If no more shared buildings, remove edge.
                        if (!keepNodes) {
                            Debug.Log(string.Format("Removing an edge between floor {0} and {1}.",
                                                    gnode.nodeValue.Floor, gnode.Neighbors[i].nodeValue.Floor));
                            RemoveEdge(gnode, gnode.Neighbors[i]);
                            // Steps back so the neighbor that moved into this index is not
                            // skipped, once RemoveEdge has taken the old one out of Neighbors.
                            i--;
                        }
                    }
                }
            }
        }
    }

    public GraphNode<PathNode>[] AddNodesAndEdges(PathNode[] nodes, bool[,] edgeLocations, float[,] weightMultiplier = null) {
        lock (nodeGraph) {
            GraphNode<PathNode>[] gNodes = new GraphNode<PathNode>[nodes.Length];

            // Special check for caddy-corner nodes.
            for (int i = 0; i < gNodes.Length; i++) {
                // Merge step: an equal node, meaning one at the same position, absorbs the new
                // node's corner buildings and transit units, and the existing graph node fills
                // this slot.
                GraphNode<PathNode> gNode = nodeGraph.NodeWithValue(nodes[i]);
                if (gNode == null) {
                    gNode = nodeGraph.AddNode(nodes[i]);
                } else {
                    gNode.nodeValue.CornerBuildings.AddRange(nodes[i].CornerBuildings);
                    gNode.nodeValue.transitList.AddRange(nodes[i].transitList);
                }

                gNodes[i] = gNode;
            }

            for (int i = 0; i < nodes.Length; i++) {
                for (int j = 0; j < nodes.Length; j++) {
                    // Edges follow the matrix by index into gNodes, so the returned array lines up
                    // with the input and merged nodes get edges too.
                    if (i != j && edgeLocations[i, j]) {
                        if (weightMultiplier != null) {
                            // Weight is the multiplier times the distance: nodes 1 unit apart with
                            // multiplier 3 cost 3.
                            AddEdgeWithWeight(gNodes[i], gNodes[j], weightMultiplier[i, j]);
                        } else {
                            AddEdge(gNodes[i], gNodes[j]);
                        }
                    }
                }
            }

            return gNodes;
        }
    }

    public void SetOutsideNode(PathNode node) {
        GraphNode<PathNode> gNode = nodeGraph.NodeWithValue(node);
        if (gNode == null) {
            // Throws rather than adding, so the node must have been added to the graph first.
            throw new System.Exception("This node doesn't exist in the graph yet!");
        }

        outsideNodes.Add(gNode);
    }

    public void AddEdge(GraphNode<PathNode> node1, GraphNode<PathNode> node2) {
        nodeGraph.AddUndirectedEdge(node1, node2,
            Vector3.Distance(node1.nodeValue.Position, node2.nodeValue.Position));
    }

    public void AddEdgeWithWeight(GraphNode<PathNode> node1, GraphNode<PathNode> node2, float weight) {
        nodeGraph.AddUndirectedEdge(node1, node2,
            weight * Vector3.Distance(node1.nodeValue.Position, node2.nodeValue.Position));
    }

    public void AddSpecialEdge(GraphNode<PathNode> node1, GraphNode<PathNode> node2) {
        // Double the straight-line cost: nodes 0.5 apart get weight 1.0.
        AddEdgeWithWeight(node1, node2, 2.0f);
    }

    public static Vector3[] GetCorners(BuildingUnit bu) {
        Vector3[] ret = new Vector3[4];
        Vector3 size = bu.size;

        // Corners of the bottom face, in the order +x+z, -x+z, -x-z, +x-z around the centre.
        ret[0] = bu.transform.position + new Vector3(size.x / 2, -size.y / 2,  size.z / 2);
        ret[1] = bu.transform.position + new Vector3(-size.x / 2, -size.y / 2,  size.z / 2);
        ret[2] = bu.transform.position + new Vector3(-size.x / 2, -size.y / 2,  -size.z / 2);
        ret[3] = bu.transform.position + new Vector3(size.x / 2, -size.y / 2, -size.z / 2);

        return ret;
    }

    private List<GraphNode<PathNode>> NearestNodes(Vector3 position) {
        List<GraphNode<PathNode>> nearestNodes = new List<GraphNode<PathNode>>();
        List<GraphNode<PathNode>> traversedNodes = new List<GraphNode<PathNode>>();

        // Collects local minima: a node is kept when none of its neighbors is closer to the
        // position.
        foreach (GraphNode<PathNode> node in nodeGraph.Nodes) {
            if (traversedNodes.Contains(node)) {
                continue;
            }

            float squareDistance = (node.nodeValue.Position - position).sqrMagnitude;
            bool addNeighbors = false;
            foreach (GraphNode<PathNode> neighbor in node.Neighbors) {
                // Check neighbors for closer nodes.
                float checkSquareDistance = (neighbor.nodeValue.Position - position).sqrMagnitude;
                // A closer neighbor rules this node out and marks it as traversed.
                if (checkSquareDistance < squareDistance) {
                    // Move to neighbor and mark current node as traversed.
                    traversedNodes.Add(node);
                    addNeighbors = true;
                    break;
                } else if (!traversedNodes.Contains(neighbor)) {
                    // Neighbors that are not closer are marked so the outer loop skips them.
                    traversedNodes.Add(neighbor);
                }
            }

            if (addNeighbors) {
                continue;
            }

            nearestNodes.Add(node);
        }

        return nearestNodes;
    }

    public GraphNode<PathNode> NearestNode(Vector3 position) {
        GraphNode<PathNode> nearestNode = null;
        float shortestDistance = float.PositiveInfinity;

        foreach (GraphNode<PathNode> node in nodeGraph.Nodes) {
            // Only nodes at exactly the same height count; the result is null when the graph has
            // none at that height.
            bool yValueEquals = Mathf.Abs(node.nodeValue.Position.y - position.y) < float.Epsilon;
            float nodeDistance = Vector3.Distance(node.nodeValue.Position, position);
            if (yValueEquals && nodeDistance < shortestDistance) {
                nearestNode = node;
                shortestDistance = nodeDistance;
            }
        }

        return nearestNode;
    }

    public Path FindPath(BuildingUnit start, BuildingUnit end) {
        // Paths run between the buildings' root nodes set in AddBuilding.
        return new Path(nodeGraph.GetShortestPath(start.rootNode, end.rootNode));
    }

    public Path FindPath(GraphNode<PathNode> start, GraphNode<PathNode> end) {
        return new Path(nodeGraph.GetShortestPath(start, end));
    }

    void OnDeserialized() {
        this.outsideNodes.Uniquify();
        nodeGraph.OnDeserialized();
        foreach (GraphNode<PathNode> gnode in nodeGraph.Nodes) {
            gnode.nodeValue.OnDeserialized();
        }
    }

    /// <summary>
    /// Positions come back in the graph's node order.
    /// </summary>
    public List<Vector3> NodePositions() {
        return nodeGraph.Nodes.ConvertAll(new System.Converter<GraphNode<PathNode>, Vector3>(
            gnode => gnode.nodeValue.Position));
    }

   public bool RemoveEdge(GraphNode<PathNode> node1, GraphNode<PathNode> node2) {
        return nodeGraph.RemoveUndirectedEdge(node1, node2);
    }

    public bool DoesPathExistToOutside(GraphNode<PathNode> root) {
        return DoesPathExistBetweenNodes(root, this.outsideNodes);
    }

    /// <summary>
    /// The four overloads take a single node or a collection at each end, plus optional nodes to
    /// ignore, and all forward to the graph.
    /// </summary>
    public bool DoesPathExistBetweenNodes(IEnumerable<GraphNode<PathNode>> start,
            IEnumerable<GraphNode<PathNode>> finish, IEnumerable<GraphNode<PathNode>> ignorables = null) {
        return nodeGraph.DoesPathExistBetweenNodes(start, finish, ignorables);
    }

    public bool DoesPathExistBetweenNodes(IEnumerable<GraphNode<PathNode>> startList, GraphNode<PathNode> finish,
            IEnumerable<GraphNode<PathNode>> ignorables = null) {
        return nodeGraph.DoesPathExistBetweenNodes(startList, finish, ignorables);
    }

    public bool DoesPathExistBetweenNodes(GraphNode<PathNode> start,
            IEnumerable<GraphNode<PathNode>> finishList, IEnumerable<GraphNode<PathNode>> ignorables = null) {
        return nodeGraph.DoesPathExistBetweenNodes(start, finishList, ignorables);
    }

    public bool DoesPathExistBetweenNodes(GraphNode<PathNode> start, GraphNode<PathNode> finish,
            IEnumerable<GraphNode<PathNode>> ignorables = null) {
        return nodeGraph.DoesPathExistBetweenNodes(start, finish, ignorables);
    }

    public GraphNode<PathNode> GetRandomOutsideNode() {
        if (outsideNodes.Count == 0) {
            return null;
        }
        // Random.Range with integers excludes the maximum, so the index runs from 0 to Count - 1.
        int physicalLocationIndex = Random.Range(0, outsideNodes.Count);
        return this.outsideNodes[physicalLocationIndex];
    }
}
