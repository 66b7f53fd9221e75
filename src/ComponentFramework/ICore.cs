namespace ComponentFramework;

using MTV3D65;

/// <summary>
/// What every component reaches through its core: the engine's objects, and loading of further
/// components at run time.
/// </summary>
public interface ICore
{
    TVEngine Engine { get; }
    TVInputEngine InputEngine { get; }
    TVCameraFactory CameraFactory { get; }
    TVScene Scene { get; }
    TVScreen2DImmediate Screen2DImmediate { get; }
    TVScreen2DText Screen2DText { get; }
    TVTextureFactory TextureFactory { get; }
    TVInternalObjects InternalObjects { get; }
    TVGlobals Globals { get; }

    T CreateAndLoadComponent<T>() where T : Component;

    void UnloadComponent(Component component);
}
