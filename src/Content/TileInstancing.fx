// Draws the tiles of one type, up to 200 per draw call: each vertex carries the batch slot of its
// instance, whose position (xyz) and phi (w) InstancedMesh sends in Instances.
float4x4 ViewProjection : VIEWPROJECTION;
float4 Instances[200];
textureCUBE Texture;

samplerCUBE TextureSampler = sampler_state
{
    Texture = <Texture>;
    MinFilter = Linear;
    MagFilter = Linear;
};

struct VertexOutput
{
    float4 Position : POSITION;
    float3 Direction : TEXCOORD0;
};

VertexOutput TileVS(float3 position : POSITION, float instanceIndex : TEXCOORD0)
{
    VertexOutput output;
    output.Position = mul(float4(position + Instances[instanceIndex].xyz, 1), ViewProjection);
    output.Direction = position;
    return output;
}

float4 DepthPS() : COLOR
{
    return 0;
}

float4 TilePS(float3 direction : TEXCOORD0) : COLOR
{
    return texCUBE(TextureSampler, direction);
}

technique TileInstancing
{
    // Pass 0 writes depth only, for the occluders drawn before the occlusion queries.
    pass DepthOnly
    {
        ColorWriteEnable = 0;
        VertexShader = compile vs_2_0 TileVS();
        PixelShader = compile ps_2_0 DepthPS();
    }

    pass Textured
    {
        VertexShader = compile vs_2_0 TileVS();
        PixelShader = compile ps_2_0 TilePS();
    }
}
