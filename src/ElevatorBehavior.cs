using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Elevators receive OfficeGroups' requests to go to their final destination,
/// as indicated by their PathNode path.  The OfficeGroups simulate the 
/// transit time between the entry and exit nodes (which is configured via
/// a property for each group) based on the screen, and actual, distance
/// between the two nodes.  The ElevatorBehavior pulls the group out of its
/// scene-dependent position until the simulated transit time has elapsed.
/// </summary>
[SerializeAll]
public class ElevatorBehavior : TransitBuildingUnit
{
  public const int MAX_ELEVATOR_CARS = 6;
  public GameObject elevatorCarPrefab;
  public GameObject bankBodyPrefab;

  public ElevatorCarBehavior[] cars = new ElevatorCarBehavior[MAX_ELEVATOR_CARS];

  private static int NextID = 1;

  /// <summary>
  /// The number of elevator cars currently in this bank.
  /// </summary>
  public int CarCount { get; private set; }
  /// <summary>
  /// The lowest floor this elevator bank serves.
  /// </summary>
  public int LowestFloorServed { get; private set; }
  /// <summary>
  /// The highest floor that this elevator bank serves.
  /// </summary>
  public int HighestFloorServed { get; private set; }

  /// <summary>
  /// The unique-per-play-session ID designator.
  /// For debugging purposes only, so it's not concrete.
  /// </summary>
  public int ID { get; private set; }

  /// <summary>
  /// Contains the nodes that represent the corners of the bank of elevators. 
  /// The key is the floor number; the list of corner points is always kept 
  /// so that index 0 is the corner with smallest X and Z coordinates, and the 
  /// list is returned clockwise from there to index 3.
  /// </summary>
  protected Dictionary<int, FloorData> floors = new Dictionary<int, FloorData>();
  protected List<FloorCall> floorCalls = new List<FloorCall>();

  protected override void OnAwake()
  {
    base.OnAwake();
    if (LevelSerializer.IsDeserializing)
      return;

    CarCount = 0;
    ID = NextID++;
  }

  protected override void OnStart()
  {
    base.OnStart();

    int arrSize = 4;
    menuItems = new string[arrSize];
    menuCallbackMethods = new Action[arrSize];
    menuCallbackNames = null;
    menuItemsEnabled = new bool[arrSize];

    // Menu items.
    // 0. Add floor up
    menuItems[0] = "Add Floor Up"; 
    // 1. Add floor down
    menuItems[1] = "Add Floor Down";
    // 2. Add elevator car
    int addCarCost = elevatorCarPrefab.GetComponent<ElevatorCarBehavior>().cost;
    menuItems[2] = string.Format("Add Elevator Car (-${0})", addCarCost);
    // 3. Demolish
    menuItems[3] = "Demolish";

    menuCallbackMethods[0] = AddFloorUp;
    menuCallbackMethods[1] = AddFloorDown;
    menuCallbackMethods[2] = AddCar;
    menuCallbackMethods[3] = Demolish;
    menuItemsEnabled[0] = true;
    menuItemsEnabled[1] = true;
    menuItemsEnabled[2] = false;
    menuItemsEnabled[3] = true;
  }

  /// <summary>
  /// Leaves out the last element in the pointsToAdd array.
  /// </summary>
  public override void GetPointsAndEdges(out PathNode[] pointsToAdd, out bool[,] edgeMatrix, out float[,] weightMultiplier)
  {
    base.GetPointsAndEdges(out pointsToAdd, out edgeMatrix, out weightMultiplier);

    // Drops the final point that the base class returns; edgeMatrix and weightMultiplier are
    // passed on unchanged from the base.
    PathNode[] newPoints = new PathNode[pointsToAdd.Length - 1];
    for (int i = 0; i < newPoints.Length; ++i)
    {
      newPoints[i] = new PathNode(pointsToAdd[i].Position, this, true);
    }

    pointsToAdd = newPoints;
  }

