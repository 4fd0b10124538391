using System.Numerics;
using SpacePewPew.Collision;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Components;

/// <summary>
/// The collision shape of an entity: one or more polygons in a shape space of <see cref="Size"/>.
/// </summary>
public class CollisionComponent
    : Component
{
    #region Variables.
    // The data is held by reference, like the other components.
    private readonly CollisionComponentData _data;
    // The polygons built from the shape points.
    private readonly List<CollisionPolygon> _shape = [];
    #endregion

    #region Properties.
    /// <summary>
    /// Property to set or return whether the collider takes part in collisions.
    /// </summary>
    public bool IsActive
    {
        get => _data.IsActive;
        set => _data.IsActive = value;
    }

    /// <summary>
    /// Property to return the size of the space the shape points are given in.
    /// </summary>
    public Vector2 Size => _data.Size;

    /// <summary>
    /// Property to return the polygons that make up the shape.
    /// </summary>
    public IReadOnlyList<CollisionPolygon> Shape => _shape;

    /// <summary>
    /// Property to return the entity types that this collider does not collide with.
    /// </summary>
    public List<Type> IgnoreCollisionsWith
    {
        get;
    } = [];
    #endregion

    #region Methods.
    // Builds one polygon per list of shape points.
    private void BuildShape()
    {
        _shape.Clear();

        foreach (Vector2[] points in _data.ShapePoints)
        {
            var polygon = new CollisionPolygon();

            foreach (Vector2 point in points)
            {
                polygon.AddVertex(point);
            }

            polygon.UpdateEdges();
            _shape.Add(polygon);
        }
    }

    /// <summary>
    /// Function to update the component from template data.
    /// </summary>
    /// <param name="data">The template data to copy.</param>
    internal void UpdateFromTemplate(CollisionComponentData data)
    {
        _data.IsActive = data.IsActive;
        _data.Size = data.Size;
        _data.ShapePoints = new CollisionComponentData(data).ShapePoints;
        BuildShape();
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="CollisionComponent"/> class.
    /// </summary>
    /// <param name="entity">The entity that owns this component.</param>
    /// <param name="data">The data used to build the shape.</param>
    internal CollisionComponent(Entity entity, CollisionComponentData data)
        : base(entity)
    {
        _data = data;
        BuildShape();
    }
    #endregion
}
