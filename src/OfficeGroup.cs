/*
 * Moves a group of people along a precomputed path, node by node, in game time, and hands it to a
 * transit or to the destination building when a segment ends. StartOnPath resets the traversal
 * indices and at once replays any time already passed since departure. Update then advances the
 * group each frame while no transit holds it, and ResumeSelfTransit continues from the start of
 * the next segment. On arrival the travel time becomes a happiness value and reason, and the group
 * is destroyed or passed to the destination building's arrival event. The person count is mirrored
 * into the shared tower population under a lock.
 */
using UnityEngine;
using System;
using System.Text;

[SerializeAll]
public class OfficeGroup : OnRightClickContextMenu
{
    /// <summary>
    /// Chosen in ArriveAtDestination by travel minutes: under 15 gives 0.1, under 30 gives 0,
    /// anything longer gives -1.
    /// </summary>
    public const float HAPPINESS_QUICK_ARRIVAL = 0.1f;
    public const float HAPPINESS_AVERAGE_ARRIVAL = 0.0f;
    public const float HAPPINESS_LONG_ARRIVAL = -1.0f;

    /// <summary>
    /// Minute thresholds compared with departure-to-arrival time; a 20 minute trip is not under 15
    /// but is under 30, so it counts as average.
    /// </summary>
    public const float QUICK_ARRIVAL_TIME = 15;
    public const float AVERAGE_ARRIVAL_TIME = 30;

    /// <summary>
    /// Shared by all instances; each group built fresh, not deserialized, takes the next value in
    /// OnAwake.
    /// </summary>
    private static int nextId = 0;
    public int ID { get; private set; }

    /// <summary>
    /// DateTime.MaxValue means "not set yet"; InfoString leaves out any time still at that value.
    /// </summary>
    public DateTime creationTime = DateTime.MaxValue;
    public DateTime departureTime = DateTime.MaxValue;
    public DateTime arrivalTime = DateTime.MaxValue;

    public int timeToWait = 0;
    public DateTime timeDoneEating = DateTime.MaxValue;

    private int _personCount;
    /// <summary>
    /// The setter adds the change to the tower population, so going from 2 to 3 adds 1 and setting
    /// the same value adds 0; OnDestroy subtracts what is left.
    /// </summary>
    public int personCount
    {
        get
        {
            return _personCount;
        }
        set
        {
            lock (singletons.towerStats)
            {
                singletons.towerStats.population += (value - _personCount);
            }
            _personCount = value;
        }
    }


    // Maintaining current transit state
    public GraphNode<PathNode> source;
    /// <summary>
    /// pathSegmentIndex picks the segment and segmentNodeIndex the node within it; destination is
    /// the node currently being walked toward.
    /// </summary>
    private Path path;
    private PathNode destination;
    private int pathSegmentIndex;
    private int segmentNodeIndex;
    /// <summary>
    /// True from ArriveAtTransit until ResumeSelfTransit; while set, Update does not move the
    /// group.
    /// </summary>
    private bool usingTransit;
    public PathNode transitEnterNode { get; protected set; }
    public PathNode transitExitNode { get; protected set; }


    public Vector3 direction;
    /// <summary>
    /// MoveAlongPath divides distance by this to get game seconds, so one meter takes 60 game
    /// seconds.
    /// </summary>
    public float speed = 1.0f / 60.0f; // 1 meter per minute AKA 60 meters per game hour
    /// <summary>
    /// Game time up to which movement has been simulated.
    /// </summary>
    public DateTime timeMovedThrough = DateTime.MaxValue;

    public float carriedHappiness = 0;
    public string carriedHappinessReason = string.Empty;

    /// <summary>
    /// A value below zero means no socket; arriving with no socket destroys the group.
    /// </summary>
    public int onArrivalEventSocket;
    public int onReturnEventSocket;

