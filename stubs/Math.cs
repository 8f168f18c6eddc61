// Stand-in for the Unity engine's math types (UnityEngine.Vector2, Vector3, Quaternion, Color, Rect,
// Ray, Mathf, Random): only the members the project calls, with Unity's meaning.
using System;

namespace UnityEngine
{
  public struct Vector2
  {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero { get { return new Vector2(0, 0); } }
    public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
    public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    public override string ToString() { return string.Format("({0:F1}, {1:F1})", x, y); }
  }

  public struct Vector3
  {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    public static Vector3 one { get { return new Vector3(1, 1, 1); } }
    public static Vector3 up { get { return new Vector3(0, 1, 0); } }
    public static Vector3 right { get { return new Vector3(1, 0, 0); } }
    public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

    public float sqrMagnitude { get { return x * x + y * y + z * z; } }
    public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
    public Vector3 normalized
    {
      get
      {
        float m = magnitude;
        return m > 1E-05f ? this / m : zero;
      }
    }

    public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
    public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
    public static Vector3 Cross(Vector3 a, Vector3 b)
    {
      return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static Vector3 operator *(float d, Vector3 a) { return a * d; }
    public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
    // Unity compares vectors approximately.
    public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
    public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
    public override bool Equals(object o) { return o is Vector3 && this == (Vector3)o; }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
    public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
  }

  public struct Quaternion
  {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

    public static Quaternion AngleAxis(float degrees, Vector3 axis)
    {
      Vector3 n = axis.normalized;
      double half = degrees * Math.PI / 360.0;
      float s = (float)Math.Sin(half);
      return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
    }

    /// <summary>Unity's order: z first, then x, then y.</summary>
    public static Quaternion Euler(float x, float y, float z)
    {
      return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    }

    public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

    public static Quaternion LookRotation(Vector3 forward, Vector3 up)
    {
      Vector3 f = forward.normalized;
      Vector3 r = Vector3.Cross(up, f).normalized;
      if (r.sqrMagnitude < 1E-10f)
      {
        r = Vector3.Cross(Vector3.forward, f).normalized;
      }
      Vector3 u = Vector3.Cross(f, r);
      // Rotation matrix with columns r, u, f to a quaternion.
      float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
      float trace = m00 + m11 + m22;
      Quaternion q;
      if (trace > 0)
      {
        float s = (float)Math.Sqrt(trace + 1) * 2;
        q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
      }
      else if (m00 > m11 && m00 > m22)
      {
        float s = (float)Math.Sqrt(1 + m00 - m11 - m22) * 2;
        q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
      }
      else if (m11 > m22)
      {
        float s = (float)Math.Sqrt(1 + m11 - m00 - m22) * 2;
        q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
      }
      else
      {
        float s = (float)Math.Sqrt(1 + m22 - m00 - m11) * 2;
        q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
      }
      return q;
    }

    /// <summary>Normalized linear interpolation; t is clamped to 0..1.</summary>
    public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
    {
      t = Mathf.Clamp(t, 0f, 1f);
      float sign = (a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) < 0 ? -1f : 1f;
      Quaternion q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t,
        a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
      float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
      return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
    }

    public static float Angle(Quaternion a, Quaternion b)
    {
      float dot = Math.Min(Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w), 1f);
      return dot > 0.999999f ? 0f : (float)(Math.Acos(dot) * 2.0 * 180.0 / Math.PI);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b)
    {
      return new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
      Vector3 u = new Vector3(q.x, q.y, q.z);
      Vector3 t = 2f * Vector3.Cross(u, v);
      return v + q.w * t + Vector3.Cross(u, t);
    }

    public override string ToString() { return string.Format("({0:F3}, {1:F3}, {2:F3}, {3:F3})", x, y, z, w); }
  }

  public struct Color
  {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1f) { }
    public static Color white { get { return new Color(1, 1, 1, 1); } }
    public static Color red { get { return new Color(1, 0, 0, 1); } }
    public static Color green { get { return new Color(0, 1, 0, 1); } }
    public static Color Lerp(Color a, Color b, float t)
    {
      t = Mathf.Clamp(t, 0f, 1f);
      return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
    public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
  }

  public struct Rect
  {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public bool Contains(Vector2 p) { return p.x >= x && p.x < x + width && p.y >= y && p.y < y + height; }
    public bool Contains(Vector3 p) { return Contains(new Vector2(p.x, p.y)); }
    public override string ToString() { return string.Format("(x:{0}, y:{1}, width:{2}, height:{3})", x, y, width, height); }
  }

  public struct Ray
  {
    public Vector3 origin;
    public Vector3 direction;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
  }

  public static class Mathf
  {
    public const float Epsilon = float.Epsilon;
    // Math.Round rounds halves to even, as Unity does.
    public static int RoundToInt(float f) { return (int)Math.Round(f); }
    public static float Round(float f) { return (float)Math.Round(f); }
    public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    public static float Abs(float f) { return Math.Abs(f); }
    public static int Abs(int i) { return Math.Abs(i); }
    public static float Clamp(float v, float min, float max) { return v < min ? min : (v > max ? max : v); }
    /// <summary>
    /// An empty argument list throws IndexOutOfRangeException at values[0] in this stub, unlike
    /// Unity, whose Mathf.Min returns 0 for no values.
    /// </summary>
    public static float Min(params float[] values)
    {
      float m = values[0];
      foreach (float v in values)
      {
        m = Math.Min(m, v);
      }
      return m;
    }
    public static float Log(float f, float p) { return (float)Math.Log(f, p); }
  }

  public static class Random
  {
    private static System.Random generator = new System.Random();

    /// <summary>
    /// Reseeds System.Random, so a seed replays a repeatable sequence, but not the numbers Unity's
    /// own generator gives for that seed.
    /// </summary>
    public static void InitState(int seed) { generator = new System.Random(seed); }
    /// <summary>The maximum is exclusive (unless it equals the minimum).</summary>
    public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }
    /// <summary>The maximum is inclusive.</summary>
    public static float Range(float min, float max)
    {
      return min + (float)(generator.Next(0, (1 << 24) + 1) / (double)(1 << 24)) * (max - min);
    }
  }
}
