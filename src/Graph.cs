/*
 * Keeps an undirected weighted graph as adjacency lists: each node lists its neighbours with a
 * cost list kept in step, and edges are added and removed at both ends so the two ends agree.
 * GetShortestPath runs Dijkstra over a linear-scan open list and rebuilds the route from a
 * predecessor map. DoesPathExistBetweenNodes is a breadth-first search from a set of starts to a
 * set of finishes, and its single-node overloads wrap their nodes in one-element arrays.
 */
using System.Collections.Generic;

/// <summary>
/// A node with its undirected neighbours; Costs[i] is the cost of the edge to Neighbors[i].
/// </summary>
[SerializeAll]
public class GraphNode<T> {
    public T nodeValue;
    public List<GraphNode<T>> Neighbors = new List<GraphNode<T>>();
    public List<float> Costs = new List<float>();
}

/// <summary>
/// An undirected weighted graph; each edge is stored once at each of its ends.
/// </summary>
[SerializeAll]
public class Graph<T> {
    public List<GraphNode<T>> Nodes = new List<GraphNode<T>>();

    public int Count {get {return Nodes.Count;}}

    public int EdgeCount {
        get {
            int ends = 0;
            foreach (GraphNode<T> node in Nodes) {
                ends += node.Neighbors.Count;
            }
            // Every edge shows up in both ends' lists: A-B and B-C give 1 + 2 + 1 = 4 ends, so 2
            // edges.
            return ends / 2;
        }
    }

    public GraphNode<T> AddNode(T value) {
        GraphNode<T> node = new GraphNode<T>();
        node.nodeValue = value;
        Nodes.Add(node);
        return node;
    }

    public GraphNode<T> NodeWithValue(T value) {
        // Compares with Equals on the stored value, so a node whose value is null throws here; no
        // match gives null.
        return Nodes.Find(node => node.nodeValue.Equals(value));
    }

    public bool Remove(GraphNode<T> node) {
        // Index 0 each time, since every removal shortens the list. The edges go first so no
        // neighbour keeps a link to the removed node.
        while (node.Neighbors.Count > 0) {
            RemoveUndirectedEdge(node, node.Neighbors[0]);
        }
        return Nodes.Remove(node);
    }

    /// <summary>
    /// An edge that already exists keeps its cost.
    /// </summary>
    public void AddUndirectedEdge(GraphNode<T> a, GraphNode<T> b, float cost) {
        // Checking a alone is enough while edges are only added here, as both lists then agree.
        if (a.Neighbors.Contains(b)) {
            return;
        }
        a.Neighbors.Add(b);
        a.Costs.Add(cost);
        b.Neighbors.Add(a);
        b.Costs.Add(cost);
    }

    public bool RemoveUndirectedEdge(GraphNode<T> a, GraphNode<T> b) {
        // Both removals run before combining; writing them inside || would skip the second when
        // the first succeeds.
        bool removedFromA = RemoveDirectedEdge(a, b);
        bool removedFromB = RemoveDirectedEdge(b, a);
        return removedFromA || removedFromB;
    }

    private static bool RemoveDirectedEdge(GraphNode<T> from, GraphNode<T> to) {
        // The same index comes out of Costs, keeping Costs[i] the cost to Neighbors[i].
        int index = from.Neighbors.IndexOf(to);
        if (index < 0) {
            return false;
        }
        from.Neighbors.RemoveAt(index);
        from.Costs.RemoveAt(index);
        return true;
    }

