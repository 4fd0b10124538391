/*
 * Flies a scripted test ship toward the planet named "Earf", with a one-off evasion after the
 * first collision with another ship. OnCollision records that ship, and from then on each fixed
 * update calls Evade. While Evade returns false, the update only moves the ship and returns.
 * Otherwise it sets a fixed heading, moves, and runs a stage machine. In stage 0 the ship either
 * slows and turns toward the planet or calls GotoRegion, and it leaves the stage once GotoRegion
 * succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Gorgon.Math;
using Gorgon.Renderers;
using SpacePewPew.Ai;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace TestApp;

public class AiShipTest2 : CodeBehindComponent
{
    private readonly Ship _ship;
    private EngineComponent _engine;
    private SteeringComponent _steering;
    private StandardShipBehaviors _shipBehaviors;
    private Planet _earf;
    private int _stage;
    private int _hasCollided;
    private Ship _evadeTarget;
    private Vector2? _pushBack;
    private readonly List<Vector2> _mtv = new();
    private readonly List<Vector2> _bulletPos = new();

    public AiShipTest2(Ship entity, CodeBehindData data)
        : base(entity, data)
    {
        _ship = entity;
    }

    protected override void OnFixedUpdate(float frameDelta)
    {
        // When a push-back is pending, the ship jumps by 1000 times that vector, steering stops
        // turning and the engine stops, all once, before anything else runs.
        if (_pushBack is not null)
        {
            _ship.Transform.LocalPosition =
                new Vector3(_ship.Transform.LocalPosition.X + _pushBack.Value.X * 1000,
                            Entity.Transform.LocalPosition.Y + _pushBack.Value.Y * 1000,
                            Entity.Transform.LocalPosition.Z);

            _pushBack = null;
            _steering.TargetAngle = _steering.CurrentAngle;
            _engine.Stop();
        }

        // _hasCollided is never reset, so Evade is called on every update after the first
        // collision.
        if (_hasCollided > 0 && !_shipBehaviors.Evade(2.5f, _evadeTarget))
        {
            Vector2 distance = _steering.Heading * _engine.Velocity;

            // The transform angle is copied from steering only when the two differ by more than
            // 0.1.
            if ((_steering.CurrentAngle - _ship.Transform.LocalAngle).Abs() > 0.1f)
            {
                _ship.Transform.LocalAngle = _steering.CurrentAngle;
            }

            _ship.Status.Position = new Vector2(_ship.Status.Position.X + distance.X,
                                                _ship.Status.Position.Y + distance.Y);
            _ship.Transform.LocalPosition =
                new Vector3(_ship.Transform.LocalPosition.X + distance.X,
                            _ship.Transform.LocalPosition.Y + distance.Y,
                            _ship.Transform.LocalPosition.Z);

            return;
        }

        // This heading is set on every update, before movement; stage 0 may overwrite it later in
        // the same update.
        _steering.SetHeading(new Vector2(-7, -4.5f));

        Vector2 distanceVector = _steering.Heading * _engine.Velocity;
        _ship.Status.Position = new Vector2(_ship.Status.Position.X + distanceVector.X,
                                            _ship.Status.Position.Y + distanceVector.Y);

        if ((_steering.CurrentAngle - _ship.Transform.LocalAngle).Abs() > 0.1f)
        {
            _ship.Transform.LocalAngle = _steering.CurrentAngle;
        }

        _ship.Transform.LocalPosition = new Vector3(_ship.Transform.LocalPosition.X + distanceVector.X,
                                                    _ship.Transform.LocalPosition.Y + distanceVector.Y,
                                                    _ship.Transform.LocalPosition.Z);

        Vector2 target = _earf.Coordinates;
        // Vector from the ship to the planet, later used as the heading when turning toward it.
        var targetDistance = new Vector2(target.X - _ship.Status.Position.X, target.Y - _ship.Status.Position.Y);

        SharpDX.RectangleF planetBounds = Engine.CurrentCamera.GetTargetRegion(target, _earf.PlanetSprite.Size.ToVector2());

        switch (_stage)
        {
            case 0:
                float distanceToPlanet = Vector2.Distance(_ship.Status.Position, target);

                // Within 10 units of the planet, outside its bounds and not facing it within 0.7,
                // the ship stops and only turns once its speed is 1 or lower.
                if (!_shipBehaviors.IsFacingTarget(target, 0.7f)
                    && distanceToPlanet <= 10
                    && !planetBounds.Contains(_ship.Status.Position.X, _ship.Status.Position.Y))
                {
                    _engine.TargetSpeed = 0.0f;

                    if (_engine.CurrentSpeed > 1.0f)
                    {
                        return;
                    }

                    _steering.SetHeading(targetDistance);
                    return;
                }

                // After GotoRegion succeeds, _stage becomes 1, which no case handles, so later
                // updates only steer to the fixed heading and move.
                if (_shipBehaviors.GotoRegion(planetBounds))
                {
                    _stage++;
                }

                break;
        }
    }

    protected override void OnCameraRender(Camera camera, Gorgon.Graphics.Core.GorgonRenderTarget2DView cameraTarget, Gorgon.Graphics.Core.GorgonDepthStencil2DView cameraDepthBuffer, IGorgon2DFluent renderer)
    {
    }

    protected override void OnCollision(Entity collider, Entity collidee, Vector2 minimumTranslationVector)
    {
        if (collidee is not Ship ship)
        {
            return;
        }

        // Only the first ship collision is recorded; later ones and any non-ship collidees are
        // ignored.
        if (_hasCollided == 0)
        {
            _evadeTarget = ship;
            _hasCollided = 1;
        }
    }

    protected override void OnInitialize()
    {
        _ = CurrentMap.Ships.FirstOrDefault(item => item.ShipConfiguration.IsHuman);
        _engine = GetCode<EngineComponent>();
        _steering = GetCode<SteeringComponent>();
        // First throws if no planet has this name.
        _earf = CurrentMap.Planets.First(item => item.Name == "Earf");
        _shipBehaviors = new(_ship, _steering, _engine);
    }

    protected override void OnShutdown()
    {
    }
}
