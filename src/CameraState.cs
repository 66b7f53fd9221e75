/*
 * Mirrors camera 0's view and projection matrices, position, clip distances and field of view, and
 * raises ViewChanged or ProjectionChanged only when a freshly fetched matrix differs from the last
 * one kept. Initialize must run first, because it creates the frustum and fetches the camera
 * before filling both halves of the state. Each accepted change recomputes ViewProjection and
 * reloads the frustum planes from the camera.
 */
namespace OctreeRendering;

using System;
using ComponentFramework;
using ComponentFramework.Modules;
using MTV3D65;

class CameraState : Service, ICameraState
{
    public event Action ViewChanged = ActionHelper.NullAction;
    public event Action ProjectionChanged = ActionHelper.NullAction;

    Matrix oldView;
    Matrix oldProjection;

    public CameraState(ICore core)
        : base(core)
    {
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public BoundingFrustum Frustum { get; private set; }

    public override void Initialize()
    {
        Frustum = new();

        Camera = CameraFactory.GetCamera(0);
        OnViewChanged();
        OnProjectionChanged();
    }

    public void OnViewChanged()
    {
        View = Camera.GetViewMatrix();
        // An unchanged matrix returns early, so Position, the frustum and listeners are left
        // untouched.
        if (oldView == View) return;

        oldView = View;

        Position = Camera.GetPosition();

        UpdateFrustum();

        ViewChanged();
    }

    public void OnProjectionChanged()
    {
        Projection = Camera.GetProjectionMatrix();
        if (oldProjection == Projection) return;

        oldProjection = Projection;

        var fieldOfView = 0f;
        var nearPlane = 0f;
        var farPlane = 0f;
        // The values come back through ref locals and are copied into the public properties
        // afterwards.
        Camera.GetViewFrustum(ref fieldOfView, ref farPlane, ref nearPlane);
        NearPlane = nearPlane;
        FarPlane = farPlane;
        FieldOfView = fieldOfView;

        UpdateFrustum();

        ProjectionChanged();
    }

    void UpdateFrustum()
    {
        // Both On... methods store their own matrix before calling here, so the product always
        // uses the latest pair.
        ViewProjection = View * Projection;

        // The first element of the frustum's plane array is passed by reference for the camera to
        // fill.
        Camera.GetFrustumPlanes(ref Frustum.Planes[0]);
    }

    public TVCamera Camera { get; private set; }
    public Matrix View { get; private set; }
    public Matrix Projection { get; private set; }
    public Matrix ViewProjection { get; private set; }
    public float NearPlane { get; private set; }
    public float FarPlane { get; private set; }
    public float FieldOfView { get; private set; }
    public Vector3f Position { get; private set; }
}
