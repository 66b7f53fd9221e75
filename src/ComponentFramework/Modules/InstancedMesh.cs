namespace ComponentFramework.Modules;

using System;
using Microsoft.DirectX.Direct3D;
using MTV3D65;

/// <summary>
/// Draws many copies of one small mesh with few draw calls: the geometry is copied once per slot of
/// a draw batch, and the shader places each copy by the (position, phi) of the instance at its slot.
/// </summary>
public class InstancedMesh : Component
{
    /// <summary>
    /// Instances per draw call, as many as TileInstancing.fx holds.
    /// </summary>
    const int BatchSize = 200;

    readonly float[] batch = new float[4 * BatchSize];
    float[] instances = new float[0];
    Array vertices;
    short[] indices;
    PrimitiveType primitiveType;
    VertexDeclaration declaration;
    int verticesPerInstance;
    int primitivesPerInstance;

    public InstancedMesh(ICore core)
        : base(core)
    {
        Device = new(InternalObjects.GetDevice3D());
    }

    Device Device { get; }
    public int Texture { get; set; }
    public TVShader Shader { get; set; }

    /// <summary>
    /// The instances in the current batch.
    /// </summary>
    public int ViewedInstances { get; private set; }

    /// <summary>
    /// Takes the geometry of one instance, a triangle list, and keeps room for maxInstances.
    /// </summary>
    public void CreateInstances<T>(T[] vertices, short[] indices, PrimitiveType primitiveType, int maxInstances)
        where T : struct, IInstancedVertex
    {
        var batchVertices = new T[vertices.Length * BatchSize];
        var batchIndices = new short[indices.Length * BatchSize];
        for (var slot = 0; slot < BatchSize; slot++)
        {
            for (var i = 0; i < vertices.Length; i++)
            {
                var vertex = vertices[i];
                vertex.InstanceIndex = slot;
                batchVertices[slot * vertices.Length + i] = vertex;
            }

            for (var i = 0; i < indices.Length; i++)
                batchIndices[slot * indices.Length + i] = (short)(slot * vertices.Length + indices[i]);
        }

        this.vertices = batchVertices;
        this.indices = batchIndices;
        this.primitiveType = primitiveType;
        verticesPerInstance = vertices.Length;
        primitivesPerInstance = indices.Length / 3;
        declaration = new(Device, (VertexElement[])typeof(T).GetField("VertexElements").GetValue(null));
        instances = new float[4 * maxInstances];
    }

    public void ResetBatch() => ViewedInstances = 0;

    public void AddInstance(Vector3f position, float phi)
    {
        var offset = 4 * ViewedInstances++;
        instances[offset] = position.X;
        instances[offset + 1] = position.Y;
        instances[offset + 2] = position.Z;
        instances[offset + 3] = phi;
    }

    public override void Draw()
    {
        Shader.SetEffectParamTexture("Texture", Texture);
        Device.VertexDeclaration = declaration;
        for (var first = 0; first < ViewedInstances; first += BatchSize)
        {
            var count = Math.Min(BatchSize, ViewedInstances - first);
            Array.Copy(instances, 4 * first, batch, 0, 4 * count);
            Shader.SetEffectParamFloatArray("Instances", batch, 4 * count);
            Device.DrawIndexedUserPrimitives(primitiveType, 0, count * verticesPerInstance,
                count * primitivesPerInstance, indices, true, vertices);
        }
    }
}
