using Gorgon.Graphics;
using Gorgon.Math;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;

// ReSharper disable once CheckNamespace
namespace SpacePewPew.Components;

/// <summary>
/// A component that holds the radar blip data for a <see cref="Planet"/>.
/// </summary>
public class PlanetRadarComponent
    : Component
{
    #region Variables.
    // The data backing this component.
    private readonly PlanetRadarData _data;
    #endregion

    #region Properties.

    /// <summary>
    /// Property to set or return the size of the blip in pixels on the radar.
    /// </summary>
    public int IconSize
    {
        get => _data.IconSize;
        // Clamped to 4..16384 pixels; e.g. 2 becomes 4.
        set => _data.IconSize = value.Min(16384).Max(4);
    }

    /// <summary>
    /// Property to set or return the color of the blip on the radar.
    /// </summary>
    public GorgonColor Color
    {
        get => _data.Color;
        set => _data.Color = value;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to update this instance using a template.
    /// </summary>
    /// <param name="data">The data to populate this instance with.</param>
    internal void UpdateFromTemplate(PlanetRadarData data)
    {
        // Template values are copied straight through without the clamp the property applies.
        _data.IconSize = data.IconSize;
        _data.Color = data.Color;
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetRadarComponent"/> class.
    /// </summary>
    /// <param name="entity">The owner of this component.</param>
    /// <param name="data">Raw layer data.</param>
    internal PlanetRadarComponent(Planet entity, PlanetRadarData data)
            : base(entity) => _data = data;
    #endregion
}
