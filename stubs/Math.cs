// A stand-in for Unity's vector, colour and curve types: only the members HexGame calls.
namespace UnityEngine
{
    public record struct Vector2(float x, float y);

    /// <summary>
    /// Equality is exact here, while Unity's == on Vector3 treats vectors within a tiny distance as
    /// equal.
    /// </summary>
    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);

        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);

        public static float Distance(Vector3 a, Vector3 b)
        {
            var d = a - b;
            return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    }

    public record struct Vector3Int(int x, int y, int z)
    {
        public static Vector3Int zero => default;

        public static Vector3Int operator +(Vector3Int a, Vector3Int b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3Int operator -(Vector3Int a, Vector3Int b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public record struct Color(float r, float g, float b, float a);

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180;

        public static float Cos(float f) => MathF.Cos(f);

        public static float Sin(float f) => MathF.Sin(f);

        public static int Max(int a, int b) => Math.Max(a, b);
    }

    /// <summary>A straight curve between two keys, clamped to them.</summary>
    public class AnimationCurve
    {
        private float m_timeStart, m_valueStart, m_timeEnd, m_valueEnd;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new() { m_timeStart = timeStart, m_valueStart = valueStart, m_timeEnd = timeEnd, m_valueEnd = valueEnd };

        public float Evaluate(float time) => m_valueStart + (m_valueEnd - m_valueStart) *
            Math.Clamp((time - m_timeStart) / (m_timeEnd - m_timeStart), 0, 1);
    }
}
