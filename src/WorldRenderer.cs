/*
 * Builds one instanced cube mesh per tile type and, before each draw, fills their instance batches
 * from the world octree according to the culling mode. The modes are: add every tile once, test
 * nodes against the frustum, test them with hardware occlusion queries, or flag frustum
 * containment first and then run occlusion. Octree nodes keep per-node state (Id,
 * FrustumContainment, QueryPerformed, IsOccluded, SynchronousQueriesLeft) between frames, so
 * frustum flags feed the occlusion pass and earlier query results decide later visibility. World
 * rebuilds and setting changes rebuild the meshes, the query ids and the occlusion surface. A text
 * console prints the counters after drawing.
 */
namespace OctreeRendering;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ComponentFramework;
using ComponentFramework.Modules;
using Microsoft.DirectX.Direct3D;
using MTV3D65;


[AutoLoad]
internal class WorldRenderer : Component
{
    const int MaxBatchesPerMesh = 200;

    readonly Dictionary<TileType, InstancedMesh> meshes =
        new Dictionary<TileType, InstancedMesh>(TileTypeComparer.Default);
    TVCamera camera;
    TVRenderSurface occlusionSurface;
    Device Device { get; }

    /// <summary>
    /// Set by view changes and by InitializeCulling, and cleared in PreDraw, so culling reruns at
    /// most once per frame and only after something changed.
    /// </summary>
    bool cullingNecessary;
    int maxOcclusionQueries;
    int occlusionQueriesPerformed;
    int frustumCulledInstances;
    int synchronousQueries;
    /// <summary>
    /// True only during the frustum pass of the combined mode, where CullNode records containment
    /// without resetting or filling batches.
    /// </summary>
    bool onlyFlagNodes;

    public WorldRenderer(ICore core)
        : base(core)
    {
        // Wraps the engine's native device so render states such as DepthBias can be set directly.
        Device = new(InternalObjects.GetDevice3D());
    }

    public override void Initialize()
    {
        camera = CameraState.Camera;

        InitializeMeshes();

        InitializeCulling();

        // Add event handlers manualy instead of using the ServiceSubscriber utility
        // because we need to ensure that the handlers are called after subsequent components
        //have had a chance to respond.
        WorldState.WorldRebuilt += InitializeOcclusionQueries;
        // WorldRebuilt handlers run in subscription order: query ids first, then fresh meshes,
        // then culling, which needs the meshes to exist.
        WorldState.WorldRebuilt += InitializeMeshes;
        WorldState.WorldRebuilt += InitializeCulling;
        SampleState.OctreeCullingMode.Changed += InitializeCulling;
        SampleState.OctreeTraversalCoarseness.Changed += InitializeOcclusionQueries;
        SampleState.OcclusionSurfaceFactor.Changed += InitializeOcclusionSurface;
        // A moved camera only marks culling as needed; the work happens in the next PreDraw.
        CameraState.ViewChanged += () => cullingNecessary = true;
    }

    void InitializeMeshes()
    {
        // The previous meshes are unloaded from the core before the dictionary is cleared and
        // refilled.
        foreach (var mesh in meshes.Values)
        {
            Core.UnloadComponent(mesh);
        }

        meshes.Clear();

        // One mesh per enum value; the texture name is the value's name plus ".dds".
        foreach (TileType type in Enum.GetValues(typeof(TileType)))
        {
            var mesh = Core.CreateAndLoadComponent<InstancedMesh>();

            mesh.Texture = TextureFactory.LoadCubeTexture(type + ".dds");

            var shader = Scene.CreateShader();
            shader.CreateFromEffectFile("TileInstancing.fx");
            // Pass 1 is the normal draw pass; DoOcclusion switches to pass 0 only for its depth
            // prepass.
            shader.SetPassEnable(0, false);
            shader.SetPassEnable(1, true);
            mesh.Shader = shader;

            // We define each typed mesh's geometry in a left handed coordinate system.
            mesh.CreateInstances(
                new PositionInstance[]
                    {
                        new(new(-0.5f, -0.5f, -0.5f)), new(new(0.5f, -0.5f, -0.5f)), new(new(0.5f, 0.5f, -0.5f)),
                        new(new(-0.5f, 0.5f, -0.5f)), new(new(-0.5f, -0.5f, 0.5f)), new(new(0.5f, -0.5f, 0.5f)),
                        new(new(0.5f, 0.5f, 0.5f)), new(new(-0.5f, 0.5f, 0.5f))
                    },
                new short[]
                    {
                        0, 2, 1,  0, 3, 2, // back
                        1, 6, 5,  1, 2, 6, // right
                        0, 4, 7,  0, 7, 3, // left
                        3, 6, 2,  3, 7, 6, // top
                        4, 5, 6,  4, 6, 7, // front
                        0, 1, 5,  0, 5, 4  // bottom
                    }, PrimitiveType.TriangleList, WorldState.TotalInstances);

            // Each mesh holds a cube of half-extent 0.5, with 36 indices forming two triangles per
            // face, and receives the world's total instance count.
            meshes.Add(type, mesh);
        }
    }

