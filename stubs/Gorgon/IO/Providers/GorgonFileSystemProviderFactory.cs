// Part of the stand-in for the graphics library: its file system provider interface and the factory that
// loads a provider from a plug-in assembly.
using Gorgon.Diagnostics;
using Gorgon.PlugIns;

namespace Gorgon.IO.Providers;

public interface IGorgonFileSystemProvider;

public sealed class GorgonFileSystemProviderFactory(GorgonMefPlugInCache plugInCache, IGorgonLog log)
{
    /// <summary>Loads the assembly at the path and creates the named provider type; throws if either is missing.</summary>
    public IGorgonFileSystemProvider CreateProvider(string plugInAssemblyPath, string providerTypeName)
    {
        Type type = plugInCache.LoadAssembly(plugInAssemblyPath).GetType(providerTypeName, true);
        log.Print($"Creating file system provider '{providerTypeName}'.", LoggingLevel.Simple);
        return (IGorgonFileSystemProvider)Activator.CreateInstance(type);
    }
}
