namespace OctreeRendering;

using System;
using ComponentFramework;

/// <summary>
/// Builds the world at start: rolling hills over a 64³ octree with a tile in every cell below the
/// surface. A tile's Phi is its height above the surface (negative inside), and its type follows
/// its depth.
/// </summary>
class WorldGenerator : Service
{
    const int Size = 64;

    public WorldGenerator(ICore core)
        : base(core)
    {
    }

    [ServiceDependency]
    public IWorldState WorldState { private get; set; }

    public override void Initialize()
    {
        var octree = new Octree<TileInfo>(Size);
        var tiles = 0;
        foreach (var x in EnumerableHelper.Sequence(0, Size))
            foreach (var z in EnumerableHelper.Sequence(0, Size))
            {
                var height = 24 + 8 * (float)(Math.Sin(x * 0.15) * Math.Cos(z * 0.1)) + 4 * (float)Math.Sin((x + z) * 0.07);
                foreach (var y in EnumerableHelper.Sequence(0, (int)Math.Ceiling(height)))
                {
                    var phi = y - height;
                    var type = phi > -1 ? TileType.Grass : phi > -4 ? TileType.Dirt : TileType.Rock;
                    octree.Add(x, y, z, new() { Phi = phi, Type = type });
                    tiles++;
                }
            }

        WorldState.Octree = octree;
        WorldState.TotalInstances = tiles;
        WorldState.OnWorldRebuilt();
    }
}
