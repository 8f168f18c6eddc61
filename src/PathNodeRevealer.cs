/*
 * Provides a button that spawns a marker prefab at every pathfinder node position, then becomes a
 * button that destroys those markers. The button's label follows whether createdNodes is empty. If
 * the pathfinder returns no positions, the list stays empty and the button keeps offering "Show
 * Nodes".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PathNodeRevealer : MonoBehaviour {
  public int boxX;
  public int boxY;
  public int boxW;
  public int boxH;
  public GameObject nodePrefab;
  public List<UnityEngine.Object> createdNodes = new List<UnityEngine.Object>();
  public GameSingletons singletons;

  void OnGUI() {
    if (this.createdNodes.Count == 0) {
      if (GUI.Button(MyUI.UIRect(this.boxX, this.boxY, this.boxW, this.boxH), "Show Nodes")) {
        List<Vector3> nodePositions = this.singletons.pathfinder.NodePositions();
        foreach (Vector3 nodePosition in nodePositions) {
          this.createdNodes.Add(Instantiate(this.nodePrefab, nodePosition, Quaternion.identity));
        }
      }
    } else {
      if (GUI.Button(MyUI.UIRect(this.boxX, this.boxY, this.boxW, this.boxH), "Remove Nodes")) {
        // Removes each marker from the list before destroying it, until none remain.
        while (this.createdNodes.Count != 0) {
          UnityEngine.Object nextNode = this.createdNodes[0];
          this.createdNodes.RemoveAt(0);
          Destroy(nextNode);
        }
      }
    }
  }
}