  void Update()
  {
    // Tests funds against 500 directly, not the car prefab's cost shown in the menu label.
    menuItemsEnabled[2] = singletons.wallet.funds >= 500 && CarCount < MAX_ELEVATOR_CARS;
    // Demolish is allowed only when no path ends at this shaft.
    menuItemsEnabled[3] = pathsThatEndHere.Count == 0;
  }

  private void AddCar()
  {
    if (CarCount < MAX_ELEVATOR_CARS)
    {
      GameObject newCar = (GameObject)GameObject.Instantiate(elevatorCarPrefab,
        transform.position + ElevatorCarOffset(CarCount), transform.rotation);

      cars[CarCount] = newCar.GetComponent<ElevatorCarBehavior>();
      cars[CarCount].owner = this;
      cars[CarCount].ID = CarCount;
      // New cars start on the floor being viewed, matching the y offset from ElevatorCarOffset.
      cars[CarCount].restingFloor = singletons.floorManager.CurrentFloor;
      cars[CarCount].destinationFloor = singletons.floorManager.CurrentFloor;
      cars[CarCount].currentFloor = singletons.floorManager.CurrentFloor;
      cars[CarCount].destination = cars[CarCount].transform.position;

      // Dirty fix for the problem where the initially placed ElevatorBehavior wasn't actually paid for.
      if(CarCount != 0 && !singletons.wallet.RemoveFunds(cars[CarCount].cost, gameObject))
        Debug.LogError("Player unable to pay for elevator car, yet tried to buy one.");

      // CarCount is also the index of the next free slot in cars, so cars must be filled without
      // gaps.
      ++CarCount;
    }
  }

  private Vector3 ElevatorCarOffset(int carNumber)
  {
    float carWidth = 0.3f;
    float xOffset = 0.0f, zOffset = 0.0f;

    // y is the height offset from the floor level of this elevator.
    float yOffset = -size.y / 2 + size.y * (singletons.floorManager.CurrentFloor - FloorNumber);
    // 0 or 1, cars are either the left or right of the elevator door.
    if (carNumber % 2 == 0)
      xOffset = carWidth;
    else
      xOffset = -carWidth;

    // Cars are in front of, level with, or behind the elevator door.
    if (carNumber < 2)
      zOffset = carWidth;
    else if (carNumber < 4)
      zOffset = 0.0f;
    else
      zOffset = -carWidth;

    return new Vector3(xOffset, yOffset, zOffset);
  }

  public bool PeopleWaitingAtFloorToGoUp(int floorIndex)
  {
    // No range check here, so an unserved floor throws KeyNotFoundException.
    return floors[floorIndex].WaitingGroupsUp.Count != 0;
  }

  public bool PeopleWaitingAtFloorToGoDown(int floorIndex)
  {
    // Only logs; the dictionary lookup below still throws for an unserved floor.
    if (floorIndex < LowestFloorServed || floorIndex > HighestFloorServed)
      Debug.LogError(string.Format("Requested floor {0} isn't between {1} and {2}.", floorIndex, LowestFloorServed, HighestFloorServed));

    return floors[floorIndex].WaitingGroupsDown.Count != 0;
  }

