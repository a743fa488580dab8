// Stand-in of the Unity engine (not the engine): vector, quaternion, matrix and colour math.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using N = System.Numerics;

namespace UnityEngine;

public static class Mathf
{
    public const float PI = (float)Math.PI, Deg2Rad = PI / 180, Rad2Deg = 180 / PI;
    public const float Epsilon = float.Epsilon, Infinity = float.PositiveInfinity;

    public static float Sin(float f) => MathF.Sin(f);
    public static float Cos(float f) => MathF.Cos(f);
    public static float Acos(float f) => MathF.Acos(f);
    public static float Asin(float f) => MathF.Asin(f);
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Sqrt(float f) => MathF.Sqrt(f);
    public static float Abs(float f) => Math.Abs(f);
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0, 1);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0, length);
    public static float DeltaAngle(float current, float target)
    {
        float d = Repeat(target - current, 360);
        return d > 180 ? d - 360 : d;
    }
    public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
    public static float Sign(float f) => f >= 0 ? 1 : -1;
    public static float Floor(float f) => MathF.Floor(f);
    public static int CeilToInt(float f) => (int)MathF.Ceiling(f);

    internal static string Fmt(string f, params float[] v) =>
        "(" + string.Join(", ", Array.ConvertAll(v, a => a.ToString(f, CultureInfo.InvariantCulture))) + ")";
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static readonly Vector2 zero = new(0, 0), one = new(1, 1), up = new(0, 1), down = new(0, -1),
        left = new(-1, 0), right = new(1, 0);

    public float sqrMagnitude => x * x + y * y;
    public float magnitude => Mathf.Sqrt(sqrMagnitude);
    public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public void Normalize() => this = normalized;

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static Vector2 operator *(float d, Vector2 a) => a * d;
    public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public override bool Equals(object o) => o is Vector2 v && (x, y) == (v.x, v.y);
    public override int GetHashCode() => HashCode.Combine(x, y);

    public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
    public static float SqrMagnitude(Vector2 v) => v.sqrMagnitude;
    public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
    public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static float Angle(Vector2 from, Vector2 to)
    {
        float den = Mathf.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
        return den < 1e-15f ? 0 : Mathf.Acos(Mathf.Clamp(Dot(from, to) / den, -1, 1)) * Mathf.Rad2Deg;
    }
    public static float SignedAngle(Vector2 from, Vector2 to) =>
        Angle(from, to) * Mathf.Sign(from.x * to.y - from.y * to.x);

    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    public static implicit operator Vector4(Vector2 v) => new(v.x, v.y, 0, 0);
    public static implicit operator Vector2(Vector4 v) => new(v.x, v.y);

    public override string ToString() => Mathf.Fmt("F2", x, y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) : this(x, y, 0) { }

    public static readonly Vector3 zero = new(0, 0, 0), one = new(1, 1, 1), up = new(0, 1, 0),
        down = new(0, -1, 0), left = new(-1, 0, 0), right = new(1, 0, 0), forward = new(0, 0, 1),
        back = new(0, 0, -1);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => Mathf.Sqrt(sqrMagnitude);
    public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
    public void Normalize() => this = normalized;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && (x, y, z) == (v.x, v.y, v.z);
    public override int GetHashCode() => HashCode.Combine(x, y, z);

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) =>
        new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);

    public static implicit operator Vector4(Vector3 v) => new(v.x, v.y, v.z, 0);
    public static implicit operator Vector3(Vector4 v) => new(v.x, v.y, v.z);

    public override string ToString() => Mathf.Fmt("F2", x, y, z);
}

