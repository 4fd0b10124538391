using System.Linq;
using System.Numerics;
using Gorgon.Animation;
using Gorgon.Graphics;
using Gorgon.Math;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Components.Code;

/// <summary>
/// A component to allow an entity to have engine capabilities.
/// </summary>
public class EngineComponent
    : CodeBehindComponent
{
    #region Enums.
    private enum AccelDirection
        : int
    {
        Stopped = 0,
        Accelerate = 1,
        Decelerate = 2
    }
    #endregion

    #region Variables.
    // A flag to indicate that we are accelerating or decelerating.
    private AccelDirection _accelDirection;
    // The last target speed.
    private float _lastTargetSpeed;
    // The last specified target warp factor.
    private float _lastTargetWarp;
    // Last speed.
    private float _lastSpeed;
    // The engine sprite.
    private SpriteComponent _engineSprite;
    // Engine sprite render control.
    private Vector2 _engineSpriteScale;
    // The original engine sprite tint color.
    private GorgonColor _engineTint;
    // The animation controller for the engine animation.
    private SpriteAnimationComponent _engineAnimController;
    // The engine animation.
    private IGorgonAnimation _engineAnimation;
    // Y scale for the ship scale.
    private float _shipYScale = 1.0f;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the current speed of the ship.
    /// </summary>
    public float CurrentSpeed { get; private set; }

    /// <summary>
    /// Property to set or return the desired target speed of the ship.
    /// </summary>
    public float TargetSpeed;

    /// <summary>
    /// Property to return the velocity of the ship.
    /// </summary>
    public float Velocity { get; private set; }

    /// <summary>
    /// Property to set or return the target warp factor for the ship.
    /// </summary>
    public float TargetWarpFactor;

    /// <summary>
    /// Property to return the current warp state for the ship.
    /// </summary>
    public WarpState Warp { get; private set; }

    /// <summary>
    /// Property to return the ship that owns this component.
    /// </summary>
    public Ship Ship
    {
        get;
    }

    #endregion

    #region Methods.
    /// <summary>
    /// Method to animate the engine.
    /// </summary>
    private void AnimateEngine()
    {
        if (_engineSprite is null)
        {
            return;
        }

        // Animate the alpha on the engine nozzle.
        float normalizedSpeed = (CurrentSpeed / Ship.ShipConfiguration.MaxVelocity).Min(1.0f).Max(0);
        // The 0.57 power makes the nozzle brighten quickly at low speed; half of MaxVelocity gives
        // about 0.67.
        float adjustedTint = GorgonMathExtensions.Pow(normalizedSpeed, 0.57f) + (normalizedSpeed * 0.001f);
        _engineSprite.Tint = new GorgonColor(_engineTint * adjustedTint, adjustedTint.Min(1.0f));

        // Adjust the engine nozzle y position to stretch it as the ship accelerates.
        _engineSprite.Scale = new Vector2(_engineSprite.Scale.X, (adjustedTint * 2.0f * _engineSprite.Scale.Y).Max(0.75f).Min(2.0f));

        if ((_engineAnimation is null) || (_engineAnimController is null))
        {
            return;
        }

        if (CurrentSpeed <= 0)
        {
            Engine.AnimationPlayer.Stop(_engineAnimController);
            return;
        }

        if ((CurrentSpeed > 0) && (Engine.AnimationPlayer.GetState(_engineAnimController) != AnimationState.Playing))
        {
            Engine.AnimationPlayer.Play(_engineAnimController, _engineAnimation);
        }
    }

    /// <summary>
    /// Method to animate the ship flying from warp to normal space.
    /// </summary>
    /// <param name="timeDelta">The amount of time that has elapsed since the last update.</param>
    private void ExitWarp(float timeDelta)
    {
        if (Warp == WarpState.ExitingWarp)
        {
            // Shrinks 1.5 per second back to normal; from the 1.25 warp scale this takes about
            // 0.17 seconds.
            _shipYScale = (_shipYScale - 1.5f * timeDelta).Max(1.0f);
            if (_shipYScale <= 1)
            {
                _shipYScale = 1;
            }
        }

        Ship.Transform.LocalScale = new Vector2(Ship.Transform.LocalScale.X, _shipYScale);
    }

    /// <summary>
    /// Method to animate the ship flying from normal space into warp.
    /// </summary>
    /// <param name="timeDelta">The amount of time that has elapsed since the last update.</param>
    private void EnterWarp(float timeDelta)
    {
        switch (Warp)
        {
            case WarpState.EnteringWarp:
                // Stretches 16 per second up to 2.5, then shrinks 64 per second down to 1.25,
                // which is where it sits at warp.
                _shipYScale = (_shipYScale + (1024.0f * 0.015625f) * timeDelta).Min(2.5f);
                if (_shipYScale >= 2.5f)
                {
                    _shipYScale = 2.5f;
                    Warp = WarpState.EnteringWarp2;
                }
                break;
            case WarpState.EnteringWarp2:
                _shipYScale = (_shipYScale - (1024.0f * 0.0625f) * timeDelta).Max(1.25f);
                if (_shipYScale <= 1.25f)
                {
                    _shipYScale = 1.25f;
                    Warp = WarpState.AtWarp;
                }
                break;
        }

        Ship.Transform.LocalScale = new Vector2(Ship.Transform.LocalScale.X, _shipYScale);
    }

    /// <summary>
    /// Method to accelerate the ship when <see cref="TargetSpeed"/> has been set by a script.
    /// </summary>
    /// <param name="timeDelta">The time between frame updates.</param>
    private void Accelerate(float timeDelta)
    {
        if (TargetWarpFactor > 0)
        {
            switch (Warp)
            {
                case WarpState.NotAtWarp:
                case WarpState.EnteringWarp:
                case WarpState.EnteringWarp2:
                    EnterWarp(timeDelta);
                    break;
                case WarpState.AtWarp:
                    // The climb takes about two seconds whatever the warp factor, because the rate
                    // is half the target per second.
                    CurrentSpeed += (TargetWarpFactor * 0.5f) * timeDelta;
                    if (CurrentSpeed > TargetWarpFactor)
                    {
                        CurrentSpeed = TargetWarpFactor;
                        _accelDirection = AccelDirection.Stopped;
                    }
                    break;
            }
        }
        else
        {
            CurrentSpeed += Ship.ShipConfiguration.MaxAccel * timeDelta;
            // Stops at MaxVelocity when damage has lowered it below the target.
            if (CurrentSpeed > TargetSpeed.Min(Ship.ShipConfiguration.MaxVelocity))
            {
                CurrentSpeed = TargetSpeed.Min(Ship.ShipConfiguration.MaxVelocity);
                _accelDirection = AccelDirection.Stopped;
            }
        }
    }

    /// <summary>
    /// Method to decelerate the ship when <see cref="TargetSpeed"/> has been set by a script.
    /// </summary>
    /// <param name="timeDelta">The time between frame updates.</param>
    private void Decelerate(float timeDelta)
    {
        switch (Warp)
        {
            case WarpState.AtWarp:
                // Slows by the previous warp factor per second, so stepping down from warp 10
                // drops 10 per second.
                CurrentSpeed -= _lastTargetWarp * timeDelta;
                if (CurrentSpeed < TargetWarpFactor)
                {
                    CurrentSpeed = TargetWarpFactor;
                    _accelDirection = AccelDirection.Stopped;
                    _lastTargetWarp = TargetWarpFactor;
                }
                break;
            case WarpState.ExitingWarp:
                ExitWarp(timeDelta);
                CurrentSpeed -= (_lastTargetWarp * 1.25f) * timeDelta;
                // Ends the warp exit by returning to the speed saved when warp began, and makes
                // that the target.
                if (CurrentSpeed < _lastSpeed)
                {
                    CurrentSpeed = _lastSpeed;
                    TargetSpeed = _lastSpeed;
                    _accelDirection = AccelDirection.Stopped;
                    Warp = WarpState.NotAtWarp;
                }

                break;
            default:
                CurrentSpeed -= Ship.ShipConfiguration.MaxAccel * timeDelta;
                // A target above the current MaxVelocity (for example after damage) only brings
                // the speed down to MaxVelocity.
                if (TargetSpeed > Ship.ShipConfiguration.MaxVelocity)
                {
                    if (CurrentSpeed <= Ship.ShipConfiguration.MaxVelocity)
                    {
                        CurrentSpeed = Ship.ShipConfiguration.MaxVelocity;
                        _accelDirection = AccelDirection.Stopped;
                    }
                }
                else if (CurrentSpeed < TargetSpeed)
                {
                    CurrentSpeed = TargetSpeed;
                    _accelDirection = AccelDirection.Stopped;
                }
                break;
        }
    }

    /// <summary>
    /// Method called when the game is initialized.
    /// </summary>
    protected override void OnInitialize()
    {
        _engineSprite = Ship.EngineSprite;
        if (_engineSprite is not null)
        {
            _engineTint = _engineSprite.Tint;
            // The original tint is kept in _engineTint; the nozzle starts invisible and
            // AnimateEngine brightens it with speed.
            _engineSprite.Tint = GorgonColor.BlackTransparent;
            _engineSpriteScale = _engineSprite.Scale;
        }

        _engineAnimController = Ship.Animations.FirstOrDefault(item => item.SpriteComponent == _engineSprite);

        if (!string.IsNullOrWhiteSpace(Ship.ShipConfiguration.EngineAnimation))
        {
            _engineAnimController?.Animations.TryGetValue(Ship.ShipConfiguration.EngineAnimation, out _engineAnimation);
        }
    }

    /// <summary>
    /// Method called when the game is shut down.
    /// </summary>
    protected override void OnShutdown()
    {
        if (_engineAnimController is not null)
        {
            Engine.AnimationPlayer.Stop(_engineAnimController);
        }

        if (_engineSprite is not null)
        {
            _engineSprite.Tint = GorgonColor.BlackTransparent;
        }
    }

    /// <summary>
    /// A method called when the entity update joins is ready to synchronize its variable frame data with its parent.
    /// </summary>
    /// <param name="frameDelta">The time taken between frames, in seconds.</param>
    protected override void OnVariableUpdate(float frameDelta)
    {
        base.OnVariableUpdate(frameDelta);

        // Handle warp field.
        switch (Warp)
        {
            case WarpState.NotAtWarp:
                // Saves the speed from before warp so that leaving warp can come back to it.
                if (TargetWarpFactor > 0)
                {
                    Warp = WarpState.EnteringWarp;
                    _accelDirection = AccelDirection.Accelerate;
                    _lastTargetWarp = TargetWarpFactor;
                    _lastSpeed = CurrentSpeed;
                }
                else
                {
                    _lastTargetWarp = 0;
                    // Target speed is capped at the spec velocity; the checks below steer toward
                    // MaxVelocity when damage has lowered it.
                    if (TargetSpeed > Ship.ShipConfiguration.MaxVelocitySpec)
                    {
                        TargetSpeed = Ship.ShipConfiguration.MaxVelocitySpec;
                    }

                    if ((TargetSpeed > _lastTargetSpeed)
                        && (CurrentSpeed < TargetSpeed))
                    {
                        _accelDirection = AccelDirection.Accelerate;
                    }
                    else if ((TargetSpeed < _lastTargetSpeed)
                             && (CurrentSpeed > TargetSpeed))
                    {
                        _accelDirection = AccelDirection.Decelerate;
                    }

                    if (CurrentSpeed > Ship.ShipConfiguration.MaxVelocity)
                    {
                        _accelDirection = AccelDirection.Decelerate;
                    }
                    else if ((Ship.ShipConfiguration.MaxVelocity < TargetSpeed)
                             && (CurrentSpeed < TargetSpeed))
                    {
                        _accelDirection = AccelDirection.Accelerate;
                    }
                }
                break;
            case WarpState.AtWarp:
                // An epsilon comparison so that a tiny float leftover still counts as a request to
                // leave warp.
                if (GorgonMathExtensions.EqualsEpsilon(TargetWarpFactor, 0, 0.000001f))
                {
                    Warp = WarpState.ExitingWarp;
                    _accelDirection = AccelDirection.Decelerate;
                }
                else if ((TargetWarpFactor > _lastTargetWarp) && (CurrentSpeed < TargetWarpFactor))
                {
                    _lastTargetWarp = TargetWarpFactor;
                    _accelDirection = AccelDirection.Accelerate;
                }
                else if ((TargetWarpFactor < _lastTargetWarp) && (CurrentSpeed > TargetWarpFactor))
                {
                    _accelDirection = AccelDirection.Decelerate;
                }
                break;
        }

        _lastTargetSpeed = TargetSpeed;

        switch (_accelDirection)
        {
            case AccelDirection.Accelerate:
                Accelerate(frameDelta);
                break;
            case AccelDirection.Decelerate:
                Decelerate(frameDelta);
                break;
        }

        // Scaled by 0.01 and by the frame time, so CurrentSpeed 100 at 60 frames per second gives
        // about 0.0167 per frame.
        Velocity = (CurrentSpeed * 0.01f) * frameDelta;

        // Reset back to our original size.
        if (_engineSprite is not null)
        {
            _engineSprite.Scale = _engineSpriteScale;
        }

        // Update the animation.
        if (_engineAnimController is not null)
        {
            Engine.AnimationPlayer.Update(_engineAnimController,
                frameDelta);
        }

        AnimateEngine();
    }

    /// <summary>
    /// Method to instantly stop the ship.
    /// </summary>
    /// <remarks>
    /// This will bypass deceleration, so the ship will halt instantly without decreasing its speed. This could cause the ship to snap-back if it is ejected from warp by this
    /// call.
    /// </remarks>
    public void Stop()
    {
        // Warp state is left untouched here; leaving warp afterwards returns to the speed saved
        // before warp began.
        Velocity = 0;
        CurrentSpeed = 0;
        TargetSpeed = 0;
    }

    #endregion

    #region Constructor.
    /// <summary>Initializes a new instance of the <see cref="EngineComponent"/> class.</summary>
    /// <param name="ship">The ship entity owner.</param>
    /// <param name="data">Data used to create the component.</param>
    public EngineComponent(Ship ship, CodeBehindData data)
        : base(ship, data)
    {
        Ship = ship;
    }
    #endregion
}
