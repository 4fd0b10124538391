/*
 * Each test runs TestApp.exe under mono in its own temporary copy of the output folder and drives
 * it from outside, like a user would. The constructor copies the top-level files and the Data and
 * plugins subtrees into that folder. Start launches the app there and gathers its stderr on a
 * background thread. Tests find windows by exact title through xdotool, wait for a "Done." or
 * "Error" window, and then check the app's log file, screenshots and exit code. Closing sends an
 * X11 client message over the display EngineHost opened, and Dispose kills a still-running app and
 * deletes the folder.
 */
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SpacePewPew.Tests;

// Runs TestApp.exe as a user does (a copy in a temporary folder, under the display of xvfb-run) and reads its log.
public sealed class ProgramTests : IDisposable
{
    /// <summary>
    /// The X display from EngineHost, shared by every XInternAtom, XSendEvent and XFlush call in
    /// SendDeleteWindow.
    /// </summary>
    private static readonly IntPtr Display = EngineHost.Display;
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own uniquely named copy of
    /// the program.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "pewpew-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// ErrorDataReceived fires on another thread, so every read and write of this buffer takes a
    /// lock on it.
    /// </summary>
    private readonly StringBuilder _stderr = new();
    private Process? _app;

    public ProgramTests()
    {
        // Fails early when no X display could be opened, before any files are copied.
        Assert.NotEqual(IntPtr.Zero, Display);
        string bin = AppDomain.CurrentDomain.BaseDirectory;
        // BaseDirectory ends with '/', so it is trimmed before comparing it with the parent folder
        // of top-level files; files in other subfolders are skipped.
        foreach (string file in Directory.EnumerateFiles(bin, "*", SearchOption.AllDirectories)
                                         .Where(f => Path.GetDirectoryName(f) == bin.TrimEnd('/') || f.Contains("/Data/") || f.Contains("/plugins/")))
        {
            // Keeps the path relative to bin; for example, bin "/out/" and
            // "/out/Data/TestMap.spacePpMap" give "Data/TestMap.spacePpMap" under _dir.
            string target = Path.Combine(_dir, file.Substring(bin.Length).TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
    }

    private string Log
    {
        get
        {
            // The app writes this log in its working directory, which is the copied folder.
            string path = Path.Combine(_dir, "TestApp.log");
            if (!File.Exists(path))
            {
                // Before the app creates the log, this returns an empty text, so Has fails with
                // its own message and not with a file exception.
                return string.Empty;
            }
            // FileShare.ReadWrite lets the log be read while the running app still holds it open
            // for writing.
            using var reader = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }
    }

    private string Stderr
    {
        get { lock (_stderr) return _stderr.ToString(); }
    }

    private void Start()
    {
        // The copy is the working directory, so relative paths such as appsettings.json, Data and
        // the log resolve inside _dir.
        _app = Process.Start(new ProcessStartInfo("mono", "TestApp.exe")
        {
            WorkingDirectory = _dir, UseShellExecute = false, RedirectStandardError = true
        })!;
        _app.ErrorDataReceived += (_, e) => { lock (_stderr) _stderr.AppendLine(e.Data); };
        // Reading starts only after the handler is attached, so no early line is missed.
        _app.BeginErrorReadLine();
    }

    private static string Xdo(string args)
    {
        using Process p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true })!;
        // Stdout is read to its end before WaitForExit, so a full pipe cannot stall xdotool.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return output.Trim();
    }

