/*
 * Tests that drive the program through Sample, a form whose constructor starts the core, loads a
 * ServiceProbe for the services and runs one frame. Each test raises key and mouse events,
 * advances frames and then reads the console's text lines or the world and camera state. Two
 * helpers walk the octree: Nodes gathers the nodes down to a given depth, and Tiles gives each
 * leaf the centre it is drawn at. The octree test builds its own small tree and needs no window.
 */
namespace OctreeRendering.Tests;

using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentFramework;
using Xunit;

public class SampleTests
{
    [Fact]
    public void StartShowsTheConsoleEveryFrame()
    {
        using var sample = new Sample();
        // The constructor has already run one frame, so this second one checks that the console is
        // written again and not only once.
        sample.Frame();

        Assert.Equal(sample.Services.WorldState.TotalInstances, sample.Counter("Total Instances"));
        Assert.Equal("None", sample.Console("Octree Culling Mode [1]"));
    }

    [Fact]
    public void WorldHasATileInEveryCellBelowTheSurfaceAndNoneDrawsThemAll()
    {
        using var sample = new Sample();
        var octree = sample.Services.WorldState.Octree;
        // The root's centre is Size/2 on each axis, with half-extent Size/2, so the tree spans 0
        // to Size and each leaf cell's centre lands on a .5 coordinate.
        var tiles = Tiles(octree.Root, new(octree.Size / 2f), octree.Size / 2f).ToList();

        Assert.Equal(sample.Services.WorldState.TotalInstances, tiles.Count);
        Assert.All(tiles, tile => Assert.True(tile.Data.Phi < 0));
        // A column is filled from the ground up to its surface.
        var column = tiles.Where(tile => tile.Center.X == 10.5f && tile.Center.Z == 20.5f).Select(tile => tile.Center.Y).OrderBy(y => y);
        // After sorting, the heights must be 0.5, 1.5, 2.5 and so on, so a gap anywhere in the
        // column fails.
        Assert.Equal(column.Select((_, i) => i + 0.5f), column);
        Assert.Equal(tiles.Count, sample.Counter("Instances Drawn"));

        // Rebuilding must not lose tiles: a frame after it still draws every one.
        sample.Services.WorldState.OnWorldRebuilt();
        sample.Frame();
        Assert.Equal(tiles.Count, sample.Counter("Instances Drawn"));
    }

    [Fact]
    public void OctreeMarksFilledNodesAndPlacesEachTileAtItsCellsCentre()
    {
        var octree = new Octree<TileInfo>(4);
        var corner = new TileInfo();
        var single = new TileInfo();
        // The bits of i give x = i&1, y = (i>>1)&1, z = i>>2, which fills all eight unit cells of
        // the 2×2×2 corner, so that child is Filled while the root, which has only one more tile,
        // is not.
        foreach (var i in Enumerable.Range(0, 8))
            octree.Add(i & 1, (i >> 1) & 1, i >> 2, corner);
        octree.Add(3, 2, 1, single);

        Assert.True(octree.Root.Children[0].Filled);
        Assert.False(octree.Root.Filled);
        Assert.True(octree.Root.Children[0].Children[0].Leaf);
        Assert.Null(octree.Root.Children[7]);
        // Tree size 4 gives root centre 2 and half-extent 2; the corner's 8 tiles plus the single
        // tile make 9.
        var tiles = Tiles(octree.Root, new(2), 2).ToList();
        Assert.Equal(9, tiles.Count);
        Assert.Equal(new Vector3f(3.5f, 2.5f, 1.5f), tiles.Single(tile => tile.Data == single).Center);
    }

