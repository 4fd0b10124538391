// Part of the stand-in for the graphics library: the G-buffer (diffuse, normal, specular and position
// targets of one size) and the lighting pass, which copies the G-buffer's diffuse image to its output.
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Renderers.Cameras;
using Gorgon.Renderers.Lights;
using Gorgon.Renderers.Techniques;

namespace Gorgon.Renderers;

public sealed class Gorgon2DGBuffer(Gorgon2D renderer, int width, int height) : Gorgon2DEffect(renderer, "G-Buffer", "G-Buffer", 1), IGorgonGBuffer
{
    private GorgonRenderTarget2DView[] _targets = [];
    private int _width = width;
    private int _height = height;

    public GorgonRenderTarget2DView DiffuseTarget => _targets[0];
    public GorgonRenderTarget2DView NormalTarget => _targets[1];
    public GorgonRenderTarget2DView SpecularTarget => _targets[2];
    public GorgonRenderTarget2DView PositionTarget => _targets[3];
    public GorgonTexture2DView Diffuse => DiffuseTarget.GetShaderResourceView();

    protected override void OnInitialize() => _targets = new[] { "Diffuse", "Normal", "Specular", "Position" }.Select(name =>
        GorgonRenderTarget2DView.CreateRenderTarget(Graphics, new GorgonTexture2DInfo(_width, _height, BufferFormat.R8G8B8A8_UNorm)
        {
            Name = $"G-Buffer {name}",
            Binding = TextureBinding.ShaderResource | TextureBinding.RenderTarget
        })).ToArray();

    public void ClearGBuffer()
    {
        foreach (GorgonRenderTarget2DView target in _targets)
        {
            target.Clear(GorgonColor.BlackTransparent);
        }
    }

    public void Resize(int width, int height)
    {
        if ((width == _width) && (height == _height))
        {
            return;
        }

        _width = width;
        _height = height;

        if (_targets.Length == 0)
        {
            return;
        }

        Dispose(true);
        OnInitialize();
    }

    protected override void Dispose(bool disposing)
    {
        foreach (GorgonRenderTarget2DView target in _targets)
        {
            target.Dispose();
        }

        _targets = [];
    }
}

public sealed class Gorgon2DLightingEffect(Gorgon2D renderer) : Gorgon2DEffect(renderer, "Lighting", "Deferred lighting", 1)
{
    public bool CheckLightDepth { get; set; } = true;
    public GorgonColor AmbientColor { get; set; } = GorgonColor.Black;
    public IList<GorgonLightCommon?> Lights { get; } = new List<GorgonLightCommon?>();

    public void Render(Gorgon2DGBuffer gbuffer, GorgonRenderTargetView output, IGorgon2DCamera? camera = null) => Renderer.Blit(gbuffer.Diffuse, output);
}
