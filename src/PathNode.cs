/*
 * A walkable point holding its position, the floor derived from its height, a list of corner
 * buildings and a list of transit units.
 */
using UnityEngine;
using System.Collections.Generic;

[SerializeAll]
public class PathNode {
    private List<BuildingUnit> cornerBuildings = new List<BuildingUnit>();
    public List<TransitBuildingUnit> transitList = new List<TransitBuildingUnit>();
    private Vector3 position;

    public PathNode() : this(Vector3.zero, null) {}
    public PathNode(Vector3 position) : this(position, null) {}
    public PathNode(Vector3 position, BuildingUnit creator) {
        this.position = position;

        if (creator != null) {
            cornerBuildings.Add(creator);
        }

        this.Floor = FloorManager.FloorNumber(position.y);
    }
    public PathNode(Vector3 position, TransitBuildingUnit creator, bool useTransit) : this(position, creator) {
        // The transit overload always records the creator as a corner building and adds it to
        // transitList only when useTransit is set.
        if (useTransit) {
            transitList.Add(creator);
        }
    }

    public bool IsTransitNode {get {return transitList.Count != 0;}}
    public List<BuildingUnit> CornerBuildings {get {return cornerBuildings;}}
    public Vector3 Position {get {return position;}}
    public int Floor {get; private set;}

    public override bool Equals(object o) {
        if (o is PathNode) {
                PathNode node = (PathNode) o;
                // Two nodes are equal only when their positions coincide, since the distance must
                // be below float.Epsilon.
                return Vector3.Distance(node.position, position) < float.Epsilon;
        }

        return false;
    }

    public override int GetHashCode() {
        // Equal positions round to the same coordinates, so equal nodes share a hash.
        return Mathf.RoundToInt(position.x) + Mathf.RoundToInt(position.y) + Mathf.RoundToInt(position.z);    
    }

    public void OnDeserialized() {
        cornerBuildings.Uniquify();
        transitList.Uniquify();
    }
}
