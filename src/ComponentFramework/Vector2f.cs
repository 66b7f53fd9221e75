/*
 * A plain pair of float coordinates with public, mutable fields.
 */
namespace ComponentFramework;

public struct Vector2f
{
    public float X;
    public float Y;
}
