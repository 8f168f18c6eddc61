/*
 * Acts as a two-floor staircase in the path graph and walks groups along it frame by frame.
 * GetPointsAndEdges gives a ring of corner nodes on each floor plus two edges crossing between
 * floors. TransitGroup moves an arriving group for the time already elapsed, then either hands it
 * back or queues it, and Update moves queued groups until each reaches its exit. The groups in
 * groupsInTransit, then those in groupsToTransitNextFrame, line up index for index with
 * nodeTuples.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class StairBehavior : TransitBuildingUnit
{
  static int NextID = 1;
  public int ID;

  public int LowestFloorServed
  {
    get;
    private set;
  }

  public int HighestFloorServed
  {
    get;
    private set;
  }

  public List<OfficeGroup> groupsInTransit = new List<OfficeGroup>();
  public List<OfficeGroup> groupsToTransitNextFrame = new List<OfficeGroup>();
  public List<Tuple<PathNode>> nodeTuples = new List<Tuple<PathNode>>();

  protected override void OnStart()
  {
    base.OnStart();
    int numItems = 1;
    menuItems = new string[numItems];
    menuCallbackMethods = new Action[numItems];
    menuCallbackNames = null;
    menuItemsEnabled = new bool[numItems];

    menuItems[0] = "Demolish";
    menuCallbackMethods[0] = Demolish;
    menuItemsEnabled[0] = true;
  }

  public override void GetPointsAndEdges(out PathNode[] pointsToAdd, out bool[,] edgeMatrix, out float[,] weightMultiplier)
  {
    Vector3[] pointVectors = Pathfinder.GetCorners(this);
    // The first half of the nodes are top-floor corners raised by size.y; the second half are
    // bottom-floor corners.
    pointsToAdd = new PathNode[pointVectors.Length * 2];
    edgeMatrix = new bool[pointsToAdd.Length, pointsToAdd.Length];
    weightMultiplier = null;

    for (int i = 0; i < pointsToAdd.Length; i++)
    {
      for (int j = 0; j < pointsToAdd.Length; j++)
        edgeMatrix[i, j] = false;

      if (i < pointVectors.Length)
      {
        // Top floor
        pointsToAdd[i] = new PathNode(pointVectors[i] + new Vector3(0, size.y, 0), this, i == 1 || i == 2);
        // Each node links to the next corner on its own floor, closing a ring.
        edgeMatrix[i, (i + 1) % pointVectors.Length] = true;
      }
      else if (i < pointVectors.Length * 2)
      {
        // Bottom floor
        pointsToAdd[i] = new PathNode(pointVectors[i - pointVectors.Length], this, i == 4 || i == 7);
        edgeMatrix[i, (i + 1) % pointVectors.Length + pointVectors.Length] = true;
      }
    }

    // Link staircase edges (two edges cross through the staircase box.)
    edgeMatrix[1, 4] = true;
    // The fixed indices 1, 2, 4 and 7 assume four corners, and they are the nodes built with the
    // flag set.
    edgeMatrix[2, 7] = true;
  }

  protected override void AddToFloorManager()
  {
    int bottomFloorNumber = FloorManager.FloorNumber(this);
    for (int floorOffset = 0; floorOffset < 2; floorOffset++) 
      singletons.floorManager.AddBuilding(this, bottomFloorNumber + floorOffset);

    // The staircase serves its bottom floor and the one above.
    LowestFloorServed = bottomFloorNumber;
    HighestFloorServed = bottomFloorNumber + 1;
  }

  public override void OnPlaced()
  {
    base.OnPlaced();
    ID = NextID++;
    unitName = string.Format("Staircase #{0}", ID);
  }

  public override string InfoString()
  {
    return null;
  }

  private void Update()
  {
    if (singletons.time.Paused)
      return;

    for (int i = 0; i < groupsInTransit.Count; i++)
    {
      float distanceToTravel = groupsInTransit[i].speed * (float)singletons.time.deltaTime;
      // A nonzero result means the group reached its exit with time to spare, which it spends on
      // its next leg.
      float timeNotUsed = MoveGroup(groupsInTransit[i], distanceToTravel, nodeTuples[i].first, nodeTuples[i].second);
      if (timeNotUsed != 0)
      {
        groupsInTransit[i].ResumeSelfTransit(timeNotUsed);
        groupsInTransit.RemoveAt(i);
        nodeTuples.RemoveAt(i);
        // The group and its node pair are removed together and the index stepped back, keeping
        // both lists aligned.
        i--;
      }
    }

    // Groups queued this frame join only after the loop, since TransitGroup already moved them for
    // their elapsed time.
    if (groupsToTransitNextFrame.Count != 0)
    {
      groupsInTransit.AddRange(groupsToTransitNextFrame);
      groupsToTransitNextFrame.Clear();
    }

    menuItemsEnabled[0] = (pathsThatEndHere.Count == 0);
  }

  protected float MoveGroup(OfficeGroup transitingGroup, float distanceToTravel, PathNode enterNode, PathNode exitNode)
  {
    float distanceToExit = Vector3.Distance(transitingGroup.transform.position, exitNode.Position);
    if (distanceToExit < distanceToTravel)
    {
      // If we reached the end of this trip on the stairs, set the person to the exit node precisely
      transitingGroup.transform.position = exitNode.Position;
      // Example: speed 2, 3 units to travel and the exit 1 away leave 1 second.
      return (distanceToTravel - distanceToExit) / transitingGroup.speed;
    }
    else
    {
      transitingGroup.transform.position = transitingGroup.transform.position + (distanceToTravel * transitingGroup.direction);
      return 0;
    }
  }

  // Controls the incoming traffic of people onto the stairs
  public override void TransitGroup(OfficeGroup incomingGroup, DateTime arrivalTime, PathNode enterNode, PathNode exitNode)
  {
    // Time since arrival becomes a distance at the group's speed, so a late call catches the group
    // up at once.
    TimeSpan timeSinceSegmentStart = singletons.time.time.Subtract(arrivalTime);

    // Calculate how far this group needs to travel
    float distanceToTravel = (float)(incomingGroup.speed * timeSinceSegmentStart.TotalSeconds);

    incomingGroup.direction = (exitNode.Position - enterNode.Position).normalized;
    float timeRemaining = MoveGroup(incomingGroup, distanceToTravel, enterNode, exitNode);

    if (timeRemaining == 0)
    {
      groupsToTransitNextFrame.Add(incomingGroup);
      nodeTuples.Add(new Tuple<PathNode>(enterNode, exitNode));
    }
    else
    {
      incomingGroup.ResumeSelfTransit(timeRemaining);
    }
  }

  // Stairs do not pick up any groups.
  public override void RemoveGroup(OfficeGroup leavingGroup, DateTime departureTime)
  {
  }

  public override string TransitType()
  {
    return "Stairs";
  }

  /// <summary>
  /// A duplicate group is dropped with the node tuple at its index; the tuples of
  /// groupsToTransitNextFrame follow those of groupsInTransit.
  /// </summary>
  private void OnDeserialized()
  {
    for (int i = groupsInTransit.Count + groupsToTransitNextFrame.Count - 1; i >= 0; i--)
    {
      bool inTransit = i < groupsInTransit.Count;
      List<OfficeGroup> groups = inTransit ? groupsInTransit : groupsToTransitNextFrame;
      int index = inTransit ? i : i - groupsInTransit.Count;
      // A group found at an earlier index in the same list is a duplicate; walking backward keeps
      // lower indices and tuple index i valid.
      if (groups.IndexOf(groups[index]) < index)
      {
        groups.RemoveAt(index);
        nodeTuples.RemoveAt(i);
      }
    }
  }

  protected override void OnDemolish()
  {
    base.OnDemolish();
    PathNode[] points;
    bool[,] edges;
    float[,] weights;
    // The nodes are rebuilt only to get the positions of the two crossing edges, whose graph nodes
    // are found by nearest position and unlinked.
    GetPointsAndEdges(out points, out edges, out weights);
    for (int i = 0; i < 2; i++)
    {
      int point1Index = (i == 0) ? 1 : 2;
      int point2Index = (i == 0) ? 4 : 7;
      GraphNode<PathNode> node1 = singletons.pathfinder.NearestNode(points[point1Index].Position);
      GraphNode<PathNode> node2 = singletons.pathfinder.NearestNode(points[point2Index].Position);
      singletons.pathfinder.RemoveEdge(node1, node2);
    }
  }

  public override IEnumerable<int> GetFloorsServed()
  {
    return new int[] { FloorNumber, FloorNumber + 1 };
  }
}
