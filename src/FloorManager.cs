/*
 * Keeps one list of building units per floor over a contiguous range from LowestLevel to
 * HighestLevel, grown or shrunk one floor at an end. Each new floor gets a one-unit grid of path
 * nodes over the foundation footprint, which is passed to the pathfinder. Units are told when
 * neighbors on their floor arrive or leave, and moving between floors shifts the build plane and
 * sets the dimness of each floor.
 */
using UnityEngine;
using System.Collections.Generic;

[SerializeAll]
public class FloorManager : Singleton {

    protected Dictionary<int, List<BuildingUnit>> floorLists = new Dictionary<int, List<BuildingUnit>>();
    public GameObject buildPlane;
    public static int GROUND_FLOOR = 0;

    public int LowestLevel {get; private set;}
    public int HighestLevel {get; private set;}
    public int CurrentFloor {get; private set;}
    private Vector3 shiftPerFloor = new Vector3(0.0f, 0.5f, 0.0f);

    void Awake() {
        // Skipped during deserialization so the levels and the ground-floor list are not reset.
        if (LevelSerializer.IsDeserializing) {
            return;
        }

        CurrentFloor = HighestLevel = LowestLevel = 0;
        floorLists[LowestLevel] = new List<BuildingUnit>();
    }

    public List<BuildingUnit> this[int floorIndex] {
        get {
            List<BuildingUnit> lbu = null;
            if (!floorLists.TryGetValue(floorIndex, out lbu)) {
                return null;
            }
            return lbu;
        }
    }

    public List<BuildingUnit> AddFloorList(int floorIndex) {
        // Only a floor just above HighestLevel or just below LowestLevel can be new; with levels
        // -1 to 2, floor 4 returns null.
        if (floorIndex > HighestLevel + 1
            || floorIndex < LowestLevel - 1) {
            return null;
        }
        List<BuildingUnit> lbu = this[floorIndex];
        if (lbu == null) {
            lbu = floorLists[floorIndex] = new List<BuildingUnit>();
            if (floorIndex > HighestLevel) {
                HighestLevel = floorIndex;
            } else {
                LowestLevel = floorIndex;
            }

            // Path nodes for the whole foundation footprint are added once, when the floor is new.
            Foundation f = GameObject.FindGameObjectWithTag(Tags.foundation).GetComponent<Foundation>();
            AddNodesForFloor(floorIndex,
                -f.size.x / 2.0f, f.size.x / 2.0f, -f.size.z / 2.0f, f.size.z / 2.0f);
        }
        return lbu;
    }

    public void RemoveFloorList(int floorIndex) {
        List<BuildingUnit> lbu = this[floorIndex];
        // Only an empty floor at either end is dropped, which keeps the range contiguous;
        // CurrentFloor is not changed.
        if (lbu != null && lbu.Count == 0) {
            if (floorIndex == HighestLevel) {
                floorLists.Remove(floorIndex);
                HighestLevel--;
            } else if (floorIndex == LowestLevel) {
                floorLists.Remove(floorIndex);
                LowestLevel++;
            }
        }
    }

    public void AddBuilding(BuildingUnit building, int floorNumber) {
        List<BuildingUnit> lbu = this[floorNumber];
        if (lbu == null) {
            lbu = AddFloorList(floorNumber);
        } else {
            // Existing units on the floor hear about the newcomer before it joins, so it is never
            // told about itself.
            foreach (BuildingUnit bu in lbu) {
                bu.OnNeighborAdded(building);
            }
        }
        lbu.Add(building);
    }

    public void RemoveBuilding(BuildingUnit building) {
        foreach (List<BuildingUnit> lbu in floorLists.Values) {
            // The unit is searched on every floor, and each floor that held it notifies its
            // remaining units.
            if (lbu.Remove(building)) {
                foreach (BuildingUnit bu in lbu) {
                    bu.OnNeighborRemoved(building);
                }
            }
        }
    }

