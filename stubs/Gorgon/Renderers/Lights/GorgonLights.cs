// Part of the stand-in for the graphics library: the lights handed to the lighting effect. They keep their
// values; the lighting pass does not shade with them.
using Gorgon.Graphics;

namespace Gorgon.Renderers.Lights;

public enum LightType
{
    Point,
    Directional
}

public abstract class GorgonLightCommon
{
    public GorgonColor Color { get; set; } = GorgonColor.White;
    public float Intensity { get; set; } = 1.0f;
    public bool SpecularEnabled { get; set; }
    public float SpecularPower { get; set; } = 512.0f;

    protected GorgonLightCommon(string name)
    {
    }
}

public class GorgonPointLight(string name) : GorgonLightCommon(name)
{
    public Vector3 Position { get; set; }
    public float Range { get; set; } = 1024.0f;
    public float ConstantAttenuation { get; set; } = 1.0f;
    public float LinearAttenuation { get; set; }
    public float QuadraticAttenuation { get; set; }
}

public class GorgonDirectionalLight(string name) : GorgonLightCommon(name)
{
    public Vector3 LightDirection { get; set; } = new(0, 0, 1);
}
