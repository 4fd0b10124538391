// Part of the stand-in for the graphics library: the content loader (file dependencies from /dependencies.json,
// textures from .dds files, sprites from .gorSprite JSON, animations from .gorAnim JSON) and its factory extension.
using Gorgon.Animation;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Graphics.Imaging.Codecs;
using Gorgon.Renderers;
using Newtonsoft.Json.Linq;
using SharpDX;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;
using Vector4 = System.Numerics.Vector4;

namespace Gorgon.IO;

public interface IGorgonContentLoader
{
    GorgonTextureCache<GorgonTexture2D> TextureCache { get; }

    IReadOnlyDictionary<string, IReadOnlyList<IGorgonVirtualFile>> GetDependencyFiles(string path);

    Task<GorgonTexture2D> LoadTextureAsync(string path, bool useCache);

    Task<GorgonSprite> LoadSpriteAsync(string path);

    Task<IGorgonAnimation> LoadAnimationAsync(string path);
}

public static class GorgonContentLoaderExtensions
{
    public static IGorgonContentLoader CreateContentLoader(this IGorgonFileSystem fileSystem, Gorgon2D renderer, GorgonTextureCache<GorgonTexture2D> textureCache) =>
        new ContentLoader(fileSystem, renderer, textureCache);
}

internal sealed class ContentLoader : IGorgonContentLoader
{
    private readonly IGorgonFileSystem _fileSystem;
    private readonly Gorgon2D _renderer;
    // The dependencies of every file: { "<path>": { "<group>": ["<path>", ...] } }.
    private readonly Lazy<JObject> _dependencies;

    public GorgonTextureCache<GorgonTexture2D> TextureCache { get; }

    private IGorgonVirtualFile GetFile(string path) => _fileSystem.GetFile(path) ?? throw new FileNotFoundException($"The file '{path}' was not found.", path);

    private JObject ReadJson(string path)
    {
        using var reader = new StreamReader(GetFile(path).OpenStream());
        return JObject.Parse(reader.ReadToEnd());
    }

    private static float F(JToken? token, string name, float defaultValue = 0) => (float?)token?[name] ?? defaultValue;

    private static Vector2 V2(JToken? token, float defaultValue = 0) => new(F(token, "X", defaultValue), F(token, "Y", defaultValue));

    private static RectangleF Rect(JToken? token) => new(F(token, "X"), F(token, "Y"), F(token, "Width", 1), F(token, "Height", 1));

    private static GorgonColor Color(JToken? token) => new(F(token, "R", 1), F(token, "G", 1), F(token, "B", 1), F(token, "A", 1));

    public IReadOnlyDictionary<string, IReadOnlyList<IGorgonVirtualFile>> GetDependencyFiles(string path)
    {
        var result = new Dictionary<string, IReadOnlyList<IGorgonVirtualFile>>(StringComparer.OrdinalIgnoreCase);

        if (_dependencies.Value.GetValue(path, StringComparison.OrdinalIgnoreCase) is JObject groups)
        {
            foreach (JProperty group in groups.Properties())
            {
                result[group.Name] = group.Value.Select(item => GetFile((string)item!)).ToArray();
            }
        }

        return result;
    }

    private GorgonTexture2D LoadTexture(string path, bool useCache = true)
    {
        IGorgonVirtualFile file = GetFile(path);

        GorgonTexture2D Load()
        {
            using Stream stream = file.OpenStream();
            // The DDS codec is always used, whatever the file is. Gorgon picks the codec that the
            // file's metadata names.
            return GorgonTexture2D.FromStream(_renderer.Graphics, stream, new GorgonCodecDds(), null, new GorgonTexture2DLoadOptions { Name = file.FullPath });
        }

        return useCache ? TextureCache.GetOrAdd(file.FullPath, Load) : Load();
    }

    public Task<GorgonTexture2D> LoadTextureAsync(string path, bool useCache) => Task.Run(() => LoadTexture(path, useCache));

