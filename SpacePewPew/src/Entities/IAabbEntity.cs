using System.Runtime.CompilerServices;
using Gorgon.Math;
using Gorgon.Timing;
using Newtonsoft.Json.Linq;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;

namespace SpacePewPew.Entities;

/// <summary>
/// An entity that uses an AABB for a visibility bounds detection.
/// </summary>
public interface IAabbEntity
{
	#region Properties.
	/// <summary>
	/// Property to set or return whether this entity is enabled or not.
	/// </summary>
	bool IsEnabled { get; set; }

	/// <summary>
	/// Property to set or return whether this entity is visible or not.
	/// </summary>
	bool IsVisible { get; set; }

    /// <summary>
    /// Property to return the codebehind components applied to this entity.
    /// </summary>
    IReadOnlyList<CodeBehindComponent> Code
    {
        // Code-behind components run for this entity in list order.
        get;
    }

    /// <summary>
    /// Property to return the custom data for an entity.
    /// </summary>
    List<(string Type, object Value)> Data
    {
        // A list, not a dictionary, so duplicate names are allowed and lookups go through it in
        // order.
        get;
    }

    /// <summary>
    /// Property to return the AABB component for the entity.
    /// </summary>
    AabbComponent Aabb
	{
		// Bounding box used to test whether the entity is visible.
		get;
	}

	/// <summary>
	/// Property to return the transform component for the entity.
	/// </summary>
	TransformComponent Transform
	{
		get;
	}

	/// <summary>
	/// Property to return the collider for the entity.
	/// </summary>
	CollisionComponent Collider
	{
		// Collision shape, separate from the AABB used for visibility.
		get;
	}	
	#endregion
}
