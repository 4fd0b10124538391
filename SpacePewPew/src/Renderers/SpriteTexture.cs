/*
 * Wraps a texture data record, exposing its region and array index as properties that read and
 * write the record directly.
 */
using SharpDX;

namespace SpacePewPew.Renderers;

public class SpriteTexture
{
    private readonly SpacePewPew.Mapping.Data.TextureData _data;

    /// <summary>
    /// Shared placeholder sprite texture, marked by array index -1 and no region.
    /// </summary>
    public static readonly SpriteTexture Empty = new SpriteTexture(new SpacePewPew.Mapping.Data.TextureData()
    {
        ArrayIndex = -1,
        Region = null
    });
    
    public RectangleF? Region
    {
        get => _data.Region;
        set => _data.Region = value;
    }

    public int ArrayIndex
    {
        get => _data.ArrayIndex;
        set => _data.ArrayIndex = value;
    }
    
    /// <summary>
    /// Keeps the given data as the backing store for both properties.
    /// </summary>
    internal SpriteTexture(SpacePewPew.Mapping.Data.TextureData data)
    {
        _data = data;
    }

    public SpriteTexture()
    {
        _data = new SpacePewPew.Mapping.Data.TextureData();
    }
}
