using Gorgon.Editor.Converters;
using Gorgon.Graphics.Core;
using Gorgon.IO;
using Gorgon.Renderers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DN = Gorgon.Diagnostics.Debug;
using SpacePewPew.Converters;

namespace SpacePewPew.Mapping.IO;

/// <summary>
/// Functionality to interact with a map file stored on a V3 file system.
/// </summary>
public sealed class VfsMapLoader
    : IMapLoader
{
    /// <summary>
    /// The renderer used for texture handling.
    /// </summary>
    private readonly Gorgon2D _renderer;

    /// <summary>
    /// The file system containing the map.
    /// </summary>
    private readonly IGorgonFileSystem _fileSystem;

    /// <summary>
    /// The writer used to write map data to the file system.
    /// </summary>
    private readonly IGorgonFileSystemWriter<Stream> _fileSystemWriter;

    /// <summary>
    /// The JSON converters used for serializing the map.
    /// </summary>
    private static readonly JsonConverter[] _jsonConverters =
    {
        new JsonSharpDxRectConverter(),
        new JsonNullableRectFConverter(),
        new JsonVector2Converter(),
        new JsonVector3Converter(),
        new JsonGorgonColorConverter(),
        new JsonGorgonNullableColorConverter(),
        new JsonBlendModeConverter(),
        new JsonBufferFormatConverter()
    };

    /// <summary>
    /// Property to return the JSON converters to use for the map file.
    /// </summary>
    public IReadOnlyList<JsonConverter> JsonConverters => _jsonConverters;

    /// <summary>
    /// A function to test if a file exists.
    /// </summary>
    /// <param name="path">The path on the virtual file system to the file.</param>
    /// <returns><b>true</b> if the file exists, or <b>false</b> if not.</returns>
    public bool FileExists(string path) => _fileSystem.GetFile(path) is not null;

    /// <summary>
    /// A function to return the dependencies of a given file on the file system.
    /// </summary>
    /// <param name="mapFilePath">The path to the map file on the file system to evaluate.</param>
    /// <param name="loader">The content loader used to acquire the map dependency data.</param>
    /// <returns>A list of paths to files that the map asset depends on, sorted by tagged content.</returns>
    /// <remarks>
    /// <para>
    /// This will retrieve the dependent file paths, with each path belonging to a certain type of content.
    /// </para>
    /// <para>
    /// Given a map asset, this method will return the list of paths to the textures, fonts, effects, etc... that are used by that map.
    /// </para>
    /// </remarks>
    public IReadOnlyDictionary<string, IReadOnlyList<string>> GetDependencies(string mapFilePath, IGorgonContentLoader loader) => loader.GetDependencyFiles(mapFilePath)
                                                                                                                                          .ToDictionary(k => k.Key,
                                                                                                                                                        v => (IReadOnlyList<string>)v.Value.Select(item => item.FullPath)
                                                                                                                                                              .ToArray());

    /// <summary>
    /// A function to retrieve decoded map data from the specified JSON file path.
    /// </summary>
    /// <typeparam name="T">The type of object to retrieve.</typeparam>
    /// <param name="filePath">The path to the map data on the file system.</param>
    /// <returns>The deserialized <typeparamref name="T"/> object for the map.</returns>
    public T GetMapData<T>(string filePath)
        where T : class, new()
	{
	    // A fresh serializer is built for each call, so the converters are added to a new
	    // collection every time and never accumulate on a shared instance.
	    var serializer = new JsonSerializer();

		// GetFile returns null for a missing path, which is what FileExists tests; here a missing
		// file is not checked and fails when the stream is opened.
		IGorgonVirtualFile file = _fileSystem.GetFile(filePath);

		using (Stream stream = file.OpenStream())
		using (var sreader = new StreamReader(stream))
		using (var reader = new JsonTextReader(sreader))
	    {
		    // The converters must be registered before Deserialize runs so that rectangles,
		    // vectors, colors, blend modes and buffer formats in the map file are read with the
		    // custom formats.
		    for(int i = 0; i < _jsonConverters.Length; ++i)
		    {
			    serializer.Converters.Add(_jsonConverters[i]);
		    }

            try
		    {
                // Deserialize returns null for a JSON document whose top-level value is the
                // literal null.
                T? result = serializer.Deserialize<T>(reader);

                // A null result is reported as an IOException, the same as a malformed file, so
                // callers handle a single failure type.
                if (result is null)
                {
	                throw new IOException($"Could not deserialize map data for '{file.FullPath}'.");
                }

                return result;
            }
            catch (JsonException ex)
		    {
			    // JSON errors, including missing properties that are marked Required, are wrapped
			    // as IOException with the file path, and the original exception is kept as the
			    // inner exception.
			    throw new IOException($"Could not deserialize map data for '{file.FullPath}'.", ex);
		    }
	    }
    }

    /// <summary>
    /// Function to create a content loader for the map.
    /// </summary>
    /// <param name="renderer">The renderer for the main layer.</param>
    /// <param name="textureCache">The texture cache to use when loading.</param>
    /// <returns>A new <see cref="IGorgonContentLoader"/> object.</returns>
    public IGorgonContentLoader CreateContentLoader(Gorgon2D renderer, GorgonTextureCache<GorgonTexture2D> textureCache) =>
        _fileSystem.CreateContentLoader(renderer, textureCache);

    /// <summary>
    /// A function to return a writable stream to the file system.
    /// </summary>
    /// <param name="path">The path to the folder to create the stream in.</param>
    /// <returns>The stream that will be used to write map data.</returns>
    public Stream GetWriteStream(string path) => _fileSystemWriter.OpenStream(path, FileMode.Create);

    /// <summary>
    /// Initializes a new instance of the <see cref="VfsMapLoader"/> class.
    /// </summary>
    /// <param name="fileSystem">The file system to use to load the map.</param>
    /// <param name="renderer">The renderer to use for texture handling.</param>
    public VfsMapLoader(IGorgonFileSystem fileSystem, Gorgon2D renderer)
    {
	    _fileSystem = fileSystem;
	    _renderer = renderer;

	    // The writer's write area is the parent directory of the first mount point's physical
	    // path. The file system must have at least one mount point, or First() throws.
	    _fileSystemWriter = new GorgonFileSystemWriter(_fileSystem,
	                                                   _fileSystem as IGorgonFileSystemNotifier,
	                                                   $@"{Path.GetDirectoryName(_fileSystem.MountPoints.First().PhysicalPath).FormatDirectory(Path.DirectorySeparatorChar)}");
        // The writer has to be mounted before GetWriteStream can open streams through it.
        _fileSystemWriter.Mount();
    }
}
