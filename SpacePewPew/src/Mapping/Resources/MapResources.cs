using System.Collections.Concurrent;
using System.IO;
using Gorgon.Animation;
using Gorgon.Core;
using Gorgon.Graphics.Core;
using Gorgon.Graphics.Imaging.Codecs;
using Gorgon.IO;
using Gorgon.Renderers;
using Gorgon.UI;
using Microsoft.IO;
using SpacePewPew.Components;
using SpacePewPew.Effects;
using PRes = SpacePewPew.Properties.Resources;

namespace SpacePewPew.Mapping.Resources;

/// <summary>
/// Contains all the resources needed by a <see cref="Map"/> object.
/// </summary>
public sealed class MapResources
    : IMapResources
{

    #region Properties.
    /// <summary>Property to return the cache for shader effects.</summary>
    public IShaderEffectCache ShaderCache
    {
        get;
    } 

    /// <summary>Property to return the texture cache used for assets.</summary>
    public GorgonTextureCache<GorgonTexture2D> TextureCache
    {
        get;
    }

    /// <summary>Property to return the cache used for sprites.</summary>
    public ISpriteCache SpriteCache
    {
        get;
    }

    /// <summary>Property to return the cache used for <see cref="GorgonPointAnimation"/> and <see cref="GorgonAnimation"/> objects.</summary>
    public IAnimationCache AnimationCache
    {
        get;
        private set;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to add the dummy texture, image and sprite.
    /// </summary>
    /// <param name="renderer">The renderer used for reading sprites.</param>
    private void AddDummies(Gorgon2D renderer)
    {
        GorgonTexture2D dummyTexture;
        GorgonSprite dummySprite;

        // The DDS codec reads the embedded placeholder texture; the sprite codec below needs the
        // renderer to rebuild the sprite.
        GorgonCodecDds codec = new();

        GorgonV3SpriteBinaryCodec spriteCodec = new(renderer);

        // A memory stream manager for memory streams.
        RecyclableMemoryStreamManager memManager = new();

        using (var stream = memManager.GetStream(PRes.DummyShipTexture))
        {
            // The texture is immutable and bound only as a shader resource, so it cannot be
            // written after load.
            dummyTexture = GorgonTexture2D.FromStream(renderer.Graphics,
                                                      stream,
                                                      codec,
                                                      null,
                                                      new GorgonTexture2DLoadOptions
                                                      {
                                                          Name = "/Images/DummyShip.dds",
                                                          Binding = TextureBinding.ShaderResource,
                                                          Usage = ResourceUsage.Immutable
                                                      });
        }

        // The sprite must be read after the texture exists, because it binds to that texture's
        // shader resource view.
        using (Stream stream = memManager.GetStream(PRes.DummyShipSprite))
        {
            dummySprite = spriteCodec.FromStream(stream,
                                                 dummyTexture.GetShaderResourceView());
        }

        // The placeholder texture goes into the loader's shared texture cache, so Unload clears it
        // along with loaded assets.
        TextureCache.AddTexture(dummyTexture);
        // AddOrUpdate counts the placeholder as having one user, so it stays cached until returned
        // once.
        SpriteCache.AddOrUpdate("/Sprites/DummyShipSprite.gorSprite", dummySprite);
    }

    /// <summary>
    /// Function to clear the map resources.
    /// </summary>
    public void Unload()
    {
        // Animations and sprites are cleared before textures, since clearing sprites returns their
        // textures to the texture cache.
        AnimationCache.Clear();
        SpriteCache.Clear();
        TextureCache.Clear();
        ShaderCache.Clear();
    }

    /// <summary>
    /// Function to release resources used by the resources.
    /// </summary>
    public void Dispose() => Unload();
    #endregion

    #region Constructor.
    /// <summary>
    /// Initializes a new instance of the <see cref="MapResources"/> class.
    /// </summary>
    /// <param name="renderer">A renderer used for rendering.</param>
    /// <param name="loader">A <see cref="IGorgonContentLoader"/> used to load objects.</param>
    public MapResources(Gorgon2D renderer, IGorgonContentLoader loader)
    {
        // The texture cache is the loader's own instance, so textures are shared with whatever
        // else uses that loader.
        TextureCache = loader.TextureCache;
        SpriteCache = new SpriteCache(loader);
        // The shader cache receives this object, so it is created after the texture and sprite
        // caches it may reach.
        ShaderCache = new ShaderEffectCache(renderer, this);
        AnimationCache = new AnimationCache(loader);
        // Placeholders are added last, after every cache they are stored in exists.
        AddDummies(renderer);
    }
    #endregion
}
