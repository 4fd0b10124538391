// In-process engine host, joined as TestApp/src/Program.cs joins it (plain Form in place of FormMain).
//   using var host = EngineHost.Start();          // boot, load /TestMap.spacePpMap, then Attach()
//   host.RunUntil(() => cond, maxFrames);          // frames through GorgonApplication.Run + PewPew.Run's Idle; true if cond held
//   host.Map, host.PewPew, host.Provider, host.Loader, host.FileSystem, host.Renderer, host.Input, host.Frames
//   host.Ship("Player"), host.Code<EngineComponent>("Player"), host.Modules<T>() (code modules by type)
//   host.Key("keydown w", Keys.W)                  // xdotool, then waits until Input sees W down ("keyup w": up); Dispose releases a key left down
//   host.Mouse("mousedown 1", MouseButtons.Left, point)  // cursor to a point in the form, then waits until Input sees the button so
//   host.StopAi()                                  // disables the AI scripts, so no ship but the player moves or shoots
// EngineHost.Await(() => task) runs an engine task as the program's Load handler does: on the UI thread, pumping messages.
// EngineHost.Start(attach: false) stops after the map load; host.Attach() then runs SetMode (appsettings Resolution) and SetMap.
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.IO;
using Gorgon.IO.Providers;
using Gorgon.PlugIns;
using Gorgon.Renderers;
using Gorgon.Timing;
using Gorgon.UI;
using Newtonsoft.Json;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.IO;
using SpacePewPew.Mapping.Resources;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpacePewPew.Tests;

public sealed class EngineHost : IDisposable
{
    private readonly List<(Process Process, string Args)> _keys = [];
    private bool _disposed;

    // Held open for the whole run, so that the X server does not reset whenever its last client leaves: Mono's Windows
    // Forms closes a first connection just before it opens its own, and on a busy machine the server drops a connection
    // made while it resets (the first Form fails with "Could not open display"). The programs ProgramTests starts come and go.
    internal static readonly IntPtr Display;

    static EngineHost() => Display = XOpenDisplay(IntPtr.Zero);

    [DllImport("libX11.so.6")]
    private static extern IntPtr XOpenDisplay(IntPtr name);

    public static string OutDir => AppDomain.CurrentDomain.BaseDirectory;

    public Form Form { get; } = new() { Text = "EngineHost" };
    public GorgonMefPlugInCache PlugIns { get; } = new(GorgonApplication.Log);
    public IGorgonFileSystemProvider FileSystemProvider { get; private set; } = null!;
    public IGorgonFileSystem FileSystem { get; private set; } = null!;
    public GorgonGraphics Graphics { get; private set; } = null!;
    public Gorgon2D Renderer { get; private set; } = null!;
    public Input Input { get; private set; } = null!;
    public PewPew PewPew { get; private set; } = null!;
    public VfsMapLoader Loader { get; private set; } = null!;
    public MapProvider Provider { get; private set; } = null!;
    public Map Map { get; private set; } = null!;
    public IMapResources Resources { get; private set; } = null!;
    public int Frames { get; private set; }

    public Ship Ship(string name) => Map.Ships.First(item => item.Name == name);

    public T Code<T>(string entityName) where T : CodeBehindComponent => Map.Entities.First(item => item.Name == entityName).GetCode<T>()!;

    public IEnumerable<T> Modules<T>() where T : CodeBehindComponent => Map.Entities.SelectMany(item => item.Code).OfType<T>();

    public void StopAi()
    {
        foreach (CodeBehindComponent module in Modules<CodeBehindComponent>().Where(item => item is TestApp.AiShipTest or TestApp.AiShipTest2))
        {
            module.IsEnabled = false;
        }
    }

    public static EngineHost Start(bool attach = true)
    {
        var host = new EngineHost();
        try
        {
            host.Boot();
            if (attach)
            {
                host.Attach();
            }
        }
        catch
        {
            host.Dispose();
            throw;
        }
        return host;
    }

