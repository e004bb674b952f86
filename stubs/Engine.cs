// Stand-in for the game host (not the game): written from the mod's callers only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Engine
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public static readonly Vector2 Zero = new Vector2(0f, 0f);
        public static readonly Vector2 UnitY = new Vector2(0f, 1f);
        // Signed angle turning v1 onto v2 (counterclockwise positive).
        public static float Angle(Vector2 v1, Vector2 v2) => MathF.Atan2(v1.X * v2.Y - v1.Y * v2.X, v1.X * v2.X + v1.Y * v2.Y);
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + t * (b - a);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 v) => new Vector2(-v.X, -v.Y);
        public static Vector2 operator *(float s, Vector2 v) => new Vector2(s * v.X, s * v.Y);
        public static Vector2 operator *(Vector2 v, float s) => new Vector2(s * v.X, s * v.Y);
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public bool Equals(Vector2 other) => this == other;
        public override bool Equals(object obj) => obj is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"{X},{Y}";
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float X, Y, Z;
        public Vector3(float v) { X = Y = Z = v; }
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vector2 XZ => new Vector2(X, Z);
        public static readonly Vector3 Zero = new Vector3(0f);
        public static readonly Vector3 One = new Vector3(1f);
        public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 UnitZ = new Vector3(0f, 0f, 1f);
        public float Length() => MathF.Sqrt(LengthSquared());
        public float LengthSquared() => X * X + Y * Y + Z * Z;
        public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + t * (b - a);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).Length();
        public static Vector3 Normalize(Vector3 v) { float l = v.Length(); return l > 0f ? v / l : Zero; }
        // Row vector times matrix: v * m (w = 1 for Transform, w = 0 for TransformNormal).
        public static Vector3 Transform(Vector3 v, Matrix m) => TransformNormal(v, m) + m.Translation;
        public static Vector3 TransformNormal(Vector3 v, Matrix m) => new Vector3(
            v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31, v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32, v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
        public static Vector3 operator *(Vector3 v, float s) => new Vector3(v.X * s, v.Y * s, v.Z * s);
        public static Vector3 operator *(float s, Vector3 v) => v * s;
        public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Vector3 operator /(Vector3 v, float s) => new Vector3(v.X / s, v.Y / s, v.Z / s);
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public bool Equals(Vector3 other) => this == other;
        public override bool Equals(object obj) => obj is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public override string ToString() => $"{X},{Y},{Z}";
    }

    // 4x4 matrix for row vectors (v * M); translation in M41..M43.
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34; M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static readonly Matrix Identity = CreateScale(1f);

        public Vector3 Right { get => new Vector3(M11, M12, M13); set { M11 = value.X; M12 = value.Y; M13 = value.Z; } }
        public Vector3 Up { get => new Vector3(M21, M22, M23); set { M21 = value.X; M22 = value.Y; M23 = value.Z; } }
        public Vector3 Forward { get => new Vector3(-M31, -M32, -M33); set { M31 = -value.X; M32 = -value.Y; M33 = -value.Z; } }
        public Vector3 Translation => new Vector3(M41, M42, M43);

        public static Matrix CreateScale(float s) => CreateScale(s, s, s);
        public static Matrix CreateScale(float x, float y, float z) => new Matrix(x, 0, 0, 0, 0, y, 0, 0, 0, 0, z, 0, 0, 0, 0, 1);
        public static Matrix CreateTranslation(Vector3 v) => CreateTranslation(v.X, v.Y, v.Z);
        public static Matrix CreateTranslation(float x, float y, float z) => new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1);

        public static Matrix CreateRotationX(float a)
        {
            float c = MathF.Cos(a), s = MathF.Sin(a);
            return new Matrix(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationY(float a)
        {
            float c = MathF.Cos(a), s = MathF.Sin(a);
            return new Matrix(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationZ(float a)
        {
            float c = MathF.Cos(a), s = MathF.Sin(a);
            return new Matrix(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        // Roll about Z first, then pitch about X, then yaw about Y.
        public static Matrix CreateFromYawPitchRoll(float yaw, float pitch, float roll) =>
            CreateRotationZ(roll) * CreateRotationX(pitch) * CreateRotationY(yaw);

        public static Matrix CreateFromQuaternion(Quaternion q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z, xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
            float xw = q.X * q.W, yw = q.Y * q.W, zw = q.Z * q.W;
            return new Matrix(1 - 2 * (yy + zz), 2 * (xy + zw), 2 * (xz - yw), 0, 2 * (xy - zw), 1 - 2 * (xx + zz), 2 * (yz + xw), 0,
                2 * (xz + yw), 2 * (yz - xw), 1 - 2 * (xx + yy), 0, 0, 0, 0, 1);
        }

        public static Matrix operator *(Matrix a, Matrix b) => new Matrix(
            a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41, a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
            a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43, a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
            a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41, a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
            a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43, a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
            a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41, a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
            a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43, a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
            a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41, a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
            a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43, a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;
        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public static readonly Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);

        // Same rotation as Matrix.CreateFromYawPitchRoll: yaw * pitch * roll (roll applied first).
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            float sy = MathF.Sin(yaw / 2), cy = MathF.Cos(yaw / 2), sp = MathF.Sin(pitch / 2), cp = MathF.Cos(pitch / 2);
            float sr = MathF.Sin(roll / 2), cr = MathF.Cos(roll / 2);
            return new Quaternion(cy * sp * cr + sy * cp * sr, sy * cp * cr - cy * sp * sr, cy * cp * sr - sy * sp * cr, cy * cp * cr + sy * sp * sr);
        }

        // (yaw, pitch, roll) such that CreateFromYawPitchRoll gives this rotation back.
        public Vector3 ToYawPitchRoll()
        {
            Matrix m = Matrix.CreateFromQuaternion(this);
            Vector3 f = m.Forward;
            return new Vector3(MathF.Atan2(-f.X, -f.Z), MathF.Asin(Math.Clamp(f.Y, -1f, 1f)), MathF.Atan2(m.M12, m.M22));
        }

        // Hamilton product: a * b rotates by b first, then by a.
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y, a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
            a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W, a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
    }

    public struct Color : IEquatable<Color>
    {
        public byte R, G, B, A;
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = Byte(r); G = Byte(g); B = Byte(b); A = Byte(a); }
        static byte Byte(float v) => (byte)Math.Clamp((int)MathF.Round(v), 0, 255);

        public static readonly Color White = new Color(255, 255, 255), Transparent = new Color(0, 0, 0, 0);
        public static readonly Color Red = new Color(255, 0, 0), Green = new Color(0, 255, 0), Blue = new Color(0, 0, 255);
        public static readonly Color Yellow = new Color(255, 255, 0), Gray = new Color(128, 128, 128), DarkGray = new Color(64, 64, 64);
        public static readonly Color LightCyan = new Color(224, 255, 255), LightBlue = new Color(173, 216, 230), LightGreen = new Color(144, 238, 144);
        public static readonly Color DarkYellow = new Color(128, 128, 0), DarkGreen = new Color(0, 128, 0);

        public static Color Lerp(Color a, Color b, float t)
        {
            Color c; c.R = Byte(a.R + (b.R - a.R) * t); c.G = Byte(a.G + (b.G - a.G) * t); c.B = Byte(a.B + (b.B - a.B) * t); c.A = Byte(a.A + (b.A - a.A) * t);
            return c;
        }

        public static Color operator *(Color a, Color b)
        {
            Color c; c.R = Byte(a.R * b.R / 255f); c.G = Byte(a.G * b.G / 255f); c.B = Byte(a.B * b.B / 255f); c.A = Byte(a.A * b.A / 255f);
            return c;
        }

        public static bool operator ==(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        public static bool operator !=(Color a, Color b) => !(a == b);
        public bool Equals(Color other) => this == other;
        public override bool Equals(object obj) => obj is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public override string ToString() => $"{R},{G},{B},{A}";
    }

    public struct Point3
    {
        public int X, Y, Z;
        public Point3(int x, int y, int z) { X = x; Y = y; Z = z; }
    }

    public struct Ray3
    {
        public Vector3 Position, Direction;
        public Ray3(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }
    }

    public struct BoundingBox
    {
        public Vector3 Min, Max;
        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }
        public Vector3 Center() => (Min + Max) / 2f;
    }

    public static class MathUtils
    {
        public static float Abs(float x) => MathF.Abs(x);
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Clamp(float x, float min, float max) => x < min ? min : x > max ? max : x;
        public static int Clamp(int x, int min, int max) => x < min ? min : x > max ? max : x;
        // Remainder with the sign of the divisor (e.g. Remainder(-0.25, 1) = 0.75).
        public static float Remainder(float x, float y) => x - MathF.Floor(x / y) * y;
        public static double Remainder(double x, double y) => x - Math.Floor(x / y) * y;
        public static float Saturate(float x) => Clamp(x, 0f, 1f);
        public static double Saturate(double x) => x < 0.0 ? 0.0 : x > 1.0 ? 1.0 : x;
        public static float Sin(float x) => MathF.Sin(x);
        public static float Sqr(float x) => x * x;
        public static float Sqrt(float x) => MathF.Sqrt(x);
        public static float Floor(float x) => MathF.Floor(x);
        public static float Sign(float x) => MathF.Sign(x);
        public static float Lerp(float a, float b, float t) => a + (b - a) * t;
        public static float DegToRad(float degrees) => degrees * (MathF.PI / 180f);
        // Angle wrapped into [-pi, pi).
        public static float NormalizeAngle(float a) => Remainder(a + MathF.PI, 2f * MathF.PI) - MathF.PI;

        // S-shaped ease of x in [0,1] onto [0,1]; larger steepness gives a sharper middle.
        public static float Sigmoid(float x, float steepness)
        {
            x = Saturate(x);
            float a = MathF.Pow(x, steepness), b = MathF.Pow(1f - x, steepness);
            return a / (a + b);
        }
    }

    public struct ReadOnlyList<T> : IEnumerable<T>
    {
        readonly IList<T> m_list;
        public ReadOnlyList(IList<T> list) { m_list = list; }
        public IEnumerator<T> GetEnumerator() => (m_list ?? Array.Empty<T>()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Game
{
    public class Random
    {
        /// <summary>
        /// Draws come from System.Random, so a seed gives a different sequence here than the game's
        /// own random generator, and tests cannot rely on matching in-game numbers for a given
        /// seed.
        /// </summary>
        readonly System.Random m_random;
        public Random() { m_random = new System.Random(); }
        public Random(int seed) { m_random = new System.Random(seed); }
        public float Float() => (float)m_random.NextDouble();
        public float Float(float min, float max) => min + (max - min) * Float();
        // Both bounds inclusive.
        public int Int(int min, int max) => m_random.Next(min, max + 1);
    }

    // 1-D gradient noise with values in [0,1].
    public static class SimplexNoise
    {
        static float Gradient(int i)
        {
            uint h = (uint)i * 0x9E3779B1u;
            h ^= h >> 15; h *= 0x85EBCA77u; h ^= h >> 13;
            return (h & 0xFFFF) / 32767.5f - 1f;
        }

        /// <summary>
        /// This is a hashed 1-D gradient noise with a quintic fade, not simplex noise, so the same
        /// x gives different values than the game's SimplexNoise. Because the gradient term is zero
        /// at every integer, x = 3.0 (f = 0) and the end of the cell (f = 1) both give exactly 0.5.
        /// </summary>
        public static float Noise(float x)
        {
            int i = (int)MathF.Floor(x);
            float f = x - i, t = f * f * f * (f * (f * 6f - 15f) + 10f);
            float n = Gradient(i) * f + (Gradient(i + 1) * (f - 1f) - Gradient(i) * f) * t;
            return Math.Clamp(0.5f + n, 0f, 1f);
        }

        // Sum of octaves (each frequencyStep times faster, amplitudeStep times weaker), normalized to [0,1].
        public static float OctavedNoise(float x, float frequency, int octaves, float frequencyStep, float amplitudeStep, bool ridged)
        {
            float sum = 0f, total = 0f, amplitude = 1f;
            for (int o = 0; o < octaves; o++)
            {
                float n = Noise(x * frequency);
                sum += amplitude * (ridged ? 1f - MathF.Abs(2f * n - 1f) : n);
                total += amplitude;
                frequency *= frequencyStep;
                amplitude *= amplitudeStep;
            }
            return total > 0f ? sum / total : 0.5f;
        }
    }
}
