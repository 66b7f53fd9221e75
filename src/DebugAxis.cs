/*
 * Draws six lines, each 10 units long, from the origin along each axis. The positive directions
 * are drawn at full intensity, with X red, Y green and Z blue, and the negative directions at half
 * intensity. Initialize records the draw calls once. PostDraw replays that record every frame, so
 * Initialize must run first.
 */
using ComponentFramework;
using ComponentFramework.Modules;

namespace OctreeRendering {
  /// <summary>
  /// Component rendering the debug axis.
  /// </summary>
  [AutoLoad]
  class DebugAxis : Component {
    public DebugAxis(ICore core)
      : base(core) {
    }

    /// <summary>
    /// Initializes the DebugAxis component.
    /// </summary>
    public override void Initialize() {
      this.Screen2DImmediate.Action_RecordStart();
      Screen2DImmediate.Draw_Line3D(0.0f, 0.0f, 0.0f, 10.0f, 0.0f, 0.0f, Globals.RGBA(1, 0, 0, 1));
      Screen2DImmediate.Draw_Line3D(0.0f, 0.0f, 0.0f, 0.0f, 10.0f, 0.0f, Globals.RGBA(0, 1, 0, 1));
      Screen2DImmediate.Draw_Line3D(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 10.0f, Globals.RGBA(0, 0, 1, 1));
      Screen2DImmediate.Draw_Line3D(0.0f, 0.0f, 0.0f, -10.0f, 0.0f, 0.0f, Globals.RGBA(0.5f, 0, 0, 1));
      Screen2DImmediate.Draw_Line3D(0.0f, 0.0f, 0.0f, 0.0f, -10.0f, 0.0f, Globals.RGBA(0, 0.5f, 0, 1));
      Screen2DImmediate.Draw_Line3D(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, -10.0f, Globals.RGBA(0, 0, 0.5f, 1));
      // The integer handle from RecordEnd is the only reference kept to the recorded lines.
      axisRecord = Screen2DImmediate.Action_RecordEnd();

      base.Initialize();
    }

    /// <summary>
    /// Post-draws the debug axis.
    /// </summary>
    public override void PostDraw() {
      Screen2DImmediate.Draw_Recorded(axisRecord);
    }

    int axisRecord;
  }
}
