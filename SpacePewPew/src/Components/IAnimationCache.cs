using System.Threading.Tasks;
using Gorgon.Animation;

namespace SpacePewPew.Components;

/// <summary>
/// An interface for an animation cache.
/// </summary>
public interface IAnimationCache
    : IEnumerable<IGorgonAnimation>
{
    #region Methods.
    /// <summary>
    /// Function to create/retrieve an animation in the cache.
    /// </summary>
    /// <param name="name">The name to use as the lookup for the item.</param>
    /// <returns>The animation created or retrieved from the cache.</returns>
    Task<IGorgonAnimation> GetAnimationAsync(string name);

    /// <summary>
    /// Function to find and return a cached animation.
    /// </summary>
    /// <param name="name">The name of the animation to find.</param>
    /// <returns>The animation linked to the name or <b>null</b> if not in the cache.</returns>
    IGorgonAnimation FindAnimation(string name);

    /// <summary>
    /// Function to unload an animation from the cache.
    /// </summary>
    /// <param name="name">The name of the animation to unload.</param>
    void Unload(string name);

    /// <summary>
    /// Function to clear the animation cache.
    /// </summary>
    void Clear();
    #endregion
}