public struct Vector4
{
    public float x, y, z, w;
    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public float sqrMagnitude => x * x + y * y + z * z + w * w;
    public static Vector4 operator +(Vector4 a, Vector4 b) => new(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
    public static Vector4 operator -(Vector4 a, Vector4 b) => new(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
    public static Vector4 operator *(Vector4 a, float d) => new(a.x * d, a.y * d, a.z * d, a.w * d);
    public static Vector4 operator *(float d, Vector4 a) => a * d;
    public static bool operator ==(Vector4 a, Vector4 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);
    public override bool Equals(object o) => o is Vector4 v && (x, y, z, w) == (v.x, v.y, v.z, v.w);
    public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    public override string ToString() => Mathf.Fmt("F2", x, y, z, w);
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static readonly Quaternion identity = new(0, 0, 0, 1);

    public static Quaternion AngleAxis(float degrees, Vector3 axis)
    {
        Vector3 n = axis.normalized;
        if (n.sqrMagnitude == 0) return identity;
        float h = degrees * Mathf.Deg2Rad * 0.5f, s = Mathf.Sin(h);
        return new(n.x * s, n.y * s, n.z * s, Mathf.Cos(h));
    }

    public static Quaternion Euler(float x, float y, float z) =>
        AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

    public static Quaternion LookRotation(Vector3 forward, Vector3 up)
    {
        Vector3 f = forward.normalized;
        if (f.sqrMagnitude == 0) return identity;
        Vector3 r = Vector3.Cross(up, f);
        if (r.sqrMagnitude < 1e-12f) // up parallel to forward: any perpendicular will do
            r = Vector3.Cross(Mathf.Abs(f.y) < 0.9f ? Vector3.up : Vector3.right, f);
        r = r.normalized;
        Vector3 u = Vector3.Cross(f, r);
        // System.Numerics uses row vectors, so the rows of its matrix are the rotated axes r, u, f
        N.Quaternion q = N.Quaternion.CreateFromRotationMatrix(new(r.x, r.y, r.z, 0, u.x, u.y, u.z, 0, f.x, f.y, f.z, 0, 0, 0, 0, 1));
        return new Quaternion(q.X, q.Y, q.Z, q.W).normalized;
    }

    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
    {
        t = Mathf.Clamp01(t);
        float k = Dot(a, b) < 0 ? -t : t, j = 1 - t;
        return new Quaternion(a.x * j + b.x * k, a.y * j + b.y * k, a.z * j + b.z * k, a.w * j + b.w * k).normalized;
    }
    public static Quaternion Inverse(Quaternion q)
    {
        float n = Dot(q, q);
        return n == 0 ? identity : new(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }
    public Quaternion normalized
    {
        get { float m = Mathf.Sqrt(Dot(this, this)); return m < 1e-6f ? identity : new(x / m, y / m, z / m, w / m); }
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    // v' = v + w*t + q.xyz x t, with t = 2 * (q.xyz x v)
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        Vector3 u = new(q.x, q.y, q.z), t = Vector3.Cross(u, v) * 2;
        return v + t * q.w + Vector3.Cross(u, t);
    }

    public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
    public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
    public override bool Equals(object o) => o is Quaternion q && (x, y, z, w) == (q.x, q.y, q.z, q.w);
    public override int GetHashCode() => HashCode.Combine(x, y, z, w);

    // For R = Ry(b) * Rx(a) * Rz(c): m12 = -sin a, b = atan2(m02, m22), c = atan2(m10, m11).
    public Vector3 eulerAngles
    {
        get
        {
            Quaternion q = normalized;
            float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z, m12 = 2 * (q.y * q.z - q.w * q.x), ex, ey, ez = 0;
            if (Mathf.Abs(m12) < 0.999999f)
            {
                ex = Mathf.Asin(-m12);
                ey = Mathf.Atan2(2 * (q.x * q.z + q.w * q.y), 1 - 2 * (xx + yy));
                ez = Mathf.Atan2(2 * (q.x * q.y + q.w * q.z), 1 - 2 * (xx + zz));
            }
            else // gimbal lock: c = 0, b = atan2(-m20, m00)
            {
                ex = (m12 < 0 ? 0.5f : -0.5f) * Mathf.PI;
                ey = Mathf.Atan2(2 * (q.w * q.y - q.x * q.z), 1 - 2 * (yy + zz));
            }
            return new(Wrap(ex), Wrap(ey), Wrap(ez));
        }
    }
    static float Wrap(float rad)
    {
        float d = rad * Mathf.Rad2Deg % 360;
        if (d < 0) d += 360;
        return d >= 360 ? 0 : d + 0;
    }

    public override string ToString() => Mathf.Fmt("F5", x, y, z, w);
}

public struct Matrix4x4
{
    // Column-major field order, as in the engine; m<row><column>.
    public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

    public float this[int row, int col]
    {
        get => Unsafe.Add(ref m00, Index(row, col));
        set => Unsafe.Add(ref m00, Index(row, col)) = value;
    }
    static int Index(int row, int col) => (uint)row < 4 && (uint)col < 4 ? row + col * 4 : throw new IndexOutOfRangeException();

    public static Matrix4x4 zero => new();
    public static Matrix4x4 identity => new() { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

    public static Matrix4x4 TRS(Vector3 pos, Quaternion rot, Vector3 scale)
    {
        Vector3 a = rot * Vector3.right * scale.x, b = rot * Vector3.up * scale.y, c = rot * Vector3.forward * scale.z;
        return new()
        {
            m00 = a.x, m10 = a.y, m20 = a.z, m01 = b.x, m11 = b.y, m21 = b.z,
            m02 = c.x, m12 = c.y, m22 = c.z, m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1
        };
    }

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
    {
        Matrix4x4 r = new();
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
                for (int k = 0; k < 4; k++) r[i, j] += a[i, k] * b[k, j];
        return r;
    }

    public static Vector4 operator *(Matrix4x4 m, Vector4 v) => new(
        m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
        m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
        m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
        m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);

    public Vector3 MultiplyPoint(Vector3 p)
    {
        Vector4 r = this * new Vector4(p.x, p.y, p.z, 1);
        return r.w != 0 && r.w != 1 ? new Vector3(r.x, r.y, r.z) / r.w : r;
    }
    public Vector3 MultiplyVector(Vector3 v) => this * new Vector4(v.x, v.y, v.z, 0);

    // Our fields are column-major and System.Numerics' are row-major, so reading one as the other transposes;
    // the inverse of the transpose is the transpose of the inverse. A singular matrix gives zero.
    public Matrix4x4 inverse
    {
        get
        {
            Matrix4x4 m = this;
            return N.Matrix4x4.Invert(Unsafe.As<Matrix4x4, N.Matrix4x4>(ref m), out N.Matrix4x4 inv)
                ? Unsafe.As<N.Matrix4x4, Matrix4x4>(ref inv) : zero;
        }
    }

    public override string ToString()
    {
        string s = "";
        for (int i = 0; i < 4; i++) s += Mathf.Fmt("F5", this[i, 0], this[i, 1], this[i, 2], this[i, 3])[1..^1].Replace(", ", "\t") + "\n";
        return s;
    }
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1) { }

    public static readonly Color red = new(1, 0, 0), green = new(0, 1, 0), blue = new(0, 0, 1),
        white = new(1, 1, 1), black = new(0, 0, 0), cyan = new(0, 1, 1), yellow = new(1, 0.92f, 0.016f),
        magenta = new(1, 0, 1), gray = new(0.5f, 0.5f, 0.5f), grey = gray, clear = new(0, 0, 0, 0);

    public static Color Lerp(Color p, Color q, float t)
    {
        t = Mathf.Clamp01(t);
        return new(p.r + (q.r - p.r) * t, p.g + (q.g - p.g) * t, p.b + (q.b - p.b) * t, p.a + (q.a - p.a) * t);
    }

    public static bool operator ==(Color p, Color q) => new Vector4(p.r, p.g, p.b, p.a) == new Vector4(q.r, q.g, q.b, q.a);
    public static bool operator !=(Color p, Color q) => !(p == q);
    public override bool Equals(object o) => o is Color c && (r, g, b, a) == (c.r, c.g, c.b, c.a);
    public override int GetHashCode() => HashCode.Combine(r, g, b, a);
    public override string ToString() => "RGBA" + Mathf.Fmt("F3", r, g, b, a);
}

public struct Bounds
{
    Vector3 m_Center, m_Extents;
    public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

    public Vector3 center => m_Center;
    public Vector3 size => m_Extents * 2;
    public Vector3 extents => m_Extents;
    public Vector3 min => m_Center - m_Extents;
    public Vector3 max => m_Center + m_Extents;

    public void Encapsulate(Vector3 p)
    {
        Vector3 lo = min, hi = max;
        lo = new(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
        hi = new(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
        m_Extents = (hi - lo) * 0.5f;
        m_Center = lo + m_Extents;
    }

    public override string ToString() => $"Center: {m_Center}, Extents: {m_Extents}";
}

public struct LayerMask
{
    int m_Mask;
    public int value { get => m_Mask; set => m_Mask = value; }
    public static implicit operator int(LayerMask m) => m.m_Mask;
    public static implicit operator LayerMask(int i) => new() { m_Mask = i };

    public override string ToString() => m_Mask.ToString(CultureInfo.InvariantCulture);
}
