// Stand-in for the GorPack packed-file provider plug-in. It reads no packed files: the data location is a
// folder, which the file system mounts itself.
using Gorgon.IO.Providers;

namespace Gorgon.IO.GorPack;

public sealed class GorPackProvider : IGorgonFileSystemProvider;
