namespace OctreeRendering;

using System;
using System.Collections.Generic;
using ComponentFramework;
using MTV3D65;

/// <summary>
/// Holds the sample's settings and changes them by key: 1 cycles the culling mode, F2/2 lower and
/// raise the traversal coarseness, F3/3 the occlusion surface factor, and Escape shows or hides the
/// console. A held key counts once.
/// </summary>
class SampleState : Service, ISampleState
{
    readonly HashSet<CONST_TV_KEY> heldKeys = new();

    public SampleState(ICore core)
        : base(core)
    {
    }

    public ObservableValue<CullingMode> OctreeCullingMode { get; } = new(CullingMode.None);
    public ObservableValue<int> OctreeTraversalCoarseness { get; } = new(2);
    public ObservableValue<int> OcclusionSurfaceFactor { get; } = new(2);
    public ObservableValue<bool> ShowConsole { get; } = new(true);

    [ServiceDependency]
    public IWorldState WorldState { private get; set; }

    public override void Update(TimeSpan elapsedTime)
    {
        if (Pressed(CONST_TV_KEY.TV_KEY_1))
            OctreeCullingMode.Value = (CullingMode)((int)(OctreeCullingMode.Value + 1) % Enum.GetValues(typeof(CullingMode)).Length);

        // Coarseness counts levels up from the cells, so log2(Size) leaves only the root.
        if (Pressed(CONST_TV_KEY.TV_KEY_F2))
            OctreeTraversalCoarseness.Value = Math.Max(0, OctreeTraversalCoarseness - 1);
        if (Pressed(CONST_TV_KEY.TV_KEY_2))
            OctreeTraversalCoarseness.Value = Math.Min((int)Math.Log(WorldState.Octree.Size, 2), OctreeTraversalCoarseness + 1);

        if (Pressed(CONST_TV_KEY.TV_KEY_F3))
            OcclusionSurfaceFactor.Value = Math.Max(1, OcclusionSurfaceFactor - 1);
        if (Pressed(CONST_TV_KEY.TV_KEY_3))
            OcclusionSurfaceFactor.Value++;

        if (Pressed(CONST_TV_KEY.TV_KEY_ESCAPE))
            ShowConsole.Value = !ShowConsole;
    }

    /// <summary>
    /// True only in the frame in which the key goes down.
    /// </summary>
    bool Pressed(CONST_TV_KEY key) =>
        InputEngine.IsKeyPressed(key) ? heldKeys.Add(key) : heldKeys.Remove(key) && false;
}