    void InitializeCulling()
    {
        // In None mode, batches are reset and filled once with every tile; CullOctree does nothing
        // for None, so they stay as built here.
        if (SampleState.OctreeCullingMode == CullingMode.None)
            foreach (var mesh in meshes.Values)
                mesh.ResetBatch();

        // The root box is centred at (size, size, size) with half-extent size; for example, Size
        // 64 gives centre (32,32,32), covering 0 to 64 on each axis.
        var size = WorldState.Octree.Size / 2f;

        if (SampleState.OctreeCullingMode == CullingMode.None)
            AddTiles(WorldState.Octree.Root, new(size), size);
        else
        {
            // Other modes defer the actual culling to the next PreDraw.
            cullingNecessary = true;
            InitializeOcclusion();
        }
    }

    void InitializeOcclusion()
    {
        InitializeOcclusionSurface();
        InitializeOcclusionQueries();
    }

    void InitializeOcclusionSurface()
    {
        // The old surface is destroyed first; it stays null in modes that use no queries.
        occlusionSurface?.Destroy();
        occlusionSurface = null;

        if (SampleState.OctreeCullingMode.Value.UsesOcclusionQueries())
        {
            // The surface is scaled by the inverse of the factor; a factor of 2 gives a scale of
            // 0.5.
            occlusionSurface = Scene.CreateRenderSurfaceEx(-1, -1,
                (CONST_TV_RENDERSURFACEFORMAT)23, true, true,
                1f / SampleState.OcclusionSurfaceFactor);

            // The surface renders from the main camera, so query boxes line up with the visible
            // scene.
            occlusionSurface.SetNewCamera(camera);
        }
    }

    void InitializeOcclusionQueries()
    {
        // No queries are reserved when the mode doesn't use them, or when the octree is empty and
        // its logarithm can't be taken.
        if (!SampleState.OctreeCullingMode.Value.UsesOcclusionQueries() ||
            WorldState.Octree.Size == 0)
            camera.OccQuery_Init(0);
        else
        {
            // The depth limit is log2 of the size minus the coarseness; for example, Size 64 with
            // coarseness 2 gives 6 - 2 = 4.
            var maxLevels = (int)Math.Log(WorldState.Octree.Size, 2) - SampleState.OctreeTraversalCoarseness;

            // AssignQueryId increments this counter, so it ends as the number of ids handed out,
            // and that many queries are reserved.
            maxOcclusionQueries = 0;
            AssignQueryId(WorldState.Octree.Root, 0, maxLevels);

            camera.OccQuery_Init(maxOcclusionQueries);
        }
    }

    void AssignQueryId(Octree<TileInfo>.Node node, int level, int maxLevels)
    {
        // Ids are handed out depth-first in preorder from 0; nodes below the depth limit or under
        // a leaf receive none.
        node.Id = maxOcclusionQueries++;
        // A new id must not read a result left over from the previous numbering, nor a frustum
        // containment left over from an earlier frustum pass.
        node.QueryPerformed = false;
        node.FrustumContainment = ContainmentType.Intersects;

        if (level == maxLevels || node.Leaf)
            return;

        foreach (var child in node.Children)
            if (child != null)
                AssignQueryId(child, level + 1, maxLevels);
    }

