using System.Numerics;
using Gorgon.Graphics;
using Gorgon.Math;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;

// ReSharper disable once CheckNamespace
namespace SpacePewPew.Components;

/// <summary>
/// A component that holds a representation of a ship's current situation (position, hull strength, etc...).
/// </summary>
public class ShipStatusComponent
    : Component
{
    #region Variables.
    // The entity that owns this component.
    private readonly Ship _ship;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return the current position of the ship.
    /// </summary>
    public Vector2 Position
    {
        get;
        set;
    }

    /// <summary>
    /// Property to set or return the hull strength.
    /// </summary>
    public float HullStrength
    {
        get;
        set;
    }

    /// <summary>
    /// Property to set or return the faction this ship belongs to.
    /// </summary>
    public ShipFaction Faction
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return whether the ship is cloaked or not.
    /// </summary>
    public bool IsCloaked => _ship.ShipConfiguration.HasCloak
                             && (_ship.ShipSprite.Tint.Alpha.EqualsEpsilon(0) || !_ship.IsVisible);
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="ShipStatusComponent" /> class.
    /// </summary>
    /// <param name="entity">The <see cref="Entity" /> that owns this <see cref="Component" />.</param>
    internal ShipStatusComponent(Ship entity)
            : base(entity) => _ship = entity;
    #endregion
}
