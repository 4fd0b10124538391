// Part of the stand-in for the graphics library: the swap chain. Its back buffer is a render target bitmap
// that Present paints on the window; it follows the window's client size while windowed.
using System.Windows.Forms;

namespace Gorgon.Graphics.Core;

public readonly struct GorgonVideoMode(int width, int height, BufferFormat format)
{
    public int Width { get; } = width;
    public int Height { get; } = height;
    public BufferFormat Format { get; } = format;
}

public class GorgonSwapChainInfo(int width, int height, BufferFormat format)
{
    public string Name { get; set; } = string.Empty;
    public int Width { get; } = width;
    public int Height { get; } = height;
    public BufferFormat Format { get; } = format;
}

public class SwapChainResizingEventArgs : EventArgs
{
}

public class SwapChainResizedEventArgs : EventArgs
{
}

public sealed class GorgonSwapChain : IDisposable
{
    private readonly GorgonGraphics _graphics;
    private readonly string _name;
    private (FormBorderStyle Border, FormWindowState State)? _windowedStyle;

    public event EventHandler<SwapChainResizingEventArgs>? SwapChainResizing;
    public event EventHandler<SwapChainResizedEventArgs>? SwapChainResized;

    public Control Window { get; }
    public int Width => RenderTargetView.Width;
    public int Height => RenderTargetView.Height;
    public BufferFormat Format { get; }
    public bool IsWindowed { get; private set; } = true;
    public GorgonRenderTarget2DView RenderTargetView { get; private set; }

    private GorgonRenderTarget2DView CreateBackBuffer(int width, int height) =>
        GorgonRenderTarget2DView.CreateRenderTarget(_graphics, new GorgonTexture2DInfo(width, height, Format) { Name = $"{_name} back buffer" });

    private void Window_Resize(object? sender, EventArgs e)
    {
        System.Drawing.Size size = Window.ClientSize;

        if ((size.Width <= 0) || (size.Height <= 0) || ((size.Width == Width) && (size.Height == Height)))
        {
            return;
        }

        SwapChainResizing?.Invoke(this, new SwapChainResizingEventArgs());
        bool wasBound = _graphics.RenderTargets[0] == RenderTargetView;
        RenderTargetView.Dispose();
        RenderTargetView = CreateBackBuffer(size.Width, size.Height);

        if (wasBound)
        {
            _graphics.SetRenderTarget(RenderTargetView, _graphics.DepthStencilView);
        }

        SwapChainResized?.Invoke(this, new SwapChainResizedEventArgs());
    }

    /// <summary>
    /// The interval is ignored and the back buffer is painted at once, unlike Gorgon, which passes
    /// it to the Direct3D present as the number of vertical blanks to wait.
    /// </summary>
    public void Present(int interval = 0)
    {
        _graphics.Statistics.DrawCallCount = 0;

        if (!Window.IsHandleCreated)
        {
            return;
        }

        using System.Drawing.Graphics g = Window.CreateGraphics();
        g.DrawImageUnscaled(RenderTargetView.Bitmap, 0, 0);
    }

    public void EnterFullScreen(BufferFormat format)
    {
        if ((!IsWindowed) || (Window is not Form form))
        {
            return;
        }

        IsWindowed = false;
        _windowedStyle = (form.FormBorderStyle, form.WindowState);
        form.FormBorderStyle = FormBorderStyle.None;
        form.WindowState = FormWindowState.Maximized;
    }

    /// <summary>
    /// The mode's size and the output are ignored, and the format is passed to the overload above.
    /// The form only becomes borderless and maximized on its own screen. Gorgon instead switches
    /// the output to the given video mode.
    /// </summary>
    public void EnterFullScreen(in GorgonVideoMode mode, IGorgonVideoOutputInfo output) => EnterFullScreen(mode.Format);

    public void ExitFullScreen()
    {
        if ((IsWindowed) || (Window is not Form form) || (_windowedStyle is not { } style))
        {
            return;
        }

        form.WindowState = style.State;
        form.FormBorderStyle = style.Border;
        IsWindowed = true;
    }

    public void Dispose()
    {
        Window.Resize -= Window_Resize;
        RenderTargetView.Dispose();
    }

    public GorgonSwapChain(GorgonGraphics graphics, Control window, GorgonSwapChainInfo info)
    {
        _graphics = graphics;
        _name = info.Name;
        Window = window;
        Format = info.Format;
        RenderTargetView = CreateBackBuffer(info.Width, info.Height);
        Window.Resize += Window_Resize;
    }
}
