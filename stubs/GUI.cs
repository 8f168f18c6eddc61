// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent,
// GUILayoutOption): nothing is drawn; each label, button, text field and texture goes into the
// frame's screen transcript, and buttons and text fields answer the clicks and text the host queued.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
  public class GUIStyle
  {
    public string name;
    public GUIStyle(string name) { this.name = name; }
    public static implicit operator GUIStyle(string name) { return new GUIStyle(name); }
  }

  public class GUIContent
  {
    public string text;
    public GUIContent(string text) { this.text = text; }
  }

  public class GUILayoutOption
  {
  }

  /// <summary>The screen transcript of one frame, and the input the host queued for it.</summary>
  internal static class GUIFrame
  {
    internal static List<string> lines = new List<string>();
    private static readonly StringBuilder row = new StringBuilder();
    private static readonly Stack<bool> groups = new Stack<bool>();
    internal static List<string> clicks = new List<string>();
    internal static string typedText;

    internal static void Begin(List<string> queuedClicks, string queuedText)
    {
      lines = new List<string>();
      row.Clear();
      groups.Clear();
      clicks = queuedClicks;
      typedText = queuedText;
    }

    internal static void ResetState()
    {
      Flush();
      groups.Clear();
      GUI.enabled = true;
      GUI.color = Color.white;
      GUI.skin = null;
    }

    internal static void Flush()
    {
      if (row.Length > 0)
      {
        lines.Add(row.ToString());
        row.Clear();
      }
    }

    internal static void Open(bool horizontal)
    {
      Flush();
      groups.Push(horizontal);
    }

    internal static void Close()
    {
      Flush();
      if (groups.Count > 0)
      {
        groups.Pop();
      }
    }

    internal static void Add(string item)
    {
      if (groups.Count > 0 && groups.Peek())
      {
        row.Append(row.Length > 0 ? "  " : string.Empty).Append(item);
      }
      else
      {
        Flush();
        lines.Add(item);
      }
    }

    internal static bool Button(string label)
    {
      Add(GUI.enabled ? "[" + label + "]" : "[" + label + "|off]");
      // The first button drawn with a queued label takes the click, whether or not it is enabled.
      return clicks.Remove(label) && GUI.enabled;
    }

    internal static string TextField(string text, int maxLength)
    {
      if (typedText != null)
      {
        text = typedText.Length > maxLength ? typedText.Substring(0, maxLength) : typedText;
        typedText = null;
      }
      Add("{" + text + "}");
      return text;
    }

    internal static string TextureLabel(Texture image)
    {
      return "<" + (image == null ? "none" : image.name) + ">";
    }
  }

  public static class GUI
  {
    public static bool enabled = true;
    public static Color color = Color.white;
    public static GUISkin skin;

    public static bool Button(Rect position, string text)
    {
      return GUIFrame.Button(text);
    }

    public static void Label(Rect position, string text)
    {
      GUIFrame.Add(text);
    }

    public static void Label(Rect position, string text, GUIStyle style)
    {
      GUIFrame.Add(text);
    }

    public static void Label(Rect position, Texture image)
    {
      GUIFrame.Add(GUIFrame.TextureLabel(image));
    }

    public static void BeginGroup(Rect position)
    {
      GUIFrame.Open(false);
    }

    public static void EndGroup()
    {
      GUIFrame.Close();
    }
  }

  public static class GUILayout
  {
    public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
    public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
    public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }

    public static void BeginArea(Rect screenRect) { GUIFrame.Open(false); }
    public static void EndArea() { GUIFrame.Close(); }
    public static void BeginHorizontal(params GUILayoutOption[] options) { GUIFrame.Open(true); }
    public static void EndHorizontal() { GUIFrame.Close(); }
    public static void BeginVertical(params GUILayoutOption[] options) { GUIFrame.Open(false); }
    public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { GUIFrame.Open(false); }
    public static void EndVertical() { GUIFrame.Close(); }

    public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
    {
      GUIFrame.Open(false);
      return scrollPosition;
    }

    public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
      params GUILayoutOption[] options)
    {
      return BeginScrollView(scrollPosition, options);
    }

    public static void EndScrollView() { GUIFrame.Close(); }
    public static void Space(float pixels) { }
    public static void FlexibleSpace() { }

    public static void Label(string text, params GUILayoutOption[] options) { GUIFrame.Add(text); }
    public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUIFrame.Add(text); }
    public static void Label(Texture image, params GUILayoutOption[] options) { GUIFrame.Add(GUIFrame.TextureLabel(image)); }

    public static bool Button(string text, params GUILayoutOption[] options) { return GUIFrame.Button(text); }
    public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUIFrame.Button(content.text); }

    public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
    {
      return GUIFrame.TextField(text, maxLength);
    }
  }
}
