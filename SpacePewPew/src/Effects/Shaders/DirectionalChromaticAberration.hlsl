// Chromatic aberration along a direction, for DirectionalChromaticAberrationShader: red and blue are
// sampled on either side of each pixel, along Direction, by Intensity texels.

Texture2D _texture : register(t0);
SamplerState _sampler : register(s0);

cbuffer Settings : register(b1)
{
    float2 Direction;
    float Intensity;
    float Padding;
}

struct PixelIn
{
    float4 position : SV_POSITION;
    float4 color : COLOR;
    float2 uv : TEXCOORD;
};

float4 DirectionalChromaticAberrationPS(PixelIn input) : SV_Target
{
    float2 size;
    _texture.GetDimensions(size.x, size.y);
    float2 offset = Direction * Intensity / size;
    float4 color = _texture.Sample(_sampler, input.uv);
    color.r = _texture.Sample(_sampler, input.uv + offset).r;
    color.b = _texture.Sample(_sampler, input.uv - offset).b;
    return color * input.color;
}
