using Gorgon.Graphics;
using Gorgon.Renderers;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

// ReSharper disable once CheckNamespace
namespace SpacePewPew.Components;

/// <summary>
/// A component that renders the sprite for the ship shield.
/// </summary>
public class ShieldComponent
    : SpriteComponent
{
    #region Variables.
    // The data backing this component.
    private readonly ShieldComponentData _data;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return the maximum strength of the shield.
    /// </summary>
    public float MaxShieldStrength
    {
        get => _data.MaxShieldStrength;
        set => _data.MaxShieldStrength = value;
    }

    /// <summary>
    /// Property to return the ship specification normal maximum shield strength.
    /// </summary>
    /// <remarks>
    /// This will be based on the <see cref="ShipConfigurationComponent.IsHuman"/> flag in the constructor.
    /// </remarks>
    public float MaxShieldStrengthSpec
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to set or return the initial strength of the shield.
    /// </summary>
    public float InitialShieldStrength
    {
        get => _data.ShieldStrength;
        set => _data.ShieldStrength = value;
    }

    /// <summary>
    /// Property to set or return the recharge rate for the ship.
    /// </summary>
    public float RechargeRate
    {
        get => _data.RechargeRate;
        set => _data.RechargeRate = value;
    }

    /// <summary>
    /// Property to return the specification recharge rate for the ship.
    /// </summary>
    /// <remarks>
    /// This will be based on the <see cref="ShipConfigurationComponent.IsHuman"/> flag in the constructor.
    /// </remarks>
    public float RechargeRateSpec
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to set or return the current shield strength.
    /// </summary>
    public float CurrentShieldStrength
    {
        get;
        set;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to update this instance using a template.
    /// </summary>
    /// <param name="data">The data to populate this instance with.</param>
    /// <param name="resources">The resources for the map.</param>
    internal new void UpdateFromTemplate(ShieldComponentData data, IMapResources resources)
    {
        base.UpdateFromTemplate(data, resources);

        _data.MaxShieldStrength = data.MaxShieldStrength;
        // Unlike the constructor, a template refresh adds no human bonus.
        _data.ShieldStrength = data.ShieldStrength;
        _data.RechargeRate = data.RechargeRate;

        // The current strength restarts at the template's initial strength.
        CurrentShieldStrength = _data.ShieldStrength;
        MaxShieldStrengthSpec = _data.MaxShieldStrength;
        RechargeRateSpec = _data.RechargeRate;
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="ShieldComponent"/> class.
    /// </summary>
    /// <param name="entity">The owner of this component.</param>
    /// <param name="data">Raw layer data.</param>
    /// <param name="resources">The resources for the map.</param>
    internal ShieldComponent(Ship entity, ShieldComponentData data, IMapResources resources)
        : base(entity, data, resources)
    {
        _data = data;

        // The human ship gets +20 initial and max shield and +0.25 recharge; these are written
        // back into the data, so each construction on the same data adds them again.
        CurrentShieldStrength = _data.ShieldStrength += entity.ShipConfiguration.IsHuman ? 20 : 0;
        MaxShieldStrengthSpec = _data.MaxShieldStrength += entity.ShipConfiguration.IsHuman ? 20 : 0;
        RechargeRateSpec = _data.RechargeRate += entity.ShipConfiguration.IsHuman ? 0.25f : 0;
    }
    #endregion
}
