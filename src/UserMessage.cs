using UnityEngine;

/// <summary>
/// Shows the last message set until another replaces it; an empty message shows nothing.
/// </summary>
[SerializeAll]
public class UserMessage : Singleton {
  public int messageX;
  public int messageY;
  public int messageW;
  public int messageH;
  private string message = string.Empty;

  public void SetMessage(string newMessage) {
    message = newMessage;
  }

  void OnGUI() {
    if (message.Length > 0) {
      GUI.Label(MyUI.UIRect(messageX, messageY, messageW, messageH), message);
    }
  }
}
