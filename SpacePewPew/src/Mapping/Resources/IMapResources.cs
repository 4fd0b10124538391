using System;
using Gorgon.Graphics.Core;
using SpacePewPew.Components;
using SpacePewPew.Effects;

namespace SpacePewPew.Mapping.Resources;

/// <summary>
/// Caches for shared resources used by maps.
/// </summary>
public interface IMapResources
    : IDisposable
{
    #region Properties.
    /// <summary>
    /// Property to return the texture cache for the game.
    /// </summary>
    GorgonTextureCache<GorgonTexture2D> TextureCache
    {
        // Shared across the game, so disposing this object frees textures that other maps may
        // still use.
        get;
    }

    /// <summary>
    /// Property to return the shader cache for the game.
    /// </summary>
    IShaderEffectCache ShaderCache
    {
        get;
    }

    /// <summary>
    /// Property to return the sprite cache for the game.
    /// </summary>
    ISpriteCache SpriteCache
    {
        // Sprites taken from the cache are released through ISpriteCache.Return when no longer
        // needed.
        get;
    }

    /// <summary>
    /// Property to return the animation cache for the game.
    /// </summary>
    IAnimationCache AnimationCache
    {
        get;
    }
    #endregion
}
