using System;
using UnityEngine;

public static class MyUI {
  /// <summary>
  /// A negative x or y counts from the right or bottom edge, a negative w or h from the screen's
  /// width or height.
  /// </summary>
  public static Rect UIRect(int x, int y, int w, int h) {
    return new Rect(x < 0 ? Screen.width + x : x,
                    y < 0 ? Screen.height + y : y,
                    w < 0 ? Screen.width + w : w,
                    h < 0 ? Screen.height + h : h);
  }

  /// <summary>
  /// Mouse and screen points count y up from the bottom; GUI space counts it down from the top.
  /// </summary>
  public static Vector3 MousePositionToUIPosition(Vector3 p) {
    return new Vector3(p.x, Screen.height - p.y, p.z);
  }

  public static bool FixedWidthCenteredButton(string text, int width) {
    return CenteredGUI(() => GUILayout.Button(text, GUILayout.Width(width)));
  }

  public static T CenteredGUI<T>(Func<T> control) {
    GUILayout.BeginHorizontal();
    GUILayout.FlexibleSpace();
    T value = control();
    GUILayout.FlexibleSpace();
    GUILayout.EndHorizontal();
    return value;
  }
}
