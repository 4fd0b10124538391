// Part of the stand-in for the graphics library: its frame timing, updated once per loop iteration by
// GorgonApplication.Run. Delta and SecondsSinceStart are scaled by TimeScale (0 pauses them).
using System.Diagnostics;

namespace Gorgon.Timing;

public static class GorgonTiming
{
    private static readonly Stopwatch _timer = Stopwatch.StartNew();
    private static double _lastTime;
    private static double _fpsStart;
    private static int _fpsFrames;

    public static float TimeScale { get; set; } = 1.0f;

    /// <summary>Seconds of the last frame, scaled.</summary>
    public static float Delta { get; private set; }

    /// <summary>Scaled seconds summed over the frames so far.</summary>
    public static float SecondsSinceStart { get; private set; }

    /// <summary>Frames per second, averaged over about a second.</summary>
    public static float FPS { get; private set; }

    internal static void Update()
    {
        double now = _timer.Elapsed.TotalSeconds;
        Delta = (float)(now - _lastTime) * TimeScale;
        _lastTime = now;
        SecondsSinceStart += Delta;

        ++_fpsFrames;
        if (now - _fpsStart >= 1.0)
        {
            FPS = (float)(_fpsFrames / (now - _fpsStart));
            _fpsFrames = 0;
            _fpsStart = now;
        }
    }
}
