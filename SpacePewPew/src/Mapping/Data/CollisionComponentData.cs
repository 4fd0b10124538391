using System.Numerics;
using Newtonsoft.Json;
using DN = Gorgon.Diagnostics.Debug;

namespace SpacePewPew.Mapping.Data;

/// <summary>
/// Serialized data for a collision component.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
#pragma warning disable CA1010
public class CollisionComponentData
#pragma warning restore CA1010
{
    /// <summary>
    /// Property to return whether or not the component is enabled or disabled.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public bool IsActive
    {
        get;
        set;
    } = true;

	/// <summary>
	/// Property to return the overall size of the collider.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
    public Vector2 Size
    {
	    get;
	    set;
    }

	/// <summary>
	/// Property to return the collision polygons for this collider.
	/// </summary>
	[JsonProperty(Required = Required.Always)]
    public Vector2[][] ShapePoints
    {
	    get;
	    set;
    } = Array.Empty<Vector2[]>();

	/// <summary>
	/// Initializes a new instance of the <see cref="CollisionComponentData"/> class.
	/// </summary>
	/// <param name="other">The other component to clone.</param>
	public CollisionComponentData(CollisionComponentData other)
    {
	    IsActive = other.IsActive;
	    Size = other.Size;

	    // The empty case reuses the shared empty array and returns early, so the copy loop runs
	    // only when there are polygons.
	    if (other.ShapePoints.Length == 0)
        {
		    ShapePoints = Array.Empty<Vector2[]>();
		    return;
	    }

	    ShapePoints = new Vector2[other.ShapePoints.Length][];

	    for (int i = 0; i < other.ShapePoints.Length; ++i)
	    {
		    // Each polygon gets its own point array, so the clone shares no inner arrays with the
		    // source and editing its shapes leaves the source intact.
		    ShapePoints[i] = new Vector2[other.ShapePoints[i].Length];

		    for (int j = 0; j < other.ShapePoints[i].Length; ++j)
		    {
			    ShapePoints[i][j] = other.ShapePoints[i][j];
		    }
	    }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CollisionComponentData"/> class.
    /// </summary>
    [JsonConstructor]
    public CollisionComponentData()
    {
    }
}
