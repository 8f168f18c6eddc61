using System.Collections.Generic;

/// <summary>
/// A route split into walked segments; TransitList[k] carries a group from the last node of
/// Segments[k] to the first node of Segments[k + 1].
/// </summary>
[SerializeAll]
public class Path
{
    /// <summary>
    /// Null when there is no path.
    /// </summary>
    public List<List<PathNode>> Segments { get; private set; }
    public List<TransitBuildingUnit> TransitList { get; private set; }

    public Path()
    {
    }

    /// <summary>
    /// A step between two nodes of the same transit on different floors is a ride; consecutive
    /// steps on the same transit are one ride, and the walk resumes where the ride ends.
    /// </summary>
    public Path(List<GraphNode<PathNode>> nodes)
    {
        TransitList = new List<TransitBuildingUnit>();
        if (nodes == null || nodes.Count == 0)
        {
            return;
        }
        Segments = new List<List<PathNode>>();
        List<PathNode> segment = new List<PathNode> { nodes[0].nodeValue };
        Segments.Add(segment);
        TransitBuildingUnit ride = null;
        for (int i = 1; i < nodes.Count; i++)
        {
            PathNode from = nodes[i - 1].nodeValue;
            PathNode to = nodes[i].nodeValue;
            TransitBuildingUnit transit = null;
            if (from.Floor != to.Floor)
            {
                transit = from.transitList.Find(t => to.transitList.Contains(t));
            }
            if (ride != null && transit != ride)
            {
                segment = new List<PathNode> { from };
                Segments.Add(segment);
            }
            if (transit != null && transit != ride)
            {
                TransitList.Add(transit);
            }
            ride = transit;
            if (ride == null)
            {
                segment.Add(to);
            }
        }
        if (ride != null)
        {
            Segments.Add(new List<PathNode> { nodes[nodes.Count - 1].nodeValue });
        }
    }

    public void RegisterWithBuildings()
    {
        foreach (BuildingUnit building in EndBuildings())
        {
            building.AddPathEndingHere(this);
        }
    }

    public void UnregisterWithBuildings()
    {
        foreach (BuildingUnit building in EndBuildings())
        {
            building.RemovePathEndingHere(this);
        }
    }

    /// <summary>
    /// The buildings owning the last node, then each transit ridden.
    /// </summary>
    private List<BuildingUnit> EndBuildings()
    {
        List<PathNode> lastSegment = Segments[Segments.Count - 1];
        List<BuildingUnit> buildings = new List<BuildingUnit>(lastSegment[lastSegment.Count - 1].CornerBuildings);
        buildings.AddRange(TransitList);
        return buildings;
    }

    public void OnDeserialized()
    {
        if (Segments != null)
        {
            foreach (List<PathNode> segment in Segments)
            {
                segment.ForEach(node => node.OnDeserialized());
            }
        }
    }
}
