using UnityEngine;

/// <summary>
/// A UI whose buttons can be turned off from outside, for example while the menu is open.
/// </summary>
public class UIWithButtons : MonoBehaviour {
  private bool buttonsEnabled = true;

  public bool ButtonsEnabled {
    get {
      return buttonsEnabled;
    }
    private set {
      buttonsEnabled = value;
    }
  }

  public void EnableButtons() {
    ButtonsEnabled = true;
  }

  public void DisableButtons() {
    ButtonsEnabled = false;
  }

  protected virtual void OnDisable() {
  }
}