  private void AddFloorUp()
  {
    int newTopFloor = HighestFloorServed + 1;

    if (CheckBuildingIntersection(newTopFloor))
    {
      singletons.userMessage.SetMessage("Can't add floor to elevator; there's something above it.");
      return;
    }

    GameObject newBank = (GameObject)Instantiate(bankBodyPrefab);
    // The offset is measured from the shaft's base floor, not the current top, so the new body
    // sits at its absolute height.
    Vector3 floorDiff = new Vector3(0, (newTopFloor - FloorNumber) * size.y, 0);
    newBank.transform.rotation = transform.rotation;
    newBank.transform.position = transform.position + floorDiff;
    newBank.transform.parent = transform;

    PathNode[] pointsToAdd;
    bool[,] edgeMatrix;
    float[,] weightMultiplier;
    GetPointsAndEdges(out pointsToAdd, out edgeMatrix, out weightMultiplier);
    // The weight multiplier will already have the correct multipliers.
    
    // Adjust the points to the newBank's coordinates.
    for(int i = 0; i < pointsToAdd.Length; ++i){
      pointsToAdd[i] = new PathNode(pointsToAdd[i].Position + floorDiff, this, true);
    }

    // Add the nodes and edges.
    GraphNode<PathNode>[] nodes = singletons.pathfinder.AddNodesAndEdges(pointsToAdd, edgeMatrix, weightMultiplier);

    // Connect the Nodes between floors.
    for (int i = 0; i < nodes.Length; ++i)
    {
      // Connects matching corners between adjacent floors; the FloorData.Nodes order rule requires
      // nodes[i] to be the same corner as on the floor below.
      singletons.pathfinder.AddEdge(nodes[i], floors[newTopFloor - 1].Nodes[i]);
    }

    // Add the body to the map.
    floors[newTopFloor] = new FloorData(newBank, newBank.collider, nodes);

    // Associate the new floor.
    singletons.floorManager.AddBuilding(this, newTopFloor);

    // Set the new floor's dimness properly.
    // This will have been set to 1, the highest "old" floor.
    SetDimness(newTopFloor - singletons.floorManager.CurrentFloor);

    // Updated last, so SetDimness and the edge loop above still see the old range.
    HighestFloorServed = newTopFloor;
  }

  private void AddFloorDown()
  {
    int newBottomFloor = LowestFloorServed - 1;
    // Floor 0 is the lowest floor allowed.
    if (newBottomFloor < 0)
    {
      singletons.userMessage.SetMessage("Can't add floor to elevator; can't go below floor 0...for now.");
      return;
    }

    if (CheckBuildingIntersection(newBottomFloor))
    {
      singletons.userMessage.SetMessage("Can't add floor to elevator; there's something below it.");
      return;
    }

    GameObject newBank = (GameObject)Instantiate(bankBodyPrefab);
    Vector3 floorDiff = new Vector3(0, (newBottomFloor - FloorNumber) * size.y, 0);
    newBank.transform.rotation = transform.rotation;
    newBank.transform.position = transform.position + floorDiff;
    newBank.transform.parent = transform;

    PathNode[] pointsToAdd;
    bool[,] edgeMatrix;
    float[,] weightMultiplier;
    GetPointsAndEdges(out pointsToAdd, out edgeMatrix, out weightMultiplier);
    // The weight multiplier will already have the correct multipliers.

    // Adjust the points to the newBank's coordinates.
    for (int i = 0; i < pointsToAdd.Length; ++i)
    {
      pointsToAdd[i] = new PathNode(pointsToAdd[i].Position + floorDiff, this, true);
    }

    // Add the nodes and edges.
    GraphNode<PathNode>[] nodes = singletons.pathfinder.AddNodesAndEdges(pointsToAdd, edgeMatrix, weightMultiplier);

    // Connect the Nodes between floors.
    for (int i = 0; i < nodes.Length; ++i)
    {
      singletons.pathfinder.AddEdge(nodes[i], floors[newBottomFloor + 1].Nodes[i]);
    }

    // Add the body to the map.
    floors[newBottomFloor] = new FloorData(newBank, newBank.collider, nodes);

    // Associate the new floor.
    singletons.floorManager.AddBuilding(this, newBottomFloor);

    // Set the new floor's dimness properly;
    // This will have been set to -1, the lowest "old" floor.
    SetDimness(newBottomFloor - singletons.floorManager.CurrentFloor);

    LowestFloorServed = newBottomFloor;
  }

