/*
 * The data of one octree cell: a Cell with its tile type.
 */
namespace OctreeRendering;

class TileInfo : Cell
{
    public TileType Type { get; set; }
}
