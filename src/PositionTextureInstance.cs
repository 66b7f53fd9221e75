/*
 * Defines a vertex holding a position, a texture coordinate and an instance index, and the
 * Direct3D declaration that describes its layout.
 */
using ComponentFramework;
using ComponentFramework.Modules;
using Microsoft.DirectX.Direct3D;

namespace OctreeRendering {
  struct PositionTextureInstance : IVertex, IInstancedVertex, ITexturedVertex {
    /// <summary>
    /// Offsets follow the element sizes: the Float3 position takes 12 bytes, and the Float2
    /// coordinate ends at byte 20, where the instance index begins.
    /// </summary>
    public static readonly VertexElement[] VertexElements = new VertexElement[] {
      new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0 ),
      new VertexElement(0, 12, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0 ),
      new VertexElement( 0, 20, DeclarationType.Float1, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 1 ),
      VertexElement.VertexDeclarationEnd
    };
    public Vector3f Position { get; set; }
    public Vector2f TextureCoordinate { get; set; }
    public float InstanceIndex { get; set; }

    /// <summary>
    /// This constructor leaves InstanceIndex at 0.
    /// </summary>
    public PositionTextureInstance(Vector3f position, Vector2f textureCoordinate)
      : this() {
      Position = position;
      TextureCoordinate = textureCoordinate;
    }
  }
}
