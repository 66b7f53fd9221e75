// Stand-in for TrueVision3D's input engine, which no registry serves: it listens to the window's
// key and mouse events.
namespace MTV3D65;

using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public class TVInputEngine
{
    readonly HashSet<Keys> heldKeys = new();
    Point? lastMouse;
    int mouseX, mouseY, wheel;

    public void Initialize(bool keyboard, bool mouse)
    {
        var window = TVEngine.Current.Window;
        if (keyboard)
        {
            window.KeyDown += (_, e) => heldKeys.Add(e.KeyCode);
            window.KeyUp += (_, e) => heldKeys.Remove(e.KeyCode);
        }

        if (mouse)
        {
            window.MouseMove += (_, e) =>
            {
                if (lastMouse is { } last)
                {
                    mouseX += e.X - last.X;
                    mouseY += e.Y - last.Y;
                }

                lastMouse = e.Location;
            };
            window.MouseWheel += (_, e) => wheel += e.Delta;
        }
    }

    public bool IsKeyPressed(CONST_TV_KEY key) => heldKeys.Contains((Keys)key);

    /// <summary>
    /// Gives the mouse movement and the wheel turns since the last call, and the buttons held now.
    /// </summary>
    public void GetMouseState(ref int x, ref int y, ref bool button1, ref bool button2, ref bool button3, ref bool button4, ref int scroll)
    {
        x = mouseX;
        y = mouseY;
        scroll = wheel;
        mouseX = mouseY = wheel = 0;
        var buttons = Control.MouseButtons;
        button1 = (buttons & MouseButtons.Left) != 0;
        button2 = (buttons & MouseButtons.Right) != 0;
        button3 = (buttons & MouseButtons.Middle) != 0;
        button4 = (buttons & MouseButtons.XButton1) != 0;
    }
}

/// <summary>
/// The keys the program reads, valued as the window's key codes; the window reports either Shift
/// key as ShiftKey.
/// </summary>
public enum CONST_TV_KEY
{
    TV_KEY_ESCAPE = Keys.Escape,
    TV_KEY_LSHIFT = Keys.ShiftKey,
    TV_KEY_1 = Keys.D1,
    TV_KEY_2 = Keys.D2,
    TV_KEY_3 = Keys.D3,
    TV_KEY_A = Keys.A,
    TV_KEY_D = Keys.D,
    TV_KEY_S = Keys.S,
    TV_KEY_W = Keys.W,
    TV_KEY_F2 = Keys.F2,
    TV_KEY_F3 = Keys.F3
}
