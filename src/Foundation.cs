/*
 * Ground-level base piece that builds its own path graph when Start runs. Its four top corners are
 * joined in a loop, and each drops to a point on the bottom face pushed out to 1.5 times the
 * half-size. Those four outer bottom points are registered as outside nodes, which CheckNodes and
 * the connection tests look for. It also gives the floor manager its floor 0 extent and disables
 * its context menu. Neighbour events are ignored, so its Disconnected flag is never rechecked.
 */
using UnityEngine;

public class Foundation : BuildingUnit
{
	public Foundation()
	{
	}

	protected override void OnStart()
	{
		base.OnStart();

		// Eight nodes: 0–3 are the top corners ne, nw, sw and se, and 4–7 are the matching bottom
		// points.
		PathNode[] pointsToAdd = new PathNode[8];
		bool[,] edgesToAdd = new bool[8, 8];

		for (int i = 0; i < pointsToAdd.Length; i++)
		{
			for (int j = 0; j < pointsToAdd.Length; j++)
			{
				edgesToAdd[i, j] = false;
			}
		}

		Vector3 topSurface = transform.position + new Vector3(0f, size.y / 2f, 0f);
		Vector3 bottomSurface = transform.position - new Vector3(0f, size.y / 2f, 0f);

		Vector3 right = new Vector3(size.x / 2f, 0f, 0f);
		Vector3 forward = new Vector3(0f, 0f, size.z / 2f);

		pointsToAdd[0] = new PathNode(topSurface + (right + forward), this);
		pointsToAdd[1] = new PathNode(topSurface - (right - forward), this);
		pointsToAdd[2] = new PathNode(topSurface - (right + forward), this);
		pointsToAdd[3] = new PathNode(topSurface + (right - forward), this);

		// With the default 1-wide footprint, the bottom points sit at ±0.75 in x and z, outside
		// the footprint.
		pointsToAdd[4] = new PathNode(bottomSurface + 1.5f * (right + forward), this);
		pointsToAdd[5] = new PathNode(bottomSurface - 1.5f * (right - forward), this);
		pointsToAdd[6] = new PathNode(bottomSurface - 1.5f * (right + forward), this);
		pointsToAdd[7] = new PathNode(bottomSurface + 1.5f * (right - forward), this);

		edgesToAdd[0, 1] = true; // ne to nw
		edgesToAdd[1, 2] = true; // nw to sw
		edgesToAdd[2, 3] = true; // sw to se
		edgesToAdd[3, 0] = true; // se to ne

		edgesToAdd[0, 4] = true; // ne to ne bottom
		edgesToAdd[1, 5] = true; // nw to nw bottom
		edgesToAdd[2, 6] = true; // sw to sw bottom
		edgesToAdd[3, 7] = true; // se to se bottom

		singletons.pathfinder.AddNodesAndEdges(pointsToAdd, edgesToAdd);

		for (int i = 4; i < 8; i++)
		{
			singletons.pathfinder.SetOutsideNode(pointsToAdd[i]);
		}

		// Passes the x range, then the z range, each at ± half the size, so the default size gives
		// -0.5 to 0.5.
		singletons.floorManager.AddNodesForFloor(0, -right.x, right.x, -forward.z, forward.z);

		DisableContextMenu();
	}

	public override string InfoString()
	{
		return "Foundation";
	}

	public override void OnNeighborAdded(BuildingUnit neighbor)
	{
	}

	public override void OnNeighborRemoved(BuildingUnit neighbor)
	{
	}
}
