// Stand-in for the Unity engine: Vector2, a 2D point or direction.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, this stub defines no == or != for Vector2, so values can be compared only
    /// through Equals, which is exact; Unity's Vector2 == treats vectors closer than 1e-5 as equal.
    /// </summary>
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 up { get { return new Vector2(0f, 1f); } }
        public static Vector2 right { get { return new Vector2(1f, 0f); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        // Like Unity: a vector too short to have a direction normalizes to zero.
        public Vector2 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1E-05f ? this / m : zero;
            }
        }

        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
        {
            Vector2 d = target - current;
            float dist = d.magnitude;
            if (dist <= maxDistanceDelta || dist == 0f)
                return target;
            return current + d / dist * maxDistanceDelta;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        // Exact comparison, as Unity's Equals; used by Dictionary and List lookups.
        public override bool Equals(object other)
        {
            return other is Vector2 v && x.Equals(v.x) && y.Equals(v.y);
        }

        // As Unity prints vectors: "(1.0, 2.0)".
        public override string ToString() { return "(" + x.ToString("F1", CultureInfo.InvariantCulture) + ", " + y.ToString("F1", CultureInfo.InvariantCulture) + ")"; }

        /// <summary>
        /// Hash values differ from Unity's, but equal vectors still hash alike.
        /// </summary>
        public override int GetHashCode() { return HashCode.Combine(x, y); }
    }
}
