// Stand-in for the Unity engine's components, assets and services (Renderer, Collider, MeshFilter,
// Camera, Material, Mesh, Texture, GUISkin, Physics, Time, Screen, Input, Debug): the assets are
// blank placeholders, the camera is orthographic and colliders are Unity's default unit cubes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Material : Object
  {
    public Color color = Color.white;
    public Material(string name) { this.name = name; }
  }

  public class Mesh : Object
  {
    public Mesh(string name) { this.name = name; }
  }

  /// <summary>A blank placeholder texture: a name and a size.</summary>
  public class Texture : Object
  {
    public int width { get; private set; }
    public int height { get; private set; }

    public Texture(string name, int width, int height)
    {
      this.name = name;
      this.width = width;
      this.height = height;
    }
  }

  public class GUISkin : Object
  {
    public GUISkin(string name) { this.name = name; }
  }

  public class Renderer : Component
  {
    public bool enabled = true;
    public Material material;
  }

  public class MeshFilter : Component
  {
    public Mesh mesh;
  }

  /// <summary>Unity's default cube: the unit cube of its transform, scaled by localScale.</summary>
  public class Collider : Component
  {
    public bool enabled = true;
  }

  public struct RaycastHit
  {
    public Collider collider;
    public Vector3 point;
    public float distance;
  }

  public static class Physics
  {
    /// <summary>The nearest enabled collider of a live object that the ray enters.</summary>
    public static bool Raycast(Ray ray, out RaycastHit hit)
    {
      hit = new RaycastHit();
      float best = float.PositiveInfinity;
      foreach (GameObject go in Host.LiveObjects())
      {
        Collider c = go.GetComponent<Collider>();
        if (c == null || !c.enabled)
        {
          continue;
        }
        Vector3 center = go.transform.position;
        Vector3 half = go.transform.localScale / 2f;
        float near = float.NegativeInfinity, far = float.PositiveInfinity;
        bool miss = false;
        for (int axis = 0; axis < 3 && !miss; axis++)
        {
          float o = Axis(ray.origin, axis), d = Axis(ray.direction, axis);
          float lo = Axis(center - half, axis), hi = Axis(center + half, axis);
          if (Math.Abs(d) < 1e-9f)
          {
            miss = o < lo || o > hi;
            continue;
          }
          float t1 = (lo - o) / d, t2 = (hi - o) / d;
          near = Math.Max(near, Math.Min(t1, t2));
          far = Math.Min(far, Math.Max(t1, t2));
        }
        if (miss || near > far || far < 0)
        {
          continue;
        }
        float t = Math.Max(near, 0f);
        if (t < best)
        {
          best = t;
          hit.collider = c;
          hit.distance = t;
          hit.point = ray.origin + ray.direction * t;
        }
      }
      return hit.collider != null;
    }

    private static float Axis(Vector3 v, int axis)
    {
      return axis == 0 ? v.x : (axis == 1 ? v.y : v.z);
    }
  }

  /// <summary>
  /// An orthographic camera: the screen centre lies on its forward axis, screen x and y follow its
  /// rotated right and up, pixelsPerUnit pixels to a world unit.
  /// </summary>
  public class Camera : Behaviour
  {
    public float pixelsPerUnit = 100f;

    public Ray ScreenPointToRay(Vector3 screenPoint)
    {
      Vector3 origin = transform.position
        + transform.right * ((screenPoint.x - Screen.width / 2f) / pixelsPerUnit)
        + transform.up * ((screenPoint.y - Screen.height / 2f) / pixelsPerUnit);
      return new Ray(origin, transform.forward);
    }

    public Vector3 WorldToScreenPoint(Vector3 world)
    {
      Vector3 d = world - transform.position;
      return new Vector3(Screen.width / 2f + Vector3.Dot(d, transform.right) * pixelsPerUnit,
        Screen.height / 2f + Vector3.Dot(d, transform.up) * pixelsPerUnit,
        Vector3.Dot(d, transform.forward));
    }
  }

  public static class Time
  {
    /// <summary>The frame's length in real seconds, set by the host.</summary>
    public static float deltaTime { get; internal set; }
  }

  public static class Screen
  {
    public static int width { get; set; } = 1024;
    public static int height { get; set; } = 768;
  }

  public enum KeyCode
  {
    Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, LeftControl, RightControl
  }

  public static class Input
  {
    internal static readonly HashSet<int> mouseDown = new HashSet<int>();
    internal static readonly HashSet<int> mouseUp = new HashSet<int>();
    internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
    internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
    internal static readonly HashSet<string> buttonsDown = new HashSet<string>();

    public static bool mousePresent { get { return true; } }
    /// <summary>In pixels from the bottom-left corner.</summary>
    public static Vector3 mousePosition { get; internal set; }

    public static bool GetMouseButtonDown(int button) { return mouseDown.Contains(button); }
    public static bool GetMouseButtonUp(int button) { return mouseUp.Contains(button); }
    public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
    public static bool GetKey(KeyCode key) { return keysHeld.Contains(key) || keysDown.Contains(key); }
    public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
  }

  public static class Debug
  {
    public static void Log(object message)
    {
      Console.Error.WriteLine(message);
    }

    public static void LogError(object message)
    {
      Console.Error.WriteLine("Error: " + message);
    }
  }
}
