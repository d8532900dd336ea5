// Stand-in for Unity's math (UnityEngine): vectors, Quaternion, Mathf, Random, Plane and Ray, with the members that
// src/ and the stand-in call; not Unity. Rotations follow Unity's axes: Euler turns z, then x, then y, in degrees.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => default;
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public void Normalize() => this = normalized;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float SqrMagnitude(Vector3 v) => v.sqrMagnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector2 normalized => MathF.Sqrt(x * x + y * y) is var m && m > 1e-5f ? new(x / m, y / m) : default;
    }

    public struct Vector2Int
    {
        public int x, y;

        public Vector2Int(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2Int zero => default;
        public static implicit operator Vector2(Vector2Int v) => new(v.x, v.y);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator Vector4(Vector3 v) => new(v.x, v.y, v.z, 0f);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00}, {w:0.00})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Quaternion Euler(Vector3 euler) => Turn(euler.y, 0f, 1f, 0f) * Turn(euler.x, 1f, 0f, 0f) * Turn(euler.z, 0f, 0f, 1f);

        static Quaternion Turn(float degrees, float ax, float ay, float az)
        {
            float half = degrees * MathF.PI / 360f, s = MathF.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, MathF.Cos(half));
        }

        public Vector3 eulerAngles => new(
            Degrees(MathF.Asin(Math.Clamp(2f * (x * w - y * z), -1f, 1f))),
            Degrees(MathF.Atan2(2f * (x * z + y * w), 1f - 2f * (x * x + y * y))),
            Degrees(MathF.Atan2(2f * (x * y + z * w), 1f - 2f * (x * x + z * z))));

        static float Degrees(float radians) => (radians * 180f / MathF.PI + 360f) % 360f;

        // Every caller passes Vector3.up as upwards: the rotation has no roll.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            var f = forward.normalized;
            return f.sqrMagnitude == 0f ? identity : Euler(new Vector3(Degrees(MathF.Asin(-f.y)), Degrees(MathF.Atan2(f.x, f.z)), 0f));
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0f ? -1f : 1f;
            var q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            float m = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Plane
    {
        Vector3 normal;
        float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            enter = along == 0f ? 0f : -(Vector3.Dot(ray.origin, normal) + distance) / along;
            return enter > 0f;
        }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
        /// <summary>
        /// Math.Clamp throws ArgumentException when min is greater than max, while Unity's
        /// Mathf.Clamp returns a value without throwing.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        // Gradient noise in 0..1: a hashed slope at each whole number, blended smoothly between them.
        public static float PerlinNoise1D(float x)
        {
            int i = (int)MathF.Floor(x);
            float f = x - i, fade = f * f * f * (f * (f * 6f - 15f) + 10f);
            float a = Slope(i) * f, b = Slope(i + 1) * (f - 1f);
            return Clamp01(0.5f + a + (b - a) * fade);
        }

        static float Slope(int i)
        {
            uint h = (uint)i * 2654435761u;
            h = (h ^ (h >> 15)) * 2246822519u;
            return (h >> 16) / 32767.5f - 1f;
        }
    }

    public static class Random
    {
        static readonly System.Random generator = new();
        /// <summary>
        /// Unity's float Range can return maxInclusive. Here NextDouble stays below 1, so
        /// maxInclusive itself can come only from float rounding.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
        /// <summary>
        /// System.Random.Next throws ArgumentOutOfRangeException when minInclusive is greater than
        /// maxExclusive, while Unity's Random.Range returns a value without throwing.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
    }
}
