/*
 * Lets the player pick a building from a bar of buttons, carry a ghost copy under the mouse, and
 * place it by clicking a grid cell on the current floor. OnGUI starts placement through
 * SetCursorObject. Update moves the ghost each frame, and on a completed left click it charges the
 * wallet and hands the building to the pathfinder. SetCursorObject(null) ends placement. While
 * cursorObject is set, the building buttons and floor changes are disabled and raycasting is off.
 */
using System;
using UnityEngine;

[SerializeAll]
public class BuilderBar : UIWithButtons {
  public GUISkin menuSkin;
  public Camera sceneCamera;
  public int floorToBuildOn;
  /// <summary>
  /// Button contents, parallel to buildingUnitPrefabs. OnGUI draws one button per entry and uses
  /// the same index into the prefab and cost arrays, so gc must not be longer than
  /// buildingUnitPrefabs.
  /// </summary>
  public GUIContent[] gc;
  // The public GUI component to set the prefabs to display
  public GameObject[] buildingUnitPrefabs;
  /// <summary>
  /// Filled in Start from each prefab's BuildingUnit, in prefab order.
  /// </summary>
  private int[] buildUnitCosts;
  public int barX = 5;
  public int barMinusY = 200;
  public int barWidth = 200;
  public int barHeight = 400;
  public bool showGUI = true;
  /// <summary>
  /// The ghost building that follows the mouse; null when nothing is being placed.
  /// </summary>
  private BuildingUnit cursorObject;
  private GameSingletons singletons;

  /// <summary>
  /// Index of the prefab last picked from the bar, reused for Ctrl placement; -1 once placement
  /// ends.
  /// </summary>
  private int lastPrefabIndex = -1;
  /// <summary>
  /// Set by a left press while a ghost exists. Placement is only tried on a later release, so a
  /// release without such a press never places.
  /// </summary>
  private bool mouseDown;
  
  void Start() {
    this.singletons = GameSingletons.GetGameSingletonsInstance();
    
    
    // Cache the cost of each building unit
    this.buildUnitCosts = new int[buildingUnitPrefabs.Length];
    for (int i = 0; i < buildUnitCosts.Length; i++) {
      GameObject prefab = buildingUnitPrefabs[i];
      BuildingUnit bu = prefab.GetComponent<BuildingUnit>();
      // Every prefab must carry a BuildingUnit for this cost lookup to succeed.
      this.buildUnitCosts[i] = bu.cost;
    }

    // Starts on the floor manager's current floor, so ghost height and the floor buttons agree
    // with it.
    this.floorToBuildOn = singletons.floorManager.CurrentFloor;
  }

  /// <summary>
  /// The same rect is used to draw the bar and, in Update, to ignore releases over it, so drawing
  /// and hit-testing stay in step.
  /// </summary>
  private Rect GetBuildBarRect() {
    return MyUI.UIRect(this.barX,
                       -barMinusY,
                       -barX * 2,
                       barHeight);
  }
  
  // Updates the UI
  void OnGUI() {
    if (LevelSerializer.IsDeserializing) {
      return;
    }

    if (this.showGUI) {
      GUI.skin = this.menuSkin;
      GUILayout.BeginArea(this.GetBuildBarRect());

      GUILayout.BeginHorizontal();

      GUILayout.BeginVertical();

      GUILayout.BeginHorizontal();
      for (int j = 0; j < gc.Length; j++) {
        // A building button is clickable when funds reach its cost (equal is enough), nothing is
        // held, and the menu has not disabled buttons.
        GUI.enabled = this.singletons.wallet.funds >= this.buildUnitCosts[j] && cursorObject == null &&
                  this.ButtonsEnabled;
        if (GUILayout.Button(gc[j])) {
          this.SetCursorObject(buildingUnitPrefabs[j]);
          this.lastPrefabIndex = j;
        }
      }
      GUILayout.EndHorizontal();

      GUILayout.BeginHorizontal();
      GUI.enabled = cursorObject != null &&
                this.ButtonsEnabled;
      if (GUILayout.Button(new GUIContent("Cancel Building Placement"))) {
        this.SetCursorObject(null);
        this.singletons.userMessage.SetMessage("Canceled property placement.");
      }
      GUILayout.EndHorizontal();

      GUILayout.EndVertical();

      GUILayout.BeginVertical();
      // Floor changes are blocked while placing, and the target floor must stay within the floor
      // manager's LowestLevel..HighestLevel.
      GUI.enabled = cursorObject == null &&
                this.floorToBuildOn + 1 <= this.singletons.floorManager.HighestLevel &&
                this.ButtonsEnabled;
      if (GUILayout.Button(new GUIContent("Floor Up"))) {
        // Going up
        this.floorToBuildOn = this.singletons.floorManager.GoUpAFloor();
        // The camera moves 0.5 per floor, the same spacing UpdateCursorObjectPosition uses for
        // floor heights.
        this.sceneCamera.transform.position += new Vector3(0, 0.5f, 0);
      }
      GUI.enabled = cursorObject == null &&
                this.floorToBuildOn - 1 >= this.singletons.floorManager.LowestLevel &&
                this.ButtonsEnabled;
      if (GUILayout.Button(new GUIContent("Floor Down"))) {
        // Going down
        this.floorToBuildOn = this.singletons.floorManager.GoDownAFloor();
        this.sceneCamera.transform.position -= new Vector3(0, 0.5f, 0);
      }
      GUILayout.EndVertical();

      GUILayout.EndHorizontal();
      GUILayout.EndArea();
    }
  }

