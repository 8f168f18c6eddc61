// Stand-in for the Unity engine's player loop and the host side of it: it keeps the scene, wakes
// and starts components, runs frames (Start, Update, coroutines, OnGUI, end-of-frame Destroy),
// copies hierarchies for Instantiate, and lets a host program or test feed input and read the
// screen transcript.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
  public static class Host
  {
    private static List<GameObject> objects = new List<GameObject>();
    private static List<Component> components = new List<Component>();
    private static readonly List<Object> pendingDestroy = new List<Object>();
    private static readonly Dictionary<Tuple<Type, string>, MethodInfo> messageCache = new Dictionary<Tuple<Type, string>, MethodInfo>();
    private static bool running;
    internal static int frameCount;

    private static List<string> queuedClicks = new List<string>();
    private static string queuedText;
    private static readonly List<Action> nextFrameInput = new List<Action>();
    private static readonly List<Action> laterFrameInput = new List<Action>();

    /// <summary>The last frame's screen transcript, one line a row.</summary>
    public static List<string> Transcript { get; private set; } = new List<string>();

    // ---- Scene ----

    /// <summary>Makes a prefab: a GameObject kept out of the scene, copied by Instantiate.</summary>
    public static GameObject Prefab(string name)
    {
      return new GameObject(name, true);
    }

    internal static void Register(GameObject go)
    {
      objects.Add(go);
    }

    internal static IEnumerable<GameObject> LiveObjects()
    {
      return objects.Where(o => !o.destroyed).ToArray();
    }

    /// <summary>Every live component of the scene, in creation order.</summary>
    public static IEnumerable<Component> LiveComponents()
    {
      return components.Where(c => !c.destroyed && !c.owner.destroyed).ToArray();
    }

    public static IEnumerable<T> FindAll<T>() where T : class
    {
      return LiveComponents().OfType<T>();
    }

    internal static GameObject FindWithTag(string tag)
    {
      return objects.FirstOrDefault(o => !o.destroyed && o.tag == tag);
    }

    /// <summary>Destroys every object, persistent ones too, so the next scene starts afresh.</summary>
    public static void Clear()
    {
      foreach (GameObject go in objects.ToArray())
      {
        if (!go.destroyed && go.transform.parent == null)
        {
          DestroyNow(go);
        }
      }
      objects = new List<GameObject>();
      components = new List<Component>();
      pendingDestroy.Clear();
      running = false;
      frameCount = 0;
      queuedClicks = new List<string>();
      queuedText = null;
      nextFrameInput.Clear();
      laterFrameInput.Clear();
      Input.keysHeld.Clear();
      Transcript = new List<string>();
    }

    internal static Component CreateComponent(GameObject go, Type type)
    {
      Component c = (Component)Activator.CreateInstance(type, true);
      c.owner = go;
      go.components.Add(c);
      if (!go.isPrefab)
      {
        components.Add(c);
      }
      return c;
    }

    /// <summary>A new component of the original's type on go, enabled as the original is; fields come later.</summary>
    internal static Component CloneComponent(GameObject go, Component original)
    {
      Component c = CreateComponent(go, original.GetType());
      Behaviour b = original as Behaviour;
      if (b != null)
      {
        ((Behaviour)c).isEnabled = b.isEnabled;
      }
      return c;
    }

    internal static void WakeIfLive(Component c)
    {
      if (running && !c.owner.isPrefab)
      {
        Wake(c);
      }
    }

    /// <summary>Awake, then OnEnable when enabled, as Unity does for a new component.</summary>
    internal static void Wake(Component c)
    {
      if (c.awoken)
      {
        return;
      }
      c.awoken = true;
      Send(c, "Awake");
      Behaviour b = c as Behaviour;
      if (b != null && b.isEnabled && !c.destroyed)
      {
        Send(c, "OnEnable");
      }
    }

    // ---- Messages ----

    private static MethodInfo FindMessage(Type type, string name)
    {
      Tuple<Type, string> key = Tuple.Create(type, name);
      MethodInfo found;
      if (!messageCache.TryGetValue(key, out found))
      {
        for (Type t = type; t != null && found == null; t = t.BaseType)
        {
          found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
            null, Type.EmptyTypes, null);
        }
        messageCache[key] = found;
      }
      return found;
    }

    private static bool HasMessage(Component c, string name)
    {
      return FindMessage(c.GetType(), name) != null;
    }

    /// <summary>Calls the named message if the component has it; an exception is logged.</summary>
    public static void Send(Component c, string name)
    {
      MethodInfo m = FindMessage(c.GetType(), name);
      if (m == null)
      {
        return;
      }
      try
      {
        m.Invoke(c, null);
      }
      catch (TargetInvocationException e)
      {
        LogException(c, name, e.InnerException);
      }
    }

    private static void LogException(Component c, string where, Exception e)
    {
      string frame = (e.StackTrace ?? string.Empty).Split('\n').FirstOrDefault(l => l.Contains(" in ")) ?? string.Empty;
      Debug.LogError(string.Format("{0} in {1}.{2}: {3} {4}", e.GetType().Name, c.GetType().Name, where, e.Message, frame.Trim()));
    }

    internal static bool Step(MonoBehaviour owner, IEnumerator routine)
    {
      try
      {
        return routine.MoveNext();
      }
      catch (Exception e)
      {
        LogException(owner, "coroutine", e);
        return false;
      }
    }

    // ---- Instantiate and Destroy ----

    internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
    {
      GameObject source = original as GameObject ?? (original as Component)?.gameObject;
      if (source == null)
      {
        return original;
      }
      Dictionary<Object, Object> map = new Dictionary<Object, Object>();
      GameObject copy = CloneHierarchy(source, map);
      copy.name = source.name + "(Clone)";
      copy.transform.position = position ?? source.transform.position;
      copy.transform.rotation = rotation ?? source.transform.rotation;
      foreach (KeyValuePair<Object, Object> pair in map)
      {
        Component from = pair.Key as Component;
        if (from != null && !(from is Transform))
        {
          CopyFields(from, (Component)pair.Value, map);
        }
      }
      foreach (Object o in map.Values.ToArray())
      {
        Component c = o as Component;
        if (c != null && !(c is Transform))
        {
          WakeIfLive(c);
        }
      }
      return original is Component ? map[original] : copy;
    }

    private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
    {
      GameObject copy = new GameObject(source.name);
      copy.tag = source.tag;
      map[source] = copy;
      map[source.transform] = copy.transform;
      copy.transform.localPosition = source.transform.localPosition;
      copy.transform.localRotation = source.transform.localRotation;
      copy.transform.localScale = source.transform.localScale;
      foreach (Component c in source.components)
      {
        map[c] = CloneComponent(copy, c);
      }
      foreach (Transform child in source.transform.children.ToArray())
      {
        GameObject childCopy = CloneHierarchy(child.gameObject, map);
        childCopy.transform.parent = copy.transform;
        childCopy.transform.localPosition = child.localPosition;
        childCopy.transform.localRotation = child.localRotation;
      }
      return copy;
    }

    private static bool IsSerializableValue(Type t)
    {
      return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2) || t == typeof(Vector3)
        || t == typeof(Quaternion) || t == typeof(Color) || t == typeof(Rect) || typeof(Object).IsAssignableFrom(t)
        || t == typeof(GUIStyle) || t == typeof(GUIContent);
    }

    private static Type ListItemType(Type t)
    {
      if (t.IsArray && t.GetArrayRank() == 1)
      {
        return t.GetElementType();
      }
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
      {
        return t.GetGenericArguments()[0];
      }
      return null;
    }

    private static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
      return type.GetFields(BindingFlags.Instance | BindingFlags.Public)
        .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))
          && (IsSerializableValue(f.FieldType) || (ListItemType(f.FieldType) != null && IsSerializableValue(ListItemType(f.FieldType)))));
    }

    private static object Remap(object value, Dictionary<Object, Object> map)
    {
      Object o = value as Object;
      Object mapped;
      return o != null && map.TryGetValue(o, out mapped) ? mapped : value;
    }

    /// <summary>
    /// Unity's copy: the public fields it serializes get the original's values (new arrays and
    /// lists with the same items), references into the copied hierarchy point at the copies.
    /// </summary>
    private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
    {
      foreach (FieldInfo f in SerializedFields(from.GetType()))
      {
        object value = f.GetValue(from);
        Type itemType = ListItemType(f.FieldType);
        if (value != null && itemType != null)
        {
          IList items = (IList)value;
          IList copy = f.FieldType.IsArray ? (IList)Array.CreateInstance(itemType, items.Count) : (IList)Activator.CreateInstance(f.FieldType);
          for (int i = 0; i < items.Count; i++)
          {
            if (f.FieldType.IsArray)
            {
              copy[i] = Remap(items[i], map);
            }
            else
            {
              copy.Add(Remap(items[i], map));
            }
          }
          value = copy;
        }
        f.SetValue(to, Remap(value, map));
      }
      FillEmptyLists(to);
    }

    /// <summary>A null public array or list of serializable items becomes empty, as Unity does.</summary>
    internal static void FillEmptyLists(Component c)
    {
      foreach (FieldInfo f in SerializedFields(c.GetType()))
      {
        Type itemType = ListItemType(f.FieldType);
        if (itemType != null && f.GetValue(c) == null)
        {
          f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(itemType, 0) : Activator.CreateInstance(f.FieldType));
        }
      }
    }

    internal static void Destroy(Object obj)
    {
      if (obj != null && !pendingDestroy.Contains(obj))
      {
        pendingDestroy.Add(obj);
      }
    }

    /// <summary>Destroys an object and its children at once: OnDisable if enabled, then OnDestroy.</summary>
    public static void DestroyNow(Object obj)
    {
      if (obj == null)
      {
        return;
      }
      GameObject go = obj as GameObject;
      if (go == null)
      {
        Component c = obj as Component;
        if (c != null)
        {
          DestroyComponent(c);
          c.owner.components.Remove(c);
        }
        return;
      }
      foreach (Transform child in go.transform.children.ToArray())
      {
        DestroyNow(child.gameObject);
      }
      foreach (Component c in go.components.ToArray())
      {
        DestroyComponent(c);
      }
      go.destroyed = true;
      go.transform.destroyed = true;
      go.transform.parent = null;
    }

    private static void DestroyComponent(Component c)
    {
      if (c.destroyed)
      {
        return;
      }
      Behaviour b = c as Behaviour;
      if (c.awoken && b != null && b.isEnabled)
      {
        Send(c, "OnDisable");
      }
      if (c.awoken)
      {
        Send(c, "OnDestroy");
      }
      c.destroyed = true;
    }

    // ---- Frames ----

    /// <summary>Runs one frame of the given length in real seconds.</summary>
    public static void Frame(float seconds)
    {
      frameCount++;
      Time.deltaTime = seconds;
      ApplyInput();
      GUIFrame.Begin(queuedClicks, queuedText);
      queuedClicks = new List<string>();
      queuedText = null;

      if (!running)
      {
        // The objects built before the first frame are the scene: all wake, then start.
        running = true;
        foreach (Component c in components.ToArray())
        {
          if (!c.owner.destroyed)
          {
            Wake(c);
          }
        }
      }

      Component[] frame = components.Where(c => c.awoken).ToArray();
      foreach (Component c in frame)
      {
        Behaviour b = c as Behaviour;
        if (b != null && !c.started && b.isEnabled && IsLive(c))
        {
          c.started = true;
          Send(c, "Start");
        }
      }
      foreach (Component c in frame)
      {
        if (c.started && ((Behaviour)c).isEnabled && IsLive(c))
        {
          Send(c, "Update");
        }
      }
      foreach (MonoBehaviour m in frame.OfType<MonoBehaviour>())
      {
        foreach (Coroutine co in m.coroutines.ToArray())
        {
          if (IsLive(m) && co.startFrame < frameCount && !Step(m, co.routine))
          {
            m.coroutines.Remove(co);
          }
        }
      }
      foreach (Component c in frame)
      {
        if (c.started && ((Behaviour)c).isEnabled && IsLive(c) && HasMessage(c, "OnGUI"))
        {
          GUIFrame.ResetState();
          Send(c, "OnGUI");
        }
      }
      GUIFrame.Flush();
      Transcript = GUIFrame.lines;

      while (pendingDestroy.Count > 0)
      {
        Object o = pendingDestroy[0];
        pendingDestroy.RemoveAt(0);
        DestroyNow(o);
      }
      objects.RemoveAll(o => o.destroyed);
      components.RemoveAll(c => c.destroyed || c.owner.destroyed);
      Input.mouseDown.Clear();
      Input.mouseUp.Clear();
      Input.keysDown.Clear();
      Input.buttonsDown.Clear();
    }

    private static bool IsLive(Component c)
    {
      return !c.destroyed && !c.owner.destroyed;
    }

    private static void ApplyInput()
    {
      foreach (Action a in nextFrameInput)
      {
        a();
      }
      nextFrameInput.Clear();
      nextFrameInput.AddRange(laterFrameInput);
      laterFrameInput.Clear();
    }

    // ---- Input ----

    /// <summary>The mouse in pixels from the bottom-left corner.</summary>
    public static void SetMouse(float x, float y)
    {
      Input.mousePosition = new Vector3(x, y, 0);
    }

    /// <summary>Presses a mouse button in the next frame and releases it in the one after.</summary>
    public static void Click(int button)
    {
      nextFrameInput.Add(() => Input.mouseDown.Add(button));
      laterFrameInput.Add(() => Input.mouseUp.Add(button));
    }

    /// <summary>A virtual button (OpenMenu, ...) or a key, down for the next frame.</summary>
    public static void Press(string name)
    {
      KeyCode key;
      if (Enum.TryParse(name, out key))
      {
        nextFrameInput.Add(() => Input.keysDown.Add(key));
      }
      else
      {
        nextFrameInput.Add(() => Input.buttonsDown.Add(name));
      }
    }

    public static void Hold(KeyCode key)
    {
      Input.keysHeld.Add(key);
    }

    public static void Release(KeyCode key)
    {
      Input.keysHeld.Remove(key);
    }

    /// <summary>Clicks the first on-screen button with this label in the next frame.</summary>
    public static void ClickButton(string label)
    {
      queuedClicks.Add(label);
    }

    /// <summary>Types this text into the next text field drawn in the next frame.</summary>
    public static void TypeText(string text)
    {
      queuedText = text;
    }
  }
}
