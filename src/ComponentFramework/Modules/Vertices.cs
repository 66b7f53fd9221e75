namespace ComponentFramework.Modules;

/// <summary>
/// A vertex struct; its static VertexElements field describes its layout to the device.
/// </summary>
public interface IVertex
{
}

/// <summary>
/// A vertex that InstancedMesh copies once per slot of a draw batch, each copy numbered by its slot.
/// </summary>
public interface IInstancedVertex
{
    float InstanceIndex { get; set; }
}

public interface ITexturedVertex
{
}
