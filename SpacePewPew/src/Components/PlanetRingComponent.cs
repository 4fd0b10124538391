using System.Numerics;
using Gorgon.Graphics.Core;
using Gorgon.Math;
using SpacePewPew.Effects;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;

namespace SpacePewPew.Components;

/// <summary>
/// A component that renders the ring sprite for a planet.
/// </summary>
public class PlanetRingComponent
    : LitSpriteComponent
{
    #region Variables.
    // The data backing this component.
    private readonly PlanetRingData _data;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return the angle for the ring.
    /// </summary>
    public float Angle
    {
        get => _data.Angle;
        set => _data.Angle = value;
    }


    /// <summary>
    /// Property to set or return the upper sprite corners (in pixels).
    /// </summary>
    public Vector2 UpperSpriteCorners
    {
        get => _data.UpperSpriteCorners;
        set => _data.UpperSpriteCorners = value;
    }

    /// <summary>
    /// Property to set or return the lower sprite corners (in pixels).
    /// </summary>
    public Vector2 LowerSpriteCorners
    {
        get => _data.LowerSpriteCorners;
        set => _data.LowerSpriteCorners = value;
    }

    /// <summary>
    /// Property to set or return the relative scale.
    /// </summary>
    public float RelativeScale
    {
        get => _data.RelativeScale;
        // Clamped to 1..100; e.g. 0.5 becomes 1.
        set => _data.RelativeScale = value.Max(1).Min(100);
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to update this instance using a template.
    /// </summary>
    /// <param name="data">The data to populate this instance with.</param>
    /// <param name="resources">The resources for the map.</param>
    internal new void UpdateFromTemplate(PlanetRingData data, IMapResources resources)
    {
        // The base refresh runs first so the lit maps are loaded before the ring fields are
        // copied.
        base.UpdateFromTemplate(data, resources);
        _data.Angle = data.Angle;
        _data.UpperSpriteCorners = data.UpperSpriteCorners;
        _data.LowerSpriteCorners = data.LowerSpriteCorners;
        // Copied without the 1..100 clamp the property applies.
        _data.RelativeScale = data.RelativeScale;
    }

    /// <summary>
    /// Function to create a new <see cref="PlanetRingComponent"/> for an <see cref="Entity"/>.
    /// </summary>
    /// <param name="entity">The entity that owns this component.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    internal static new PlanetRingComponent Create(Planet entity, PlanetRingData data, IMapResources resources)
    {
        var result = new PlanetRingComponent(entity, data, resources);
        // The shader lookup runs after construction so the component is fully built when the
        // shader is assigned.
        result.LoadShaderFromResources(resources);

        return result;
    }
    #endregion

    #region Constructor/Finalizer.
    private PlanetRingComponent(Planet entity, PlanetRingData data, IMapResources resources)
        : base(entity, data, resources) => _data = data;
    #endregion
}