  public override void OnPlaced()
  {
    base.OnPlaced();

    // Just in case the deserialization process doesn't put a correct value in.
    LowestFloorServed = FloorManager.FloorNumber(this);
    HighestFloorServed = LowestFloorServed;

    unitName = string.Format("Elevator Shaft #{0}", ID);

    // Add the corners to the floors dictionary.
    Vector3[] corners = Pathfinder.GetCorners(this);
    GraphNode<PathNode>[] nodes = new GraphNode<PathNode>[corners.Length];
    for (int i = 0; i < corners.Length; ++i)
    {
      // The base floor reuses existing nearest nodes instead of creating its own, so it joins the
      // walkway graph.
      nodes[i] = singletons.pathfinder.NearestNode(corners[i]);
      if (nodes[i] == null)
        Debug.LogError("How can the nearest node be null?");
    }

    floors[FloorNumber] = new FloorData(gameObject, collider, nodes);

    // Add a car to this bank now that it's actually been placed.
    AddCar();
  }

  public override string InfoString()
  {
    StringBuilder sb = new StringBuilder();
    
    sb.AppendFormat("Number of cars: {0}/{1}\n", CarCount, MAX_ELEVATOR_CARS);
    sb.AppendFormat("Serving floors {0} through {1}, total of {2}\n", LowestFloorServed, HighestFloorServed, floors.Count);
    sb.AppendFormat("Number of floor calls: {0}", floorCalls.Count);

    return sb.ToString();
  }

  public override void TransitGroup(OfficeGroup incomingGroup, DateTime arrivalTime, PathNode enterNode, PathNode exitNode)
  {
    // Determine the call direction.
    ElevatorDirection callDirection =
      (exitNode.Floor > enterNode.Floor) ? ElevatorDirection.Up : ElevatorDirection.Down;

    List<OfficeGroup> floorList =
      (callDirection == ElevatorDirection.Down) ? floors[enterNode.Floor].WaitingGroupsDown : floors[enterNode.Floor].WaitingGroupsUp;

    floorList.Add(incomingGroup);
    // Repeated calls for the same floor and direction are merged, so one call covers all groups
    // queued there.
    CreateFloorCall(enterNode.Floor, callDirection, arrivalTime);

    // Offset them from the center of the elevator.
    Vector3 offset = transform.position - incomingGroup.transform.position;
    incomingGroup.transform.position += new Vector3(offset.x / 2, 0, offset.z / 2);
  }

  public override void RemoveGroup(OfficeGroup leavingGroup, DateTime departureTime)
  {
    foreach (FloorData fd in floors.Values)
    {
      fd.WaitingGroupsUp.Remove(leavingGroup);
      fd.WaitingGroupsDown.Remove(leavingGroup);
    }
  }

  public void CreateFloorCall(int floor, ElevatorDirection direction, DateTime time)
  {
    FloorCall call = new FloorCall(floor, direction, time);

    // The first call's time is kept; later duplicates are dropped.
    if (!floorCalls.Exists((FloorCall fc) =>
    {
      return (fc.direction == call.direction && fc.floorNumber == call.floorNumber);
    }))
    {
      floorCalls.Add(call);
    }
  }

  /// <summary>
  /// Differs from base because groups are simulated within the transit building, so
  /// the floor toLeaveDimlyLit should never have anyone's GameObject set to 
  /// active false.
  /// </summary>
  /// <param name="floorDiff"></param>
  public override void SetDimness(int floorDiff)
  {
    // Assumes the floor at CurrentFloor + floorDiff is served; otherwise the lookup throws.
    BuildingUnit.SetDimness(floors[singletons.floorManager.CurrentFloor + floorDiff].BankBody.renderer, floorDiff);

    // This is so you can walk right by the building.
    if (floorDiff == 0)
    {
      floors[singletons.floorManager.CurrentFloor + floorDiff].FloorCollider.enabled = true;
      
      // Unhide the "up" walls, if the floor was hidden.
      floors[singletons.floorManager.CurrentFloor + floorDiff].
        BankBody.GetComponent<MeshFilter>().mesh = wallsDownMesh;
    }
    else
    {
      floors[singletons.floorManager.CurrentFloor + floorDiff].FloorCollider.enabled = false;
      // If the floor is below this one, hide the "down" walls.
      if (floorDiff < 0)
      {
        floors[singletons.floorManager.CurrentFloor + floorDiff].
          BankBody.GetComponent<MeshFilter>().mesh = wallsUpMesh;
      }
    }
  }

