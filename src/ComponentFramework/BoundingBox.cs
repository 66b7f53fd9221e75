/*
 * An axis-aligned box held as its lowest and highest corners, which Grow moves apart and Contains
 * tests points against.
 */
namespace ComponentFramework;

public readonly struct BoundingBox
{
    public BoundingBox(Vector3f min, Vector3f max)
    {
        Min = min;
        Max = max;
    }

    public Vector3f Min { get; }
    public Vector3f Max { get; }

    /// <summary>
    /// The box widened by amount on every side.
    /// </summary>
    public BoundingBox Grow(Vector3f amount) => new(Min - amount, Max + amount);

    /// <summary>
    /// Bounds are inclusive, so a point on a face or edge counts as inside.
    /// </summary>
    public bool Contains(Vector3f point) =>
        point.X >= Min.X && point.X <= Max.X &&
        point.Y >= Min.Y && point.Y <= Max.Y &&
        point.Z >= Min.Z && point.Z <= Max.Z;
}
