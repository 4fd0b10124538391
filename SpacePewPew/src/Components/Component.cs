using SpacePewPew.Entities;

namespace SpacePewPew.Components;

/// <summary>
/// The base class for every component attached to an <see cref="Entities.Entity"/>.
/// </summary>
public abstract class Component
{
    #region Properties.
    /// <summary>
    /// Property to return the entity that owns this component.
    /// </summary>
    public Entity Entity
    {
        get;
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="Component"/> class.
    /// </summary>
    /// <param name="entity">The entity that owns this component.</param>
    protected Component(Entity entity) => Entity = entity;
    #endregion
}
