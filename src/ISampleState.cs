namespace OctreeRendering;

using ComponentFramework;

/// <summary>
/// The sample's settings, which its keys change and WorldRenderer follows.
/// </summary>
interface ISampleState
{
    ObservableValue<CullingMode> OctreeCullingMode { get; }
    ObservableValue<int> OctreeTraversalCoarseness { get; }
    ObservableValue<int> OcclusionSurfaceFactor { get; }
    ObservableValue<bool> ShowConsole { get; }
}
