using System.Runtime.CompilerServices;
using SpacePewPew.Components;

namespace SpacePewPew.Entities;

/// <summary>
/// An interface for a container of sprites.
/// </summary>
internal interface ISpriteContainer
{
	/// <summary>
	/// Function to retrieve the list of sprite components for the sprite container.
	/// </summary>
	/// <param name="components">The component list to fill with the components out of the sprite container.</param>
	void GatherSpriteComponents(List<SpriteComponent> components);
}
