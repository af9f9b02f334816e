// A stand-in for the Unity engine: its value types and maths, the quaternion maths handed on to
// System.Numerics.
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        // Equal within 1e-5, as Unity compares vectors.
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public float magnitude => Mathf.Sqrt(Dot(this, this));
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
        internal N.Vector3 ToNumerics() => new N.Vector3(x, y, z);
    }

    public struct Quaternion
    {
        N.Quaternion q;
        public static Quaternion identity => new Quaternion { q = N.Quaternion.Identity };
        // Turns about z, then x, then y, as Unity's Euler angles do.
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad) };
        public static Quaternion Inverse(Quaternion a) => new Quaternion { q = N.Quaternion.Inverse(a.q) };
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };
        public static Vector3 operator *(Quaternion a, Vector3 v)
        {
            N.Vector3 r = N.Vector3.Transform(v.ToNumerics(), a.q);
            return new Vector3(r.X, r.Y, r.Z);
        }

        // Read back from where the turn sends the forward, up and right axes; each in [0, 360).
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = this * new Vector3(0, 0, 1), u = this * Vector3.up, r = this * new Vector3(1, 0, 0);
                return new Vector3(Degrees(Mathf.Asin(-f.y)), Degrees(Mathf.Atan2(f.x, f.z)), Degrees(Mathf.Atan2(r.y, u.y)));
            }
        }

        static float Degrees(float radians) => ((radians * Mathf.Rad2Deg) % 360 + 360) % 360;
    }

    public static class Mathf
    {
        public const float Deg2Rad = System.MathF.PI / 180, Rad2Deg = 180 / System.MathF.PI;
        public static float Atan2(float y, float x) => System.MathF.Atan2(y, x);
        public static float Asin(float f) => System.MathF.Asin(System.Math.Clamp(f, -1, 1));
        public static float Sqrt(float f) => System.MathF.Sqrt(f);
        public static float Abs(float f) => System.MathF.Abs(f);
        public static float Exp(float power) => System.MathF.Exp(power);
        public static float Sin(float f) => System.MathF.Sin(f);
        public static float Cos(float f) => System.MathF.Cos(f);
        // The shortest turn from current to target in degrees, within ±180.
        public static float DeltaAngle(float current, float target) => ((target - current) % 360 + 540) % 360 - 180;
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) => generator = new System.Random(seed);
        /// <summary>
        /// NextDouble is below 1, so maxInclusive itself is never returned here. Unity's float
        /// Range can return the maximum.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        // One fixed step a frame, Unity's default fixed timestep.
        public static float deltaTime => 0.02f;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color cyan => new Color(0, 1, 1, 1);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class HideInInspector : System.Attribute { }

    public class RangeAttribute : System.Attribute
    {
        /// <summary>
        /// The stub drops min and max. Unity's RangeAttribute keeps them as public fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }
}