    void CullOctree()
    {
        // None needs no per-frame work because InitializeCulling already filled the batches.
        switch (SampleState.OctreeCullingMode.Value)
        {
            case CullingMode.None:
                break;
            case CullingMode.FrustumBoxIntersection:
                DoFrustumCulling();
                break;
            case CullingMode.HardwareOcclusionQueries:
                DoOcclusion();
                break;
            case CullingMode.FurstumAndOcclusion:
                // The frustum pass here only stores FrustumContainment on the nodes; DoOcclusion
                // then resets the batches and adds the visible tiles.
                onlyFlagNodes = true;
                DoFrustumCulling();
                onlyFlagNodes = false;
                DoOcclusion();
                break;
        }
    }

    void DoFrustumCulling()
    {
        var size = WorldState.Octree.Size / 2f;
        var maxLevels = (int)Math.Log(WorldState.Octree.Size, 2) - SampleState.OctreeTraversalCoarseness;

        frustumCulledInstances = 0;

        // Batches are kept in flag-only mode because DoOcclusion resets them after drawing them as
        // occluders.
        if (!onlyFlagNodes)
            foreach (var mesh in meshes.Values)
                mesh.ResetBatch();

        CullNode(WorldState.Octree.Root, 0, maxLevels, new(size), size);
    }

    void CullNode(Octree<TileInfo>.Node node, int level, int maxLevels, Vector3f center, float size)
    {
        var nodeBox = new BoundingBox(center - new Vector3f(size), center + new Vector3f(size));
        var containmentType = CameraState.Frustum.Contains(nodeBox);
        // A subtree fully outside the frustum is flagged Disjoint throughout and contributes no
        // tiles.
        if (containmentType == ContainmentType.Disjoint)
            SetContainmentType(node, level, maxLevels, ContainmentType.Disjoint);
        else if (level == maxLevels || node.Leaf ||
                 (containmentType == ContainmentType.Contains && node.Filled))
        {
            // Recursion stops at the depth limit, at a leaf, or at a Filled node wholly inside the
            // frustum; the subtree then shares this containment and all its tiles are added at
            // once.
            SetContainmentType(node, level, maxLevels, containmentType);
            if (!onlyFlagNodes)
                AddTiles(node, center, size);
        }
        else
        {
            // A partially visible node records its result and tests its children at half the
            // extent; for example, centre 32 with size 32 gives child centres 32±16 with size 16.
            node.FrustumContainment = containmentType;
            size /= 2;
            for (var i = 0; i < 8; i++)
            {
                var child = node.Children[i];
                if (child != null)
                    CullNode(child, level + 1, maxLevels, center + (size * OctreeHelper.Signs[i]), size);
            }
        }
    }

    void SetContainmentType(Octree<TileInfo>.Node node, int level, int maxLevels, ContainmentType containmentType)
    {
        // Counts one per node flagged in a disjoint subtree, down to the depth limit, not one per
        // tile.
        if (containmentType == ContainmentType.Disjoint)
            frustumCulledInstances++;

        node.FrustumContainment = containmentType;

        if (level == maxLevels || node.Leaf)
            return;

        foreach (var child in node.Children)
            if (child != null)
                SetContainmentType(child, level + 1, maxLevels, containmentType);
    }

    void DoOcclusion()
    {
        occlusionQueriesPerformed = 0;
        synchronousQueries = 0;
        var size = WorldState.Octree.Size / 2f;
        var maxLevels = (int)Math.Log(WorldState.Octree.Size, 2) - SampleState.OctreeTraversalCoarseness;

        // Drawing happens into the reduced occlusion surface with colour writes off, so only depth
        // is written.
        occlusionSurface.StartRender(true);
        Scene.SetColorWriteEnable(false, false, false, false);

        // Each mesh's current batch, the visible set from the last cull, is drawn with pass 0 to
        // lay down occluder depth; the normal pass is then restored and the batch emptied for
        // refilling.
        foreach (var mesh in meshes.Values)
        {
            mesh.Shader.SetPassEnable(0, true);
            mesh.Shader.SetPassEnable(1, false);
            mesh.Draw();
            mesh.Shader.SetPassEnable(0, false);
            mesh.Shader.SetPassEnable(1, true);
            mesh.ResetBatch();
        }

        // The query boxes are drawn with a small negative depth bias, which is restored to 0
        // before later drawing.
        Device.RenderState.DepthBias = -0.00001f;
        OccludeNode(WorldState.Octree.Root, 0, maxLevels, new(size), size);
        Device.RenderState.DepthBias = 0f;

        Scene.SetColorWriteEnable(true, true, true, true);

        occlusionSurface.EndRender();
    }