    private void Boot()
    {
        GorgonTiming.TimeScale = 1.0f;
        Form.CreateControl();
        // Frames run through GorgonApplication.Run, which closes its form at the end; the host keeps it for the next run.
        Form.FormClosing += (_, e) => e.Cancel = !_disposed;

        var factory = new GorgonFileSystemProviderFactory(PlugIns, GorgonApplication.Log);
        FileSystemProvider = factory.CreateProvider(Path.Combine(OutDir, "plugins", "Gorgon.FileSystem.GorPack.dll"), "Gorgon.IO.GorPack.GorPackProvider");
        FileSystem = new GorgonFileSystem(FileSystemProvider, GorgonApplication.Log);
        FileSystem.Mount(Path.Combine(OutDir, "Data"));

        IGorgonVideoAdapterInfo adapter = GorgonGraphics.EnumerateAdapters(false).OrderByDescending(item => item.FeatureSet).First();
        Graphics = new GorgonGraphics(adapter, log: GorgonApplication.Log);
        Renderer = new Gorgon2D(Graphics);
        Input = new Input(Form);
        PewPew = new PewPew(Form, Renderer, Input);

        Loader = new VfsMapLoader(FileSystem, Renderer);
        Provider = new MapProvider(Renderer, Loader);
        (Map, Resources) = Await(() => Provider.LoadAsync("/TestMap.spacePpMap"));
    }

    /// <summary>Runs an engine task under the Windows Forms context, as the program's Load handler does, and waits for it.</summary>
    public static T Await<T>(Func<Task<T>> start)
    {
        SynchronizationContext? previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        try
        {
            Task<T> task = start();
            while (!task.IsCompleted)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }
            return task.GetAwaiter().GetResult();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    public void Attach()
    {
        TestApp.Config config = JsonConvert.DeserializeObject<TestApp.Config>(File.ReadAllText(Path.Combine(OutDir, "appsettings.json")))!;
        var mode = new GorgonVideoMode(config.Resolution.Width, config.Resolution.Height, BufferFormat.R8G8B8A8_UNorm);
        PewPew.SetMode(ref mode, false);
        PewPew.SetMap(Map, Resources);
    }

    /// <summary>Runs frames until <paramref name="condition"/> holds after a frame, or <paramref name="maxFrames"/> frames ran.</summary>
    public bool RunUntil(Func<bool> condition, int maxFrames = 600)
    {
        PewPew.Run();
        Func<bool> idle = GorgonApplication.IdleMethod!;
        int count = 0;
        bool met = false;
        GorgonApplication.IdleMethod = () =>
        {
            bool result = idle();
            ++Frames;
            met = condition();
            if (!result || met || ++count >= maxFrames)
            {
                GorgonApplication.Quit();
            }
            return result;
        };

        SynchronizationContext? context = SynchronizationContext.Current;
        try
        {
            GorgonApplication.Run(Form);
        }
        finally
        {
            PewPew.Stop();
            SynchronizationContext.SetSynchronizationContext(context);
        }
        return met;
    }

    /// <summary>Presses or releases a key with xdotool (e.g. "keydown w" or "keyup w"), then waits until the engine's input sees <paramref name="key"/> so.</summary>
    public void Key(string args, Keys key)
    {
        var process = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false })!;
        _keys.Add((process, args));
        process.WaitForExit();
        bool down = args.StartsWith("keydown");
        WaitFor(() => Input.IsKeyPressed(key) == down, args);
    }

    /// <summary>Puts the cursor at <paramref name="at"/> in the form and presses or releases a button with xdotool ("mousedown 1" or "mouseup 1"), then waits until the engine's input sees <paramref name="button"/> so.</summary>
    public void Mouse(string args, MouseButtons button, System.Drawing.Point at)
    {
        System.Drawing.Point screen = Form.PointToScreen(at);
        Process.Start(new ProcessStartInfo("xdotool", $"mousemove {screen.X} {screen.Y} {args}") { UseShellExecute = false })!.WaitForExit();
        bool down = args.StartsWith("mousedown");
        WaitFor(() => Input.IsMouseButtonPressed(button) == down, args);
    }

    // Waits until the input sees what 'xdotool args' did. Window messages are pumped, as the mouse buttons come from them.
    private static void WaitFor(Func<bool> reached, string args)
    {
        var watch = Stopwatch.StartNew();
        while (!reached())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 30, $"'xdotool {args}' never reached the input state.");
            Application.DoEvents();
            Thread.Sleep(1);
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;

        foreach ((Process process, string args) in _keys)
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            string[] down = args.Split(' ').SkipWhile(item => item != "keydown").Skip(1).Take(1).ToArray();
            if (down.Length > 0)
            {
                Process.Start(new ProcessStartInfo("xdotool", "keyup " + down[0]) { UseShellExecute = false })!.WaitForExit(5000);
            }
            process.Dispose();
        }

        GorgonTiming.TimeScale = 1.0f;
        PewPew?.Dispose();
        Resources?.Dispose();
        Renderer?.Dispose();
        Input?.Dispose();
        Graphics?.Dispose();
        PlugIns.Dispose();
        Form.Dispose();
    }
}
