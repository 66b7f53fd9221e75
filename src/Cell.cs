/*
 * Holds one float value, Phi, for each cell.
 */
namespace OctreeRendering {
  class Cell {
    public float Phi { get; set; }
  }
}
