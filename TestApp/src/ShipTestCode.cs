/*
 * Drives a player ship from keyboard and mouse on each variable update, then moves the world so it
 * stays centred on the ship. The mouse handler aims the guns, steers, spawns or deletes ships and
 * zooms. The key handler sets engine speed and warp factor, turns the ship and fires, and also
 * toggles fullscreen, spawns explosions, queues origin jumps and reparents the camera. After
 * input, the steering angle is copied to the ship's transform and the floating origin is shifted,
 * either to a queued jump or against the heading by the engine velocity. The fire timer and the
 * queued jump are the state shared between the update and the key handler.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Windows.Forms;
using Gorgon.Core;
using Gorgon.Graphics.Core;
using Gorgon.Graphics.Fonts;
using Gorgon.Math;
using Gorgon.Renderers;
using Gorgon.Renderers.Cameras;
using SpacePewPew;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace TestApp;

public class ShipTestCode
    : CodeBehindComponent
{
    #region Variables.
    /// <summary>
    /// Starts at MaxValue so the first Space press fires at once; after each shot it resets to 0,
    /// so the next shot needs at least 1.0 of accumulated time step.
    /// </summary>
    private float _fireTimeout = float.MaxValue;
    private readonly Ship _ship;
    private EngineComponent _shipEngine;
    private SteeringComponent _steering;
    private Vector2 _mousePos;
    /// <summary>
    /// A pending origin offset set by the H or period key; OnVariableUpdate applies it and clears
    /// it in the same update, after OnKeyDown returns.
    /// </summary>
    private Vector2? _jumpCoords;
    /// <summary>
    /// Grows by 0.1 per spawned ship, so spawned ships get depths 10, 10.1, 10.2 and so on.
    /// </summary>
    private float _z;
    private ScreenDamage _damage;
    #endregion

    #region Methods.
    protected override void OnInitialize()
    {
        // Both lookups throw when the component is missing, because the other methods use these
        // fields without null checks.
        _shipEngine = GetCode<EngineComponent>() ?? throw new GorgonException(GorgonResult.CannotCreate, $"Ship '{Entity.Name}' is missing its engine.");
        _steering = GetCode<SteeringComponent>() ?? throw new GorgonException(GorgonResult.CannotCreate, $"Ship '{Entity.Name}' is missing its steering.");
        _damage = new ScreenDamage(Engine);
        GetCode<DamageComponent>();
    }

    protected void OnMouse()
    {
        if (Engine.IsPaused)
        {
            return;
        }

        // Converts the mouse position from output-region pixels to camera view units, e.g. region
        // X 100, width 800 and view width 1600 turn mouse X 500 into (500 - 100) * 2 = 800.
        Vector2 windowCoords = new((Input.MousePosition.X - Engine.OutputRegion.X) * (Engine.CurrentCamera.ViewSize.Width / (float)Engine.OutputRegion.Width),
                                    (Input.MousePosition.Y - Engine.OutputRegion.Y) * (Engine.CurrentCamera.ViewSize.Height / (float)Engine.OutputRegion.Height));
        // The scaled point goes through ToWindow and is unprojected by the current camera at depth
        // 1, giving the point used for aiming, steering and spawning.
        windowCoords = Engine.CurrentCamera.Unproject(Engine.ToWindow(windowCoords).ToVector3(), 1).ToVector2();
        // Removing the floating origin distance gives a position independent of the current world
        // shift; it is drawn on screen and becomes a spawned ship's status position.
        _mousePos = new Vector2(windowCoords.X - FloatingOrigin.Distance.X, windowCoords.Y - FloatingOrigin.Distance.Y);

        // Every gun gets the same angle, the ATan of the unprojected point in degrees.
        for (int i = 0; i < _ship.ShipConfiguration.Guns.Count; ++i)
        {
            float angle = GorgonMathExtensions.ATan(windowCoords.Y, windowCoords.X).ToDegrees();
            _ship.ShipConfiguration.Guns[i].Angle = angle;
        }

        // Left button steers toward the pointer and returns, so no spawn, delete or zoom happens
        // in the same update.
        if (Input.IsMouseButtonDown(MouseButtons.Left))
        {
            _steering.SetHeading(windowCoords);
            return;
        }

        // Right button spawns a ship: with Control it uses Ships[2] at 315 degrees, which needs at
        // least three ships in the map; otherwise it uses Ships[1] at 0 degrees, with Good faction
        // if left Shift is held and Bad otherwise.
        if (Input.IsMouseButtonDown(MouseButtons.Right))
        {
            Ship template;
            float angle;
            string name;
            ShipFaction faction = ShipFaction.Bad;

            if (Input.IsKeyPressed(Keys.ControlKey))
            {
                template = CurrentMap.Ships[2];
                angle = 315;
                name = $"Big Ship {Guid.NewGuid():N}";
            }
            else
            {
                if (Input.IsKeyPressed(Keys.LShiftKey))
                {
                    faction = ShipFaction.Good;
                }

                template = CurrentMap.Ships[1];
                angle = 0;
                name = $"Small Ship {Guid.NewGuid():N}";
            }

            // The Guid suffix keeps each spawned name unique.
            Ship newShip = CreateInstance<Ship>(template, name, new Vector3(windowCoords.X, windowCoords.Y, 10 + _z), angle);
            newShip.IsEnabled = true;
            newShip.Transform.LocalParallax = 1;
            // The transform gets the unprojected point, while the status gets the
            // origin-independent position.
            newShip.Status.Position = _mousePos;
            newShip.Status.Faction = faction;
            _z += 0.1f;
            return;
        }

        if (Input.IsMouseButtonDown(MouseButtons.Middle))
        {
            // The last ship is deleted only while more than one exists, so Ships[0] is never
            // removed here.
            if (CurrentMap.Ships.Count > 1)
            {
                DeleteInstance(CurrentMap.Ships[^1]);
            }
            return;
        }

        if (Input.MouseWheelDelta > 0)
        {
            // Growth is proportional to the current scale, e.g. scale 1 and a delta of 0.016 gives
            // 1 + 2 * 0.016 = 1.032.
            _ship.Transform.LocalScale += new Vector2(_ship.Transform.LocalScale.X * 2, _ship.Transform.LocalScale.Y * 2) * Gorgon.Timing.GorgonTiming.Delta;
        }
        else if (Input.MouseWheelDelta < 0)
        {
            _ship.Transform.LocalScale -= new Vector2(_ship.Transform.LocalScale.X * 2, _ship.Transform.LocalScale.Y * 2) * Gorgon.Timing.GorgonTiming.Delta;
        }

        // If either axis drops below 1, both reset to 1, so zooming out never shrinks the ship
        // below its base size.
        if ((_ship.Transform.LocalScale.X < 1) || (_ship.Transform.LocalScale.Y < 1))
        {
            _ship.Transform.LocalScale = Vector2.One;
        }
    }

    /// <summary>
    /// Branches are checked in order and most return, so an earlier key wins over a later one in
    /// the same update.
    /// </summary>
    protected void OnKeyDown(float timeStep)
    {
        if (Input.IsKeyDown(Keys.Pause))
        {
            // The pause toggle flips the time scale between 0 and 1; it runs before the paused
            // check so it can also resume.
            if (!Gorgon.Timing.GorgonTiming.TimeScale.EqualsEpsilon(0))
            {
                Gorgon.Timing.GorgonTiming.TimeScale = 0.0f;
            }
            else
            {
                Gorgon.Timing.GorgonTiming.TimeScale = 1.0f;
            }
        }

        if (Engine.IsPaused)
        {
            return;
        }

        // Left Control with 1, 2 or 3 sets the warp factor to 30000, 30000^1.2 or 30000^1.3; with
        // R it cycles the angle 0, 90, 180, 270 and back to 0.
        if (Input.IsKeyPressed(Keys.LControlKey))
        {
            if (Input.IsKeyDown(Keys.D1))
            {
                _shipEngine.TargetWarpFactor = 10 * 3000;
                return;
            }
            else if (Input.IsKeyDown(Keys.D2))
            {
                _shipEngine.TargetWarpFactor = MathF.Pow(10 * 3000, 1.2f);
                return;
            }
            else if (Input.IsKeyDown(Keys.D3))
            {
                _shipEngine.TargetWarpFactor = MathF.Pow(10 * 3000, 1.3f);
                return;
            }
            else if (Input.IsKeyDown(Keys.R))
            {
                // Exact equality is used, so any angle other than 0, 90 or 180 jumps straight to
                // 0.
                if (_steering.CurrentAngle.Equals(0f))
                {
                    _steering.SetAngle(90);
                }
                else if (_steering.CurrentAngle.Equals(90f))
                {
                    _steering.SetAngle(180);
                }
                else if (_steering.CurrentAngle.Equals(180))
                {
                    _steering.SetAngle(270);
                }
                else
                {
                    _steering.SetAngle(0);
                }
            }
        }

        // Alt+Enter toggles between fullscreen and windowed.
        if (Input.IsKeyPressed(Keys.Menu)
            && Input.IsKeyDown(Keys.Enter))
        {
            if (Engine.FullScreen)
            {
                Engine.ExitFullscreen();
            }
            else
            {
                Engine.EnterFullscreenWindowed();
            }
            return;
        }

        if ((Input.IsKeyPressed(Keys.Space)) && (_fireTimeout >= 1.0f))
        {
            GetCode<ShipGunComponent>(_ship).PewPew();
            _fireTimeout = 0.0f;
        }

        // The explosion is placed 0.1 lower in Z than the ship.
        if (Input.IsKeyDown(Keys.X))
        {
            var spriteTemplate = CurrentMap.Sprites[0];
            var explosion = CreateInstance<SpriteEntity>(spriteTemplate, $"{_ship.Name} 'Splosion {Guid.NewGuid():N}", new Vector3(_ship.Transform.Position.X, _ship.Transform.Position.Y, _ship.Transform.Position.Z - 0.1f));
            explosion.IsVisible = true;
            explosion.IsEnabled = true;
        }

        if (Input.IsKeyDown(Keys.H))
        {
            // First throws if no planet has this name; the position is negated because the origin
            // offset moves the world opposite to the target.
            var earth = CurrentMap.Planets.First(item => item.Name == "Earf");
            _jumpCoords = -earth.Transform.Position.ToVector2();
            return;
        }

        if (Input.IsKeyDown(Keys.OemPeriod))
        {
            _jumpCoords = new Vector2(-10.25f, -5);
            return;
        }

        // Zero stops the ship below warp by setting its speed and at warp by setting its warp
        // factor; in any other warp state nothing changes.
        if (Input.IsKeyPressed(Keys.D0))
        {
            if (_shipEngine.Warp is WarpState.NotAtWarp)
            {
                _shipEngine.TargetSpeed = 0;
                return;
            }

            if (_shipEngine.Warp is WarpState.AtWarp)
            {
                _shipEngine.TargetWarpFactor = 0;
            }
            return;
        }

        // Keys 1 to 9 choose fixed speeds: 1, then MaxVelocity / 50, / 25, / 20, / 10, / 4, / 2, /
        // 1.33333 (about 75%), and full, e.g. MaxVelocity 100 with D8 gives about 75.
        if (Input.IsKeyPressed(Keys.D1))
        {
            _shipEngine.TargetSpeed = 1;
            return;
        }

        if (Input.IsKeyPressed(Keys.D2))
        {
            _shipEngine.TargetSpeed = _ship.ShipConfiguration.MaxVelocity / 50.0f;
            return;
        }

        if (Input.IsKeyPressed(Keys.D3))
        {
            _shipEngine.TargetSpeed = _ship.ShipConfiguration.MaxVelocity / 25.0f;
            return;
        }

        if (Input.IsKeyPressed(Keys.D4))
        {
            _shipEngine.TargetSpeed = _ship.ShipConfiguration.MaxVelocity / 20.0f;
            return;
        }

        if (Input.IsKeyPressed(Keys.D5))
        {
            _shipEngine.TargetSpeed = _ship.ShipConfiguration.MaxVelocity / 10.0f;
            return;
        }

        if (Input.IsKeyPressed(Keys.D6))
        {
            _shipEngine.TargetSpeed = _ship.ShipConfiguration.MaxVelocity / 4.0f;
            return;
        }

        if (Input.IsKeyPressed(Keys.D7))
        {
            _shipEngine.TargetSpeed = _ship.ShipConfiguration.MaxVelocity / 2.0f;
            return;
        }

        if (Input.IsKeyPressed(Keys.D8))
        {
            _shipEngine.TargetSpeed = _ship.ShipConfiguration.MaxVelocity / 1.33333f;
            return;
        }

        if (Input.IsKeyPressed(Keys.D9))
        {
            _shipEngine.TargetSpeed = _ship.ShipConfiguration.MaxVelocity;
            return;
        }

        // PageDown attaches the camera to the ship named BigShip, and PageUp attaches it back to
        // the player ship; First throws if no such ship exists.
        if (Input.IsKeyPressed(Keys.PageDown))
        {
            var bigShip = CurrentMap.Ships.First(item => item.Name == "BigShip");
            _ship.Transform.Parent = null;
            Engine.CurrentCamera.Transform.Parent = bigShip.Transform;
            return;
        }

        if (Input.IsKeyPressed(Keys.PageUp))
        {
            CurrentMap.Ships.First(item => item.Name == "BigShip").Transform.Parent = null;
            Engine.CurrentCamera.Transform.Parent = _ship.Transform;
            return;
        }

        // Q cycles quality High, Medium, Low and back to High.
        if (Input.IsKeyDown(Keys.Q))
        {
            Engine.DisplayQuality = Engine.DisplayQuality switch
            {
                Quality.High => Quality.Medium,
                Quality.Medium => Quality.Low,
                _ => Quality.High,
            };
        }

        if (Input.IsKeyDown(Keys.NumPad5))
        {
            var damage = GetCode<DamageComponent>();
            // Sets the hull to 7.5% of its maximum and rebuilds the damage sections from it.
            _ship.Status.HullStrength = _ship.ShipConfiguration.MaxHull * 0.075f;
            damage.UpdateDamageSections();
        }

        // The controls below work only while not at warp.
        if (_shipEngine.Warp != WarpState.NotAtWarp)
        {
            return;
        }

        if (Input.IsKeyPressed(Keys.Z))
        {
            _steering.SetHeading(new Vector2(-1, -1));
            return;
        }

        // Change of velocity.
        if (Input.IsKeyPressed(Keys.W))
        {
            // Each update adds the rounded-up MaxVelocity / MaxAccel times the step, e.g. 100 / 30
            // rounds up to 4, so 4 * 0.016 = 0.064, and the result is capped at MaxVelocitySpec.
            _shipEngine.TargetSpeed += (_ship.ShipConfiguration.MaxVelocity / _ship.ShipConfiguration.MaxAccel).FastCeiling() * timeStep;
            if (_shipEngine.TargetSpeed > _ship.ShipConfiguration.MaxVelocitySpec)
            {
                _shipEngine.TargetSpeed = _ship.ShipConfiguration.MaxVelocitySpec;
            }
        }
        if (Input.IsKeyPressed(Keys.S))
        {
            // Slows by the same rate, stopping at zero.
            _shipEngine.TargetSpeed -= (_ship.ShipConfiguration.MaxVelocity / _ship.ShipConfiguration.MaxAccel).FastCeiling() * timeStep;
            if (_shipEngine.TargetSpeed < 0)
            {
                _shipEngine.TargetSpeed = 0;
            }
        }

        // Change in direction.
        if (Input.IsKeyPressed(Keys.A))
        {
            // A and D turn at the ship's maximum turn rate scaled by the time step.
            _steering.IncrementAngle(-_ship.ShipConfiguration.MaxTurnRate * timeStep);
        }
        if (Input.IsKeyPressed(Keys.D))
        {
            _steering.IncrementAngle(_ship.ShipConfiguration.MaxTurnRate * timeStep);
        }
    }

    protected override void OnCameraRender(Camera camera, GorgonRenderTarget2DView? cameraTarget, GorgonDepthStencil2DView? cameraDepthBuffer, IGorgon2DFluent renderer)
    {
        // The damage overlay is drawn only when Update reports that it has something to show for
        // the current hull strength and target size.
        if (_damage.Update(_ship.Status.HullStrength, _ship.ShipConfiguration.MaxHull, new SharpDX.Size2(cameraTarget.Width, cameraTarget.Height)))
        {
            _damage.Render(renderer, cameraTarget);
        }

        renderer.Begin()
            .DrawString($"mx: {_mousePos.X}, my: {_mousePos.Y}", new Vector2(0, 640))
            .End();
    }

    /// <summary>
    /// Order matters: the fire timer is advanced before input so a shot can fire this update, and
    /// the angle and origin are applied after input so they use this update's changes.
    /// </summary>
    protected override void OnVariableUpdate(float timeStep)
    {
        _fireTimeout += timeStep;
        OnMouse();
        OnKeyDown(timeStep);
        _ship.Transform.LocalAngle = _steering.CurrentAngle;

        if (_jumpCoords is not null)
        {
            // A queued jump replaces the normal pan for this update.
            FloatingOrigin.SetOriginOffset(_jumpCoords.Value);
            _jumpCoords = null;
        }
        else
        {
            // Pan with the ship.
            FloatingOrigin.SetOriginOffset(new Vector2(_steering.Heading.X * -_shipEngine.Velocity, _steering.Heading.Y * -_shipEngine.Velocity));
            // The ship's status position follows the negated origin distance, so it tracks the
            // ship's place in map space while the world scrolls under it.
            _ship.Status.Position = -FloatingOrigin.Distance;
        }
    }

    /// <summary>
    /// The floating origin is updated against the ship only after all variable updates have run.
    /// </summary>
    protected override void OnFinalUpdate(float frameDelta) => FloatingOrigin.Update(_ship);

    protected override void OnShutdown()
    {
    }
    #endregion

    public ShipTestCode(Ship entity, CodeBehindData data)
        : base(entity, data) => _ship = entity;
}
