namespace ComponentFramework;

using System;
using MTV3D65;

/// <summary>
/// A part of the program that Core updates and draws every frame.
/// </summary>
public abstract class Component
{
    protected Component(ICore core) => Core = core;

    protected ICore Core { get; }
    protected TVCameraFactory CameraFactory => Core.CameraFactory;
    protected TVInputEngine InputEngine => Core.InputEngine;
    protected TVScreen2DImmediate Screen2DImmediate => Core.Screen2DImmediate;
    protected TVScreen2DText Screen2DText => Core.Screen2DText;
    protected TVTextureFactory TextureFactory => Core.TextureFactory;
    protected TVScene Scene => Core.Scene;
    protected TVInternalObjects InternalObjects => Core.InternalObjects;
    protected TVGlobals Globals => Core.Globals;

    public virtual void Initialize()
    {
    }

    public virtual void Update(TimeSpan elapsedTime)
    {
    }

    public virtual void PreDraw()
    {
    }

    public virtual void Draw()
    {
    }

    public virtual void PostDraw()
    {
    }
}

/// <summary>
/// A component that Core makes once and hands to every [ServiceDependency] property typed as it
/// or as one of its interfaces.
/// </summary>
public abstract class Service : Component
{
    protected Service(ICore core)
        : base(core)
    {
    }
}

/// <summary>
/// Core loads one instance of the marked component at start.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AutoLoadAttribute : Attribute
{
}

/// <summary>
/// Core sets the marked property to the service of its type before the component is initialized.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ServiceDependencyAttribute : Attribute
{
}