  public void Debark(OfficeGroup og, float timeToSimulateThisFrame)
  {
    og.ResumeSelfTransit(timeToSimulateThisFrame);
  }

  public FloorCall GetNextFloorCall()
  {
    lock (floorCalls)
    {
      for (int i = 0; i < floorCalls.Count; ++i)
      {
        if (!floorCalls[i].received)
        {
          // Marks the call so other cars skip it; it stays in the list until ClearFloorCall
          // removes it.
          floorCalls[i].ReceiveCall();
          return floorCalls[i];
        }
      }
    }

    return null;
  }

  public FloorCall GetNextFloorCall(int floorNumber)
  {
    // Picks the oldest call at this floor in either direction, whether or not it was already
    // received.
    FloorCall floorCallToSatisfy = null;
    lock (floorCalls)
    {
      for (int i = 0; i < floorCalls.Count; ++i)
      {
        if (floorCalls[i].floorNumber == floorNumber)
        {
          if (floorCallToSatisfy == null)
            floorCallToSatisfy = floorCalls[i];
          else if (floorCalls[i].timeOfCall.CompareTo(floorCallToSatisfy.timeOfCall) < 0)
            floorCallToSatisfy = floorCalls[i];
        }
      }
    }

    return floorCallToSatisfy;
  }

  public List<OfficeGroup> GroupsGoingDirectionFromFloor(int floor, ElevatorDirection dir)
  {
    switch (dir)
    {
      case ElevatorDirection.Up:
        return floors[floor].WaitingGroupsUp;

      case ElevatorDirection.Down:
        return floors[floor].WaitingGroupsDown;

      default:
        return null;
    }
  }

  public void ClearFloorCall(int floor, ElevatorDirection direction)
  {
    FloorCall fcToRemove = floorCalls.Find((FloorCall fc) => 
    {
      return (fc.floorNumber == floor && fc.direction == direction);
    });

    if (fcToRemove == null)
      return;

    floorCalls.Remove(fcToRemove);
  }

  public override string TransitType()
  {
    return "Elevator";
  }

  protected override bool Intersects(BuildingUnit unit, int unitFloor)
  {
    Vector3 distance = transform.position - unit.transform.position;
    Vector3 halfWidths = (size + unit.size) / 2;

    float xDiff = Math.Abs(distance.x) - halfWidths.x;
    float zDiff = Math.Abs(distance.z) - halfWidths.z;

    // Overlap only when both X and Z footprints overlap strictly; touching edges do not count.
    // Floors are not compared.
    if (xDiff < -float.Epsilon && zDiff < -float.Epsilon)
    {
      Debug.Log(string.Format("Elevator X Diff: {0} Z Diff: {1}", 
        xDiff.ToString("F2"), zDiff.ToString("F2")));
      return true;
    }

    return false;
  }

  /// <summary>
  /// This function tells the floors and cars that their usual object references
  /// may have been lost, so they need to re-associate their lists with those
  /// of their owner(s).
  /// </summary>
  private void OnDeserialized()
  {
    Debug.Log("ElevatorBehavior deserialized.");
    foreach (int floor in floors.Keys)
    {
      FloorData fd = floors[floor];
      fd.OnDeserialized();

      // Only the non-active objects get their (de)activation messages called,
      // so we just manually call it here.
      fd.FloorCollider.enabled = true;
      fd.FloorCollider.enabled = false;
    }

    int currentFloor = singletons.floorManager.CurrentFloor;
    // Sets the floors around the current one, in the order below, then current; SetDimness(0) last
    // re-enables the current floor's collider.
    if(currentFloor - 1 <= HighestFloorServed && currentFloor - 1 >= LowestFloorServed)
      SetDimness(-1);
    if(currentFloor + 1 <= HighestFloorServed && currentFloor + 1 >= LowestFloorServed)
      SetDimness(1);
    if(currentFloor <= HighestFloorServed && currentFloor >= LowestFloorServed)
      SetDimness(0);
  }