    void OccludeNode(Octree<TileInfo>.Node node, int level, int maxLevels, Vector3f center, float size)
    {
        // Nodes flagged Disjoint by the frustum pass are skipped and lose any pending query
        // result.
        if (node.FrustumContainment == ContainmentType.Disjoint)
            DiscardNodeQueries(node, level, maxLevels);
        else
        {
            var nodeBox = new BoundingBox(center - new Vector3f(size), center + new Vector3f(size));
            // When the camera lies within the box grown by the near-plane distance, the node is
            // treated as visible without a query.
            if (nodeBox.Grow(new(CameraState.NearPlane)).Contains(CameraState.Position))
            {
                // If we're in it, immediately declare the Leaf as visible and don't occlude anything.
                node.QueryPerformed = false;
                node.IsOccluded = false;
            }
            else
            {
                // WasOccluded keeps the previous visibility before it is overwritten.
                node.WasOccluded = node.IsOccluded;
                // A node wholly in the frustum uses the result of its query from an earlier pass,
                // or counts as visible when none was issued. Any other node is queried
                // synchronously; for example, it is set to 2 here and drops to 1 below, so if it
                // is Contained next frame, one more immediate read happens before it relies only
                // on older results.
                if (node.FrustumContainment == ContainmentType.Contains)
                    node.IsOccluded = node.QueryPerformed && camera.OccQuery_GetData(node.Id, true) == 0;
                else
                    node.SynchronousQueriesLeft = 2;

                camera.OccQuery_Begin(node.Id);
                camera.OccQuery_DrawBox(nodeBox.Min, nodeBox.Max);
                camera.OccQuery_End();
                // Marks this id's result as readable by the next pass.
                node.QueryPerformed = true;
                occlusionQueriesPerformed++;

                if (node.SynchronousQueriesLeft > 0)
                {
                    node.SynchronousQueriesLeft--;
                    node.IsOccluded = camera.OccQuery_GetData(node.Id, true) == 0;
                    synchronousQueries++;
                }
            }

            // An occluded node adds nothing from its subtree; a visible node at the depth limit or
            // a leaf adds all its tiles.
            if (!node.IsOccluded)
                if (level == maxLevels || node.Leaf)
                    AddTiles(node, center, size);
                else
                {
                    if (node.Filled && node.FrustumContainment == ContainmentType.Contains)
                    {
                        // This is a full node inside the frustum, so no query is necessary for its children.
                        foreach (var child in node.Children)
                            if (child != null)
                                DiscardNodeQueries(child, level + 1, maxLevels);
                        // Every tile below is added without testing the children.
                        AddTiles(node, center, size);
                    }
                    else
                    {
                        // Children are tested at half the extent, each offset from the centre by
                        // size times its sign vector.
                        size /= 2;
                        for (var i = 0; i < 8; i++)
                        {
                            var child = node.Children[i];
                            if (child != null)
                                OccludeNode(child, level + 1, maxLevels, center + (size * OctreeHelper.Signs[i]), size);
                        }
                    }
                }
        }
    }

    /// <summary>
    /// Clears QueryPerformed down to the depth limit, so a later pass never reads a stale result
    /// for a node that wasn't queried now.
    /// </summary>
    static void DiscardNodeQueries(Octree<TileInfo>.Node node, int level, int maxLevels)
    {
        node.QueryPerformed = false;

        if (level == maxLevels || node.Leaf)
            return;

        foreach (var child in node.Children)
            if (child != null)
                DiscardNodeQueries(child, level + 1, maxLevels);
    }

