// Part of the stand-in for the graphics library's platform: Application.SetHighDpiMode and HighDpiMode,
// which newer Windows Forms has and Mono's lacks. Mono has no per-process DPI modes, so none is set and
// the call reports false, as Windows Forms does when it cannot change the mode.
namespace System.Windows.Forms;

public enum HighDpiMode
{
    PerMonitorV2
}

public static class HighDpiModeExtensions
{
    extension(Application)
    {
        public static bool SetHighDpiMode(HighDpiMode mode) => false;
    }
}
