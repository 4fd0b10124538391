using System;
using System.Collections.Generic;
using Gorgon.Graphics;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;

// ReSharper disable once CheckNamespace
namespace SpacePewPew.Components;

/// <summary>
/// A component that holds information about the ship configuration (such as velocity, mass, etc...).
/// </summary>
public class ShipConfigurationComponent
    : Component
{
    #region Variables.
    // The list of ship guns.
    private readonly List<ShipGun> _shipGuns = new();
    // The backing data for the component.
    private readonly ShipConfigData _data;
    // The ship that owns this component.
    private readonly Ship _ship;
    // True if the ship has a cloak.
    private bool _hasCloak;

    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return the max velocity for the ship.
    /// </summary>
    public float MaxVelocity
    {
        get => _data.MaxVel;
        set => _data.MaxVel = value;
    }

    /// <summary>
    /// Property to reutrn the original ship max velocity.
    /// </summary>
    /// <remarks>
    /// This will respect the <see cref="IsHuman" /> flag provided in the constructor.
    /// </remarks>
    public float MaxVelocitySpec
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the maximum hull strength for the ship.
    /// </summary>
    public float MaxHull => _data.MaxHull;

    /// <summary>
    /// Property to set or return the accelleration for the ship.
    /// </summary>
    public float MaxAccel
    {
        get => _data.Accel;
        set => _data.Accel = value;
    }

    /// <summary>
    /// Property to return the original accellerration for the ship.
    /// </summary>
    /// <remarks>
    /// This will respect the <see cref="IsHuman" /> flag provided in the constructor.
    /// </remarks>
    public float MaxAccelSpec
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to set or return the maximum turn rate for the ship.
    /// </summary>
    public float MaxTurnRate
    {
        get => _data.TurnRate;
        set => _data.TurnRate = value;
    }

    /// <summary>
    /// Property to return the original turn rate for the ship.
    /// </summary>
    /// <remarks>
    /// This will respect the <see cref="IsHuman" /> flag provided in the constructor.
    /// </remarks>
    public float MaxTurnRateSpec
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the animation associated with the ship engine.
    /// </summary>
    public string EngineAnimation => _data.EngineAnim;

    /// <summary>
    /// Property to return whether the ship has a cloak or not.
    /// </summary>
    public bool HasCloak
    {
        // A cloak counts only when the ship also has a displacement sprite.
        get => _ship.DisplaceSprite is not null && _hasCloak;
        internal set => _hasCloak = value;
    }

    /// <summary>
    /// Property to set or return whether this ship is the human ship or not.
    /// </summary>
    public bool IsHuman
    {
        get => _data.IsHuman;
        set => _data.IsHuman = value;
    }

    /// <summary>
    /// Property to return the list of ship guns.
    /// </summary>
    public IReadOnlyList<ShipGun> Guns
    {
        get => _shipGuns;
        set
        {
            // The list is cleared first, so the incoming guns replace the old ones rather than add
            // to them.
            _shipGuns.Clear();
            _shipGuns.AddRange(value);
        }
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to fill the guns list from the loaded data.
    /// </summary>
    private void FillGuns()
    {
        _shipGuns.Clear();
        for (int i = 0; i < _data.Guns.Length; ++i)
        {
            _shipGuns.Add(new ShipGun(_data.Guns[i]));
            // Human guns get +2 damage, added after ShipGun records MaxDamage, so MaxDamage keeps
            // the value without the bonus.
            _shipGuns[i].Damage += _data.IsHuman ? 2 : 0;
        }
    }

    /// <summary>
    /// Function to update this instance using a template.
    /// </summary>
    /// <param name="data">The data to populate this instance with.</param>
    internal void UpdateFromTemplate(ShipConfigData data)
    {
        _data.Accel = data.Accel;
        _data.EngineAnim = data.EngineAnim;
        _data.MaxVel = data.MaxVel;
        _data.TurnRate = data.TurnRate;
        _data.MaxHull = data.MaxHull;
        // No human bonus is applied here, unlike the constructor.
        _data.IsHuman = data.IsHuman;

        MaxVelocitySpec = _data.MaxVel;
        MaxTurnRateSpec = _data.TurnRate;
        MaxAccelSpec = _data.Accel;

        // Each gun's data is copied so the guns never share data with the template.
        _data.Guns = data.Guns.Length == 0 ? Array.Empty<ShipGunData>() : new ShipGunData[data.Guns.Length];
        for (int i = 0; i < data.Guns.Length; ++i)
        {
            _data.Guns[i] = new ShipGunData(data.Guns[i]);
        }

        // FillGuns reads IsHuman, which is already set above, so the +2 damage bonus still applies
        // here.
        FillGuns();
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="ShipConfigurationComponent"/> class.
    /// </summary>
    /// <param name="ship">The <see cref="Entity" /> that owns this <see cref="Component" />.</param>
    /// <param name="data">The data used to populate the component.</param>
    internal ShipConfigurationComponent(Ship ship, ShipConfigData data)
            : base(ship)
    {
        _ship = ship;
        _data = data;
        IsHuman = data.IsHuman;

        // The human bonuses are added into the shared data itself; e.g. MaxVel 10 becomes 15.
        _data.MaxHull += data.IsHuman ? 50 : 0;
        MaxVelocitySpec = _data.MaxVel += data.IsHuman ? 5 : 0;
        MaxTurnRateSpec = _data.TurnRate += data.IsHuman ? 3 : 0;
        MaxAccelSpec = _data.Accel += data.IsHuman ? 0.125f : 0;
        // Runs after IsHuman is set, because FillGuns reads it for the damage bonus.
        FillGuns();
    }
    #endregion
}
