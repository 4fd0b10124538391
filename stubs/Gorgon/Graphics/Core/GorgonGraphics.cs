// Part of the stand-in for the graphics library: the graphics device. It keeps the bound targets, the
// resources it made and a draw count; there is no GPU behind it.
using System.Windows.Forms;
using Gorgon.Diagnostics;
using Gorgon.Graphics.Core.Properties;

namespace Gorgon.Graphics.Core;

public enum FeatureSet
{
    Level_12_0 = 0xc000,
    Level_12_1 = 0xc100
}

public interface IGorgonVideoOutputInfo
{
    string Name { get; }
}

public interface IGorgonVideoAdapterInfo
{
    string Name { get; }
    FeatureSet FeatureSet { get; }
    IEnumerable<IGorgonVideoOutputInfo> Outputs { get; }
}

internal sealed class VideoOutputInfo(string name) : IGorgonVideoOutputInfo
{
    public string Name { get; } = name;
}

internal sealed class VideoAdapterInfo : IGorgonVideoAdapterInfo
{
    public string Name => "Software adapter";
    public FeatureSet FeatureSet => FeatureSet.Level_12_0;
    public IEnumerable<IGorgonVideoOutputInfo> Outputs => Screen.AllScreens.Select(s => new VideoOutputInfo(s.DeviceName));
}

public sealed class GorgonGraphicsStatistics
{
    public long DrawCallCount { get; internal set; }
}

public sealed class GorgonGraphics : IDisposable
{
    private readonly GorgonRenderTargetView?[] _renderTargets = new GorgonRenderTargetView?[8];
    private readonly List<object> _resources = [];
    private readonly IGorgonLog _log;

    public static bool IsDebugEnabled { get; set; }

    public IGorgonVideoAdapterInfo VideoAdapter { get; }
    public IReadOnlyList<GorgonRenderTargetView?> RenderTargets => _renderTargets;
    public GorgonDepthStencil2DView? DepthStencilView { get; private set; }
    public SharpDX.Rectangle ScissorRect { get; private set; }
    public GorgonGraphicsStatistics Statistics { get; } = new();
    public GorgonRenderTargetFactory TemporaryTargets { get; }

    /// <summary>
    /// This stub ignores includeSoftwareDevice and always returns one software adapter at feature
    /// set 12.0. The library lists the system's actual video adapters, and includes the software
    /// device only when asked.
    /// </summary>
    public static IReadOnlyList<IGorgonVideoAdapterInfo> EnumerateAdapters(bool includeSoftwareDevice = false) => [new VideoAdapterInfo()];

    public void SetRenderTarget(GorgonRenderTargetView? target, GorgonDepthStencil2DView? depthStencil = null)
    {
        Array.Clear(_renderTargets, 0, _renderTargets.Length);
        _renderTargets[0] = target;
        DepthStencilView = depthStencil;
    }

    public void SetRenderTargets(GorgonRenderTargetView[]? targets, GorgonDepthStencil2DView? depthStencil = null)
    {
        Array.Clear(_renderTargets, 0, _renderTargets.Length);
        targets?.Take(_renderTargets.Length).ToArray().CopyTo(_renderTargets, 0);
        DepthStencilView = depthStencil;
    }

    public void SetDepthStencil(GorgonDepthStencil2DView? depthStencil) => DepthStencilView = depthStencil;

    public void SetScissorRect(SharpDX.Rectangle rect) => ScissorRect = rect;

    public IEnumerable<T> LocateResourcesByType<T>()
    {
        lock (_resources)
        {
            return _resources.OfType<T>().ToArray();
        }
    }

    internal void AddResource(object resource)
    {
        lock (_resources)
        {
            _resources.Add(resource);
        }
    }

    internal void RemoveResource(object resource)
    {
        lock (_resources)
        {
            _resources.Remove(resource);
        }
    }

    public void Dispose()
    {
        TemporaryTargets.ExpireTargets(true);
        SetRenderTarget(null);
    }

    public GorgonGraphics(IGorgonVideoAdapterInfo adapter, IGorgonLog? log = null)
    {
        VideoAdapter = adapter;
        _log = log ?? GorgonLog.NullLog;
        TemporaryTargets = new GorgonRenderTargetFactory(this);
        string featureSet = adapter.FeatureSet switch
        {
            FeatureSet.Level_12_0 => Resources.GORGFX_TEXT_FEATURE_SET_120,
            FeatureSet.Level_12_1 => Resources.GORGFX_TEXT_FEATURE_SET_121,
            _ => Resources.GORGFX_TEXT_FEATURE_SET_UNKNOWN
        };
        _log.Print($"Graphics created on '{adapter.Name}', {featureSet}.", LoggingLevel.Simple);
    }
}

/// <summary>Hands out render targets for short use; returned targets are reused for the same size and format.</summary>
public sealed class GorgonRenderTargetFactory(GorgonGraphics graphics)
{
    private readonly List<(GorgonRenderTarget2DView Target, long Returned)> _free = [];
    private readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

    public double ExpiryTime { get; set; } = 5;

    public GorgonRenderTarget2DView Rent(IGorgonTexture2DInfo info, string name)
    {
        int index = _free.FindIndex(t => t.Target.Width == info.Width && t.Target.Height == info.Height && t.Target.Format == info.Format);

        if (index != -1)
        {
            GorgonRenderTarget2DView target = _free[index].Target;
            _free.RemoveAt(index);
            target.Texture.Name = name;
            return target;
        }

        return GorgonRenderTarget2DView.CreateRenderTarget(graphics, new GorgonTexture2DInfo(info) { Name = name, Binding = TextureBinding.ShaderResource | TextureBinding.RenderTarget });
    }

    public void Return(GorgonRenderTarget2DView target)
    {
        if (_free.All(t => t.Target != target))
        {
            _free.Add((target, _clock.ElapsedMilliseconds));
        }
    }

    public void ExpireTargets(bool force = false)
    {
        long now = _clock.ElapsedMilliseconds;

        foreach ((GorgonRenderTarget2DView target, long returned) in _free.Where(t => force || (now - t.Returned) >= ExpiryTime * 1000).ToArray())
        {
            target.Dispose();
            _free.Remove((target, returned));
        }
    }
}
