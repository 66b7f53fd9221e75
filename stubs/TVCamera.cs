// Stand-in for TrueVision3D's camera, which no registry serves: a left-handed camera that starts at
// the origin looking along +Z with Y up. With no depth buffer here, an occlusion query counts a box
// as seen when it lies at least partly inside the camera's frustum.
namespace MTV3D65;

using System;
using System.Linq;
using System.Numerics;

public class TVCameraFactory
{
    /// <summary>
    /// Only the main camera exists.
    /// </summary>
    public TVCamera GetCamera(int index) => TVEngine.Current.Camera;
}

public class TVCamera
{
    Vector3 position;
    Matrix4x4 rotation = Matrix4x4.Identity;
    float fieldOfView = 60, farPlane = 1000, nearPlane = 1;
    int[] queryCounts = new int[0];
    int query;

    internal Matrix4x4 ViewProjection => View * Projection;

    Matrix4x4 View
    {
        get
        {
            Matrix4x4.Invert(rotation * Matrix4x4.CreateTranslation(position), out var view);
            return view;
        }
    }

    Matrix4x4 Projection
    {
        get
        {
            var size = TVEngine.Current.BackBuffer.Size;
            var yScale = 1 / (float)Math.Tan(fieldOfView * Math.PI / 360);
            var depth = farPlane / (farPlane - nearPlane);
            return new(yScale * size.Height / size.Width, 0, 0, 0, 0, yScale, 0, 0, 0, 0, depth, 1, 0, 0, -nearPlane * depth, 0);
        }
    }

    /// <summary>
    /// The field of view is vertical, in degrees.
    /// </summary>
    public void SetViewFrustum(float fieldOfView, float farPlane, float nearPlane)
    {
        this.fieldOfView = fieldOfView;
        this.farPlane = farPlane;
        this.nearPlane = nearPlane;
    }

    public void GetViewFrustum(ref float fieldOfView, ref float farPlane, ref float nearPlane)
    {
        fieldOfView = this.fieldOfView;
        farPlane = this.farPlane;
        nearPlane = this.nearPlane;
    }

    /// <summary>
    /// X pitches (positive looks down), Y turns (positive looks right), Z rolls, in the engine's
    /// angle system.
    /// </summary>
    public void SetRotation(float x, float y, float z)
    {
        var scale = TVEngine.Current.Radians ? 1 : (float)Math.PI / 180;
        rotation = Matrix4x4.CreateFromYawPitchRoll(y * scale, x * scale, z * scale);
    }

    public void MoveRelative(float front, float up, float strafe) =>
        position += Vector3.TransformNormal(new(strafe, up, front), rotation);

    public TV_3DVECTOR GetPosition() => new(position.X, position.Y, position.Z);

    public TV_3DMATRIX GetViewMatrix() => ToMatrix(View);

    public TV_3DMATRIX GetProjectionMatrix() => ToMatrix(Projection);

    /// <summary>
    /// Writes the six planes (left, right, bottom, top, near, far) from first on, their normals
    /// pointing into the frustum.
    /// </summary>
    public unsafe void GetFrustumPlanes(ref TV_PLANE first)
    {
        var planes = FrustumPlanes();
        fixed (TV_PLANE* target = &first)
            for (var i = 0; i < planes.Length; i++)
                target[i] = new() { Normal = new(planes[i].Normal.X, planes[i].Normal.Y, planes[i].Normal.Z), Dist = planes[i].D };
    }

    public void OccQuery_Init(int count) => queryCounts = new int[count];

    public void OccQuery_Begin(int id) => query = id;

    /// <summary>
    /// A box is outside when its corner farthest along some plane's normal is still behind it.
    /// </summary>
    public void OccQuery_DrawBox(TV_3DVECTOR min, TV_3DVECTOR max) =>
        queryCounts[query] = FrustumPlanes().All(p => Plane.DotCoordinate(p, new(
            p.Normal.X >= 0 ? max.x : min.x, p.Normal.Y >= 0 ? max.y : min.y, p.Normal.Z >= 0 ? max.z : min.z)) >= 0) ? 1 : 0;

    public void OccQuery_End()
    {
    }

    public int OccQuery_GetData(int id, bool wait) => queryCounts[id];

    /// <summary>
    /// Clip space keeps -w <= x, y <= w and 0 <= z <= w; each bound is a plane of view x projection.
    /// </summary>
    Plane[] FrustumPlanes()
    {
        var m = ViewProjection;
        var x = new Vector4(m.M11, m.M21, m.M31, m.M41);
        var y = new Vector4(m.M12, m.M22, m.M32, m.M42);
        var z = new Vector4(m.M13, m.M23, m.M33, m.M43);
        var w = new Vector4(m.M14, m.M24, m.M34, m.M44);
        return new[] { w + x, w - x, w + y, w - y, z, w - z }.Select(p => Plane.Normalize(new(p))).ToArray();
    }

    /// <summary>
    /// Both hold sixteen floats, row by row.
    /// </summary>
    static unsafe TV_3DMATRIX ToMatrix(Matrix4x4 m) => *(TV_3DMATRIX*)&m;
}
