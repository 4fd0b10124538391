using Gorgon.Math;
using Gorgon.Renderers;
using SpacePewPew.Components;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Entities;

/// <summary>
/// An entity used to display a map layer.
/// </summary>
/// <remarks>
/// <para>
/// This allows for displaying up to 16 sub-layers, each of which can contain its own shader component.
/// </para>
/// </remarks>
public class MapLayer
    : Entity
{
    #region Variables.
    // The maximum number of layers.
    public const int MaxSubLayerCount = 16;

    // The map layer data.
    private readonly MapLayerData _data;

    // The list of renderable sub layers.
    private readonly List<MapSubLayerComponent> _renderables = new(MaxSubLayerCount);

    // The resources used by this layer.
    private readonly IMapResources _resources;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the names of the queue objects that will be sent to the shaders via parameter injection.
    /// </summary>
    /// <remarks>
    /// This is inhertited by the <see cref="SpriteComponent"/> and is used to supply shader parameters created by code with parameter binding.
    /// </remarks>
    public IReadOnlyList<string> Queues
    {
        get => _data.Queues;
        set
        {
            if (value is null)
            {
                // A null list is stored as empty, so Queues is never null.
                _data.Queues = [];
                return;
            }

            _data.Queues = new string[value.Count];
            // Blank or whitespace names stay as null slots in the array, keeping the same count
            // and index positions as the input.
            for (int i = 0; i < _data.Queues.Length; ++i)
            {
                if (!string.IsNullOrWhiteSpace(value[i]))
                {
                    _data.Queues[i] = value[i];
                }
            }
        }
    }

    /// <summary>
    /// Property to return the list of sublayer components.
    /// </summary>
    public IReadOnlyList<MapSubLayerComponent> SubLayers => _renderables;
    #endregion

    #region Methods.
    /// <summary>
    /// Function to apply the transformation to the render renderer.
    /// </summary>
    /// <param name="renderer">The renderer to alter.</param>
    /// <param name="camera">The camera used to project the renderer's transformations.</param>
    protected override void OnApplyTransform(Gorgon2D renderer, Camera camera)
    {
        // Do nothing, because map layers are projected as if behind everything.
    }

    /// <summary>
    /// Function to return the data for this map layer.
    /// </summary>
    public MapLayerData GetData()
    {
        OnGetData();
        // Sub-layer data is rebuilt from the live components each time, so the stored array always
        // matches the current sub-layers.
        _data.SubLayers = _renderables.Select(item => item.GetData()).ToArray();
        return _data;
    }

    /// <summary>
    /// Function to add a new sub-layer to this entity.
    /// </summary>
    /// <param name="data">The layer data to use for configuring the texture.</param>
    /// <returns>The new sub-layer component.</returns>
    /// <remarks>
    /// <para>
    /// This will create up to 16 sub layers. If a request is made beyond this limit, then the last sub-layer will be replaced with the most recent one.
    /// </para>
    /// </remarks>
    public MapSubLayerComponent AddSubLayer(MapSubLayerData data)
    {
        if (data is null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        var subLayer = new MapSubLayerComponent(this, data, _resources);

        // At the limit the last entry is replaced, so the count never goes past 16; the replaced
        // sub-layer's texture goes back to the shared cache.
        if (_renderables.Count >= MaxSubLayerCount)
        {
            if (_renderables[^1].Texture is not null)
            {
                _resources.TextureCache.ReturnTexture(_renderables[^1].Texture!.Texture);
            }

            _renderables[^1] = subLayer;
            return subLayer;
        }

        _renderables.Add(subLayer);
        return subLayer;
    }

    /// <summary>
    /// Function to clear the sublayers for all maps using the layer to their initial state.
    /// </summary>
    public void ClearSubLayers()
    {
        foreach (MapSubLayerComponent renderable in _renderables.Where(item => item.Texture is not null))
        {
            // Textures go back to the shared cache before the list is cleared; only sub-layers
            // with a texture are returned.
            _resources.TextureCache.ReturnTexture(renderable.Texture!.Texture);
        }

        _renderables.Clear();
    }

    /// <summary>
    /// Function to remove a sub-layer from the entity.
    /// </summary>
    /// <param name="index">The index of the sub layer to remove.</param>
    /// <remarks>
    /// This will adjust the indices of any sub-layers left over.
    /// </remarks>
    public void RemoveSubLayer(int index)
    {
        // The bound is the maximum count, not the current count, so an index under 16 but past the
        // list end still throws from the list.
        if (index is < 0 or >= MaxSubLayerCount)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        MapSubLayerComponent item = _renderables[index];
        if (item.Texture is not null)
        {
            _resources.TextureCache.ReturnTexture(item.Texture.Texture);
        }

        _renderables.RemoveAt(index);
    }

    /// <summary>
    /// Function to clone this entity.
    /// </summary>
    /// <param name="name">The name for the entity.</param>
    /// <returns>The new entity instance.</returns>
    protected override Entity OnClone(string name) => new MapLayer(name, new MapLayerData(GetData()), _resources);
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="MapLayer"/> class.
    /// </summary>
    /// <param name="name">The name of the entity.</param>
    /// <param name="data">The data containing map layer parameters.</param>
    /// <param name="resources">The resources to use for this map layer.</param>
    internal MapLayer(string name, MapLayerData data, IMapResources resources)
        : base(name, data)
    {
        _data = data;
        _resources = resources;

        // At most 16 entries are read from the data; extra entries and null ones are skipped.
        for (int i = 0; i < data.SubLayers.Length.Min(MaxSubLayerCount); ++i)
        {
            MapSubLayerData layerData = data.SubLayers[i];

            if (layerData is null)
            {
                continue;
            }

            _renderables.Add(new MapSubLayerComponent(this, layerData, resources));
        }
    }
    #endregion
}
