using System.Collections;
using System.Reflection;
using Gorgon.Core;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using SpacePewPew.Effects.Shaders;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Effects;

/// <summary>
/// A cache of objects that allow for drawing with a <see cref="Gorgon2DEffect"/>.
/// </summary>
internal class ShaderEffectCache
    : IDisposable, IShaderEffectCache, IEnumerable<PewPewEffectCore>
{
    #region Variables.

    /// <summary>
    /// Effects are grouped by quality level, then by name. Each inner dictionary is created in
    /// GetEffect with case-insensitive keys, so "Foo" and "foo" are the same entry.
    /// </summary>
    private readonly Dictionary<Quality, Dictionary<string, PewPewEffectCore>> _allEffects = [];
    /// <summary>
    /// One shared Gorgon2DEffect per type, plus the number of cached effects built on it. Unload
    /// disposes it when that number reaches zero.
    /// </summary>
    private readonly Dictionary<Type, (Gorgon2DEffect effect, int instances)> _effectPool = [];
    private readonly Gorgon2D _renderer;
    private readonly IMapResources _mapResources;
    #endregion

    #region Methods.
    /// <summary>
    /// Function to return an effect from the shader editor control based on shader information from the map.
    /// </summary>
    /// <param name="data">The shader information providing data about where the effect lives.</param>
    /// <returns>A new class that will render with an effect shader.</returns>
    /// <remarks>
    /// This function generates an effect and calls initialize on the effect. It will not handle exceptions, 
    /// if any are thrown, then it's the responsibility of the caller to cleanup any created resources.
    /// </remarks>
    private PewPewEffectCore CreateEffect(ShaderData data)
    {
        Type? shaderType;

        // When Use is set, it names the type to build instead of Name. The type needs a
        // constructor that takes (ShaderData, Gorgon2D, IMapResources).
        if (string.IsNullOrWhiteSpace(data.Use))
        {
            shaderType = Type.GetType(data.Name, false);
        }
        else
        {
            shaderType = Type.GetType(data.Use, false);
        }

        // Need to construct the shader manually, then we initialize it directly.
        if (shaderType is null)
        {
            throw new GorgonException(GorgonResult.CannotCreate, $"The effect type '{data.Name}' was not found.");
        }

        // This will execute the type constructor.
        var result = (PewPewEffectCore?)shaderType.Assembly.CreateInstance(shaderType.FullName!, false, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, [data, _renderer, _mapResources], null, null);

        // CreateInstance returns null when it finds nothing to construct, so that case gets its
        // own error.
        if (result is null)
        {
            throw new GorgonException(GorgonResult.CannotCreate, $"Cannot create an instance of the effect type '{shaderType.FullName}'.");
        }

        return result;
    }
    /// <summary>
    /// Builds an effect on a pooled shared shader. The type needs a constructor that takes
    /// (ShaderData, Gorgon2DEffect, IMapResources).
    /// </summary>
    private PewPewEffectCore CreateEffect(ShaderData data, Gorgon2DEffect shader)
    {
        Type? shaderType;

        if (string.IsNullOrWhiteSpace(data.Use))
        {
            shaderType = Type.GetType(data.Name, false);
        }
        else
        {
            shaderType = Type.GetType(data.Use, false);
        }

        // Need to construct the shader manually, then we initialize it directly.
        if (shaderType is null)
        {
            throw new GorgonException(GorgonResult.CannotCreate, $"The effect type '{data.Name}' was not found.");
        }

        // This will execute the type constructor.
        var result = (PewPewEffectCore?)shaderType.Assembly.CreateInstance(shaderType.FullName!, false, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, [data, shader, _mapResources], null, null);

        if (result is null)
        {
            throw new GorgonException(GorgonResult.CannotCreate, $"Cannot create an instance of the effect type '{shaderType.FullName}'.");
        }

        return result;
    }

    /// <summary>
    /// Function to remove an effect with the given name.
    /// </summary>
    /// <param name="name">The name of the shader to remove.</param>
    public void Unload(string name)
    {
        // The name is removed from every quality level. Each removal releases one pool reference,
        // so a shared shader used at Low and High is released twice.
        foreach (KeyValuePair<Quality, Dictionary<string, PewPewEffectCore>> item in _allEffects)
        {
            if (!item.Value.TryGetValue(name, out PewPewEffectCore? effect)
                || effect is null)
            {
                continue;
            }

            if (_effectPool.TryGetValue(effect.ShaderType, out (Gorgon2DEffect effect, int instances) poolEntry))
            {
                int instances = poolEntry.instances - 1;

                // The last user is gone, so the shared shader is disposed and dropped. The next
                // GetEffect for this type creates and precaches a new one.
                if (instances <= 0)
                {
                    poolEntry.effect.Dispose();
                    _effectPool.Remove(effect.ShaderType);
                }
                else
                {
                    _effectPool[effect.ShaderType] = (poolEntry.effect, instances);
                }
            }

            // Only the inner dictionary is modified here. The outer enumeration over quality
            // levels stays valid.
            effect.Dispose();
            item.Value.Remove(name);
        }
    }

    /// <summary>
    /// Function to find an effect by name.
    /// </summary>
    /// <typeparam name="T">The type of effect to return.</typeparam>
    /// <param name="name">The name of the effect to find.</param>
    /// <returns>The effect instance, or <b>null</b> if not found.</returns>
    public T? FindEffect<T>(Quality quality, string name)
        where T : PewPewEffectCore
    {
        // An empty or whitespace name always returns null. Every quality level is skipped.
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        if (_allEffects.TryGetValue(quality, out Dictionary<string, PewPewEffectCore>? effects)
            && effects.TryGetValue(name, out PewPewEffectCore? effect))
        {
            // A direct cast, so asking for a T that does not match the stored effect throws
            // InvalidCastException instead of returning null.
            return (T)effect;
        }

        // We did not find the effect at a higher quality. Fall back if possible.
        switch (quality)
        {
            case Quality.Medium:
                if (_allEffects.TryGetValue(Quality.Low, out effects)
                    && effects.TryGetValue(name, out effect))
                {
                    return (T)effect;
                }
                break;
            case Quality.High:
                if (_allEffects.TryGetValue(Quality.Medium, out effects)
                    && effects.TryGetValue(name, out effect))
                {
                    return (T)effect;
                }
                if (_allEffects.TryGetValue(Quality.Low, out effects)
                    && effects.TryGetValue(name, out effect))
                {
                    return (T)effect;
                }
                break;
        }

        // NotApplicable is the last resort for every quality, including the ones not handled by
        // the switch.
        if (_allEffects.TryGetValue(Quality.NotApplicable, out effects)
            && effects.TryGetValue(name, out effect))
        {
            return (T)effect;
        }

        return null;
    }

    /// <summary>
    /// Function to find an effect by name.
    /// </summary>
    /// <param name="name">The name of the effect to find.</param>
    /// <returns>The effect instance, or <b>null</b> if not found.</returns>
    public IGorgon2DCompositorEffect? FindPostProcessEffect(Quality quality, string name) => FindEffect<PewPewEffectCore>(quality, name) as IGorgon2DCompositorEffect;

    /// <summary>
    /// Function to retrieve a shader effect from the cache.
    /// </summary>
    /// <typeparam name="T">The type of effect to return.</typeparam>
    /// <param name="shaderData">The shader information that contains the effect name and its creation information.</param>
    /// <returns>The effect that was in the cache, or a new effect.</returns>
    public T GetEffect<T>(ShaderData shaderData)
        where T : PewPewEffectCore
    {

        if (!_allEffects.TryGetValue(shaderData.Quality, out Dictionary<string, PewPewEffectCore>? effects))
        {
            // Names are compared with OrdinalIgnoreCase, so lookups in FindEffect and Unload
            // ignore case too.
            effects = new Dictionary<string, PewPewEffectCore>(StringComparer.OrdinalIgnoreCase);
            _allEffects[shaderData.Quality] = effects;
        }

        // An existing entry always wins, even if this ShaderData carries different settings.
        if (effects.TryGetValue(shaderData.Name, out PewPewEffectCore? effect))
        {
            return (T)effect;
        }

        // If we're making use of an effect shader, then get it from the pool. If not found, then get it.
        if (!string.IsNullOrWhiteSpace(shaderData.EffectType))
        {
            // Type.GetType resolves a name without an assembly only against the calling assembly
            // and the core library. Other types need an assembly-qualified name.
            Type? effectType = Type.GetType(shaderData.EffectType, false);
            if (effectType is null)
            {
                throw new GorgonException(GorgonResult.CannotCreate, $"The effect shader '{shaderData.Name}' contains a reference to '{shaderData.EffectType}', but that type does not exist.");
            }

            // A new shared shader starts at zero users. It is only stored in the pool at the end,
            // after the effect has been built.
            if (!_effectPool.TryGetValue(effectType, out (Gorgon2DEffect effect, int instances) existing))
            {
                // Shared shaders need a constructor that takes only the Gorgon2D renderer.
                existing = ((Gorgon2DEffect)effectType.Assembly.CreateInstance(effectType.FullName!, false, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, [_renderer], null, null)!, 0);
            }

            if (existing.effect is null)
            {
                throw new GorgonException(GorgonResult.CannotCreate, $"The effect shader '{shaderData.Name}' was not created successfully.");                
            }

            // Precache the shaders so we don't have to do it for each effect instance.
            if(existing.instances <= 0)
            {
                // Precache runs once, when the shared shader has no users, so later effects of
                // this type reuse its compiled shaders.
                existing.effect.Precache();
            }

            effect = CreateEffect(shaderData, existing.effect);
            effect.InitializeProperties();

            // The count is only increased after CreateEffect and InitializeProperties succeed.
            _effectPool[effectType] = (existing.effect, existing.instances + 1);
        }
        else
        {
            effect = CreateEffect(shaderData);
            effect.InitializeProperties();
        }

        effects[shaderData.Name] = effect;

        return (T)effect;
    }

    /// <summary>
    /// Function to clean up any unmanaged object instances.
    /// </summary>
    public void Clear()
    {
        // Cached effects are disposed before the pooled shaders they were built on.
        foreach (PewPewEffectCore effect in _allEffects.SelectMany(item => item.Value.Values))
        {
            effect.Dispose();
        }

        foreach ((Gorgon2DEffect effect, int _) in _effectPool.Values)
        {
            effect.Dispose();
        }

        _allEffects.Clear();
        _effectPool.Clear();
    }

    /// <summary>
    /// Function to clean up any unmanaged object instances.
    /// </summary>
    public void Dispose() => Clear();

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    public IEnumerator<PewPewEffectCore> GetEnumerator()
    {
        // One name may appear once per quality level. The cache must not be modified while
        // enumerating, or Dictionary throws InvalidOperationException.
        foreach (KeyValuePair<Quality, Dictionary<string, PewPewEffectCore>> items in _allEffects)
        {
            foreach(KeyValuePair<string, PewPewEffectCore> item in items.Value)
            {
                yield return item.Value;
            }
        }
    }
    #endregion

    #region Constructor.
    /// <summary>
    /// Initializes a new instance of the <see cref="ShaderEffectCache"/> class.
    /// </summary>
    /// <param name="renderer">The renderer used to initialize the effects.</param>
    internal ShaderEffectCache(Gorgon2D renderer, IMapResources mapResources)
    {
        _renderer = renderer;
        _mapResources = mapResources;
    }
    #endregion

    #region IEnumerable<>
    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    #endregion
}
