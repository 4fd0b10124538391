using SpacePewPew.Entities;

namespace SpacePewPew.Components;

/// <summary>
/// An interface to identify a component.
/// </summary>
internal interface IComponentId
{
    #region Properties.
    /// <summary>
    /// Property to return the ID for the component.
    /// </summary>
    ulong Id
    {
        // Unique ID used to look the component up, independent of the owning entity.
        get;
    }

    /// <summary>
    /// Property to return the entity that owns the component.
    /// </summary>
    Entity Entity
    {
        // Owning entity; a component belongs to exactly one entity.
        get;
    }
    #endregion
}
