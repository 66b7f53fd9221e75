/*
 * Runs a new Core's window and frame loop on an STA thread.
 */
namespace OctreeRendering;

using System;

static class Program
{
    [STAThread]
    static void Main() => new Core().Run();
}
