/*
 * Holds the world octree and its total instance count, and re-raises WorldRebuilt when
 * OnWorldRebuilt is called, so subscribers can rebuild dependent state.
 */
namespace OctreeRendering;

using System;
using ComponentFramework;
using ComponentFramework.Modules;

class WorldState : Service, IWorldState
{
    public event Action WorldRebuilt = ActionHelper.NullAction;

    public WorldState(ICore core)
        : base(core)
    {
        Octree = new();
    }

    public Octree<TileInfo> Octree { get; set; }
    public int TotalInstances { get; set; }

    public void OnWorldRebuilt()
    {
        WorldRebuilt();
    }
}