    public Task<GorgonSprite> LoadSpriteAsync(string path) => Task.Run(() =>
    {
        JObject json = ReadJson(path);
        GorgonTexture2D texture = LoadTexture((string)json["Texture"]!);
        RectangleF region = Rect(json["TextureRegion"]);
        JToken? size = json["Size"];

        return new GorgonSprite
        {
            Texture = texture.GetShaderResourceView(),
            TextureRegion = region,
            TextureArrayIndex = (int?)json["TextureArrayIndex"] ?? 0,
            Size = new Size2F(F(size, "Width", region.Width * texture.Width), F(size, "Height", region.Height * texture.Height)),
            Anchor = V2(json["Anchor"]),
            Scale = V2(json["Scale"], 1),
            Angle = F(json, "Angle"),
            Depth = F(json, "Depth"),
            Color = Color(json["Color"])
        };
    });

    // Reads one group of tracks: { "<name>": { "Interpolation": "Linear", "Keys": [ { "Time": 0, "Value": ... } ] } }.
    private static Dictionary<string, GorgonAnimationTrack<TKey>> KeyTracks<TKey>(JToken? tracks, Func<JToken, TKey> key, TrackInterpolationMode? mode = null)
        where TKey : IGorgonKeyFrame =>
        (tracks as JObject)?.Properties().ToDictionary(track => track.Name,
            track => new GorgonAnimationTrack<TKey>(track.Value["Keys"]!.Select(key).OrderBy(item => item.Time).ToArray(),
                mode ?? (TrackInterpolationMode)Enum.Parse(typeof(TrackInterpolationMode), (string?)track.Value["Interpolation"] ?? "Linear", true)),
            StringComparer.OrdinalIgnoreCase)
        ?? new Dictionary<string, GorgonAnimationTrack<TKey>>();

    private static Dictionary<string, GorgonAnimationTrack<GorgonKey<T>>> Tracks<T>(JToken? tracks, Func<JToken, T> value) =>
        KeyTracks(tracks, key => new GorgonKey<T>((float)key["Time"]!, value(key["Value"]!)));

    public Task<IGorgonAnimation> LoadAnimationAsync(string path) => Task.Run(() =>
    {
        JObject json = ReadJson(path);

        return (IGorgonAnimation)new GorgonAnimation
        {
            Length = F(json, "Length"),
            IsLooped = (bool?)json["IsLooped"] ?? false,
            Speed = F(json, "Speed", 1),
            SingleTracks = Tracks(json["SingleTracks"], v => (float)v),
            Vector2Tracks = Tracks(json["Vector2Tracks"], v => V2(v)),
            Vector3Tracks = Tracks(json["Vector3Tracks"], v => new Vector3(F(v, "X"), F(v, "Y"), F(v, "Z"))),
            Vector4Tracks = Tracks(json["Vector4Tracks"], v => new Vector4(F(v, "X"), F(v, "Y"), F(v, "Z"), F(v, "W"))),
            RectangleTracks = Tracks(json["RectangleTracks"], Rect),
            ColorTracks = Tracks(json["ColorTracks"], Color),
            // Texture keys name their textures by path and load them through the cache.
            Texture2DTracks = KeyTracks(json["Texture2DTracks"],
                                        key => new GorgonKeyTexture2D((float)key["Time"]!, LoadTexture((string)key["Texture"]!).GetShaderResourceView(), Rect(key["TextureCoordinates"]), (int?)key["TextureArrayIndex"] ?? 0),
                                        TrackInterpolationMode.None)
        };
    });

    public ContentLoader(IGorgonFileSystem fileSystem, Gorgon2D renderer, GorgonTextureCache<GorgonTexture2D> textureCache)
    {
        _fileSystem = fileSystem;
        _renderer = renderer;
        TextureCache = textureCache;
        _dependencies = new Lazy<JObject>(() => fileSystem.GetFile("/dependencies.json") is null ? new JObject() : ReadJson("/dependencies.json"));
    }
}