    /// <summary>
    /// Dijkstra: the nodes from start to end with the least total cost, or null when either end is
    /// null or end cannot be reached.
    /// </summary>
    public List<GraphNode<T>> GetShortestPath(GraphNode<T> start, GraphNode<T> end) {
        if (start == null || end == null) {
            return null;
        }
        Dictionary<GraphNode<T>, float> distance = new Dictionary<GraphNode<T>, float>();
        Dictionary<GraphNode<T>, GraphNode<T>> previous = new Dictionary<GraphNode<T>, GraphNode<T>>();
        List<GraphNode<T>> open = new List<GraphNode<T>>();
        distance[start] = 0;
        open.Add(start);
        while (open.Count > 0) {
            // Linear pick of the lowest known distance; on a tie the earlier entry in open wins.
            GraphNode<T> current = open[0];
            foreach (GraphNode<T> node in open) {
                if (distance[node] < distance[current]) {
                    current = node;
                }
            }
            // end counts only when picked, not when first reached. With S-E cost 5, S-A 1 and A-E
            // 1, E first gets 5, then A's turn lowers it to 2, and the path comes out S, A, E.
            if (current == end) {
                List<GraphNode<T>> path = new List<GraphNode<T>> {end};
                // When start is end, the loop does not run and the path is just [end].
                while (path[0] != start) {
                    path.Insert(0, previous[path[0]]);
                }
                return path;
            }
            open.Remove(current);
            for (int i = 0; i < current.Neighbors.Count; i++) {
                GraphNode<T> neighbor = current.Neighbors[i];
                float newDistance = distance[current] + current.Costs[i];
                float oldDistance;
                // A node missing from distance has never been reached, so any cost beats it.
                if (!distance.TryGetValue(neighbor, out oldDistance) || newDistance < oldDistance) {
                    distance[neighbor] = newDistance;
                    previous[neighbor] = current;
                    if (!open.Contains(neighbor)) {
                        open.Add(neighbor);
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Breadth-first search from any start node to any finish node; ignorables are never entered.
    /// </summary>
    public bool DoesPathExistBetweenNodes(IEnumerable<GraphNode<T>> start,
            IEnumerable<GraphNode<T>> finish, IEnumerable<GraphNode<T>> ignorables = null) {
        HashSet<GraphNode<T>> finishSet = new HashSet<GraphNode<T>>(finish);
        // Ignorables start out as seen, so they are never queued, not even as starts.
        HashSet<GraphNode<T>> seen = new HashSet<GraphNode<T>>(ignorables ?? new GraphNode<T>[0]);
        Queue<GraphNode<T>> queue = new Queue<GraphNode<T>>();
        foreach (GraphNode<T> node in start) {
            if (seen.Add(node)) {
                queue.Enqueue(node);
            }
        }
        while (queue.Count > 0) {
            GraphNode<T> node = queue.Dequeue();
            // A start that is also a finish returns true at once; an empty start or finish list
            // gives false.
            if (finishSet.Contains(node)) {
                return true;
            }
            foreach (GraphNode<T> neighbor in node.Neighbors) {
                if (seen.Add(neighbor)) {
                    queue.Enqueue(neighbor);
                }
            }
        }
        return false;
    }

    public bool DoesPathExistBetweenNodes(IEnumerable<GraphNode<T>> startList, GraphNode<T> finish,
            IEnumerable<GraphNode<T>> ignorables = null) {
        return DoesPathExistBetweenNodes(startList, new GraphNode<T>[] {finish}, ignorables);
    }

    public bool DoesPathExistBetweenNodes(GraphNode<T> start,
            IEnumerable<GraphNode<T>> finishList, IEnumerable<GraphNode<T>> ignorables = null) {
        return DoesPathExistBetweenNodes(new GraphNode<T>[] {start}, finishList, ignorables);
    }

    public bool DoesPathExistBetweenNodes(GraphNode<T> start, GraphNode<T> finish,
            IEnumerable<GraphNode<T>> ignorables = null) {
        return DoesPathExistBetweenNodes(new GraphNode<T>[] {start}, new GraphNode<T>[] {finish}, ignorables);
    }

    /// <summary>
    /// Neighbors are left as they are, since Costs runs parallel to them.
    /// </summary>
    public void OnDeserialized() {
        Nodes.Uniquify();
    }
}
