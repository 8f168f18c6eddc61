/*
 * Draws three buttons at configured screen rectangles. Save logs a name built from a counter local
 * to each OnGUI call. GUI.enabled is set from that counter before Load and Delete Saves, so both
 * buttons follow it.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour {
  public int saveButtonX;
  public int saveButtonY;
  public int saveButtonW;
  public int saveButtonH;
  public int loadButtonX;
  public int loadButtonY;
  public int loadButtonW;
  public int loadButtonH;
  public int deleteButtonX;
  public int deleteButtonY;
  public int deleteButtonW;
  public int deleteButtonH;
  
  void OnGUI() {
    int count = 0;
    if (GUI.Button(MyUI.UIRect(this.saveButtonX, this.saveButtonY, this.saveButtonW, this.saveButtonH), "Save Game")) {
      string name = "test" + count;
      Debug.Log("Saving game as " + name);
    }
    GUI.enabled = count > 0;
    if (GUI.Button(MyUI.UIRect(this.loadButtonX, this.loadButtonY, this.loadButtonW, this.loadButtonH), "Load Game")) {
    }
    if (GUI.Button(MyUI.UIRect(this.deleteButtonX, this.deleteButtonY, this.deleteButtonW, this.deleteButtonH), "Delete All Saves")) {
      while (count > 0){
        count--;
      }
    }
  }
}
