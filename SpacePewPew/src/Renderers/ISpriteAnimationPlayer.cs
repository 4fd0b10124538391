using Gorgon.Animation;
using SpacePewPew.Components;

namespace SpacePewPew.Renderers;

/// <summary>
/// An interface that will allow games to play animations to a <see cref="SpriteAnimationComponent"/>.
/// </summary>
public interface ISpriteAnimationPlayer
{
	/// <summary>
	/// Function to retrieve the state of the animation.
	/// </summary>
	/// <param name="animationComponent">The animation component to retrieve state information for.</param>
	/// <returns>The state of the animation.</returns>
	AnimationState GetState(SpriteAnimationComponent animationComponent);

	/// <summary>
	/// Function to retrieve the current time within the track.
	/// </summary>
	/// <param name="animationComponent">The animation component to retrieve state information for.</param>
	/// <returns>The position in time for this animation track.</returns>
	float GetTime(SpriteAnimationComponent animationComponent);

	/// <summary>
	/// Function to pause playback.
	/// </summary>
	/// <param name="animationComponent">The animation component to retrieve state information for.</param>
	void Pause(SpriteAnimationComponent animationComponent);

	/// <summary>
	/// Function to play an animation track.
	/// </summary>
	/// <param name="animationComponent">The animation component to retrieve state information for.</param>
	/// <param name="animation">The animation to play.</param>
	/// <remarks>If this track is already playing, then it will restart from the beginning.</remarks>
	void Play(SpriteAnimationComponent animationComponent, IGorgonAnimation animation);

	/// <summary>
	/// Function to reset the animation back to its original state.
	/// </summary>
	/// <param name="animationComponent">The animation component to reset state information for.</param>
	void Reset(SpriteAnimationComponent animationComponent);

	/// <summary>
	/// <para>Function to resume a paused animation.</para>
	/// </summary>
	/// <param name="animationComponent">The animation component to retrieve state information for.</param>
	/// <remarks>
	/// <para>
	/// This method will resume playback of a paused track. If the track was not started, then this method will start it.
	/// </para>
	/// </remarks>
	void Resume(SpriteAnimationComponent animationComponent);

	/// <summary>
	/// Function to stop playback of the animation.
	/// </summary>
	/// <param name="animationComponent">The animation component to retrieve state information for.</param>
	void Stop(SpriteAnimationComponent animationComponent);

	/// <summary>
	/// Function to update the track.
	/// </summary>
	/// <param name="animationComponent">The animation component to retrieve state information for.</param>
	/// <param name="deltaTime">The time, in seconds, that has elapsed since the last update.</param>
	void Update(SpriteAnimationComponent animationComponent, float deltaTime);
}