    private void OnDeserialized() {
        Debug.Log("FloorManager::OnDeserialized.");
        foreach (List<BuildingUnit> lbu in floorLists.Values) {
            SerializationHelpers.Uniquify(lbu);
        }
    }

    protected void ShiftBuildPlane(int direction) {
        buildPlane.transform.position += shiftPerFloor * direction;
    }

    public int GoUpAFloor() {
        CurrentFloor += 1;
        AddFloorList(CurrentFloor);
        ShiftBuildPlane(1);

        // The floor just left is dimmed with -1, the floor above with 1 if it exists, and the new
        // current floor is set to 0.
        foreach (BuildingUnit bu in floorLists[CurrentFloor - 1]) {
            bu.SetDimness(-1);
        }
        if (CurrentFloor != HighestLevel) {
            foreach (BuildingUnit bu in floorLists[CurrentFloor + 1]) {
                bu.SetDimness(1);
            }
        }
        foreach (BuildingUnit bu in floorLists[CurrentFloor]) {
            bu.SetDimness(0);
        }
        return CurrentFloor;
    }
    public int GoDownAFloor() {
        CurrentFloor -= 1;
        AddFloorList(CurrentFloor);
        ShiftBuildPlane(-1);

        // The floor below is only touched when it exists; the floor above is always the one just
        // left.
        if (CurrentFloor != LowestLevel) {
            foreach (BuildingUnit bu in floorLists[CurrentFloor - 1]) {
                bu.SetDimness(-1);
            } 
        }
        foreach (BuildingUnit bu in floorLists[CurrentFloor + 1]) {
            bu.SetDimness(1);
        }
        foreach (BuildingUnit bu in floorLists[CurrentFloor]) {
            bu.SetDimness(0);
        }
        return CurrentFloor;
    }

    public void AddNodesForFloor(int floorNumber,
            float floorMinX, float floorMaxX, float floorMinZ, float floorMaxZ) {
        float y = HeightFromFloorNumber(floorNumber);
        float flX, flZ;

        // Nodes sit one unit apart and include both edges, so a foundation 4 wide and 2 deep gives
        // 5 by 3, or 15 nodes.
        int numNodesX = Mathf.RoundToInt((floorMaxX - floorMinX) / 1.0f) + 1;
        int numNodesZ = Mathf.RoundToInt((floorMaxZ - floorMinZ) / 1.0f) + 1;

        BuildingUnit root = GameObject.FindGameObjectWithTag(Tags.foundation).GetComponent<BuildingUnit>();
        PathNode[] nodes = new PathNode[numNodesX * numNodesZ];
        bool[,] edges = new bool[nodes.Length, nodes.Length];

        for (int i = 0; i < numNodesX; i++) {
            for (int j = 0; j < numNodesZ; j++) {
                flX = floorMinX + i * 1.0f;
                flZ = floorMinZ + j * 1.0f;

                Vector3 pos = new Vector3(flX, y, flZ);
                // Node (i, j) links to index - numNodesZ along x and to index - 1 along z, so (1,
                // 2) is 5 and links to 2 and 4.
                int index = i * numNodesZ + j;
                nodes[index] = new PathNode(pos, root);

                if (i != 0) {
                    edges[index, index - numNodesZ] = true;
                } if (j != 0) {
                    edges[index, index - 1] = true;
                }
            }
        }
        singletons.pathfinder.AddNodesAndEdges(nodes, edges);
    }

    public static int FloorNumber(float yValue) {
        // Inverse of HeightFromFloorNumber: y 0.5 is floor 0 and y 2.0 is floor 3.
        return Mathf.RoundToInt((yValue - 0.5f) * 2.0f);
    }
    public static int FloorNumber(BuildingUnit bu) {
        // Uses the bottom face: a unit at y 1.25 with height 0.5 has its base at 1.0, which is
        // floor 1.
        return FloorNumber(bu.transform.position.y - bu.size.y / 2.0f);
    }
    public static float HeightFromFloorNumber(int floorNumber) {
        return floorNumber / 2.0f + 0.5f;
    }
}
