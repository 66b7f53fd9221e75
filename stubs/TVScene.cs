// Stand-ins for TrueVision3D's scene, shaders, render surfaces and textures, which no registry
// serves: content files must exist under the search directory, but nothing is rendered.
namespace MTV3D65;

public class TVScene
{
    public TVShader CreateShader() => new();

    public TVRenderSurface CreateRenderSurfaceEx(int width, int height, CONST_TV_RENDERSURFACEFORMAT format, bool depthBuffer, bool mainBufferSize, float scale) => new();

    public void SetColorWriteEnable(bool red, bool green, bool blue, bool alpha)
    {
    }
}

public class TVShader
{
    /// <summary>
    /// Fails when the file is missing.
    /// </summary>
    public bool CreateFromEffectFile(string file)
    {
        TVEngine.Current.Resolve(file);
        return true;
    }

    public void SetPassEnable(int pass, bool enable)
    {
    }

    public void SetEffectParamTexture(string name, int texture)
    {
    }

    public void SetEffectParamFloatArray(string name, float[] values, int count)
    {
    }
}

public class TVRenderSurface
{
    public void SetNewCamera(TVCamera camera)
    {
    }

    public void StartRender(bool clear)
    {
    }

    public void EndRender()
    {
    }

    public void Destroy()
    {
    }
}

public class TVTextureFactory
{
    int loaded;

    /// <summary>
    /// Fails when the file is missing.
    /// </summary>
    public int LoadCubeTexture(string file)
    {
        TVEngine.Current.Resolve(file);
        return ++loaded;
    }
}
