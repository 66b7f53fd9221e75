namespace OctreeRendering;

using System.Collections.Generic;

/// <summary>
/// Each type is drawn with the cube texture Content/&lt;type&gt;.dds.
/// </summary>
enum TileType
{
    Grass,
    Dirt,
    Rock
}

/// <summary>
/// Compares tile types without boxing them.
/// </summary>
sealed class TileTypeComparer : IEqualityComparer<TileType>
{
    public static readonly TileTypeComparer Default = new();

    public bool Equals(TileType x, TileType y) => x == y;

    public int GetHashCode(TileType type) => (int)type;
}
