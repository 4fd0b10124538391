// Part of the stand-in for the graphics library: pipeline state objects and their builders. States keep
// the values they are built with; the renderer does not emulate them.
namespace Gorgon.Graphics.Core;

[Flags]
public enum WriteMask
{
    Red = 1,
    Green = 2,
    Blue = 4,
    Alpha = 8,
    All = Red | Green | Blue | Alpha
}

public enum StencilFace
{
    Front
}

public enum StencilOperation
{
    Keep,
    Zero,
    Replace
}

public enum Comparison
{
    Less,
    Always
}

public enum ShaderType
{
    Vertex
}

public sealed record GorgonSamplerState
{
    public static readonly GorgonSamplerState Default = new();
    public static readonly GorgonSamplerState Wrapping = new() { Wrap = true };
    public static readonly GorgonSamplerState PointFiltering = new() { PointFilter = true };

    internal bool Wrap { get; init; }
    internal bool PointFilter { get; init; }
}

public sealed record GorgonRasterState
{
    public static readonly GorgonRasterState Default = new();
}

public sealed record GorgonBlendState
{
    public static readonly GorgonBlendState Default = new();
    public static readonly GorgonBlendState Premultiplied = new() { Premultiply = true };

    internal bool Premultiply { get; init; }
    public WriteMask WriteMask { get; internal init; } = WriteMask.All;
}

public sealed class GorgonBlendStateBuilder
{
    private GorgonBlendState _state = GorgonBlendState.Default;

    public GorgonBlendStateBuilder ResetTo(GorgonBlendState? state)
    {
        _state = state ?? GorgonBlendState.Default;
        return this;
    }

    public GorgonBlendStateBuilder WriteMask(WriteMask mask)
    {
        _state = _state with { WriteMask = mask };
        return this;
    }

    public GorgonBlendState Build() => _state;
}

public sealed record GorgonDepthStencilState
{
    public static readonly GorgonDepthStencilState Default = new();
    public static readonly GorgonDepthStencilState DepthLessEqualEnabled = new() { IsDepthEnabled = true, IsDepthWriteEnabled = true };
    public static readonly GorgonDepthStencilState DepthLessEqualEnabledNoWrite = new() { IsDepthEnabled = true };

    internal bool IsDepthEnabled { get; init; }
    internal bool IsDepthWriteEnabled { get; init; }
    internal bool IsStencilEnabled { get; init; }
    internal (StencilOperation Fail, StencilOperation DepthFail, StencilOperation Pass, Comparison Comparison) FrontFace { get; init; } = (StencilOperation.Keep, StencilOperation.Keep, StencilOperation.Keep, Comparison.Always);
}

public sealed class GorgonDepthStencilStateBuilder
{
    private GorgonDepthStencilState _state = GorgonDepthStencilState.Default;

    public GorgonDepthStencilStateBuilder ResetTo(GorgonDepthStencilState? state)
    {
        _state = state ?? GorgonDepthStencilState.Default;
        return this;
    }

    public GorgonDepthStencilStateBuilder StencilEnabled(bool enabled = true)
    {
        _state = _state with { IsStencilEnabled = enabled };
        return this;
    }

    /// <summary>
    /// The face argument is ignored: the operations always go into the front face, unlike Gorgon,
    /// which sets the face that is named.
    /// </summary>
    public GorgonDepthStencilStateBuilder StencilOperation(StencilFace face, StencilOperation fail, StencilOperation depthFail, StencilOperation pass)
    {
        _state = _state with { FrontFace = (fail, depthFail, pass, _state.FrontFace.Comparison) };
        return this;
    }

    /// <summary>
    /// The face argument is ignored here too: the comparison always goes into the front face,
    /// unlike Gorgon, which sets it on the face that is named.
    /// </summary>
    public GorgonDepthStencilStateBuilder StencilComparison(StencilFace face, Comparison comparison)
    {
        _state = _state with { FrontFace = _state.FrontFace with { Comparison = comparison } };
        return this;
    }

    public GorgonDepthStencilState Build() => _state;
}
