/*
 * Lazily yields start, start+1, …, end-1; yields nothing when end ≤ start.
 */
namespace OctreeRendering;

using System.Collections.Generic;

static class EnumerableHelper
{
    public static IEnumerable<int> Sequence(int start, int end)
    {
        for (var i = start; i < end; i++)
            yield return i;
    }
}
