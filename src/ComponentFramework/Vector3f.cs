/*
 * A mutable three-float vector with componentwise add and subtract, scaling with the float on the
 * left, and implicit conversion both ways to TV_3DVECTOR.
 */
namespace ComponentFramework;

using MTV3D65;

public struct Vector3f
{
    public float X;
    public float Y;
    public float Z;

    /// <summary>
    /// Sets all three components to one value, so new Vector3f(2) is (2, 2, 2).
    /// </summary>
    public Vector3f(float value)
        : this(value, value, value)
    {
    }

    public Vector3f(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public static Vector3f operator +(Vector3f a, Vector3f b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

    public static Vector3f operator -(Vector3f a, Vector3f b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    public static Vector3f operator *(float scale, Vector3f v) => new(scale * v.X, scale * v.Y, scale * v.Z);

    public static implicit operator TV_3DVECTOR(Vector3f v) => new(v.X, v.Y, v.Z);

    public static implicit operator Vector3f(TV_3DVECTOR v) => new(v.x, v.y, v.z);
}
