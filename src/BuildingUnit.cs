/*
 * Base behaviour for a placeable building piece. It validates placement, registers itself with the
 * floor manager, supplies nodes and edges for the path graph, keeps a capped happiness log, and
 * draws its info panel and context menu. CanBePlaced runs three checks in order: overlap on the
 * same floor, support from the floor below, and a corner joined to a path that reaches the outside
 * nodes. The first check that fails is reported through the user message. FloorNumber stays 0 from
 * OnAwake until OnPlaced sets it from FloorManager, and both Intersects and ShowGUI compare
 * against it. Demolish refuses while any path ends here; otherwise it unregisters from the
 * pathfinder and floor manager, then destroys the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public abstract class BuildingUnit : OnRightClickContextMenu
{
	public string unitName;
	public bool isUnitNameEditable;
	public bool useHappiness = true;
	public int cost;
	public float happiness;
	public Vector3 size = new Vector3(1f, 0.5f, 1f);

	/// <summary>
	/// Each entry pairs a happiness change with its reason. AddHappiness keeps only the latest ten
	/// entries, and the log view picks its style from the sign of the first value.
	/// </summary>
	public List<Tuple<float, string>> happinessReasons = new List<Tuple<float, string>>();
	/// <summary>
	/// Demolish throws while this list is non-empty; it is kept through AddPathEndingHere and
	/// RemovePathEndingHere.
	/// </summary>
	public List<Path> pathsThatEndHere = new List<Path>();

	public int FloorNumber { get; protected set; }

	public bool Disconnected { get; protected set; }

	/// <summary>
	/// Passed to the pathfinder's outside-reachability test when a neighbour is added or removed.
	/// </summary>
	public GraphNode<PathNode> rootNode;
	public Mesh wallsDownMesh;
	public Mesh wallsUpMesh;

	/// <summary>
	/// Last floorDiff passed to SetDimness.
	/// </summary>
	protected int dimnessLevel;

	protected BuildingUnit()
	{
	}

	protected override void OnAwake()
	{
		base.OnAwake();

		FloorNumber = 0;
		Disconnected = false;
	}

	protected void OnDisable()
	{
	}

	protected void OnEnable()
	{
	}

	protected virtual void SetRendererColor(Color color)
	{
		if (renderer != null)
		{
			renderer.material.color = color;
		}
	}

	/// <summary>
	/// Returns true only when all three checks pass. The out flag from CheckNodes tells apart two
	/// failures: no corner landing on an existing node, and a corner landing on one that has no
	/// route outside.
	/// </summary>
	public bool CanBePlaced()
	{
		bool cornerExisted = false;
		if (CheckForCollisions())
		{
			singletons.userMessage.SetMessage("Can't place a property too close to another property.");
		}
		else if (!CheckBuildingUnder())
		{
			singletons.userMessage.SetMessage("Must place a property directly above another property.");
		}
		else if (!CheckNodes(out cornerExisted))
		{
			if (!cornerExisted)
			{
				singletons.userMessage.SetMessage("Must place a property so it's connected to existing properties at at least one corner.");
			}
			else
			{
				singletons.userMessage.SetMessage("Must place a property so that it can be accessed from the outside.");
			}
		}
		else
		{
			return true;
		}

		return false;
	}

	protected bool CheckForCollisions()
	{
		// The floor comes from the current position rather than from the FloorNumber property,
		// which stays 0 until OnPlaced.
		int floorNumber = FloorManager.FloorNumber(this);
		return CheckBuildingIntersection(floorNumber);
	}

	protected bool CheckBuildingIntersection(int floorNumber)
	{
		// A null list for the floor means there is nothing to collide with.
		List<BuildingUnit> units = singletons.floorManager[floorNumber];
		if (units != null)
		{
			foreach (BuildingUnit unit in units)
			{
				// Called on the existing unit, so the floor test compares the candidate's floor
				// with that unit's own FloorNumber.
				if (unit.Intersects(this, floorNumber))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Tests overlap in x and z only, ignoring y. Units overlap when their centre distance on both
	/// axes is below the half-sum of their sizes. Example: two 1×1 units 0.5 apart in x give xDiff
	/// = 0.5 − 1 = −0.5 and zDiff = −1, which is an intersection. Exactly 1 apart gives xDiff = 0,
	/// so touching edges do not count.
	/// </summary>
	protected virtual bool Intersects(BuildingUnit unit, int unitFloor)
	{
		if (unitFloor != FloorNumber)
		{
			return false;
		}

		Vector3 diffVector = (transform.position - unit.transform.position);
		Vector3 halfWidths = (this.size + unit.size) / 2f;

		float xDiff = Math.Abs(diffVector.x) - halfWidths.x;
		float zDiff = Math.Abs(diffVector.z) - halfWidths.z;

		if (xDiff < -float.Epsilon && zDiff < -float.Epsilon)
		{
			Debug.Log(string.Format("X Diff: {0} Z Diff: {1}", xDiff.ToString("F2"), zDiff.ToString("F2")));
			return true;
		}

		return false;
	}

	protected bool CheckBuildingUnder()
	{
		Vector3 myUnderSurface = transform.position - new Vector3(0f, size.y / 2f, 0f);

		int floorNumber = FloorManager.FloorNumber(this);
		// Ground-floor units need no support.
		if (floorNumber == FloorManager.GROUND_FLOOR)
		{
			return true;
		}

		// A lower unit supports this one only when its top-face centre matches this unit's
		// bottom-face centre within float.Epsilon, so units must be stacked centre on centre.
		foreach (BuildingUnit otherUnit in singletons.floorManager[floorNumber - 1])
		{
			Vector3 otherTopSurface = otherUnit.transform.position + new Vector3(0f, otherUnit.size.y / 2f, 0f);

			float dist = Vector3.Distance(otherTopSurface, myUnderSurface);
			if (dist < float.Epsilon)
			{
				return true;
			}
			else if (dist < 0.2f)
			{
				// Near misses under 0.2 are only logged; they still count as unsupported.
				Debug.Log(string.Format("Distance was close: {0}", dist.ToString("F2")));
			}
		}

		return false;
	}

	/// <summary>
	/// Succeeds as soon as one corner coincides with an existing graph node that has a path to the
	/// pathfinder's outside nodes. cornerExisted is set if any corner coincided with a node, even
	/// when none of them connected.
	/// </summary>
	protected bool CheckNodes(out bool cornerExisted)
	{
		cornerExisted = false;

		Vector3[] corners = Pathfinder.GetCorners(this);
		foreach (Vector3 corner in corners)
		{
			GraphNode<PathNode> matchedNode = singletons.pathfinder.NearestNode(corner);
			// A corner with no node is logged and skipped.
			if (matchedNode == null)
			{
				Debug.LogError("Couldn't find a node near this corner.");
			}
			else if (Vector3.Distance(matchedNode.nodeValue.Position, corner) < float.Epsilon)
			{
				cornerExisted = true;

				if (singletons.pathfinder.DoesPathExistBetweenNodes(matchedNode, singletons.pathfinder.OutsideNodes))
				{
					return true;
				}
			}
		}

		return false;
	}

	public virtual void OnPlaced()
	{
		// Registration uses the floor derived from position; FloorNumber is then set to the same
		// value, and the unit starts out connected.
		AddToFloorManager();
		FloorNumber = FloorManager.FloorNumber(this);
		Disconnected = false;
	}

	public void AddHappiness(float happinessDiff, string reason)
	{
		// Happiness is clamped to [-100, 100], but the unclamped diff is what gets logged.
		// Example: at 95, a change of +10 gives 100 and logs +10.
		happiness = Mathf.Clamp(happiness + happinessDiff, -100f, 100f);
		happinessReasons.Add(new Tuple<float, string>(happinessDiff, reason));
		// Drops the oldest entries until at most ten remain.
		while (happinessReasons.Count > 10)
		{
			happinessReasons.RemoveAt(0);
		}
	}

	/// <summary>
	/// Builds this unit's graph: one node per corner, plus a last node at the bottom-face centre.
	/// Each corner gets an entry to the next corner (wrapping round) and an entry to the centre
	/// with weight multiplier 3. With four corners this gives 5 nodes and edges 0→1, 1→2, 2→3, 3→0
	/// and i→4.
	/// </summary>
	public virtual void GetPointsAndEdges(out PathNode[] pointsToAdd, out bool[,] edgeMatrix, out float[,] weightMultiplier)
	{
		Vector3[] corners = Pathfinder.GetCorners(this);
		pointsToAdd = new PathNode[corners.Length + 1];
		edgeMatrix = new bool[pointsToAdd.Length, pointsToAdd.Length];
		weightMultiplier = new float[pointsToAdd.Length, pointsToAdd.Length];

		pointsToAdd[corners.Length] = new PathNode(transform.position - new Vector3(0f, size.y / 2f, 0f), this);
		for (int i = 0; i < corners.Length; i++)
		{
			// j starts at i, so the entries already set for earlier corners, such as their edge to
			// the next corner, are not cleared. The loop also fills the multipliers with 1, since
			// a new float array starts at 0.
			for (int j = i; j < pointsToAdd.Length; j++)
			{
				edgeMatrix[i, j] = false;
				edgeMatrix[j, i] = false;
				weightMultiplier[i, j] = 1f;
				weightMultiplier[j, i] = 1f;
			}

			pointsToAdd[i] = new PathNode(corners[i], this);
			edgeMatrix[i, (i + 1) % corners.Length] = true;
			edgeMatrix[i, corners.Length] = true;
			weightMultiplier[i, corners.Length] = 3f;
		}
	}

	protected virtual void AddToFloorManager()
	{
		int floorNumber = FloorManager.FloorNumber(this);
		singletons.floorManager.AddBuilding(this, floorNumber);
	}

	/// <summary>
	/// Only floorDiff 0 keeps the collider enabled. A floorDiff of -1 swaps in the walls-up mesh
	/// and 0 swaps in the walls-down mesh, when those meshes are set; other values leave the mesh
	/// as it is. The renderer is hidden for any positive floorDiff.
	/// </summary>
	public virtual void SetDimness(int floorDiff)
	{
		BuildingUnit.SetDimness(renderer, floorDiff);

		dimnessLevel = floorDiff;
		collider.enabled = floorDiff == 0;

		switch (floorDiff)
		{
			case -1:
				if (wallsUpMesh != null)
				{
					GetComponent<MeshFilter>().mesh = wallsUpMesh;
				}
				break;

			case 0:
				if (wallsDownMesh != null)
				{
					GetComponent<MeshFilter>().mesh = wallsDownMesh;
				}
				break;
		}
	}

	protected static void SetDimness(Renderer renderer, int floorDiff)
	{
		if (floorDiff < 0)
		{
			renderer.enabled = true;
		}
		else if (floorDiff == 0)
		{
			renderer.enabled = true;
		}
		else
		{
			renderer.enabled = false;
		}
	}

	/// <summary>
	/// Thresholds are: below -10 the first sad face, below 0 the second, below 5, 10 and 20 the
	/// three neutral faces, below 50 the first happy face, otherwise the second. Example: happiness
	/// 12 gives NeutralFaces[2].
	/// </summary>
	protected Texture GetSmileyForHappiness()
	{
		if (happiness < -10f)
		{
			return singletons.buildingUnitConstants.SadFaces[0];
		}
		else if (happiness < 0f)
		{
			return singletons.buildingUnitConstants.SadFaces[1];
		}
		else if (happiness < 5f)
		{
			return singletons.buildingUnitConstants.NeutralFaces[0];
		}
		else if (happiness < 10f)
		{
			return singletons.buildingUnitConstants.NeutralFaces[1];
		}
		else if (happiness < 20f)
		{
			return singletons.buildingUnitConstants.NeutralFaces[2];
		}
		else if (happiness < 50f)
		{
			return singletons.buildingUnitConstants.HappyFaces[0];
		}
		else
		{
			return singletons.buildingUnitConstants.HappyFaces[1];
		}
	}


	public override void RenderInfo()
	{
		GUILayout.BeginHorizontal();

		GUILayout.Label("Name: ", GUILayout.ExpandWidth(false));
		if (isUnitNameEditable)
		{
			// The text field caps the name at 30 characters.
			unitName = GUILayout.TextField(unitName, 30);
		}
		else
		{
			GUILayout.Label(unitName);
		}

		GUILayout.EndHorizontal();

		if (useHappiness)
		{
			GUILayout.BeginHorizontal();

			GUILayout.Label("Happiness: ", GUILayout.ExpandWidth(false));
			GUILayout.Label(GetSmileyForHappiness());

			GUILayout.EndHorizontal();
		}

		base.RenderInfo();
	}

	/// <summary>
	/// By default, an arriving group's object is simply destroyed.
	/// </summary>
	public virtual void CallArrivalEvent(int socketIndex, OfficeGroup og, DateTime arrivalTime)
	{
		UnityEngine.Object.Destroy(og.gameObject);
	}

	public void Demolish()
	{
		// Checked before any teardown, so a refused demolish leaves the unit fully registered.
		if (pathsThatEndHere.Count != 0)
		{
			throw new Exception("There's a path that ends here. Can't demolish.");
		}

		// OnDemolish runs while the unit is still known to the pathfinder and floor manager.
		OnDemolish();

		singletons.pathfinder.RemoveBuilding(this);
		singletons.floorManager.RemoveBuilding(this);
		UnityEngine.Object.Destroy(this.gameObject);
	}

	protected virtual void OnDemolish()
	{
	}

	public void AddPathEndingHere(Path pathToAdd)
	{
		pathsThatEndHere.Add(pathToAdd);
		OnPathAdded();
	}

	protected virtual void OnPathAdded()
	{
	}

	public void RemovePathEndingHere(Path pathToRemove)
	{
		lock (pathsThatEndHere)
		{
			// OnPathRemoved runs only when the path was found; an unknown path is just logged.
			int index = pathsThatEndHere.IndexOf(pathToRemove);
			if (index != -1)
			{
				pathsThatEndHere.Remove(pathToRemove);
				OnPathRemoved();
			}
			else
			{
				Debug.LogError("Path didn't exist in the list. Weird.");
			}
		}
	}

	protected virtual void OnPathRemoved()
	{
	}

	public virtual void OnNeighborAdded(BuildingUnit neighbor)
	{
		// Adding a neighbour re-tests only disconnected units, and removing one re-tests only
		// connected units, so each event can flip the flag in one direction.
		if (Disconnected)
		{
			Disconnected = !singletons.pathfinder.DoesPathExistToOutside(rootNode);
		}
	}

	public virtual void OnNeighborRemoved(BuildingUnit neighbor)
	{
		if (!Disconnected)
		{
			Disconnected = !singletons.pathfinder.DoesPathExistToOutside(rootNode);
		}
	}

	private void OnGUI()
	{
		if (!ShowGUI())
		{
			return;
		}

		// Draws the no-connection icon centred on the unit. Screen y is flipped because
		// WorldToScreenPoint counts from the bottom, while GUI rects count from the top.
		if (Disconnected)
		{
			Vector3 screenPosition = this.GetScreenPosition();
			GUI.Label(
				new Rect(
					screenPosition.x - singletons.buildingUnitConstants.NoConnection.width / 2,
					Screen.height - screenPosition.y - singletons.buildingUnitConstants.NoConnection.height / 2,
					singletons.buildingUnitConstants.NoConnection.width,
					singletons.buildingUnitConstants.NoConnection.height),
				singletons.buildingUnitConstants.NoConnection);
		}
	}

	protected virtual bool ShowGUI()
	{
		return singletons.floorManager.CurrentFloor == FloorNumber;
	}

	protected virtual Vector3 GetScreenPosition()
	{
		return singletons.sceneCamera.WorldToScreenPoint(transform.position);
	}


	/// <summary>
	/// Kept between GUI frames so the log keeps its scroll position.
	/// </summary>
	private Vector2 logScrollPosition = Vector2.zero;
	/// <summary>
	/// Width of the Happy:/Sad: label column in the log.
	/// </summary>
	private int happyColumnWidth = 55;

	/// <summary>
	/// With happiness on, the toggle switches between the menu items and the happiness log instead
	/// of hiding the menu. The log can only be reached when at least one menu item exists.
	/// </summary>
	public override void RenderContextMenu()
	{
		if (!useHappiness)
		{
			base.RenderContextMenu();
		}
		else if (menuItems.Length != 0)
		{
			// Reset
			GUI.enabled = true;

			// The label names the view that the button switches to.
			string label = showContextMenu ? "Show Logs" : "Show Menu";
			if (GUILayout.Button(label))
			{
				showContextMenu = !showContextMenu;
			}

			if (showContextMenu)
			{
				for (int i = 0; i < menuItems.Length; i++)
				{
					GUI.enabled = menuItemsEnabled[i];
					if (GUILayout.Button(menuItems[i]))
					{
						// A direct callback wins; otherwise the name is sent up the hierarchy as a
						// message.
						if (menuCallbackMethods != null && menuCallbackMethods[i] != null)
						{
							menuCallbackMethods[i]();
						}
						else
						{
							SendMessageUpwards(menuCallbackNames[i]);
						}
					}
				}
			}
			else
			{
				logScrollPosition = GUILayout.BeginScrollView(logScrollPosition, false, true);

				for (int i = 0; i < happinessReasons.Count; i++)
				{
					string prefix, style;

					// A change of zero counts as happy.
					if (happinessReasons[i].first >= 0f)
					{
						prefix = "Happy:";
						style = "happyLog";
					}
					else
					{
						prefix = "Sad:";
						style = "unhappyLog";
					}

					GUILayout.BeginHorizontal();

					GUILayout.Label(prefix, style, GUILayout.Width(happyColumnWidth));
					GUILayout.Label(happinessReasons[i].second, style);

					GUILayout.EndHorizontal();
				}

				GUILayout.EndScrollView();
			}
		}
	}
}
