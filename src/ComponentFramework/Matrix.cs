/*
 * Wraps a System.Numerics Matrix4x4 so engine matrices can be multiplied and compared, converting
 * TV_3DMATRIX in field by field, row by row.
 */
namespace ComponentFramework;

using System.Numerics;
using MTV3D65;

/// <summary>
/// A 4x4 matrix for row vectors, as the engine gives them.
/// </summary>
public readonly struct Matrix
{
    readonly Matrix4x4 value;

    Matrix(Matrix4x4 value) => this.value = value;

    /// <summary>
    /// With row vectors, v * (a * b) equals (v * a) * b, so a acts first, as in view * projection.
    /// </summary>
    public static Matrix operator *(Matrix a, Matrix b) => new(a.value * b.value);

    /// <summary>
    /// Equality is exact element by element, with no tolerance for rounding.
    /// </summary>
    public static bool operator ==(Matrix a, Matrix b) => a.value == b.value;

    public static bool operator !=(Matrix a, Matrix b) => a.value != b.value;

    public static implicit operator Matrix(TV_3DMATRIX m) => new(new(
        m.m11, m.m12, m.m13, m.m14, m.m21, m.m22, m.m23, m.m24,
        m.m31, m.m32, m.m33, m.m34, m.m41, m.m42, m.m43, m.m44));

    public override bool Equals(object obj) => obj is Matrix other && this == other;

    public override int GetHashCode() => value.GetHashCode();
}
