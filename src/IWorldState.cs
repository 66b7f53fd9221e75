/*
 * WorldGenerator sets the octree and tile count, then calls OnWorldRebuilt.
 */
namespace OctreeRendering;

using System;

interface IWorldState
{
    event Action WorldRebuilt;

    Octree<TileInfo> Octree { get; set; }
    int TotalInstances { get; set; }

    void OnWorldRebuilt();
}
