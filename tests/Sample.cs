namespace OctreeRendering.Tests;

using System;
using System.Linq;
using System.Windows.Forms;
using ComponentFramework;

/// <summary>
/// The program as Program starts it, in a window whose key and mouse events the test raises.
/// </summary>
sealed class Sample : Form
{
    public Sample()
    {
        ClientSize = new(640, 480);
        Core.Start(this);
        Services = Core.CreateAndLoadComponent<ServiceProbe>();
        Frame();
    }

    public Core Core { get; } = new OctreeRendering.Core();
    public ServiceProbe Services { get; }

    public void Frame(double seconds = 0.01) => Core.Frame(TimeSpan.FromSeconds(seconds));

    public void Hold(Keys key) => OnKeyDown(new(key));

    public void Release(Keys key) => OnKeyUp(new(key));

    public void Press(Keys key, int times = 1)
    {
        for (var i = 0; i < times; i++)
        {
            Hold(key);
            Frame();
            Release(key);
            Frame();
        }
    }

    public void MoveMouse(int x, int y) => OnMouseMove(new(MouseButtons.None, 0, x, y, 0));

    /// <summary>
    /// The value after "label : " in the console's last frame.
    /// </summary>
    public string Console(string label) =>
        Core.Engine.ShownText.Single(line => line.StartsWith(label + " : ")).Substring(label.Length + 3);

    public int Counter(string label) => int.Parse(Console(label));
}

/// <summary>
/// Loaded like any component, so the core hands it the services.
/// </summary>
class ServiceProbe : Component
{
    public ServiceProbe(ICore core)
        : base(core)
    {
    }

    [ServiceDependency]
    public IWorldState WorldState { get; set; }

    [ServiceDependency]
    public ICameraState CameraState { get; set; }
}