    // Polls until the condition holds or the seconds run out.
    private static bool Until(Func<bool> condition, double seconds)
    {
        // The condition is checked before any sleep, so a condition that already holds returns
        // true at once. After that the loop polls every 100 ms and returns false once the time
        // runs out.
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            Thread.Sleep(100);
        }
        return true;
    }

    // The window named exactly so (the main form, a label, a message box), or an empty string.
    private static string Window(string name) => Xdo($"search --name \"^{name}$\"").Split('\n')[0];

    private void StartAndAwaitMap()
    {
        Start();
        // Stops on success, on an error box, or when the process has already died, with a
        // 60-second limit.
        Until(() => Window("Done\\.") != string.Empty || Window("Error") != string.Empty || _app!.HasExited, 60);
        // Needs the Done window, no Error window and a live process all at once; the message
        // carries the log and stderr.
        Assert.True(Window("Done\\.") != string.Empty && Window("Error") == string.Empty && !_app!.HasExited, "The loading status never said Done:\n" + Log + Stderr);
        // The main form's window is titled exactly "TestApp".
        Assert.NotEqual(string.Empty, Window("TestApp"));
    }

    private static void Has(string text, string part) => Assert.True(text.Contains(part), $"'{part}' is missing from:\n{text}");

    private static void Lacks(string text, string part) => Assert.False(text.Contains(part), $"'{part}' is found in:\n{text}");

    // The main window's picture, as the screen shows it.
    private static byte[] Screenshot()
    {
        // With --shell, xdotool prints KEY=VALUE lines such as X=, Y=, WIDTH= and HEIGHT=; each
        // line is split at '=' and its value is parsed as an int.
        Dictionary<string, int> geometry = Xdo($"getwindowgeometry --shell {Window("TestApp")}").Split('\n')
                                               .Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]));
        using var bitmap = new Bitmap(geometry["WIDTH"], geometry["HEIGHT"]);
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            // Copies the screen area at the window's position and size, so the capture is what the
            // X server shows there.
            g.CopyFromScreen(geometry["X"], geometry["Y"], 0, 0, bitmap.Size);
        }
        using var stream = new MemoryStream();
        // Saving as BMP gives uncompressed pixels, so equal byte arrays mean identical pictures.
        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
        return stream.ToArray();
    }

    [Fact]
    public void Start_LoadsTheMapAndRunsFrames()
    {
        StartAndAwaitMap();

        string log = Log;
        // The mount line holds the absolute temp path, which shows the app read Data from its own
        // copy.
        Has(log, "Mounted '" + _dir + "/Data/' as '/'.");
        Has(log, "Loading map '/TestMap.spacePpMap'...");
        Has(log, "Loading ship '/Ships/Player.ppMapShip'...");
        Has(log, "Loading layer 'Starfield'...");
        // Frames keep coming: the picture (stats overlay, moving ships) keeps changing.
        byte[] last = Screenshot();
        for (int i = 0; i < 3; ++i)
        {
            // The left operand still holds the previous shot when the right one takes a new shot
            // and stores it in last, so each poll compares two successive shots; three changes in
            // a row are required, each within 10 s.
            Assert.True(Until(() => !Enumerable.SequenceEqual(last, last = Screenshot()), 10), "The window's picture stopped changing.");
        }
        Assert.False(_app!.HasExited, Log + Stderr);
        Lacks(Log, "EXCEPTION");
        Assert.Equal(string.Empty, Window("Error"));
    }

    [Theory]
    [InlineData("{ \"DataLocation\": \"NoSuchFolder\" }", "NoSuchFolder/' does not exist.")]
    [InlineData("{ \"Resolution\": { \"Width\": 640, \"Height\": 480 } }", "Required property 'DataLocation' not found")]
    public void Start_WithBadSettings_ShowsTheErrorAndExits(string settings, string error)
    {
        // Overwrites the copied settings before start: one case names a missing data folder, the
        // other leaves out DataLocation.
        File.WriteAllText(Path.Combine(_dir, "appsettings.json"), settings);
        Start();

        // Also stops waiting when the process exits, so the log check below still reports what
        // happened.
        Assert.True(Until(() => Window("Error") != string.Empty || _app!.HasExited, 30), "No error box: " + Log + Stderr);
        Has(Log, error);
        // Return dismisses the error box, after which the program should end by itself.
        Xdo($"key --window {Window("Error")} Return");
        Assert.True(_app!.WaitForExit(20000), "The program did not exit after the error box.");
        // The parameterless WaitForExit also waits for the asynchronous stderr handler to finish,
        // so Stderr is complete before it is checked.
        _app.WaitForExit();
        Lacks(Stderr, "Unhandled");
        // Exit code 0 is expected even after a settings error was shown.
        Assert.Equal(0, _app.ExitCode);
    }

    [Fact]
    public void Shutdown_ClosingTheWindow_ExitsCleanly()
    {
        StartAndAwaitMap();

        SendDeleteWindow(Window("TestApp"));

        Assert.True(_app!.WaitForExit(20000), "The program did not exit after its window was closed.");
        _app.WaitForExit();
        Lacks(Stderr, "Exception");
        Assert.Equal(0, _app.ExitCode);
    }

    public void Dispose()
    {
        // Kills the app only if it is still running, waiting up to 5 s so its files are released
        // before the folder is deleted.
        if (_app is { HasExited: false })
        {
            _app.Kill();
            _app.WaitForExit(5000);
        }
        _app?.Dispose();
        Directory.Delete(_dir, true);
    }

    // What a window manager sends when the user clicks the close button: WM_PROTOCOLS with WM_DELETE_WINDOW.
    private static void SendDeleteWindow(string window)
    {
        // xdotool prints window ids in decimal, so the id is parsed into the event's window
        // handle; both atoms are interned on the shared display.
        var e = new XClientMessageEvent
        {
            Type = 33, Window = (IntPtr)long.Parse(window), MessageType = XInternAtom(Display, "WM_PROTOCOLS", false), Format = 32,
            Data0 = XInternAtom(Display, "WM_DELETE_WINDOW", false)
        };
        // With propagate false and an empty event mask, Xlib delivers the event to the client that
        // created the window, which is the app.
        XSendEvent(Display, e.Window, false, IntPtr.Zero, ref e);
        // No later Xlib call would flush the queued request, so it is flushed here.
        XFlush(Display);
    }

    /// <summary>
    /// Sequential layout keeps the fields in Xlib's order; Data0 to Data4 are the message's five
    /// long-sized data slots.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 192)]
    private struct XClientMessageEvent
    {
        public int Type;
        public IntPtr Serial;
        public int SendEvent;
        public IntPtr Display, Window, MessageType;
        public int Format;
        public IntPtr Data0, Data1, Data2, Data3, Data4;
    }

    [DllImport("libX11.so.6")]
    private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);

    [DllImport("libX11.so.6")]
    private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);

    [DllImport("libX11.so.6")]
    private static extern int XFlush(IntPtr display);
}
