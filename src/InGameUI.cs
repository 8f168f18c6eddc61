/*
 * Draws the in-game heads-up display: an info bar with funds, population and, in editor mode,
 * demand values; an info and context-menu panel for the unit the Raycaster last hit; and buttons
 * that turn the camera 90 degrees around the tower. A button click sets the rotation target, and
 * Update then applies it over several frames. While buttons are disabled by the menu, the unit
 * panel and rotate buttons are inactive.
 */
using System;
using UnityEngine;

[SerializeAll]
public class InGameUI : UIWithButtons {
  public int infoBarX = 2;
  public int infoBarY = 2;
  public int infoBarWidth = 300;
  public int infoBarHeight = 25;
  public int unitInfoX;
  public int unitInfoY;
  public int unitInfoWidth;
  public int unitInfoHeight;
  public int rotationButtonX;
  public int rotationButtonY;
  public int rotationButtonWidth;
  public int rotationButtonHeight;
  public GameObject cameraObject;
  public bool showGUI = true;
  private bool rotating;
  public float rotationSpeed;
  public float degreesLeftToRotate;
  public int rotationDirection;
  public GUISkin menuSkin;
  public GameSingletons singletons;
  public bool inEditor;
  
  void Start() {
    this.singletons = GameSingletons.GetGameSingletonsInstance();
  }
  
  void OnGUI() {
    if (LevelSerializer.IsDeserializing) {
      return;
    }

    // The skin is set even when showGUI is false.
    GUI.skin = menuSkin;
    if (this.showGUI) {
      GUILayout.BeginArea(MyUI.UIRect(this.infoBarX, this.infoBarY, this.infoBarWidth, this.infoBarHeight));
      GUILayout.BeginVertical();
      var sb = new System.Text.StringBuilder();
      // Uses the wallet's shared currency format so funds match the floating money labels.
      sb.AppendFormat("Funds: {0}\n", this.singletons.wallet.funds.ToString("C", Wallet.nfi));
      if (inEditor) {
        sb.AppendFormat("Office demand: {0:F2}\n", singletons.officeDemandBehavior.officeDemand);
        sb.AppendFormat("Cafe demand: {0:F2}\n", singletons.cafeDemand.cafeDemand);
      }
      sb.AppendFormat("Tower Population: {0:N0}", singletons.towerStats.population);
      GUILayout.Label(sb.ToString(), "infoBar");
      GUILayout.EndVertical();
      GUILayout.EndArea();

      // The unit panel shows only while buttons are enabled, so it hides while the in-game menu is
      // open.
      if (Raycaster.previousHit != null && this.ButtonsEnabled) {
        GUILayout.BeginArea(MyUI.UIRect(unitInfoX, unitInfoY, unitInfoWidth, unitInfoHeight));
        GUILayout.BeginVertical("infoBar");
        Raycaster.previousHit.RenderInfo();
        Raycaster.previousHit.RenderContextMenu();
        GUILayout.EndVertical();
        GUILayout.EndArea();
      }
      
      GUILayout.BeginArea(MyUI.UIRect(rotationButtonX, rotationButtonY, rotationButtonWidth, rotationButtonHeight));
      GUILayout.BeginHorizontal();
      // The rotate buttons are off while a rotation is in progress, so turns never overlap.
      GUI.enabled = !this.rotating && this.ButtonsEnabled;
      if (GUILayout.Button("Rotate Camera CW")) {
        this.StartRotatingCamera(90.0f);
      }
      if (GUILayout.Button("Rotate Camera CCW")) {
        this.StartRotatingCamera(-90.0f);
      }
      GUI.enabled = true;
      GUILayout.EndHorizontal();
      GUILayout.EndArea();
    }
  }

  void Update() {
    if (rotating) {
      // Caps each step at what is left, so the turn ends exactly at 90 degrees. For example, at
      // speed 180 and 0.2 s per frame, the steps are 36, 36, then 18.
      float theta = Math.Min(rotationSpeed * Time.deltaTime, degreesLeftToRotate);
      RotateCamera(rotationDirection * theta);
      degreesLeftToRotate -= theta;
      // The final capped step leaves exactly zero, which stops the rotation.
      if (Math.Abs(degreesLeftToRotate) < Single.Epsilon) {
        rotating = false;
      }
    }
  }

  void StartRotatingCamera(float angleInDegrees) {
    rotating = true;
    // Stores magnitude and sign separately, so Update can work with a positive remaining angle.
    degreesLeftToRotate = Math.Abs(angleInDegrees);
    rotationDirection = Math.Sign(angleInDegrees);
  }

  void RotateCamera(float angleInDegrees) {
    // Orbits the camera around the world origin about the vertical axis.
    cameraObject.transform.RotateAround(Vector3.zero, Vector3.up, angleInDegrees);
  }
}