  protected override void OnDemolish() {
    Debug.Log("Elevator::OnDemolish");
    base.OnDemolish();
    // Only the first CarCount slots hold cars, matching how AddCar fills them.
    for (int i = 0; i < CarCount; ++i)
    {
      GameObject.Destroy(cars[i].gameObject);
      cars[i] = null;
    }
  }

  public override IEnumerable<int> GetFloorsServed()
  {
    return floors.Keys;
  }
  
  protected override bool ShowGUI()
  {
    return !(singletons.floorManager.CurrentFloor > HighestFloorServed 
      || singletons.floorManager.CurrentFloor < LowestFloorServed);
  }

  protected override Vector3 GetScreenPosition()
  {
    return singletons.sceneCamera.WorldToScreenPoint(
      floors[singletons.floorManager.CurrentFloor].BankBody.transform.position);
  }

  [SerializeAll]
  protected class FloorData
  {
    private List<OfficeGroup> waitingGroupsDown, waitingGroupsUp;

    public FloorData()
    {
      this.BankBody = null;
      this.FloorCollider = null;
      this.Nodes = null;
    }

    public FloorData(GameObject bank, Collider collider, GraphNode<PathNode>[] nodes)
    {
      this.BankBody = bank;
      this.FloorCollider = collider;
      this.Nodes = nodes;
    }

    public GameObject BankBody { get; private set; }
    public Collider FloorCollider { get; private set; }

    /// <summary>
    /// Order is important!
    /// 
    /// The WaitingForCar system requires the indexing
    /// of the beginning and ends of each floor
    /// be identical, e.g., Nodes[0] on Floor 4
    /// must connect to Nodes[0] on floor 5.
    /// 
    /// Smallest X, Z index must be 0
    /// Clockwise from there, (Smallest X, LARGE Z) is 1
    /// (LARGE X, LARGE Z) is 2
    /// (LARGE X, Smallest Z) is 3.
    /// </summary>
    public GraphNode<PathNode>[] Nodes { get; private set; }

    /// <summary>
    /// Groups waiting to take the elevator downwards.
    /// </summary>
    public List<OfficeGroup> WaitingGroupsDown
    {
      get
      {
        // Lists are created on first access, so a FloorData loaded without them still works.
        if (waitingGroupsDown == null)
          waitingGroupsDown = new List<OfficeGroup>();

        return waitingGroupsDown;
      }
    }

    /// <summary>
    /// Groups waiting to take the elevator upwards.
    /// </summary>
    public List<OfficeGroup> WaitingGroupsUp
    {
      get
      {
        if (waitingGroupsUp == null)
          waitingGroupsUp = new List<OfficeGroup>();

        return waitingGroupsUp;
      }
    }

    public void OnDeserialized()
    {
      SerializationHelpers.Uniquify(WaitingGroupsDown);
      SerializationHelpers.Uniquify(WaitingGroupsUp);
    }
  }
}

[SerializeAll]
public class FloorCall
{
  public FloorCall ()
	{
    // Used only by the serializer; the real values come from loading.
    floorNumber = int.MaxValue;
    direction = ElevatorDirection.Up;
    timeOfCall = DateTime.MaxValue;
    received = false;
	}

  public FloorCall(int floor, ElevatorDirection dir, DateTime time)
  {
    floorNumber = floor;
    direction = dir;
    timeOfCall = time;
    received = false;
  }

  public int floorNumber { get; private set; }
  public ElevatorDirection direction { get; private set; }
  public DateTime timeOfCall { get; private set; }
  public bool received { get; private set; }

  public void ReceiveCall()
  {
    received = true;
  }
}