  void Update() {
    if (cursorObject != null && Input.mousePresent) {
      UpdateCursorObjectPosition();
      if (!this.mouseDown && Input.GetMouseButtonDown(0)) {
        this.mouseDown = true;
      }
      if (this.mouseDown && Input.GetMouseButtonUp(0)) {
        // The conditions short-circuit in order, so funds are only removed once the release is off
        // the bar and the ghost can be placed.
        if (!GetBuildBarRect().Contains(MyUI.MousePositionToUIPosition(Input.mousePosition)) && this.cursorObject.CanBePlaced() &&
            singletons.wallet.RemoveFunds(this.cursorObject.cost, cursorObject.gameObject)) {
          
          // Un-ghost the building
          cursorObject.EnableContextMenu();
          // Re-enabling the component turns the ghost into a working building.
          cursorObject.enabled = true;

          singletons.pathfinder.AddBuilding(this.cursorObject);
          cursorObject.OnPlaced();

          // If we're still holding down ctrl, clone the building onto this grid square
          cursorObject = null;
          if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
            // As for the button, funds equal to the cost are enough.
            if (this.singletons.wallet.funds >= this.buildUnitCosts[this.lastPrefabIndex]) {
              // lastPrefabIndex keeps its value here, because only SetCursorObject(null) resets
              // it.
              this.SetCursorObject(this.buildingUnitPrefabs[this.lastPrefabIndex]);
            } else {
              this.SetCursorObject(null);
            }
          } else {
            this.SetCursorObject(null);
          }
          this.singletons.userMessage.SetMessage(string.Empty);
        }
        this.mouseDown = false;
      }
      // Cancel building
      if (Input.GetMouseButtonUp(1)) {
        // Unlike the Cancel button, this leaves the user message unchanged.
        this.SetCursorObject(null);
      }
    }
  }

  private void UpdateCursorObjectPosition() {
    // Set the object's position to where the cursor points to the floor
    Ray r = this.sceneCamera.ScreenPointToRay(Input.mousePosition);
    // Floors are 0.5 apart starting at 0.75, so floor 2 gives 1.75.
    float floorY = 0.75f + 0.5f * this.floorToBuildOn;
    // Ray parameter where the ray meets the horizontal plane y = floorY.
    float t = (floorY - r.origin.y) / r.direction.y;
    Vector3 posOnFloor = r.origin + t * r.direction;
    // Snaps to cell centres at half-integers and clamps to the four columns -1.5 to 1.5. For
    // example, x = 0.8 gives Round(0.3) = 0, plus 0.5 = 0.5, and x = 3 clamps to 1.5.
    posOnFloor.x = Mathf.Clamp(Mathf.Round(posOnFloor.x - 0.5f) + 0.5f, -1.5f, 1.5f);
    posOnFloor.z = Mathf.Clamp(Mathf.Round(posOnFloor.z - 0.5f) + 0.5f, -1.5f, 1.5f);
    // Lifts the ghost by half its height less 0.25, so a unit with size.y 0.5 has its centre at
    // floorY.
    cursorObject.transform.position = new Vector3(posOnFloor.x, floorY + (cursorObject.size.y / 2f - 0.25f), posOnFloor.z);
  }

  private void SetCursorObject(GameObject prefab) {
    if (prefab != null) {
      // Create the new cursor prefab
      this.cursorObject = ((GameObject)Instantiate(prefab)).GetComponent<BuildingUnit>();
      // The ghost keeps its context menu and component off until Update places it.
      this.cursorObject.DisableContextMenu();
      this.cursorObject.enabled = false;
      
      // Raycasting stays off while a ghost exists and is turned back on when placement ends.
      Raycaster.AllowRaycasting = false;

      // Positions the ghost at once rather than waiting for the next Update.
      this.UpdateCursorObjectPosition();

    } else {
      // Destroy the cursor prefab
      if (this.cursorObject != null) {
        Destroy(this.cursorObject.gameObject);
      }
      this.cursorObject = null;
      // Resets all placement state, so a pending press or Ctrl reuse does not carry over.
      this.lastPrefabIndex = -1;
      this.mouseDown = false;

      Raycaster.AllowRaycasting = true;
    }
  }

  protected override void OnDisable() {
    base.OnDisable();
    // Ends any placement, so no ghost is left behind when the bar is disabled.
    this.SetCursorObject(null);
  }
}
