// Part of the stand-in for the graphics library: its plug-in cache, which loads plug-in assemblies by path.
using System.Reflection;
using Gorgon.Diagnostics;

namespace Gorgon.PlugIns;

public sealed class GorgonMefPlugInCache(IGorgonLog log) : IDisposable
{
    internal Assembly LoadAssembly(string path)
    {
        log.Print($"Loading plug-in assembly '{path}'.", LoggingLevel.Simple);
        return Assembly.LoadFrom(path);
    }

    // Loaded assemblies cannot be unloaded from the application domain, so there is nothing to release.
    public void Dispose()
    {
    }
}
