namespace OctreeRendering;

using ComponentFramework;
using ComponentFramework.Modules;
using Microsoft.DirectX.Direct3D;

/// <summary>
/// A corner of the tile cube and the batch slot of the instance that places it.
/// </summary>
struct PositionInstance : IVertex, IInstancedVertex
{
    /// <summary>
    /// The float3 position takes 12 bytes, so the float1 starts at 12.
    /// </summary>
    public static readonly VertexElement[] VertexElements =
    {
        new(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
        new(0, 12, DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),
        VertexElement.VertexDeclarationEnd
    };

    public PositionInstance(Vector3f position)
        : this()
    {
        Position = position;
    }

    public Vector3f Position { get; set; }
    public float InstanceIndex { get; set; }
}
