// Part of the stand-in for the graphics library: its log (a file beside the program, echoed to stderr).
namespace Gorgon.Diagnostics;

public enum LoggingLevel
{
    Simple,
    Intermediate,
    Verbose
}

public interface IGorgonLog
{
    void Print(string message, LoggingLevel level, params object[] args);

    void LogException(Exception ex);
}

public sealed class GorgonLog : IGorgonLog
{
    /// <summary>A log that writes nothing.</summary>
    public static IGorgonLog NullLog { get; } = new GorgonLog(null);

    private readonly bool _enabled;
    private readonly StreamWriter? _file;

    internal GorgonLog(string? path)
    {
        if (path is null)
        {
            return;
        }

        _enabled = true;
        try
        {
            _file = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Console.Error.WriteLine($"Cannot write the log file '{path}': {ex.Message}");
        }
    }

    /// <summary>
    /// The level is ignored in this stub, so every message is written. The library's log filters
    /// messages against its own logging level.
    /// </summary>
    public void Print(string message, LoggingLevel level, params object[] args) => Write(args is { Length: > 0 } ? string.Format(message, args) : message);

    public void LogException(Exception ex) => Write($"EXCEPTION: {ex}");

    private void Write(string text)
    {
        if (!_enabled)
        {
            return;
        }

        string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {text}";
        lock (this)
        {
            _file?.WriteLine(line);
            Console.Error.WriteLine(line);
        }
    }
}
