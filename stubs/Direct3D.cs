// Stand-in for Managed DirectX's Direct3D, which no registry serves: it takes the calls that
// InstancedMesh and WorldRenderer make and draws nothing.
namespace Microsoft.DirectX.Direct3D;

using System;

public class Device
{
    public Device(IntPtr unmanagedObject)
    {
    }

    public RenderStateManager RenderState { get; } = new();
    public VertexDeclaration VertexDeclaration { get; set; }

    public void DrawIndexedUserPrimitives(PrimitiveType primitiveType, int minVertexIndex, int numVertexIndices, int primitiveCount, object indexData, bool sixteenBitIndices, object vertexStreamZeroData)
    {
    }
}

public class RenderStateManager
{
    public float DepthBias { get; set; }
}

public class VertexDeclaration
{
    public VertexDeclaration(Device device, VertexElement[] elements)
    {
    }
}

public struct VertexElement
{
    public static readonly VertexElement VertexDeclarationEnd = new(255, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0);

    /// <summary>
    /// This stub drops every argument, unlike Managed DirectX, whose VertexElement keeps its
    /// stream, offset, type, method, usage and usage index.
    /// </summary>
    public VertexElement(short stream, short offset, DeclarationType declarationType, DeclarationMethod declarationMethod, DeclarationUsage declarationUsage, byte usageIndex)
    {
    }
}

public enum DeclarationType
{
    Float1 = 0,
    Float2 = 1,
    Float3 = 2,
    Unused = 17
}

public enum DeclarationMethod
{
    Default
}

public enum DeclarationUsage
{
    Position = 0,
    TextureCoordinate = 5
}

public enum PrimitiveType
{
    TriangleList = 4
}
