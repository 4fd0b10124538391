// Part of the stand-in for the graphics library: the 2D renderer's batch states, shader states and their
// builders. They keep what they are built with; the renderer does not emulate them.
using Gorgon.Graphics.Core;

namespace Gorgon.Renderers;

public sealed record Gorgon2DBatchState
{
    internal static readonly Gorgon2DBatchState Default = new();
    public static readonly Gorgon2DBatchState NoBlend = new() { BlendState = null };
    /// <summary>
    /// AdditiveBlend keeps the default blend state in this stub, unlike the library, where it
    /// blends additively. The depth states built from it with `with` inherit this.
    /// </summary>
    public static readonly Gorgon2DBatchState AdditiveBlend = new();
    public static readonly Gorgon2DBatchState PremultipliedBlend = new() { BlendState = GorgonBlendState.Premultiplied };
    public static readonly Gorgon2DBatchState PremultipliedBlendAlphaOverwrite = PremultipliedBlend with { BlendState = GorgonBlendState.Premultiplied with { WriteMask = WriteMask.Red | WriteMask.Green | WriteMask.Blue } };
    public static readonly Gorgon2DBatchState DepthEnabled = new() { DepthStencilState = GorgonDepthStencilState.DepthLessEqualEnabled };
    public static readonly Gorgon2DBatchState DepthEnabledNoBlend = NoBlend with { DepthStencilState = GorgonDepthStencilState.DepthLessEqualEnabled };
    public static readonly Gorgon2DBatchState DepthEnabledAdditiveBlend = AdditiveBlend with { DepthStencilState = GorgonDepthStencilState.DepthLessEqualEnabled };
    public static readonly Gorgon2DBatchState DepthEnabledPremultipliedBlend = PremultipliedBlend with { DepthStencilState = GorgonDepthStencilState.DepthLessEqualEnabled };
    public static readonly Gorgon2DBatchState DepthRead = new() { DepthStencilState = GorgonDepthStencilState.DepthLessEqualEnabledNoWrite };
    public static readonly Gorgon2DBatchState DepthReadNoBlend = NoBlend with { DepthStencilState = GorgonDepthStencilState.DepthLessEqualEnabledNoWrite };
    public static readonly Gorgon2DBatchState DepthReadAdditiveBlend = AdditiveBlend with { DepthStencilState = GorgonDepthStencilState.DepthLessEqualEnabledNoWrite };
    public static readonly Gorgon2DBatchState DepthReadPremultipliedBlend = PremultipliedBlend with { DepthStencilState = GorgonDepthStencilState.DepthLessEqualEnabledNoWrite };

    public GorgonDepthStencilState DepthStencilState { get; init; } = GorgonDepthStencilState.Default;
    public GorgonBlendState? BlendState { get; internal init; } = GorgonBlendState.Default;
    internal int StencilReference { get; init; }
    internal Gorgon2DShaderState<GorgonPixelShader>? PixelShaderState { get; init; }
    internal Gorgon2DShaderState<GorgonVertexShader>? VertexShaderState { get; init; }
}

// Batch states are plain objects here, so nothing is pooled; the type only marks where an effect's states come from.
public sealed class Gorgon2DBatchStateAllocator
{
}

public sealed class Gorgon2DBatchStateBuilder
{
    private Gorgon2DBatchState _state = Gorgon2DBatchState.Default;

    public Gorgon2DBatchStateBuilder Clear() => ResetTo(null);

    public Gorgon2DBatchStateBuilder ResetTo(Gorgon2DBatchState? state)
    {
        _state = state ?? Gorgon2DBatchState.Default;
        return this;
    }

    public Gorgon2DBatchStateBuilder DepthStencilState(GorgonDepthStencilState? state)
    {
        _state = _state with { DepthStencilState = state ?? GorgonDepthStencilState.Default };
        return this;
    }

    public Gorgon2DBatchStateBuilder BlendState(GorgonBlendState? state)
    {
        _state = _state with { BlendState = state ?? GorgonBlendState.Default };
        return this;
    }

    public Gorgon2DBatchStateBuilder BlendState(GorgonBlendStateBuilder builder) => BlendState(builder.Build());

    public Gorgon2DBatchStateBuilder StencilReferenceValue(int value)
    {
        _state = _state with { StencilReference = value };
        return this;
    }

    public Gorgon2DBatchStateBuilder PixelShaderState(Gorgon2DShaderState<GorgonPixelShader>? state)
    {
        _state = _state with { PixelShaderState = state };
        return this;
    }

    public Gorgon2DBatchStateBuilder VertexShaderState(Gorgon2DShaderState<GorgonVertexShader>? state)
    {
        _state = _state with { VertexShaderState = state };
        return this;
    }

    /// <summary>
    /// The shader type is ignored here: the vertex shader state is cleared whichever type is named,
    /// and the pixel shader state is never reset.
    /// </summary>
    public Gorgon2DBatchStateBuilder ResetShader(ShaderType shaderType)
    {
        _state = _state with { VertexShaderState = null };
        return this;
    }

    /// <summary>
    /// The allocator is ignored. The built record is returned as is, and the library would draw it
    /// from the allocator's pool.
    /// </summary>
    public Gorgon2DBatchState Build(Gorgon2DBatchStateAllocator? allocator = null) => _state;
}

public sealed class Gorgon2DShaderState<T>
    where T : GorgonShader
{
    internal T? Shader { get; init; }
    internal IReadOnlyList<GorgonConstantBufferView?> ConstantBuffers { get; init; } = [];
}

public sealed class Gorgon2DShaderStateBuilder<T>
    where T : GorgonShader
{
    private readonly GorgonConstantBufferView?[] _constantBuffers = new GorgonConstantBufferView?[14];
    private T? _shader;

    public Gorgon2DShaderStateBuilder<T> Shader(T? shader)
    {
        _shader = shader;
        return this;
    }

    public Gorgon2DShaderStateBuilder<T> ConstantBuffer(GorgonConstantBufferView? buffer, int slot)
    {
        _constantBuffers[slot] = buffer;
        return this;
    }

    public Gorgon2DShaderState<T> Build() => new() { Shader = _shader, ConstantBuffers = (GorgonConstantBufferView?[])_constantBuffers.Clone() };
}
