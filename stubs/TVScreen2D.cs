// Stand-ins for TrueVision3D's 2D text and immediate drawing, which no registry serves: they draw
// on the engine's back buffer, lines through the main camera.
namespace MTV3D65;

using System.Collections.Generic;
using System.Drawing;
using System.Numerics;

public class TVScreen2DText
{
    public void TextureFont_DrawText(string text, float x, float y, int color) =>
        TVEngine.Current.DrawText(text, x, y, color);
}

public class TVScreen2DImmediate
{
    readonly List<List<(Vector3 From, Vector3 To, int Color)>> records = new();
    List<(Vector3 From, Vector3 To, int Color)> recording;

    public void Action_RecordStart() => recording = new();

    public void Draw_Line3D(float x1, float y1, float z1, float x2, float y2, float z2, int color) =>
        recording.Add((new(x1, y1, z1), new(x2, y2, z2), color));

    public int Action_RecordEnd()
    {
        records.Add(recording);
        return records.Count - 1;
    }

    public void Draw_Recorded(int record)
    {
        var engine = TVEngine.Current;
        var viewProjection = engine.Camera.ViewProjection;
        foreach (var line in records[record])
        {
            var from = Vector4.Transform(line.From, viewProjection);
            var to = Vector4.Transform(line.To, viewProjection);
            // Clipped to the near plane (z >= 0 in clip space), so no point behind the camera is
            // projected.
            if (from.Z < 0 && to.Z < 0)
                continue;
            if (from.Z < 0)
                from = Vector4.Lerp(from, to, from.Z / (from.Z - to.Z));
            else if (to.Z < 0)
                to = Vector4.Lerp(to, from, to.Z / (to.Z - from.Z));

            PointF Screen(Vector4 clip) => new(
                (clip.X / clip.W + 1) / 2 * engine.BackBuffer.Width, (1 - clip.Y / clip.W) / 2 * engine.BackBuffer.Height);
            using var pen = new Pen(Color.FromArgb(line.Color));
            engine.Graphics.DrawLine(pen, Screen(from), Screen(to));
        }
    }
}
