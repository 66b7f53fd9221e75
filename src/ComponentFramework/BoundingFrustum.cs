namespace ComponentFramework;

using MTV3D65;

/// <summary>
/// The six planes of a view, which the camera writes in place. As the engine gives them, their
/// normals point inward: a point p is on a plane's inner side when Normal·p + Dist >= 0.
/// </summary>
public class BoundingFrustum
{
    public TV_PLANE[] Planes { get; } = new TV_PLANE[6];

    public ContainmentType Contains(BoundingBox box)
    {
        var result = ContainmentType.Contains;
        foreach (var plane in Planes)
        {
            // The distance of the corner farthest along the normal (from along) or against it.
            float Distance(Vector3f along, Vector3f against) =>
                plane.Normal.x * (plane.Normal.x >= 0 ? along.X : against.X) +
                plane.Normal.y * (plane.Normal.y >= 0 ? along.Y : against.Y) +
                plane.Normal.z * (plane.Normal.z >= 0 ? along.Z : against.Z) + plane.Dist;

            if (Distance(box.Max, box.Min) < 0)
                return ContainmentType.Disjoint;
            if (Distance(box.Min, box.Max) < 0)
                result = ContainmentType.Intersects;
        }

        return result;
    }
}

public enum ContainmentType
{
    Disjoint,
    Contains,
    Intersects
}
