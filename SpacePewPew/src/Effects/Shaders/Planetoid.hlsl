// Planet shading for PlanetSpriteEffectShader: a square sprite drawn as a textured sphere, plainly or into
// the G-buffer (diffuse, normal, specular, position targets). LitSpriteEffect uses GorgonPixelShaderGBuffer.

Texture2DArray _texture : register(t0);
SamplerState _sampler : register(s0);

// Set by the renderer.
cbuffer ViewMatrix : register(b0)
{
    float4x4 ViewProjection;
}

// x: normal map array index, y: specular map array index (-1: none), z and w: unused.
cbuffer GBufferParams : register(b1)
{
    float4 MapIndices;
}

// PlanetRenderData.
cbuffer PlanetRenderData : register(b2)
{
    float2 RotationAngle;
    float2 Padding;
}

struct VertexIn
{
    float4 position : SV_POSITION;
    float4 color : COLOR;
    float3 uv : TEXCOORD;   // xy: texture coordinates, z: texture array index.
};

struct PixelIn
{
    float4 position : SV_POSITION;
    float4 color : COLOR;
    float3 uv : TEXCOORD;
    float3 worldPos : WORLDPOS;
};

struct GBufferOut
{
    float4 diffuse : SV_Target0;
    float4 normal : SV_Target1;
    float4 specular : SV_Target2;
    float4 position : SV_Target3;
};

PixelIn GorgonVertexShaderGBuffer(VertexIn input)
{
    PixelIn output;
    output.position = mul(ViewProjection, float4(input.position.xyz, 1));
    output.color = input.color;
    output.uv = input.uv;
    output.worldPos = input.position.xyz;
    return output;
}

// The unit sphere normal under a point of the sprite (z toward the viewer); points outside the disc are dropped.
float3 SphereNormal(float2 uv)
{
    float2 p = uv * 2.0f - 1.0f;
    float r2 = dot(p, p);
    clip(1.0f - r2);
    return float3(p.x, -p.y, sqrt(1.0f - r2));
}

// The surface texture coordinates (longitude, latitude) under a sphere normal, turned by the planet's rotation.
float2 SphereUV(float3 n)
{
    float longitude = atan2(n.x, n.z) + RotationAngle.x;
    float latitude = asin(n.y) + RotationAngle.y;
    return float2(longitude / 6.2831853f + 0.5f, 0.5f - latitude / 3.1415927f);
}

// Drawn with the renderer's own vertex shader.
float4 SpherePS(VertexIn input) : SV_Target
{
    float3 n = SphereNormal(input.uv.xy);
    return _texture.Sample(_sampler, float3(SphereUV(n), input.uv.z)) * input.color;
}

GBufferOut SphereGBufferPS(PixelIn input)
{
    float3 n = SphereNormal(input.uv.xy);
    GBufferOut output;
    output.diffuse = _texture.Sample(_sampler, float3(SphereUV(n), input.uv.z)) * input.color;
    output.normal = float4(n * 0.5f + 0.5f, 1);
    output.specular = float4(0, 0, 0, 1);
    output.position = float4(input.worldPos, 1);
    return output;
}

GBufferOut GorgonPixelShaderGBuffer(PixelIn input)
{
    GBufferOut output;
    output.diffuse = _texture.Sample(_sampler, input.uv) * input.color;
    clip(output.diffuse.a - 0.002f);
    output.normal = MapIndices.x < 0 ? float4(0.5f, 0.5f, 1, 1) : _texture.Sample(_sampler, float3(input.uv.xy, MapIndices.x));
    output.specular = MapIndices.y < 0 ? float4(0, 0, 0, 1) : _texture.Sample(_sampler, float3(input.uv.xy, MapIndices.y));
    output.position = float4(input.worldPos, 1);
    return output;
}
