// Part of the stand-in for the graphics library: the base of 2D effects. BeginRender/BeginPass/EndPass/
// EndRender bind the output, ask the effect for its batch state and run the renderer, so derived effects
// paint flat like any other draw; no shader runs.
using Gorgon.Graphics.Core;
using Gorgon.Renderers.Cameras;

namespace Gorgon.Renderers;

public interface IGorgon2DEffectBuilders
{
    Gorgon2DBatchStateBuilder BatchBuilder { get; }
}

public abstract class Gorgon2DEffect : IDisposable
{
    private sealed class EffectBuilders : IGorgon2DEffectBuilders
    {
        public Gorgon2DBatchStateBuilder BatchBuilder { get; } = new();
    }

    private readonly EffectBuilders _builders = new();
    private bool _initialized;
    private (GorgonBlendState? Blend, GorgonDepthStencilState? Depth, GorgonRasterState? Raster)? _states;
    private bool _statesChanged;
    private (int Width, int Height)? _outputSize;
    private GorgonRenderTargetView? _previousTarget;

    public Gorgon2D Renderer { get; }
    protected GorgonGraphics Graphics => Renderer.Graphics;
    protected Gorgon2DBatchStateAllocator BatchStateAllocator { get; } = new();
    protected IReadOnlyList<GorgonShaderMacro> Macros { get; } = [];

    protected virtual void OnInitialize()
    {
    }

    protected virtual Gorgon2DBatchState OnGetBatchState(int passIndex, IGorgon2DEffectBuilders builders, bool defaultStatesChanged) => builders.BatchBuilder.Build(BatchStateAllocator);

    protected virtual void OnBeforeRender(GorgonRenderTargetView output, bool sizeChanged)
    {
    }

    protected virtual void OnAfterRender(GorgonRenderTargetView output)
    {
    }

    public void Precache()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        OnInitialize();
    }

    protected void BeginRender(GorgonRenderTargetView output, GorgonBlendState? blendState = null, GorgonDepthStencilState? depthStencilState = null, GorgonRasterState? rasterState = null)
    {
        Precache();

        if (_states != (blendState, depthStencilState, rasterState))
        {
            _states = (blendState, depthStencilState, rasterState);
            _statesChanged = true;
        }

        bool sizeChanged = _outputSize != (output.Width, output.Height);
        _outputSize = (output.Width, output.Height);
        _previousTarget = Graphics.RenderTargets[0];
        OnBeforeRender(output, sizeChanged);

        if (Graphics.RenderTargets[0] != output)
        {
            Graphics.SetRenderTarget(output, Graphics.DepthStencilView);
        }
    }

    /// <summary>
    /// In this stub the camera argument is ignored and the renderer begins without it, whereas the
    /// library's BeginPass begins the renderer with the camera it is given.
    /// </summary>
    protected void BeginPass(int passIndex, GorgonRenderTargetView? output, IGorgon2DCamera? camera = null)
    {
        _builders.BatchBuilder.Clear().BlendState(_states?.Blend).DepthStencilState(_states?.Depth);
        Gorgon2DBatchState state = OnGetBatchState(passIndex, _builders, _statesChanged);
        _statesChanged = false;
        Renderer.Begin(state);
    }

    protected void EndPass(int passIndex, GorgonRenderTargetView? output) => Renderer.End();

    // The target bound before BeginRender is bound again.
    protected void EndRender(GorgonRenderTargetView? output)
    {
        OnAfterRender(output!);

        if (Graphics.RenderTargets[0] != _previousTarget)
        {
            Graphics.SetRenderTarget(_previousTarget, Graphics.DepthStencilView);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// In this stub the name, description and pass count are ignored, whereas the library's effect
    /// keeps them as its Name, Description and PassCount.
    /// </summary>
    protected Gorgon2DEffect(Gorgon2D renderer, string name, string description, int passCount)
    {
        Renderer = renderer;
    }
}
