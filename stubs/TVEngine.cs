// Stand-in for the TrueVision3D 6.5 engine, which no registry serves: it keeps a back buffer in the
// window's size, which the 2D stand-ins draw on, and shows it in the window. It renders no meshes.
namespace MTV3D65;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class TVEngine
{
    readonly List<string> text = new();
    readonly Font font = new(FontFamily.GenericMonospace, 9);
    string searchDirectory = "";

    /// <summary>
    /// The engine is one per program, as the real one is; the other stand-ins reach it here.
    /// </summary>
    internal static TVEngine Current { get; private set; }

    public TVEngine() => Current = this;

    internal Control Window { get; private set; }
    internal Graphics Graphics { get; private set; }
    internal TVCamera Camera { get; } = new();
    internal bool Radians { get; private set; }

    /// <summary>
    /// What the window shows; the tests read its pixels.
    /// </summary>
    public Bitmap BackBuffer { get; private set; }

    /// <summary>
    /// The lines of text of the last frame shown, for the tests to read.
    /// </summary>
    public IReadOnlyList<string> ShownText { get; private set; } = new string[0];

    public void Init3DWindowed(IntPtr handle)
    {
        Window = Control.FromHandle(handle);
        BackBuffer = new(Window.ClientSize.Width, Window.ClientSize.Height);
        Graphics = Graphics.FromImage(BackBuffer);
    }

    public void SetSearchDirectory(string directory) => searchDirectory = directory;

    public void SetAngleSystem(CONST_TV_ANGLE angleSystem) => Radians = angleSystem == CONST_TV_ANGLE.TV_ANGLE_RADIAN;

    public void Clear() => Graphics.Clear(Color.Black);

    public void RenderToScreen()
    {
        using var screen = Window.CreateGraphics();
        screen.DrawImageUnscaled(BackBuffer, 0, 0);
        ShownText = text.ToArray();
        text.Clear();
    }

    /// <summary>
    /// File names resolve under the search directory, from the program's folder.
    /// </summary>
    internal string Resolve(string file)
    {
        var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, searchDirectory, file);
        return File.Exists(path) ? path : throw new FileNotFoundException("Missing content file", path);
    }

    internal void DrawText(string line, float x, float y, int color)
    {
        using var brush = new SolidBrush(Color.FromArgb(color));
        Graphics.DrawString(line, font, brush, x, y);
        text.Add(line);
    }
}

public class TVInternalObjects
{
    /// <summary>
    /// There is no Direct3D device here, so its pointer is null.
    /// </summary>
    public IntPtr GetDevice3D() => IntPtr.Zero;
}

public class TVGlobals
{
    public int RGBA(float red, float green, float blue, float alpha) =>
        Color.FromArgb((int)(alpha * 255), (int)(red * 255), (int)(green * 255), (int)(blue * 255)).ToArgb();
}

public enum CONST_TV_ANGLE
{
    TV_ANGLE_DEGREE,
    TV_ANGLE_RADIAN
}

/// <summary>
/// Only the format number the program passes is known; it is not interpreted.
/// </summary>
public enum CONST_TV_RENDERSURFACEFORMAT
{
}

public struct TV_3DVECTOR
{
    public float x, y, z;

    public TV_3DVECTOR(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
}

public struct TV_3DMATRIX
{
    public float m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44;
}

/// <summary>
/// A point p lies on the inner side when Normal·p + Dist >= 0.
/// </summary>
public struct TV_PLANE
{
    public TV_3DVECTOR Normal;
    public float Dist;
}
