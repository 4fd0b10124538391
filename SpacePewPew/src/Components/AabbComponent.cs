using SpacePewPew.Entities;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Components;

/// <summary>
/// The axis aligned bounding box of an entity, in screen space, used for culling and broad phase collisions.
/// </summary>
public class AabbComponent
    : Component
{
    #region Properties.
    /// <summary>
    /// Property to set or return the union of the bounds of the entity's sprites.
    /// </summary>
    public RectangleF Bounds
    {
        get;
        set;
    }

    /// <summary>
    /// Property to return the bounds of each sprite on the entity.
    /// </summary>
    public Dictionary<SpriteComponent, RectangleF> ComponentBounds
    {
        get;
    } = [];
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="AabbComponent"/> class.
    /// </summary>
    /// <param name="entity">The entity that owns this component.</param>
    internal AabbComponent(Entity entity)
        : base(entity)
    {
    }
    #endregion
}
