// Part of the stand-in for the graphics library: its file system writer, which writes files under a physical write location.
namespace Gorgon.IO;

public interface IGorgonFileSystemWriter<out TStream>
    where TStream : Stream
{
    void Mount();

    TStream OpenStream(string path, FileMode mode);
}

public sealed class GorgonFileSystemWriter : IGorgonFileSystemWriter<Stream>
{
    private readonly string _writeLocation;

    public GorgonFileSystemWriter(IGorgonFileSystem fileSystem, IGorgonFileSystemNotifier? notifier, string writeLocation) => _writeLocation = writeLocation;

    /// <summary>Creates the write location.</summary>
    public void Mount() => Directory.CreateDirectory(_writeLocation);

    /// <summary>Opens a stream for writing to the virtual path, below the write location.</summary>
    public Stream OpenStream(string path, FileMode mode)
    {
        string physicalPath = Path.Combine(_writeLocation, path.Replace('\\', '/').TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        Directory.CreateDirectory(Path.GetDirectoryName(physicalPath));
        return new FileStream(physicalPath, mode, FileAccess.Write);
    }
}
