// Part of the stand-in for the graphics library: the compositor. It runs each enabled pass in order,
// ping-ponging between two temporary targets, then copies the last result to the output.
using Gorgon.Graphics;
using Gorgon.Graphics.Core;

namespace Gorgon.Renderers;

public interface IGorgon2DCompositorPass
{
    bool Enabled { get; set; }
}

public sealed class Gorgon2DCompositor(Gorgon2D renderer) : IDisposable
{
    private sealed class Pass(string name, IGorgon2DCompositorEffect effect) : IGorgon2DCompositorPass
    {
        public string Name { get; } = name;
        public bool Enabled { get; set; } = true;
        public IGorgon2DCompositorEffect Effect { get; } = effect;
    }

    private readonly List<Pass> _passes = [];
    private GorgonColor _initialClear = GorgonColor.BlackTransparent;
    private GorgonColor _finalClear = GorgonColor.BlackTransparent;

    public int Count => _passes.Count;

    public IGorgon2DCompositorPass this[string name] => _passes.First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

    public Gorgon2DCompositor InitialClearColor(GorgonColor color)
    {
        _initialClear = color;
        return this;
    }

    public Gorgon2DCompositor FinalClearColor(GorgonColor color)
    {
        _finalClear = color;
        return this;
    }

    public Gorgon2DCompositor EffectPass(string name, IGorgon2DCompositorEffect effect)
    {
        _passes.Add(new Pass(name, effect));
        return this;
    }

    public void Clear() => _passes.Clear();

    public void Render(GorgonTexture2DView input, GorgonRenderTarget2DView output)
    {
        GorgonRenderTargetFactory temps = renderer.Graphics.TemporaryTargets;
        GorgonRenderTarget2DView[] targets = [temps.Rent(output, "Compositor ping"), temps.Rent(output, "Compositor pong")];
        GorgonTexture2DView current = input;
        int index = 0;

        foreach (Pass pass in _passes.Where(p => p.Enabled))
        {
            GorgonRenderTarget2DView target = targets[index];
            target.Clear(_initialClear);
            pass.Effect.Render(current, target);
            current = target.GetShaderResourceView();
            index = 1 - index;
        }

        output.Clear(_finalClear);
        renderer.Blit(current, output);
        temps.Return(targets[0]);
        temps.Return(targets[1]);
    }

    public void Dispose() => Clear();
}
