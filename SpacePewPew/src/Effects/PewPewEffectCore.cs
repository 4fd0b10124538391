/*
 * Wraps a shader's saved settings (ShaderData) and exposes them as named, typed properties for a
 * Gorgon 2D effect. Construction records every property name with its value type and looks up any
 * named textures in the map's texture cache. Setters write straight into the ShaderData
 * dictionaries and then call OnPropertyUpdated, so derived effects can push the change to the GPU.
 * Enabling is mirrored onto the compositor pass once one has been assigned. Dispose hands the
 * looked-up texture views back to the cache.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using Gorgon.Animation;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Math;
using Gorgon.Renderers;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

// ReSharper disable HeapView.BoxingAllocation
namespace SpacePewPew.Effects;

public abstract class PewPewEffectCore
    : IPewPewEffect
{
    /// <summary>
    /// Maps each property name to the CLR type of its value. Initialize fills it, and PropertyInfo
    /// exposes it read-only.
    /// </summary>
    private readonly Dictionary<string, Type> _properties = new(StringComparer.Ordinal);
    private readonly Type _intType = typeof(int);
    private readonly Type _singleType = typeof(float);
    /// <summary>
    /// Texture properties are stored in ShaderData by texture name, so their reported type is
    /// string rather than a view type.
    /// </summary>
    private readonly Type _textureType = typeof(string);
    private readonly Type _colorType = typeof(GorgonColor);
    private readonly Type _vec2Type = typeof(Vector2);
    private readonly Type _vec3Type = typeof(Vector3);
    private readonly Type _vec4Type = typeof(Vector4);
    private readonly Type _arrayType = typeof(object[]);
    /// <summary>
    /// Views for texture properties, keyed like ShaderData.TextureProperties. A null or absent
    /// entry means no texture could be resolved for that name.
    /// </summary>
    private readonly Dictionary<string, GorgonTexture2DView?> _textures = new(StringComparer.Ordinal);
    private readonly Gorgon2D _renderer;

    protected ShaderData Data
    {
        get;
        private set;
    }

    /// <summary>
    /// Only the effect-taking constructor assigns this. With the renderer-taking constructor it
    /// stays null, and IsPostProcessEffect then reports false.
    /// </summary>
    protected Gorgon2DEffect Effect
    {
        get;
        private set;
    }

    protected IMapResources Resources
    {
        get;
        private set;
    }

    protected Gorgon2D Renderer => _renderer;
    protected Gorgon2DGBuffer GBuffer
    {
        get;
        private set;
    }

    protected GorgonGraphics Graphics => _renderer.Graphics;
    protected GorgonTextureCache<GorgonTexture2D> TextureCache
    {
        get;
    }

    /// <summary>
    /// Assigned after construction. Until then IsEnabled changes only reach Data.
    /// </summary>
    internal IGorgon2DCompositorPass Pass
    {
        get;
        set;
    }

    public string FilePath
    {
        get;
        internal set;
    }

    public bool IsPostProcessEffect => Effect is IGorgon2DCompositorEffect;
    public Quality Quality
    {
        get => Data.Quality;
        set => Data.Quality = value;
    }

    public IReadOnlyDictionary<string, Type> PropertyInfo => _properties;
    public Type ShaderType
    {
        get;
    }

    public string Name => Data?.Name ?? string.Empty;

    /// <summary>
    /// The flag is kept in Data, so it is remembered while Pass is still null. Setting it also
    /// copies it onto the pass when one exists.
    /// </summary>
    public bool IsEnabled
    {
        get => Data.IsEnabled;
        set
        {
            Data.IsEnabled = value;

            if (Pass is null)
            {
                return;
            }

            Pass.Enabled = Data.IsEnabled;
        }
    }

    public abstract string DisplayName
    {
        get;
    }

    /// <summary>
    /// Used by effects that have no wrapped Gorgon2DEffect. ShaderType becomes the concrete derived
    /// type here, whereas the other constructor uses the wrapped effect's type.
    /// </summary>
    protected PewPewEffectCore(ShaderData data, Gorgon2D renderer, IMapResources resources)
    {
        if (data is null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (renderer is null)
        {
            throw new ArgumentNullException(nameof(renderer));
        }

        if (resources is null)
        {
            throw new ArgumentNullException(nameof(resources));
        }

        Data = data;
        Resources = resources;
        _renderer = renderer;
        TextureCache = resources.TextureCache;
        ShaderType = GetType();

        // Runs last so that TextureCache is already set when texture names are resolved.
        Initialize(data);
    }

    protected PewPewEffectCore(ShaderData data, Gorgon2DEffect effect, IMapResources resources)
    {
        if (data is null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (effect is null)
        {
            throw new ArgumentNullException(nameof(effect));
        }

        if (resources is null)
        {
            throw new ArgumentNullException(nameof(resources));
        }

        Data = data;
        Resources = resources;
        Effect = effect;
        _renderer = effect.Renderer;
        TextureCache = resources.TextureCache;
        ShaderType = effect.GetType();

        Initialize(data);
    }

    /// <summary>
    /// Walks all eight property dictionaries in a fixed order: color, int, float, texture, Vector2,
    /// Vector3, Vector4, array. If the same key appears in two of them, the later type overwrites
    /// the earlier one in _properties. For example, a key found in both Single and Array ends up
    /// typed object[].
    /// </summary>
    private void Initialize(ShaderData data)
    {
        foreach ((Type type, string key) in data.ColorProperties.Select(item => (_colorType, item.Key))
                                               .Concat(data.Int32Properties.Select(item => (_intType, item.Key)))
                                               .Concat(data.SingleProperties.Select(item => (_singleType, item.Key)))
                                               .Concat(data.TextureProperties.Select(item => (_textureType, item.Key)))
                                               .Concat(data.Vec2Properties.Select(item => (_vec2Type, item.Key)))
                                               .Concat(data.Vec3Properties.Select(item => (_vec3Type, item.Key)))
                                               .Concat(data.Vec4Properties.Select(item => (_vec4Type, item.Key)))
                                               .Concat(data.ArrayProperties.Select(item => (_arrayType, item.Key))))
        {
            if (type == _textureType
                && (data.TextureProperties.TryGetValue(key, out string? textureName)
                    || !string.IsNullOrWhiteSpace(textureName)))
            {
                // Finds the texture by case-insensitive name among the cached textures. A name
                // with no match leaves no view, so GetTexture returns null for it.
                GorgonTexture2D? texture = TextureCache.FirstOrDefault(item => string.Equals(item.Name, textureName, StringComparison.OrdinalIgnoreCase));
                if (texture is not null)
                {
                    _textures[key] = texture.GetShaderResourceView();
                }
            }

            _properties[key] = type;
        }
    }

    /// <summary>
    /// Does nothing when called with false. Every non-null stored view's texture goes back to
    /// TextureCache, including views given through SetValue.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }
        foreach (GorgonTexture2DView? view in _textures.Values.Where(item => item is not null))
        {
            if (view is null)
            {
                continue;
            }
            TextureCache.ReturnTexture(view.Texture);
        }
    }

    protected internal abstract void InitializeProperties();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetValue(string name, in GorgonColor value)
    {
        Data.ColorProperties[name] = value;
        OnPropertyUpdated(name);
    }

    /// <summary>
    /// Boxes each element into a fresh object[] that replaces any earlier array under the name. An
    /// empty input stores an empty array and still raises the update.
    /// </summary>
    public void SetValues<T>(string name, T[] array)
    {
        Data.ArrayProperties[name] = Array.Empty<object>();

        if (array.Length == 0)
        {
            OnPropertyUpdated(name);
            return;
        }

        Data.ArrayProperties[name] = new object[array.Length];
        for (int i = 0; i < array.Length; ++i)
        {
            Data.ArrayProperties[name][i] = array[i];
        }
        OnPropertyUpdated(name);
    }

    /// <summary>
    /// Grows or creates the array so that index fits. For example, index 3 on a stored length of 2
    /// resizes it to 4: slot 2 becomes null and slot 3 holds the value. Because Array.Resize may
    /// allocate a new array, the result is written back to the dictionary.
    /// </summary>
    public void SetValue<T>(string name, int index, T value)
    {
        if (!Data.ArrayProperties.TryGetValue(name, out object[] array))
        {
            array = new object[index + 1];
        }
        else if (index >= array.Length)
        {
            Array.Resize(ref array, index + 1);
        }

        array[index] = value;
        Data.ArrayProperties[name] = array;

        OnPropertyUpdated(name);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetValue(string name, int value)
    {
        Data.Int32Properties[name] = value;
        OnPropertyUpdated(name);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetValue(string name, float value)
    {
        Data.SingleProperties[name] = value;
        OnPropertyUpdated(name);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetValue(string name, in Vector2 value)
    {
        Data.Vec2Properties[name] = value;
        OnPropertyUpdated(name);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetValue(string name, in Vector3 value)
    {
        Data.Vec3Properties[name] = value;
        OnPropertyUpdated(name);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetValue(string name, in Vector4 value)
    {
        Data.Vec4Properties[name] = value;
        OnPropertyUpdated(name);
    }

    /// <summary>
    /// Null clears both the view and the stored name. Otherwise the name saved in Data is taken
    /// from the view's underlying resource, so it can be resolved again on reload.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void SetValue(string name, GorgonTexture2DView? value)
    {
        if (value is null)
        {
            _textures.Remove(name);
            Data.TextureProperties.Remove(name);
        }
        else
        {
            _textures[name] = value;
            Data.TextureProperties[name] = value.Resource.Name;
        }
        OnPropertyUpdated(name);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public GorgonColor GetColor(string name) => Data.ColorProperties[name];

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetInt32(string name) => Data.Int32Properties[name];

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float GetSingle(string name) => Data.SingleProperties[name];

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector2 GetVector2(string name) => Data.Vec2Properties[name];

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector3 GetVector3(string name) => Data.Vec3Properties[name];

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector4 GetVector4(string name) => Data.Vec4Properties[name];

    /// <summary>
    /// Returns null instead of throwing when the name has no resolved view. This differs from the
    /// value getters above, which index the dictionaries directly.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected GorgonTexture2DView? GetTexture(string name)
    {
        _textures.TryGetValue(name, out GorgonTexture2DView? texture);
        return texture;
    }

    /// <summary>
    /// Every setter calls this after storing its value. Derived effects override it to react to
    /// individual property changes.
    /// </summary>
    protected virtual void OnPropertyUpdated(string propertyName)
    {
    }

    public abstract PewPewEffectCore Clone();

    /// <summary>
    /// Standard dispose pattern: releases the cached textures and suppresses finalization.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

}
