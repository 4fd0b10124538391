// Part of the stand-in for the graphics library: its exception-handling extension.
namespace Gorgon.Diagnostics;

public static class GorgonExceptionExtensions
{
    /// <summary>Logs the exception, then passes it to the handler.</summary>
    public static void Catch(this Exception ex, Action<Exception> handler, IGorgonLog log)
    {
        log.LogException(ex);
        handler(ex);
    }
}
