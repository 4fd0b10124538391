using System.Runtime.CompilerServices;
using System.Text.Json;
using Gorgon.Animation;
using SpacePewPew.Components;

namespace SpacePewPew.Entities;

/// <summary>
/// An interface to expose animation components.
/// </summary>
public interface IAnimationContainer
{
	#region Properties.
	/// <summary>
	/// Property to return the current animations for the entity.
	/// </summary>
	IReadOnlyList<SpriteAnimationComponent> Animations
	{
		// Read-only to callers; playback is driven through ISpriteAnimationPlayer.
		get;
	}
	#endregion
}