    [Fact]
    public void KeyOneCyclesTheCullingModesOncePerPress()
    {
        using var sample = new Sample();
        var total = sample.Counter("Total Instances");

        // Holding the key across two frames must advance the mode only once, so the mode changes
        // on the press and not once per frame.
        sample.Hold(Keys.D1);
        sample.Frame();
        sample.Frame();
        sample.Release(Keys.D1);
        sample.Frame();
        Assert.Equal("FrustumBoxIntersection", sample.Console("Octree Culling Mode [1]"));
        Assert.True(sample.Counter("Frustum-Culled Instances") > 0);
        Assert.InRange(sample.Counter("Instances Drawn"), 1, total - 1);

        // Each press advances one mode, and both of these modes run occlusion queries while
        // drawing part of the world.
        foreach (var mode in new[] { "HardwareOcclusionQueries", "FurstumAndOcclusion" })
        {
            sample.Press(Keys.D1);
            Assert.Equal(mode, sample.Console("Octree Culling Mode [1]"));
            Assert.True(sample.Counter("Maximum Occlusion Queries") > 0);
            Assert.True(sample.Counter("Occlusion Queries Performed") > 0);
            Assert.InRange(sample.Counter("Instances Drawn"), 1, total - 1);
        }

        // A full node inside the frustum above the traversal depth (4 at coarseness 2), drawn whole,
        // keeps its own query for its next visit.
        Assert.Contains(Nodes(sample.Services.WorldState.Octree.Root, 3),
            node => node.Filled && node.FrustumContainment == ContainmentType.Contains && node.QueryPerformed);

        // The fourth press wraps back to None, which draws every tile again.
        sample.Press(Keys.D1);
        Assert.Equal("None", sample.Console("Octree Culling Mode [1]"));
        Assert.Equal(total, sample.Counter("Instances Drawn"));
    }

    [Fact]
    public void CoarsenessKeysRenumberTheQueriesWithinTheOctreesLevels()
    {
        using var sample = new Sample();
        // Two presses reach HardwareOcclusionQueries, the mode that reports query counts.
        sample.Press(Keys.D1, 2);
        var queries = sample.Counter("Maximum Occlusion Queries");

        // Coarseness starts at 2, so D2 raises it to 3 and yields fewer queries, while two F2
        // presses bring it to 1 and yield more.
        sample.Press(Keys.D2);
        Assert.Equal(3, sample.Counter("Octree Traversal Coarseness [F2/2] ?"));
        Assert.True(sample.Counter("Maximum Occlusion Queries") < queries);

        sample.Press(Keys.F2, 2);
        Assert.True(sample.Counter("Maximum Occlusion Queries") > queries);

        // From 1, two F2 presses stop at 0, and eight D2 presses from 0 stop at 6, where a single
        // query is left.
        sample.Press(Keys.F2, 2);
        Assert.Equal(0, sample.Counter("Octree Traversal Coarseness [F2/2] ?"));
        sample.Press(Keys.D2, 8);
        Assert.Equal(6, sample.Counter("Octree Traversal Coarseness [F2/2] ?"));
        Assert.Equal(1, sample.Counter("Maximum Occlusion Queries"));
    }

    [Fact]
    public void SurfaceFactorKeysStayAtOneOrAbove()
    {
        using var sample = new Sample();
        sample.Press(Keys.D1, 2);

        sample.Press(Keys.D3);
        Assert.Equal(3, sample.Counter("RenderSurface/Main-Buffer Size Factor [F3/3] ?"));
        // Three F3 presses from 3 leave the factor at 1; it never drops below that.
        sample.Press(Keys.F3, 3);
        Assert.Equal(1, sample.Counter("RenderSurface/Main-Buffer Size Factor [F3/3] ?"));
    }

    [Fact]
    public void EscapeHidesAndShowsTheConsole()
    {
        using var sample = new Sample();

        // A hidden console writes no lines at all, and a second press brings it back.
        sample.Press(Keys.Escape);
        Assert.Empty(sample.Core.Engine.ShownText);
        sample.Press(Keys.Escape);
        Assert.Equal("True", sample.Console("Show/Hide Console [Escape]"));
    }

