// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform): a destroyed object compares equal to null, components get
// their messages from Host, and Instantiate copies a hierarchy the way Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
  public class Object
  {
    private string objectName = string.Empty;
    internal bool destroyed;

    public virtual string name { get { return objectName; } set { objectName = value; } }

    private static bool IsNull(Object o)
    {
      return ReferenceEquals(o, null) || o.destroyed;
    }

    public static bool operator ==(Object a, Object b)
    {
      bool aNull = IsNull(a), bNull = IsNull(b);
      if (aNull || bNull)
      {
        return aNull && bNull;
      }
      return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public static implicit operator bool(Object o) { return !IsNull(o); }
    /// <summary>
    /// Equals only compares references, so a destroyed object is not Equals to null in this stub,
    /// unlike Unity, whose Equals follows the same null rule as ==.
    /// </summary>
    public override bool Equals(object o) { return ReferenceEquals(this, o); }
    public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
    public override string ToString() { return name; }

    public static Object Instantiate(Object original)
    {
      return Host.Instantiate(original, null, null);
    }

    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
      return Host.Instantiate(original, position, rotation);
    }

    /// <summary>Acts at the end of the frame, as in Unity.</summary>
    public static void Destroy(Object obj)
    {
      Host.Destroy(obj);
    }

    public static void DontDestroyOnLoad(Object obj)
    {
      GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
      if (go != null)
      {
        go.persistent = true;
      }
    }
  }

  public sealed class GameObject : Object
  {
    /// <summary>
    /// Any string is accepted as a tag in this stub, unlike Unity, where setting a tag that is not
    /// defined throws.
    /// </summary>
    public string tag = "Untagged";
    internal readonly List<Component> components = new List<Component>();
    internal bool isPrefab;
    internal bool persistent;
    public Transform transform { get; private set; }

    public GameObject(string name) : this(name, false) { }

    internal GameObject(string name, bool prefab)
    {
      this.name = name;
      isPrefab = prefab;
      transform = new Transform();
      transform.owner = this;
      if (!prefab)
      {
        Host.Register(this);
      }
    }

    public T AddComponent<T>() where T : Component
    {
      return (T)AddComponent(typeof(T));
    }

    public Component AddComponent(Type type)
    {
      Component c = Host.CreateComponent(this, type);
      Host.FillEmptyLists(c);
      Host.WakeIfLive(c);
      return c;
    }

    public T GetComponent<T>() where T : class
    {
      foreach (Component c in components)
      {
        if (!c.destroyed && c is T)
        {
          return c as T;
        }
      }
      return transform as T;
    }

    public Renderer renderer { get { return GetComponent<Renderer>(); } }
    public Collider collider { get { return GetComponent<Collider>(); } }
    public Camera camera { get { return GetComponent<Camera>(); } }

    public static GameObject FindGameObjectWithTag(string tag)
    {
      return Host.FindWithTag(tag);
    }
  }

  public class Component : Object
  {
    internal GameObject owner;
    internal bool awoken;
    internal bool started;

    public GameObject gameObject { get { return owner; } }
    public virtual Transform transform { get { return owner.transform; } }
    public string tag { get { return owner.tag; } set { owner.tag = value; } }
    public override string name { get { return owner.name; } set { owner.name = value; } }
    public Renderer renderer { get { return owner.renderer; } }
    public Collider collider { get { return owner.collider; } }
    public Camera camera { get { return owner.camera; } }

    public T GetComponent<T>() where T : class
    {
      return owner.GetComponent<T>();
    }

    /// <summary>Calls the named method on this object's components, then on each parent's.</summary>
    public void SendMessageUpwards(string methodName)
    {
      for (Transform t = transform; t != null; t = t.parent)
      {
        foreach (Component c in t.gameObject.components.ToArray())
        {
          Host.Send(c, methodName);
        }
      }
    }
  }

  public class Behaviour : Component
  {
    internal bool isEnabled = true;

    public bool enabled
    {
      get { return isEnabled; }
      set
      {
        if (isEnabled == value)
        {
          return;
        }
        isEnabled = value;
        if (awoken && !destroyed)
        {
          Host.Send(this, value ? "OnEnable" : "OnDisable");
        }
      }
    }
  }

  public class Coroutine
  {
    internal IEnumerator routine;
    internal int startFrame;
  }

  public class MonoBehaviour : Behaviour
  {
    internal readonly List<Coroutine> coroutines = new List<Coroutine>();

    /// <summary>Runs to the first yield now, then one step a frame after Update.</summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
      Coroutine c = new Coroutine { routine = routine, startFrame = Host.frameCount };
      if (Host.Step(this, routine))
      {
        coroutines.Add(c);
      }
      return c;
    }
  }

  public class Transform : Component
  {
    private Vector3 localPos = Vector3.zero;
    private Quaternion localRot = Quaternion.identity;
    private Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localScale = Vector3.one;

    public override Transform transform { get { return this; } }

    public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
    public Quaternion localRotation { get { return localRot; } set { localRot = value; } }

    /// <summary>
    /// World position and rotation ignore every ancestor's localScale in this stub, unlike Unity,
    /// where the parents' scale multiplies the local position.
    /// </summary>
    public Vector3 position
    {
      get { return parentTransform == null ? localPos : parentTransform.position + parentTransform.rotation * localPos; }
      set { localPos = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
    }

    public Quaternion rotation
    {
      get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
      set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
    }

    /// <summary>Setting the parent keeps the world position and rotation.</summary>
    public Transform parent
    {
      get { return parentTransform == null || parentTransform.owner.destroyed ? null : parentTransform; }
      set
      {
        Vector3 worldPosition = position;
        Quaternion worldRotation = rotation;
        if (parentTransform != null)
        {
          parentTransform.children.Remove(this);
        }
        parentTransform = value;
        if (value != null)
        {
          value.children.Add(this);
        }
        position = worldPosition;
        rotation = worldRotation;
      }
    }

    public Transform GetChild(int index)
    {
      return children[index];
    }

    public Vector3 forward { get { return rotation * Vector3.forward; } }
    public Vector3 up { get { return rotation * Vector3.up; } }
    public Vector3 right { get { return rotation * Vector3.right; } }

    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
      Quaternion q = Quaternion.AngleAxis(angle, axis);
      position = point + q * (position - point);
      rotation = q * rotation;
    }
  }
}
