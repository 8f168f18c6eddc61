using System;
using UnityEngine;

/// <summary>
/// One button per game speed in a row at the top of the screen, and keys 1 to 5 for the same.
/// </summary>
[SerializeAll]
public class GameSpeedBar : UIWithButtons {
  public int barX = 0;
  public int barY = 0;
  public int barWidth = 500;
  public int barHeight = 30;
  public GUISkin menuSkin;
  private GameSingletons singletons;
  // Keys 1 to 5, indexed by GameTime.GameSpeed.
  private KeyCode[] speedKeys = {KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5};

  void Start() {
    this.singletons = GameSingletons.GetGameSingletonsInstance();
  }

  void OnGUI() {
    if (LevelSerializer.IsDeserializing) {
      return;
    }

    GUI.skin = this.menuSkin;
    GUILayout.BeginArea(MyUI.UIRect(this.barX, this.barY, this.barWidth, this.barHeight));
    GUILayout.BeginHorizontal();
    foreach (GameTime.GameSpeed speed in Enum.GetValues(typeof(GameTime.GameSpeed))) {
      // The current speed's button is off, so only a change of speed can be picked.
      GUI.enabled = speed != this.singletons.time.speed && this.ButtonsEnabled;
      if (GUILayout.Button(speed.ToString())) {
        this.SetSpeed(speed);
      }
    }
    GUI.enabled = true;
    GUILayout.EndHorizontal();
    GUILayout.EndArea();
  }

  void Update() {
    if (!this.ButtonsEnabled) {
      return;
    }
    for (int i = 0; i < this.speedKeys.Length; i++) {
      if (Input.GetKeyDown(this.speedKeys[i])) {
        this.SetSpeed((GameTime.GameSpeed)i);
      }
    }
  }

  /// <summary>
  /// Pausing goes through GameTime.Pause, so the speed before it is kept for Unpause.
  /// </summary>
  private void SetSpeed(GameTime.GameSpeed speed) {
    if (speed == GameTime.GameSpeed.Paused) {
      this.singletons.time.Pause();
    } else {
      this.singletons.time.speed = speed;
    }
  }
}
