using System.Numerics;
using SpacePewPew.Entities;

namespace SpacePewPew.Mapping;

/// <summary>
/// An object that will update map entities to make content seem like it's floating around something.
/// </summary>
/// <param name="map">The map to apply the offset to.</param>
public class FloatOrigin(Map map)
{
    #region Variables.
    // The offset to use when cycling.
    private Vector2 _offset;
    // The total minute distance for x.
    // The total minute distance for y.
    private decimal _x;
    private decimal _y;
    private readonly Map _map = map;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the apparent distance traveled relative to the origin.
    /// </summary>
    public Vector2 Distance
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the high precision X component of the distance.
    /// </summary>
    public decimal DistX => _x;

    /// <summary>
    /// Property to return the high precision Y component of the distance.
    /// </summary>
    public decimal DistY => _y;
    #endregion

    #region Methods.
    /// <summary>
    /// Function to set the origin offset for floating content.
    /// </summary>
    /// <param name="offset">The offset to set, this is also used as the reference point for floating content.</param>
    public void SetOriginOffset(Vector2 offset)
    {
        // The offset is kept and added again on every Update call. The distance totals grow only
        // once per call to this method.
        _offset = offset;
        Distance += offset;
        // Totals are kept in decimal, so small steps still register once the sum is far too large
        // for a float to hold them.
        _x += (decimal)offset.X;
        _y += (decimal)offset.Y;
    }

    /// <summary>
    /// Function to update the map content by floating origin.
    /// </summary>
    /// <param name="originEntity">The entity to use as the origin.</param>
    public void Update(Entity originEntity)
    {
        foreach (Entity entity in _map.Entities)
        {
            // Don't move the origin.
            if ((ReferenceEquals(entity, originEntity))
                || (entity.Transform.Parent is not null))
            {
                continue;
            }

            // Z is kept as it is. Calling Update twice without a new offset shifts every entity
            // twice.
            entity.Transform.LocalPosition = new Vector3(entity.Transform.LocalPosition.X + _offset.X, entity.Transform.LocalPosition.Y + _offset.Y, entity.Transform.LocalPosition.Z);
        }
    }
    #endregion
}
