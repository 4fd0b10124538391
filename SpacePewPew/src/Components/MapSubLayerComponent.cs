using System.Numerics;
using Gorgon.Diagnostics;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.UI;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;

// ReSharper disable once CheckNamespace
namespace SpacePewPew.Components;

/// <summary>
/// A component that holds sub-layer data for the <see cref="MapLayer"/>.
/// </summary>
/// <remarks>
/// Each separate sub layer will have its own texture and data settings to allow for per-layer customization.
/// </remarks>
public class MapSubLayerComponent
    : Component
{
    #region Variables.
    // The sub layer data for this component.
    private readonly MapSubLayerData _data;
    // The texture to render.
    private GorgonTexture2DView? _texture;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return the texture that will be rendered for the layer.
    /// </summary>
    public GorgonTexture2DView? Texture
    {
        get => _texture;
        set
        {
            // Skipping an identical view avoids rewriting the stored resource name.
            if (_texture == value)
            {
                return;
            }

            _texture = value;
            // The resource name is kept in the data so a save reproduces the texture; clearing the
            // texture stores an empty name.
            _data.TextureResource = _texture?.Resource.Name ?? string.Empty;
        }
    }

    /// <summary>
    /// Property to set or return the region on the texture to render.
    /// </summary>
    public SharpDX.RectangleF TextureRegion
    {
        get => _data.TextureRegion;
        set => _data.TextureRegion = value;
    }

    /// <summary>
    /// Property to set or return the array index of the texture to render.
    /// </summary>
    public int TextureArrayIndex
    {
        get => _data.TextureArrayIndex;
        set => _data.TextureArrayIndex = value;
    }

    /// <summary>
    /// Property to set or return the base clear color for the layer.
    /// </summary>
    /// <remarks>
    /// Set this to <b>null</b> to not use a clear color for this sub-layer.
    /// </remarks>
    public GorgonColor? ClearColor
    {
        get => _data.ClearColor;
        set => _data.ClearColor = value;
    }

    /// <summary>
    /// Property to set or return the tint for the layer.
    /// </summary>
    public GorgonColor Tint
    {
        get => _data.Tint;
        set => _data.Tint = value;
    }

    /// <summary>
    /// Property to set or return the blending mode for the layer.
    /// </summary>
    public BlendModes BlendingMode
    {
        get => _data.BlendingMode;
        set => _data.BlendingMode = value;
    }

    /// <summary>
    /// Property to set or return whether this layer will write depth values to the depth buffer.
    /// </summary>
    public bool? WriteDepth
    {
        get => _data.WriteDepth;
        set => _data.WriteDepth = value;
    }

    /// <summary>
    /// Property to set or return the offset for the layer.
    /// </summary>
    public Vector2 Offset
    {
        // The offset lives only on the component and is not written to the sub-layer data.
        get;
        set;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to return the underlying data that represents this sub layer.
    /// </summary>
    /// <returns>The <see cref="MapSubLayerData"/> for this layer.</returns>
    public MapSubLayerData GetData() => _data;
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="MapSubLayerComponent" /> class.
    /// </summary>
    /// <param name="layer">The <see cref="MapLayer"/> that owns this component.</param>
    /// <param name="data">Raw layer data.</param>
    /// <param name="resources">The Resources that hold the textures and glow maps.</param>
    internal MapSubLayerComponent(MapLayer layer, MapSubLayerData data, IMapResources resources)
            : base(layer)
    {
        GorgonTexture2D? texture = null;

        // A blank resource name means the layer has no texture, so no lookup or warning is made.
        if (!string.IsNullOrWhiteSpace(data.TextureResource))
        {
            texture = resources.TextureCache.FindTexture(data.TextureResource);
            if (texture is null)
            {
                // A missing texture only logs a warning; the layer is still built with a null
                // texture.
                GorgonApplication.Log.Print($"WARNING: The texture '{data.TextureResource}' was referenced for the layer '{layer.Name}', but was not loaded into the texture cache.", LoggingLevel.Intermediate);
            }
        }

        _data = data;
        // The resource name in the data is left as is even when the lookup failed, so it survives
        // a save.
        _texture = texture?.GetShaderResourceView();
    }
    #endregion
}