    /// <summary>
    /// On deserialization it returns early, so restored ID, sockets and transit nodes keep their
    /// loaded values and nextId is not advanced.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        if (LevelSerializer.IsDeserializing)
        {
            return;
        }
        transitEnterNode = null;
        transitExitNode = null;
        ID = nextId++;
        direction = Vector3.forward;
        onArrivalEventSocket = -1;
        onReturnEventSocket = -1;
    }

    /// <summary>
    /// A zero deltaTime skips the frame; movement runs only with a path and outside a transit.
    /// </summary>
    void Update()
    {
        if (singletons.time.deltaTime == 0)
        {
            return;
        }
        if (path != null && !usingTransit)
        {
            MoveAlongPath((float)singletons.time.deltaTime);
            timeMovedThrough = singletons.time.time;
        }
    }

    /// <summary>
    /// Spends the time budget in a loop: each pass either moves part of the way toward destination
    /// and ends, or snaps onto the node and subtracts the time it took. With speed 1/60, a node 2
    /// meters away and 180 seconds available, 120 seconds reach the node and 60 remain for the next
    /// one.
    /// </summary>
    public void MoveAlongPath(float gameTimePassed)
    {
        if (destination == null)
        {
            Debug.LogError(String.Format("Group #{0} has a null destination, can't move.", ID));
            return;
        }
        while (gameTimePassed > 0)
        {
            float gameTimeToNode = Vector3.Distance(destination.Position, transform.position) / speed;
            if (gameTimeToNode > gameTimePassed)
            {
                // Move for the remainder of the time available.
                transform.position += (direction * gameTimePassed * speed);
                gameTimePassed = 0;
            }
            else
            {
                // Arrive at the next desitnation and decide what to do then.
                transform.position = destination.Position;
                gameTimePassed -= gameTimeToNode;
                // When this node ends the segment, the arrival time is backdated by the unused
                // time, so 40 seconds left over means arrival 40 seconds before now; the leftover
                // is not spent further.
                if (segmentNodeIndex + 1 == path.Segments[pathSegmentIndex].Count)
                {
                    // Did I hit the end of the segment? If so, which end? The path's, or a transit's?
                    DateTime tempArrivalTime = singletons.time.time.AddSeconds(-gameTimePassed);
                    // On the last segment the path is done; otherwise the next segment starts
                    // after a transit.
                    if (pathSegmentIndex + 1 == path.Segments.Count)
                    {
                        // End of path.
                        ArriveAtDestination(tempArrivalTime);
                        break;
                    }
                    else
                    {
                        // Transit/Elevator
                        ArriveAtTransit(tempArrivalTime);
                        break;
                    }
                }
                else
                {
                    // Go to the next node in our segment.
                    destination = path.Segments[pathSegmentIndex][++segmentNodeIndex];
                    SetDirection((destination.Position - transform.position).normalized);
                }
            }
        }
    }

    /// <summary>
    /// True when the estimate is no more than timeToWait.
    /// </summary>
    public bool CanWait(int waitTimeEstimate)
    {
        return waitTimeEstimate <= timeToWait;
    }

    /// <summary>
    /// Returns false without touching state when the path has no segments; the first segment must
    /// hold at least one node. Departure is backdated by timeToSimulate and that time is replayed
    /// at once, so the group appears already underway. The path is registered with buildings here
    /// and unregistered in ArriveAtDestination.
    /// </summary>
    public bool StartOnPath(Path pathIn, float timeToSimulate, int socketIndex)
    {
        if (pathIn.Segments == null)
        {
            return false;
        }
        path = pathIn;
        pathSegmentIndex = 0;
        segmentNodeIndex = 0;
        destination = path.Segments[pathSegmentIndex][segmentNodeIndex];
        SetDirection((destination.Position - transform.position).normalized);
        usingTransit = false;
        transitEnterNode = null;
        transitExitNode = null;
        onArrivalEventSocket = socketIndex;
        departureTime = singletons.time.time.AddSeconds(-timeToSimulate);
        arrivalTime = DateTime.MaxValue;
        path.RegisterWithBuildings();
        MoveAlongPath(timeToSimulate);
        timeMovedThrough = singletons.time.time;
        return true;
    }

    /// <summary>
    /// Turns a start time into seconds passed, so a start 90 seconds ago simulates 90 seconds; a
    /// future start gives a negative value and MoveAlongPath's loop does not run.
    /// </summary>
    public bool StartOnPath(Path pathIn, DateTime startTime, int socketIndex)
    {
        return StartOnPath(pathIn, (float)singletons.time.time.Subtract(startTime).TotalSeconds, socketIndex);
    }

    /// <summary>
    /// Moves on to the next segment, whose first node is the transitExitNode set in
    /// ArriveAtTransit, clears the transit state and spends the remaining time walking.
    /// </summary>
    public void ResumeSelfTransit(float timeRemaining)
    {
        pathSegmentIndex++;
        segmentNodeIndex = 0;
        destination = path.Segments[pathSegmentIndex][segmentNodeIndex];
        SetDirection((destination.Position - transform.position).normalized);
        usingTransit = false;
        transitEnterNode = null;
        transitExitNode = null;
        MoveAlongPath(timeRemaining);
    }

    /// <summary>
    /// Paths from the current building's root node back to source and uses the return socket as the
    /// arrival socket.
    /// </summary>
    public bool ReturnHome(BuildingUnit currentLocation, DateTime startTime)
    {
        return StartOnPath(singletons.pathfinder.FindPath(currentLocation.rootNode, source), startTime, onReturnEventSocket);
    }

    public void SetReturnArrivalSocket(int socketIndex)
    {
        onReturnEventSocket = socketIndex;
    }

    public override string InfoString()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("Office group of size {0}", personCount);
        if (creationTime != DateTime.MaxValue)
        {
            sb.AppendFormat("\nCreation time: {0}", creationTime);
        }
        if (departureTime != DateTime.MaxValue)
        {
            sb.AppendFormat("\nDeparture time: {0}", departureTime);
        }
        if (arrivalTime != DateTime.MaxValue)
        {
            sb.AppendFormat("\nArrival time: {0}", arrivalTime);
        }
        if (timeDoneEating != DateTime.MaxValue)
        {
            sb.AppendFormat("\nTime done deating: {0}", timeDoneEating);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Toggles the first child's renderer together with this component, so a disabled group is
    /// hidden and its Update stops.
    /// </summary>
    public void Enable(bool enable)
    {
        transform.GetChild(0).renderer.enabled = enable;
        this.enabled = enable;
    }

    /// <summary>
    /// Rotation changes only for a non-zero vector, since LookRotation needs a direction; a zero
    /// direction is still stored and then moves the group by nothing.
    /// </summary>
    public void SetDirection(Vector3 newDirection)
    {
        if (newDirection.sqrMagnitude > float.Epsilon)
        {
            transform.rotation = Quaternion.LookRotation(newDirection, Vector3.up);
        }
        direction = newDirection;
    }

    /// <summary>
    /// Throws when source is null; true only when source is one of the pathfinder's outside nodes.
    /// </summary>
    public bool CameFromOutside()
    {
        if (source == null)
        {
            throw new Exception(String.Format("Group #{0} has a null source!", ID));
        }
        if (singletons.pathfinder.OutsideNodes.Contains(source))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Removes the remaining person count from the population; guarded for when singletons or its
    /// stats are null.
    /// </summary>
    private void OnDestroy()
    {
        if (singletons != null && singletons.towerStats != null)
        {
            lock (singletons.towerStats)
            {
                singletons.towerStats.population -= _personCount;
            }
        }
    }

    #region Private

    /// <summary>
    /// Travel time is departure to the backdated arrival; leaving at 10:00 and arriving at 10:20
    /// gives 20 minutes, so happiness 0. The rounded minutes are used only in the reason text.
    /// </summary>
    private void ArriveAtDestination(DateTime time)
    {
        arrivalTime = time;

        TimeSpan transitTime = arrivalTime.Subtract(departureTime);
        float transitTimeInMinutes = (float)transitTime.TotalMinutes;
        int roundedTransitTime = Mathf.RoundToInt(transitTimeInMinutes);
        if (transitTimeInMinutes < QUICK_ARRIVAL_TIME)
        {
            carriedHappiness = HAPPINESS_QUICK_ARRIVAL;
            carriedHappinessReason = String.Format("Group traveled from {1} in just {0} minute(s).", roundedTransitTime,
                (CameFromOutside() ? "outside the tower to its destination" : "inside the tower to its destination"));
        }
        else if (transitTimeInMinutes < AVERAGE_ARRIVAL_TIME)
        {
            carriedHappiness = HAPPINESS_AVERAGE_ARRIVAL;
            carriedHappinessReason = String.Format("Group traveled from {1} in {0} minute(s).", roundedTransitTime,
                (CameFromOutside() ? "outside the tower to its destination" : "inside the tower to its destination"));
        }
        else
        {
            carriedHappiness = HAPPINESS_LONG_ARRIVAL;
            carriedHappinessReason = String.Format("Group traveled from {1} in {0} minute(s).", roundedTransitTime,
                (CameFromOutside() ? "outside the tower to its destination" : "inside the tower to its destination"));
        }

        // Expects exactly one building with this node as a corner; any other count is logged, and
        // the first entry is used anyway.
        if (destination.CornerBuildings.Count > 1 || destination.CornerBuildings.Count < 1)
        {
            Debug.LogError("Destination node has " + destination.CornerBuildings.Count + " buildings that have it as a corner.");
        }
        // A negative socket ends the group here; otherwise the building's arrival event takes
        // over.
        if (onArrivalEventSocket < 0)
        {
            Destroy(gameObject);
        }
        else
        {
            destination.CornerBuildings[0].CallArrivalEvent(onArrivalEventSocket, this, arrivalTime);
        }
        // Unregisters and clears path and destination, so Update stops moving the group.
        path.UnregisterWithBuildings();

        destination = null;
        path = null;
    }

    /// <summary>
    /// The entry node is the last node of the current segment and the exit is the first node of the
    /// next; TransitList is indexed by the same segment index. usingTransit is set first, so Update
    /// stops moving the group.
    /// </summary>
    private void ArriveAtTransit(DateTime time)
    {
        usingTransit = true;
        transitEnterNode = path.Segments[pathSegmentIndex][segmentNodeIndex];
        transitExitNode = path.Segments[pathSegmentIndex + 1][0];
        if (transitEnterNode == null)
        {
            throw new NullReferenceException("Transit enter node is null!");
        }
        if (transitExitNode == null)
        {
            throw new NullReferenceException("Transit exit node is null!");
        }
        arrivalTime = time;
        path.TransitList[pathSegmentIndex].TransitGroup(this, arrivalTime, transitEnterNode, transitExitNode);
    }
    #endregion

    #region Late Deserialization
    /// <summary>
    /// Lets the path restore its own state, then logs if a group in transit lost either transit
    /// node.
    /// </summary>
    private void OnDeserialized()
    {
        if (path != null)
        {
            path.OnDeserialized();
        }
        if (usingTransit)
        {
            if (transitEnterNode == null)
            {
                Debug.LogError("Transit enter node for a transiting group is null.");
            }
            if (transitExitNode == null)
            {
                Debug.LogError("Transit exit node for a transiting group is null.");
            }
        }
    }
    #endregion
}
