/*
 * Abstract base for units that carry office groups between floors, with a queue that is created on
 * first access. It extends neighbour handling. When adding or removing a neighbour flips this
 * unit's connection state, the same event is replayed on every other unit on each floor it serves,
 * except the neighbour's own floor. Any transit unit reached this way can replay the event again
 * in turn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class TransitBuildingUnit : BuildingUnit
{
	private Queue<OfficeGroup> transitQueue;

	public abstract void TransitGroup(OfficeGroup incomingGroup, DateTime arrivalTime, PathNode enterNode, PathNode exitNode);
	public abstract void RemoveGroup(OfficeGroup leavingGroup, DateTime departureTime);
	public abstract string TransitType();

	public abstract IEnumerable<int> GetFloorsServed();

	protected TransitBuildingUnit()
	{
	}

	protected Queue<OfficeGroup> TransitQueue
	{
		get
		{
			if (transitQueue == null)
			{
				transitQueue = new Queue<OfficeGroup>();
			}
			return transitQueue;
		}
	}

	public override void OnNeighborRemoved(BuildingUnit neighbor)
	{
		Debug.Log("TransitBuildingUnit::OnNeighborRemoved");

		// Snapshot taken before the base recheck, so only a change from connected to disconnected
		// triggers the replay.
		bool initialDisconnected = Disconnected;
		base.OnNeighborRemoved(neighbor);

		if (Disconnected && !initialDisconnected)
		{
			Debug.Log("TransitBuildingUnit became disconnected, checking other floors.");

			foreach (int number in GetFloorsServed())
			{
				// The neighbour's own floor is skipped.
				if (number == neighbor.FloorNumber)
				{
					continue;
				}

				foreach (BuildingUnit unit in singletons.floorManager[number])
				{
					if (unit != this)
					{
						unit.OnNeighborRemoved(neighbor);
					}
				}
			}
		}
	}

	public override void OnNeighborAdded(BuildingUnit neighbor)
	{
		Debug.Log("TransitBuildingUnit::OnNeighborAdded");

		// Snapshot taken before the base recheck, so only a change from disconnected to connected
		// triggers the replay.
		bool initialDisconnected = Disconnected;
		base.OnNeighborAdded(neighbor);

		if (!Disconnected && initialDisconnected)
		{
			Debug.Log("TransitBuildingUnit became connected, checking other floors.");

			foreach (int number in GetFloorsServed())
			{
				if (number == neighbor.FloorNumber)
				{
					continue;
				}

				foreach (BuildingUnit unit in singletons.floorManager[number])
				{
					if (unit != this)
					{
						unit.OnNeighborAdded(neighbor);
					}
				}
			}
		}
	}
}
