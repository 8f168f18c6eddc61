using System.Collections.Generic;
using System.Text;
using UnityEngine;

[SerializeAll]
public class ElevatorCarBehavior : BuildingUnit
{
  public enum MovementState { Idle, InMotion, WaitingAtFloor };

  public MovementState state;
  public ElevatorBehavior owner;
  public int ID;
  public int maxCapacity = 20;
  public int occupancy;
  public float speed;
  public List<OfficeGroup> transportingGroups = new List<OfficeGroup>();
  public Vector3 destination = new Vector3(0, 0, 0);
  public Vector3 directionVector = new Vector3(0, 0, 0);
  public int restingFloor;
  public int destinationFloor;
  public int currentFloor;
  public bool inMotion;
  private FloorCall callRespondingTo;
  public ElevatorDirection currentDirection;

  /// <summary>
  /// Spends this frame's deltaTime across state changes, so a car can arrive, unload, load and
  /// leave in one frame. The loop ends only when a branch sets timeRemaining to 0.
  /// </summary>
  private void Update()
  {
    float timeRemaining = (float)singletons.time.deltaTime;
    while (timeRemaining > 0)
    {
      if (state == MovementState.Idle)
      {
        // Find a call to respond to
        callRespondingTo = owner.GetNextFloorCall();
        if (callRespondingTo != null)
        {
          SetDestinationFloor(callRespondingTo.floorNumber);
        }
        else if (currentFloor != restingFloor)
        {
          // Go back to the resting floor.
          SetDestinationFloor(restingFloor);
        }
        else
          timeRemaining = 0;
      }
      else if (state == MovementState.InMotion)
      {
        // Travel to the destination floor
        float timeToDest = Vector3.Distance(destination, transform.position) / speed;
        
        // If the car arrives within this frame, the leftover time carries into the floor stop.
        // Example: 0.5 units at speed 2 takes 0.25 s, so a 1 s frame leaves 0.75 s.
        if (timeToDest < timeRemaining)
        {
          transform.position = destination;
          timeRemaining -= timeToDest;
          currentFloor = destinationFloor;
          state = MovementState.WaitingAtFloor;
        }
        else
        {
          // directionVector is unit length, so this moves exactly speed * time units.
          transform.position += (directionVector * (timeRemaining * speed));
          timeRemaining = 0;
        }
      }
      else if (state == MovementState.WaitingAtFloor)
      {
        // Debark transporting groups heading out on this floor
        for (int i = 0; i < transportingGroups.Count; i++)
        {
          if (transportingGroups[i] == null)
          {
            transportingGroups.RemoveAt(i--);
            continue;
          }
          else if (transportingGroups[i].transitExitNode == null)
          {
            transportingGroups.RemoveAt(i--);
            continue;
          }
          else if (transportingGroups[i].transitEnterNode == null)
          {
            transportingGroups.RemoveAt(i--);
            continue;
          }
          else if (transportingGroups[i].transitExitNode.Floor != currentFloor)
          {
            continue;
          }
          // i-- keeps the index on the element that slid into slot i after the removal.
          OfficeGroup group = RemoveGroup(i--);
          group.transform.parent = null;
          owner.Debark(group, timeRemaining);
        }

        // An empty car takes its direction from the call it answers. A loaded car keeps its
        // current direction.
        if (occupancy == 0)
        {
          // Pick up this call if we don't have to make one somewhere else
          if (callRespondingTo != null)
          {
            currentDirection = callRespondingTo.direction;
          }
          else
          {
            callRespondingTo = owner.GetNextFloorCall(destinationFloor);
            if (callRespondingTo != null)
            {
              currentDirection = callRespondingTo.direction;
            }
            else
            {
              state = MovementState.Idle;
              // continue re-enters the loop as Idle, so the car can take another call in the same
              // frame.
              continue;
            }
          }
        }

        // Pick up groups going in the same direction
        List<OfficeGroup> groupsGoingThisDirection = owner.GroupsGoingDirectionFromFloor(currentFloor, currentDirection);
        for (int i = 0; i < groupsGoingThisDirection.Count; i++)
        {
          OfficeGroup group = groupsGoingThisDirection[i];
          // Boarding stops at the first group that does not fit, so smaller groups behind it keep
          // waiting in order.
          if (group.personCount > maxCapacity - occupancy)
            break;
          groupsGoingThisDirection.RemoveAt(i--);
          AddGroup(group);
        }
        // The call is cleared, then made again if anyone is left behind. It is stamped with the
        // moment the car was here, which is now minus the unused frame time.
        owner.ClearFloorCall(currentFloor, currentDirection);
        if (groupsGoingThisDirection.Count != 0)
          owner.CreateFloorCall(currentFloor, currentDirection, singletons.time.time.AddSeconds(-timeRemaining));

        if (callRespondingTo != null && currentFloor == callRespondingTo.floorNumber && currentDirection == callRespondingTo.direction)
        {
          // Our going-to-get-people call has been fulfilled, and all prospectures have been dealt with.
          // We'll have to generate a new call if we end up back at this floor with still-waiting-for-this-direction people.
          callRespondingTo = null;
        }

        // A loaded car moves one floor at a time and stops at every floor to unload and load.
        if (transportingGroups.Count > 0)
        {
          // Keep going in the same direction if we're carrying at least one person
          SetDestinationFloor(currentDirection == ElevatorDirection.Up ? currentFloor + 1 : currentFloor - 1);
        }
        else
        {
          // Otherwise, go idle. Groups left behind here did not fit in the empty car, so their
          // call waits for the next frame rather than being answered again at once.
          state = MovementState.Idle;
          if (groupsGoingThisDirection.Count != 0)
            timeRemaining = 0;
        }
      }
    }
  }

  /// <summary>
  /// Only the height changes; x and z stay as they are. Leaves the car InMotion, so the Update loop
  /// travels next.
  /// </summary>
  private void SetDestinationFloor(int destFloor)
  {
    destinationFloor = destFloor;
    float destHeight = FloorManager.HeightFromFloorNumber(destinationFloor);
    destination = new Vector3(transform.position.x, destHeight, transform.position.z);
    // If the car is already at that height, this is the zero vector and the car arrives
    // immediately.
    directionVector = (destination - transform.position).normalized;
    state = MovementState.InMotion;
  }

  /// <summary>
  /// occupancy counts people, not groups. Parenting makes the group ride along with the car.
  /// </summary>
  private void AddGroup(OfficeGroup og)
  {
    transportingGroups.Add(og);
    occupancy += og.personCount;
    og.transform.position = transform.position;
    og.transform.parent = transform;
  }

  private OfficeGroup RemoveGroup(int i)
  {
    OfficeGroup og = transportingGroups[i];
    occupancy -= og.personCount;
    transportingGroups.RemoveAt(i);
    return og;
  }

  public override string InfoString()
  {
    StringBuilder builder = new StringBuilder();
    builder.AppendFormat("Elevator car #{0} of elevator bank {1}\n", ID, owner.ID);
    builder.AppendFormat("Occupancy: {0}/{1}\n", occupancy, maxCapacity);
    builder.AppendFormat("Current floor: {0}\n", currentFloor);
    builder.AppendFormat("Destination floor: {0}\n", destinationFloor);
    return builder.ToString();
  }

  private void OnDeserialized()
  {
    SerializationHelpers.Uniquify(transportingGroups);
  }
}
