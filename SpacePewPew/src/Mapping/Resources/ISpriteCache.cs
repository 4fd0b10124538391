using System.Threading.Tasks;
using Gorgon.Renderers;

namespace SpacePewPew.Mapping.Resources;

/// <summary>
/// An interface for a sprite cache for a map.
/// </summary>
public interface ISpriteCache
    : IEnumerable<GorgonSprite>
{
    #region Methods.
    /// <summary>
    /// Function to create/retrieve a new sprite in the cache.
    /// </summary>
    /// <param name="name">The name to use as the lookup for the item.</param>
    /// <returns>The sprite created or retrieved from the cache.</returns>
    Task<GorgonSprite> GetSpriteAsync(string name);

    /// <summary>
    /// Function to find and return a cached sprite in the cache.
    /// </summary>
    /// <param name="name">Name of the sprite to find.</param>
    /// <returns>The sprite linked to the name or <b>null</b> if not in the cache.</returns>
    GorgonSprite FindSprite(string name);

    /// <summary>
    /// Function to add a new <see cref="GorgonSprite"/> to the cache.
    /// </summary>
    /// <param name="name">The name to use as the lookup for the item.</param>
    /// <param name="sprite">The sprite to add.</param>
    /// <remarks>
    /// <para>
    /// If the cache already contains data with the same lookup, then it will be replaced with this item.
    /// </para>
    /// </remarks>
    void AddOrUpdate(string name, GorgonSprite sprite);

    /// <summary>
    /// Function to indicate that we are finished with a chunk of the cache.
    /// </summary>
    /// <param name="name">The sprite that is being returned.</param>
    void Return(string name);

    /// <summary>
    /// Function to indicate that we are finished with a chunk of the cache.
    /// </summary>
    /// <param name="sprite">The sprite that is being returned.</param>
    void Return(GorgonSprite sprite);

    /// <summary>
    /// Function to clear the sprite cache.
    /// </summary>
    void Clear();
	#endregion
}
