using System.IO;
using Gorgon.Graphics.Core;
using Gorgon.IO;
using Gorgon.Renderers;
using Newtonsoft.Json;

namespace SpacePewPew.Mapping.IO;

/// <summary>
/// An interface used to load ".map" files.
/// </summary>
public interface IMapLoader
{
    #region Properties.
    /// <summary>
    /// Property for the current list of JSON converters to use.
    /// </summary>
    IReadOnlyList<JsonConverter> JsonConverters
    {
        // Converters used when reading map JSON; they must cover every custom type the map data
        // uses.
        get;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to retrieve the list of dependency names and their types for the map content.
    /// </summary>
    /// <param name="mapFilePath">The path to the map content file.</param>
    /// <param name="loader">The content loader.</param>
    /// <returns>The list of dependencies.</returns>
    /// <remarks>
    /// <para>
    /// This will parse the map and return the list of required shaders, sprites and other content for the map.
    /// </para>
    /// </remarks>
    IReadOnlyDictionary<string, IReadOnlyList<string>> GetDependencies(string mapFilePath, IGorgonContentLoader loader);

    /// <summary>
    /// Function to load a JSON data structure from a map file.
    /// </summary>
    /// <typeparam name="T">The type of data to return.</typeparam>
    /// <param name="file">The file to read.</param>
    /// <returns>The data for the file.</returns>
    T GetMapData<T>(string file)
        where T : class, new();

    /// <summary>
    /// Function to determine if a file exists or not.
    /// </summary>
    /// <param name="path">The path with the file name.</param>
    /// <returns><b>true</b> if the file exists, <b>false</b> if not.</returns>
    bool FileExists(string path);

    /// <summary>
    /// Function to create a new content loader.
    /// </summary>
    /// <param name="renderer">The 2D renderer used for creating shaders and other objects with dependencies.</param>
    /// <param name="textureCache">The texture cache for loaded textures.</param>
    /// <returns>A loader containing the content.</returns>
    IGorgonContentLoader CreateContentLoader(Gorgon2D renderer, GorgonTextureCache<GorgonTexture2D> textureCache);

    /// <summary>
    /// Function to retrieve a write stream to write data out to a map file.
    /// </summary>
    /// <param name="path">The path to the file to write .</param>
    /// <returns>A stream with write permissions.</returns>
    Stream GetWriteStream(string path);
    #endregion
}
