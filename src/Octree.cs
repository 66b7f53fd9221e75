namespace OctreeRendering;

using System.Linq;
using ComponentFramework;

/// <summary>
/// A cube of Size³ unit cells (Size a power of two) whose root spans 0..Size on each axis. Only the
/// branches that lead to a filled cell exist.
/// </summary>
class Octree<T>
    where T : class
{
    public Octree(int size = 0)
    {
        Size = size;
        Root = new(size <= 1);
    }

    public int Size { get; }
    public Node Root { get; }

    /// <summary>
    /// Puts data in cell (x, y, z). Child i of a node holds the cells on the + side of its centre
    /// along X when bit 0 of i is set, along Y for bit 1 and along Z for bit 2, as OctreeHelper.Signs says.
    /// </summary>
    public void Add(int x, int y, int z, T data) => Add(Root, Size, x, y, z, data);

    static void Add(Node node, int size, int x, int y, int z, T data)
    {
        if (node.Leaf)
        {
            node.Data = data;
            node.Filled = true;
            return;
        }

        size /= 2;
        var i = (x >= size ? 1 : 0) | (y >= size ? 2 : 0) | (z >= size ? 4 : 0);
        Add(node.Children[i] ??= new(size == 1), size, x % size, y % size, z % size, data);
        node.Filled = node.Children.All(child => child?.Filled == true);
    }

    public class Node
    {
        public Node(bool leaf) => Children = leaf ? null : new Node[8];

        /// <summary>
        /// Eight, null where no cell below is filled; none for a leaf, which is one cell.
        /// </summary>
        public Node[] Children { get; }
        public bool Leaf => Children == null;

        /// <summary>
        /// Every cell below holds data.
        /// </summary>
        public bool Filled { get; set; }
        public T Data { get; set; }

        public int Id { get; set; }
        public bool QueryPerformed { get; set; }
        public ContainmentType FrustumContainment { get; set; } = ContainmentType.Intersects;
        public bool IsOccluded { get; set; }
        public bool WasOccluded { get; set; }
        public int SynchronousQueriesLeft { get; set; }
    }
}

static class OctreeHelper
{
    /// <summary>
    /// The direction of child i from its parent's centre, as Octree.Add places cells.
    /// </summary>
    public static readonly Vector3f[] Signs = Enumerable.Range(0, 8)
        .Select(i => new Vector3f((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)).ToArray();
}
