using Gorgon.Renderers;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Effects;

/// <summary>
/// An interface for a cache of shader effects.
/// </summary>
public interface IShaderEffectCache
    : IEnumerable<PewPewEffectCore>
{
    #region Methods.
    /// <summary>
    /// Function to find an effect in the cache.
    /// </summary>
    /// <typeparam name="T">The type of effect.</typeparam>
    /// <param name="quality">The quality of the effect.</param>
    /// <param name="name">The name of the effect.</param>
    /// <returns>The effect, or <b>null</b> if not found.</returns>
    T FindEffect<T>(Quality quality, string name)
        where T : PewPewEffectCore;

    /// <summary>
    /// Function to find a post process effect in the cache.
    /// </summary>
    /// <param name="quality">The quality of the effect.</param>
    /// <param name="name">The name of the effect.</param>
    /// <returns>The post process effect, or <b>null</b> if not found.</returns>
    IGorgon2DCompositorEffect FindPostProcessEffect(Quality quality, string name);

    /// <summary>
    /// Function to create/retrieve an effect in the cache.
    /// </summary>
    /// <typeparam name="T">The type of effect.</typeparam>
    /// <param name="shaderData">The data describing the shader.</param>
    /// <returns>The effect created or retrieved from the cache.</returns>
    T GetEffect<T>(ShaderData shaderData)
        where T : PewPewEffectCore;

    /// <summary>
    /// Function to unload an effect from the cache.
    /// </summary>
    /// <param name="name">The name of the effect to unload.</param>
    void Unload(string name);

    /// <summary>
    /// Function to clear the cache.
    /// </summary>
    void Clear();
    #endregion
}
