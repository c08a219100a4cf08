// Stand-in for UnityEngine's math types: Vector2, Vector3, Quaternion, Color, Matrix4x4, Mathf, Random, LayerMask (written for this project; not Unity's code).
using System;
using System.Globalization;

namespace UnityEngine {
    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 up => new Vector2(0, 1);

        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public void Set(float newX, float newY) { x = newX; y = newY; }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public bool Equals(Vector2 o) => x == o.x && y == o.y;
        public override bool Equals(object o) => o is Vector2 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3 : IEquatable<Vector3> {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0) { }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);

        public bool Equals(Vector3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is Vector3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    // Kept as Euler angles in degrees; '*' adds the angles (exact for turns about one axis, as the game uses).
    public struct Quaternion {
        Vector3 myEuler;

        public static Quaternion identity => default;
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { myEuler = new Vector3(x, y, z) };
        public static Quaternion Euler(Vector3 euler) => new Quaternion { myEuler = euler };
        public static Quaternion Inverse(Quaternion q) => Euler(-q.myEuler);

        public Vector3 eulerAngles => new Vector3(Mathf.Repeat(myEuler.x, 360f), Mathf.Repeat(myEuler.y, 360f), Mathf.Repeat(myEuler.z, 360f));

        public static Quaternion operator *(Quaternion a, Quaternion b) => Euler(a.myEuler + b.myEuler);

        /// <summary>
        /// Prints "Euler" followed by the three angles in degrees, whereas Unity's
        /// Quaternion.ToString prints the x, y, z and w components.
        /// </summary>
        public override string ToString() => "Euler" + eulerAngles;
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);

        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
        public static Color operator *(float d, Color c) => c * d;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    // Translation only, which is all the offset-only Transform produces.
    public struct Matrix4x4 {
        Vector3 myTranslation;

        public static Matrix4x4 Translate(Vector3 v) => new Matrix4x4 { myTranslation = v };
        public Vector3 MultiplyPoint(Vector3 point) => point + myTranslation;
    }

    public static class Mathf {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static int Abs(int v) => Math.Abs(v);
        public static float Abs(float v) => Math.Abs(v);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        public static float DeltaAngle(float current, float target) {
            float d = Repeat(target - current, 360f);
            return d > 180f ? d - 360f : d;
        }
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
    }

    // Backed by System.Random, so InitState(seed) makes a run repeatable.
    public static class Random {
        static System.Random myRandom = new System.Random();

        public static void InitState(int seed) => myRandom = new System.Random(seed);
        /// <summary>
        /// NextDouble stays below 1, so value never returns 1 and the float Range never returns
        /// max. Unity documents both as inclusive of their upper bound.
        /// </summary>
        public static float value => (float)myRandom.NextDouble();
        public static int Range(int min, int max) => max > min ? myRandom.Next(min, max) : min;
        public static float Range(float min, float max) => min + (max - min) * (float)myRandom.NextDouble();
    }

    public struct LayerMask {
        int myMask;

        public static implicit operator int(LayerMask mask) => mask.myMask;
        public static implicit operator LayerMask(int mask) => new LayerMask { myMask = mask };

        /// <summary>
        /// Only "Default" resolves to a layer here, and any other name gives -1. Unity also
        /// resolves its other built-in layers, such as "UI" as 5, and the layers a project defines.
        /// </summary>
        public static int NameToLayer(string layerName) {
            switch (layerName) {
                case "Default": return 0;
                default: return -1;
            }
        }
    }
}