    /// <summary>
    /// A node holding data is added as one instance at its centre; otherwise its subtree is walked
    /// for data-bearing nodes.
    /// </summary>
    void AddTiles(Octree<TileInfo>.Node node, Vector3f center, float size)
    {
        var data = node.Data;
        if (data != null)
            meshes[data.Type].AddInstance(center, data.Phi);
        else if (!node.Leaf)
            AddChildrenTiles(node, center, size);
    }

    /// <summary>
    /// Walks every non-null child with no visibility test, adding children that hold data at their
    /// offset centres and descending into the rest.
    /// </summary>
    void AddChildrenTiles(Octree<TileInfo>.Node node, Vector3f center, float size)
    {
        size /= 2;
        for (var i = 0; i < 8; i++)
        {
            var child = node.Children[i];
            if (child != null)
            {
                var data = child.Data;
                if (data != null)
                    meshes[data.Type].AddInstance(center + (size * OctreeHelper.Signs[i]), data.Phi);
                else
                    AddChildrenTiles(child, center + (size * OctreeHelper.Signs[i]), size);
            }
        }
    }

    public override void PreDraw()
    {
        if (cullingNecessary)
            CullOctree();

        // Cleared whether or not culling ran, so the next frame skips culling unless something
        // sets it again.
        cullingNecessary = false;
    }

    public override void PostDraw()
    {
        // Nothing is printed while the console is hidden.
        if (!SampleState.ShowConsole) return;

        // Lines are 13 pixels apart starting at y = 23; the extra increments below leave blank
        // lines between groups.
        var ypos = 23;
        var color = Color.White.ToArgb();

        Screen2DText.TextureFont_DrawText("Total Instances : " + WorldState.TotalInstances, 10, ypos, color);
        ypos += 13;

        // The drawn count is summed over all tile-type meshes.
        Screen2DText.TextureFont_DrawText(
            "Instances Drawn : " + meshes.Values.Sum(x => x.ViewedInstances), 10, ypos, color);
        ypos += 13;

        Screen2DText.TextureFont_DrawText("Frustum-Culled Instances : " + frustumCulledInstances, 10, ypos, color);
        ypos += 13;

        Screen2DText.TextureFont_DrawText("Maximum Occlusion Queries : " + maxOcclusionQueries, 10, ypos, color);
        ypos += 13;

        Screen2DText.TextureFont_DrawText("Occlusion Queries Performed : " + occlusionQueriesPerformed, 10, ypos,
            color);
        ypos += 13;

        Screen2DText.TextureFont_DrawText("Synchronous Queries : " + synchronousQueries, 10, ypos, color);
        ypos += 13;

        ypos += 13;


        Screen2DText.TextureFont_DrawText("Show/Hide Console [Escape] : " + SampleState.ShowConsole, 10, ypos, color);
        ypos += 13;

        ypos += 13;

        color = Color.LightBlue.ToArgb();
        Screen2DText.TextureFont_DrawText("** General Culling Settings **", 10, ypos, color);
        ypos += 13;

        color = Color.Blue.ToArgb();
        Screen2DText.TextureFont_DrawText("Octree Culling Mode [1] : " + SampleState.OctreeCullingMode, 10, ypos,
            color);
        ypos += 13;

        Screen2DText.TextureFont_DrawText(
            "Octree Traversal Coarseness [F2/2] ? : " + SampleState.OctreeTraversalCoarseness, 10,
            ypos, color);
        ypos += 13;

        ypos += 13;

        color = Color.LightGreen.ToArgb();
        Screen2DText.TextureFont_DrawText("** Hardware Occlusion Query Settings **", 10, ypos, color);
        ypos += 13;

        color = Color.Green.ToArgb();
        Screen2DText.TextureFont_DrawText(
            "RenderSurface/Main-Buffer Size Factor [F3/3] ? : " + SampleState.OcclusionSurfaceFactor, 10,
            ypos, color);
    }

    [ServiceDependency]
    public IWorldState WorldState { private get; set; }

    [ServiceDependency]
    public ICameraState CameraState { private get; set; }

    [ServiceDependency]
    public ISampleState SampleState { private get; set; }
}
