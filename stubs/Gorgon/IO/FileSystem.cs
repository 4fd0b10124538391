// Part of the stand-in for the graphics library: its virtual file system. A mount indexes a physical folder
// under "/"; virtual paths are looked up ignoring case, and later mounts win.
using Gorgon.Diagnostics;
using Gorgon.IO.Providers;

namespace Gorgon.IO;

public interface IGorgonVirtualFile
{
    string FullPath { get; }

    Stream OpenStream();
}

public interface IGorgonFileSystemNotifier;

public interface IGorgonFileSystem
{
    IReadOnlyList<GorgonFileSystemMountPoint> MountPoints { get; }

    GorgonFileSystemMountPoint Mount(string physicalPath);

    /// <summary>Returns the file at the virtual path, or null if there is none.</summary>
    IGorgonVirtualFile? GetFile(string path);
}

public sealed class GorgonFileSystemMountPoint(string physicalPath)
{
    /// <summary>The full path of the mounted folder, with a trailing separator.</summary>
    public string PhysicalPath { get; } = physicalPath;
}

public sealed class GorgonFileSystem : IGorgonFileSystem, IGorgonFileSystemNotifier
{
    private sealed class VirtualFile(string fullPath, string physicalPath) : IGorgonVirtualFile
    {
        public string FullPath { get; } = fullPath;

        public Stream OpenStream() => File.OpenRead(physicalPath);
    }

    private readonly List<GorgonFileSystemMountPoint> _mountPoints = [];
    private readonly Dictionary<string, VirtualFile> _files = new(StringComparer.OrdinalIgnoreCase);
    private readonly IGorgonLog _log;

    // The provider reads nothing here: folders are mounted by the file system itself.
    public GorgonFileSystem(IGorgonFileSystemProvider provider, IGorgonLog log) => _log = log;

    public IReadOnlyList<GorgonFileSystemMountPoint> MountPoints => _mountPoints;

    public GorgonFileSystemMountPoint Mount(string physicalPath)
    {
        string root = Path.GetFullPath(physicalPath).FormatDirectory(Path.DirectorySeparatorChar);

        if (!Directory.Exists(root))
        {
            throw new DirectoryNotFoundException($"The folder '{root}' does not exist.");
        }

        foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
        {
            string virtualPath = ToVirtualPath(file.Substring(root.Length));
            _files[virtualPath] = new VirtualFile(virtualPath, file);
        }

        var mountPoint = new GorgonFileSystemMountPoint(root);
        _mountPoints.Add(mountPoint);
        _log.Print($"Mounted '{root}' as '/'.", LoggingLevel.Simple);
        return mountPoint;
    }

    public IGorgonVirtualFile? GetFile(string path) => _files.TryGetValue(ToVirtualPath(path), out VirtualFile? file) ? file : null;

    private static string ToVirtualPath(string path) => "/" + path.Replace('\\', '/').TrimStart('/');
}

public static class GorgonFileSystemExtensions
{
    /// <summary>Uses the given separator throughout the path and ends it with one.</summary>
    public static string FormatDirectory(this string path, char directorySeparator)
    {
        path = path.Replace('\\', directorySeparator).Replace('/', directorySeparator);
        return path.EndsWith(directorySeparator.ToString()) ? path : path + directorySeparator;
    }
}
