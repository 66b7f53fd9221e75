/*
 * Lists octree culling modes; UsesOcclusionQueries returns true for HardwareOcclusionQueries and
 * FurstumAndOcclusion only.
 */
namespace OctreeRendering;

enum CullingMode
{
    None,
    FrustumBoxIntersection,
    HardwareOcclusionQueries,
    FurstumAndOcclusion
}

static class CullingModeExtensions
{
    public static bool UsesOcclusionQueries(this CullingMode mode) =>
        mode is CullingMode.HardwareOcclusionQueries or CullingMode.FurstumAndOcclusion;
}
