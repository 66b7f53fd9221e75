namespace ComponentFramework;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MTV3D65;

/// <summary>
/// The start of a program: makes the window and the engine's objects, loads one instance of every
/// Service and of every [AutoLoad] Component in the program's assembly, services first, and runs
/// their frame loop until the window is closed.
/// </summary>
public abstract class Core : ICore
{
    readonly Dictionary<Type, Component> services = new();
    readonly List<Component> components = new();

    public TVEngine Engine { get; } = new();
    public TVInputEngine InputEngine { get; } = new();
    public TVCameraFactory CameraFactory { get; } = new();
    public TVScene Scene { get; } = new();
    public TVScreen2DImmediate Screen2DImmediate { get; } = new();
    public TVScreen2DText Screen2DText { get; } = new();
    public TVTextureFactory TextureFactory { get; } = new();
    public TVInternalObjects InternalObjects { get; } = new();
    public TVGlobals Globals { get; } = new();

    public void Run()
    {
        using var window = new Form { ClientSize = new(1024, 768), Text = GetType().Namespace };
        Start(window);
        var clock = Stopwatch.StartNew();
        while (window.Created)
        {
            var elapsedTime = clock.Elapsed;
            clock.Restart();
            Frame(elapsedTime);
            Application.DoEvents();
        }
    }

    /// <summary>
    /// Shows the window, gives it to the engine, and loads the services and components.
    /// </summary>
    public void Start(Form window)
    {
        window.Show();
        Engine.Init3DWindowed(window.Handle);
        Initialize();

        var types = GetType().Assembly.GetTypes()
            .Where(type => !type.IsAbstract && typeof(Component).IsAssignableFrom(type)).ToList();
        var loading = types.Where(type => typeof(Service).IsAssignableFrom(type)).Select(Create).ToList();
        foreach (var service in loading)
            foreach (var type in service.GetType().GetInterfaces().Append(service.GetType()))
                services[type] = service;

        loading.AddRange(types.Where(type => type.IsDefined(typeof(AutoLoadAttribute))).Select(Create));
        loading.ForEach(Load);
    }

    /// <summary>
    /// Updates and draws every component once, then shows the frame.
    /// </summary>
    public void Frame(TimeSpan elapsedTime)
    {
        var frame = components.ToArray();
        foreach (var component in frame)
            component.Update(elapsedTime);

        Engine.Clear();
        foreach (var component in frame)
            component.PreDraw();
        foreach (var component in frame)
            component.Draw();
        foreach (var component in frame)
            component.PostDraw();

        Engine.RenderToScreen();
    }

    public T CreateAndLoadComponent<T>() where T : Component
    {
        var component = (T)Create(typeof(T));
        Load(component);
        return component;
    }

    public void UnloadComponent(Component component) => components.Remove(component);

    /// <summary>
    /// Called once the engine has its window, before any service or component is loaded.
    /// </summary>
    protected virtual void Initialize()
    {
    }

    Component Create(Type type) => (Component)Activator.CreateInstance(type, this);

    void Load(Component component)
    {
        foreach (var property in component.GetType().GetProperties())
            if (property.IsDefined(typeof(ServiceDependencyAttribute)))
                property.SetValue(component, services[property.PropertyType]);

        component.Initialize();
        components.Add(component);
    }
}
