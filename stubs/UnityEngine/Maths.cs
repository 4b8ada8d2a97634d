// A stand-in for the Unity engine: the value types and maths that the game calls, with real maths.
// Unity is not on this machine; these are written from what the game's code needs of them.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Mathf, Random and the vector, rectangle, colour, rotation and matrix types that the game
    /// calls, computed in floats with System.Math and System.Random; rotations and matrices cover
    /// only the 2-D plane.
    /// </summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Rad2Deg = 180f / PI;
        public static float Abs(float v) => Math.Abs(v);
        public static int Abs(int v) => Math.Abs(v);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float v, float lo, float hi) => v < lo ? lo : v > hi ? hi : v;
        public static int Clamp(int v, int lo, int hi) => v < lo ? lo : v > hi ? hi : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float MoveTowards(float cur, float target, float step) => Math.Abs(target - cur) <= step ? target : cur + Math.Sign(target - cur) * step;
        public static float SmoothStep(float from, float to, float t) { t = Clamp01(t); t = t * t * (3f - 2f * t); return from + (to - from) * t; }
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        public static float Sign(float v) => v >= 0f ? 1f : -1f;
        public static float Sin(float v) => (float)Math.Sin(v);
        public static float Cos(float v) => (float)Math.Cos(v);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float v) => (float)Math.Sqrt(v);
        public static float Log(float v) => (float)Math.Log(v);
        public static float Floor(float v) => (float)Math.Floor(v);
        public static float Ceil(float v) => (float)Math.Ceiling(v);
        public static float Round(float v) => (float)Math.Round(v, MidpointRounding.ToEven);
        public static int FloorToInt(float v) => (int)Math.Floor(v);
        public static int CeilToInt(float v) => (int)Math.Ceiling(v);
        public static int RoundToInt(float v) => (int)Math.Round(v, MidpointRounding.ToEven);
    }

    public static class Random
    {
        /// <summary>
        /// Starts from seed 1, so every run draws the same numbers until InitState is called; Unity
        /// seeds its generator differently at each start.
        /// </summary>
        static System.Random rng = new System.Random(1);
        // The player reseeds it at each start, so a run is the same each time it is played.
        public static void InitState(int seed) { rng = new System.Random(seed); }
        /// <summary>
        /// Never reaches 1 in this stub, because NextDouble stays below it; Unity's Random.value
        /// can return 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        /// <summary>
        /// For the same reason maxInclusive itself never comes out here, while Unity's float Range
        /// can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public float magnitude => Mathf.Sqrt(x * x + y * y);
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
    }

    public struct Vector2Int : IEquatable<Vector2Int>
    {
        public int x, y;
        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
        public static bool operator ==(Vector2Int a, Vector2Int b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2Int a, Vector2Int b) => !(a == b);
        public bool Equals(Vector2Int o) => this == o;
        public override bool Equals(object o) => o is Vector2Int v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
    }

    public struct Quaternion
    {
        // Only rotations about z are needed by a 2-D GUI, so the angle is all that is kept.
        internal float zDegrees;
        public static Quaternion identity => new Quaternion();
        /// <summary>
        /// x and y are dropped here, whereas Unity's Euler rotates about all three axes.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { zDegrees = z };
    }

    // A 2-D affine transform: [m00 m01 m03; m10 m11 m13], which is all the GUI's matrix uses.
    public struct Matrix4x4
    {
        internal float m00, m01, m03, m10, m11, m13;
        static Matrix4x4 Of(float a, float b, float c, float d, float e, float f) => new Matrix4x4 { m00 = a, m01 = b, m03 = c, m10 = d, m11 = e, m13 = f };
        public static Matrix4x4 identity => Of(1, 0, 0, 0, 1, 0);
        public static Matrix4x4 Translate(Vector3 v) => Of(1, 0, v.x, 0, 1, v.y);
        public static Matrix4x4 Rotate(Quaternion q)
        {
            float r = q.zDegrees / Mathf.Rad2Deg, c = Mathf.Cos(r), s = Mathf.Sin(r);
            return Of(c, -s, 0, s, c, 0);
        }
        /// <summary>
        /// scale.z, pos.z and any rotation but the z one are dropped; Unity's TRS keeps them in the
        /// third row and column.
        /// </summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 scale)
        {
            Matrix4x4 m = Rotate(q);
            return Of(m.m00 * scale.x, m.m01 * scale.y, pos.x, m.m10 * scale.x, m.m11 * scale.y, pos.y);
        }
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => Of(
            a.m00 * b.m00 + a.m01 * b.m10, a.m00 * b.m01 + a.m01 * b.m11, a.m00 * b.m03 + a.m01 * b.m13 + a.m03,
            a.m10 * b.m00 + a.m11 * b.m10, a.m10 * b.m01 + a.m11 * b.m11, a.m10 * b.m03 + a.m11 * b.m13 + a.m13);
        public Vector3 MultiplyPoint(Vector3 p) => new Vector3(m00 * p.x + m01 * p.y + m03, m10 * p.x + m11 * p.y + m13, p.z);
        public Matrix4x4 inverse
        {
            get
            {
                float det = m00 * m11 - m01 * m10;
                if (det == 0f) return identity;
                float a = m11 / det, b = -m01 / det, d = -m10 / det, e = m00 / det;
                return Of(a, b, -(a * m03 + b * m13), d, e, -(d * m03 + e * m13));
            }
        }
    }
}
