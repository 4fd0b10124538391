using Gorgon.Animation;
using SpacePewPew.Components;

namespace SpacePewPew.Renderers;

/// <summary>
/// A service that plays animations on sprite animation components.
/// </summary>
internal class SpriteAnimationPlayer
    : ISpriteAnimationPlayer
{
    #region Methods.
    /// <summary>
    /// Function to retrieve the animation state of the animation.
    /// </summary>
    /// <param name="animationComponent">The animation component to operate on.</param>
    /// <returns>
    /// The animation state of the animation controller.
    /// </returns>
    public AnimationState GetState(SpriteAnimationComponent animationComponent) => animationComponent.Controller.State;

    /// <summary>
    /// Function to retrieve the time index of an animation.
    /// </summary>
    /// <param name="animationComponent">The animation component to operate on.</param>
    /// <returns>
    /// The time index of the animation.
    /// </returns>
    public float GetTime(SpriteAnimationComponent animationComponent) => animationComponent.Controller.Time;

    /// <summary>
    /// Function to play an animation on the animation component.
    /// </summary>
    /// <param name="animationComponent">The animation component to operate on.</param>
    /// <param name="animation">The animation to play.</param>
    public void Play(SpriteAnimationComponent animationComponent, IGorgonAnimation animation)
    {
        // Current is set before Play, so it shows the requested animation whatever the controller
        // does. Pause, Resume and Reset leave it as is; only Stop clears it.
        animationComponent.Current = animation;
        // This player holds no state. Everything lives on each component's Controller, so one
        // instance can serve any number of components.
        animationComponent.Controller.Play(animationComponent.SpriteComponent, animation);
    }

    /// <summary>
    /// Function to reset an animation.
    /// </summary>
    /// <param name="animationComponent">The animation component to operate on.</param>
    public void Reset(SpriteAnimationComponent animationComponent) => animationComponent.Controller.Reset();

    /// <summary>
    /// Function to resume a paused animation.
    /// </summary>
    /// <param name="animationComponent">The animation component to operate on.</param>
    public void Resume(SpriteAnimationComponent animationComponent) => animationComponent.Controller.Resume();

    /// <summary>
    /// Function to update/cycle an animation.
    /// </summary>
    /// <param name="animationComponent">The animation component to operate on.</param>
    /// <param name="deltaTime">The time since the last update.</param>
    public void Update(SpriteAnimationComponent animationComponent, float deltaTime) => animationComponent.Controller.Update(deltaTime);

    /// <summary>Function to pause an animation.</summary>
    /// <param name="animationComponent">The animation component to operate on.</param>
    public void Pause(SpriteAnimationComponent animationComponent) => animationComponent.Controller.Pause();

    /// <summary>
    /// Function to stop a currently running animation.
    /// </summary>
    /// <param name="animationComponent">The animation component to operate on.</param>
    public void Stop(SpriteAnimationComponent animationComponent)
    {
        animationComponent.Controller.Stop();
        // Null here means no animation is assigned. Play is the only place that sets it again.
        animationComponent.Current = null;
    }
    #endregion
}
