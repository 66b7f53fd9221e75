namespace OctreeRendering;

using System;
using ComponentFramework;
using MTV3D65;

/// <summary>
/// The main camera as the other components read it; Camera reports each change.
/// </summary>
interface ICameraState
{
    event Action ViewChanged;

    TVCamera Camera { get; }
    BoundingFrustum Frustum { get; }
    float NearPlane { get; }
    Vector3f Position { get; }

    void OnViewChanged();

    void OnProjectionChanged();
}