    [Fact]
    public void CameraFliesWithWAndShiftAndTheMouseStopsAtStraightDown()
    {
        using var sample = new Sample();
        var camera = sample.Services.CameraState;

        sample.Hold(Keys.W);
        sample.Frame(1);
        Assert.Equal(12.5f, camera.Position.Z, 3);
        // With Shift held, the second second adds 25 to Z against 12.5 without it.
        sample.Hold(Keys.ShiftKey);
        sample.Frame(1);
        Assert.Equal(37.5f, camera.Position.Z, 3);
        sample.Release(Keys.ShiftKey);

        // 1000 mouse units would pitch 2.5 rad; clamped at pi/2, W then flies straight down.
        sample.MoveMouse(0, 0);
        sample.MoveMouse(0, 1000);
        sample.Frame(1);
        // Y falls by 12.5 while Z stays at 37.5, so the pitch was clamped to straight down.
        Assert.Equal(-12.5f, camera.Position.Y, 3);
        Assert.Equal(37.5f, camera.Position.Z, 3);
    }

    [Fact]
    public void TurningTheViewCullsTheWorldAgain()
    {
        using var sample = new Sample();
        sample.Press(Keys.D1);
        var drawn = sample.Counter("Instances Drawn");

        sample.MoveMouse(0, 0);
        // After the first move sets the position, this one turns the view by 200 units.
        sample.MoveMouse(200, 0);
        sample.Frame();
        Assert.NotEqual(drawn, sample.Counter("Instances Drawn"));

        // Occlusion queries alone keep nothing of the last frustum pass: turned back, the same tiles show.
        sample.Press(Keys.D1);
        // Moving back to (0, 0) gives a movement of -200, which turns the view back to its start.
        sample.MoveMouse(0, 0);
        sample.Frame();
        Assert.Equal(drawn, sample.Counter("Instances Drawn"));
    }

    [Fact]
    public void FrustumTellsBoxesInsideOutsideAndAcross()
    {
        using var sample = new Sample();
        var frustum = sample.Services.CameraState.Frustum;

        Assert.Equal(ContainmentType.Contains, frustum.Contains(new(new(-1, -1, 10), new(1, 1, 12))));
        Assert.Equal(ContainmentType.Disjoint, frustum.Contains(new(new(-1, -1, -12), new(1, 1, -10))));
        Assert.Equal(ContainmentType.Intersects, frustum.Contains(new(new(-1, -1, -1), new(1, 1, 1))));
    }

    [Fact]
    public void DebugAxisIsDrawnOverTheSceneEveryFrame()
    {
        // Backing off with S for one second puts the origin in front of the camera.
        using var sample = new Sample();
        sample.Hold(Keys.S);
        sample.Frame(1);
        sample.Release(Keys.S);
        sample.Frame();

        // The +X axis runs right from the screen's centre, at the origin straight ahead.
        var buffer = sample.Core.Engine.BackBuffer;
        // Three rows around the centre are sampled, so the line is found whichever neighbouring
        // row it is drawn on.
        var red = Enumerable.Range(buffer.Height / 2 - 1, 3).Select(y => buffer.GetPixel(buffer.Width / 2 + 20, y).ToArgb());
        Assert.Contains(Color.FromArgb(255, 0, 0).ToArgb(), red);
    }

    /// <summary>
    /// The node and those below it down to levels more.
    /// </summary>
    static IEnumerable<Octree<TileInfo>.Node> Nodes(Octree<TileInfo>.Node node, int levels) =>
        levels == 0 || node.Leaf
            ? new[] { node }
            : node.Children.Where(child => child != null).SelectMany(child => Nodes(child, levels - 1)).Prepend(node);

    /// <summary>
    /// Every tile below node at the centre that WorldRenderer draws it at.
    /// </summary>
    static IEnumerable<(Vector3f Center, TileInfo Data)> Tiles(Octree<TileInfo>.Node node, Vector3f center, float size)
    {
        // A leaf stands for one tile, found at the centre its parent passed down.
        if (node.Leaf)
            return new[] { (center, node.Data) };

        // Empty children are skipped; each child's centre moves half the parent's half-extent from
        // the parent's centre, and its half-extent halves.
        return Enumerable.Range(0, 8).Where(i => node.Children[i] != null)
            .SelectMany(i => Tiles(node.Children[i], center + (size / 2 * OctreeHelper.Signs[i]), size / 2));
    }
}
