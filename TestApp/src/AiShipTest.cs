/*
 * Drives one computer-controlled ship, attached as code-behind to a Ship entity. OnInitialize
 * wires the engine, steering and behaviour helpers, then makes the map's second ship defensive and
 * gives every other ship a three-step mission. Each variable update picks or drops a target, lets
 * the combat behaviour evade or flee, protects or attacks, advances the mission only when idle,
 * and then moves the ship. Collisions start evasion through the same combat behaviour the update
 * reads, so the update sees the new AiState on its next pass.
 */
using System.Linq;
using System.Numerics;
using Gorgon.Renderers;
using SpacePewPew;
using SpacePewPew.Ai;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mission;
using AiState = SpacePewPew.Ai.AiState;

namespace TestApp;

public class AiShipTest : CodeBehindComponent
{
    private Ship _main;
    private readonly Ship _ship;
    private ShipTestCode _mainShip;
    private Ship _protectShip;
    private AiShipTest _protectAi;
    private EngineComponent _protectEngine;
    private EngineComponent _engine;
    private SteeringComponent _steering;
    private StandardShipBehaviors _shipBehaviors;
    private CombatShipBehavior _combatBehaviors;
    private Ship _target;
    private ShipGunComponent _guns;
    private int _stage;
    private bool _isInCombat;
    private bool _isProtecting;
    private bool _isDefensive;
    private MissionState _missionState;

    public bool IsUnderAttack => _isInCombat;

    /// <summary>
    /// Drawn once per instance, so each defensive ship holds a target for its own random span
    /// between 5 and 30 seconds.
    /// </summary>
    private float _defensiveAttackTimeout = Gorgon.Core.GorgonRandom.RandomSingle(5, 30);

    public AiShipTest(Ship entity, CodeBehindData data)
        : base(entity, data)
    {
        _ship = entity;
    }

    protected override void OnVariableUpdate(float frameDelta)
    {
        // A defensive ship never scans for targets itself; it keeps a target it already has until
        // the timeout passes or the target's hull reaches zero or below.
        if (_isDefensive && _target is not null)
        {
            if (_shipBehaviors.WaitForSeconds(_defensiveAttackTimeout) || _target.Status.HullStrength <= 0)
            {
                _target = null;
            }
        }
        else if (!_isDefensive)
        {
            // Non-defensive ships rescan on every update with a range argument of 16 and pass
            // their current target along.
            _target = _combatBehaviors.ScanForEnemies(16f, CurrentMap.Ships, _target);
        }

        Ship newTarget = _combatBehaviors.UpdateEvade();

        // Fleeing makes the ship drop its target and flee, yet a ship returned by UpdateEvade still
        // becomes the target below.
        if (_combatBehaviors.AiState == AiState.Fleeing)
        {
            _target = null;
            _combatBehaviors.Flee(18.5f);
        }

        if (newTarget is not null)
        {
            _target = newTarget;
        }

        // Protection runs only when there is a ship to protect and UpdateEvade returned no ship;
        // the protected ship's speed falls back to 0 when it has no engine.
        if (_protectShip is not null && newTarget is null)
        {
            _isProtecting = _shipBehaviors.ProtectShip(_protectShip, _protectEngine?.CurrentSpeed ?? 0, _target);
        }
        if (_isProtecting)
        {
            // Don't do anything else until I'm done protecting.
        }
        else
        {
            // With no target the engine is null too, so AttackEnemies receives a null pair.
            EngineComponent targetEngine = _target is null ? null : GetCode<EngineComponent>(_target);

            _combatBehaviors.AttackEnemies(_target, targetEngine, CurrentMap.Ships, _guns);
        }
        // This flag is what IsUnderAttack reports, and it also gates the friendly-collision branch
        // of OnCollision.
        _isInCombat = _target is not null;

        if (!_isInCombat && !_isProtecting)
        {
            if (_combatBehaviors.AiState == AiState.Nothing)
            {
                // The mission advances only when idle, out of combat and in the Nothing state.
                _missionState?.Progress(_shipBehaviors, _combatBehaviors);
            }
        }

        // Heading scaled by velocity gives this update's step; for example, heading (1, 0) and
        // velocity 0.5 move the ship 0.5 along X. The step is added to both Status.Position and
        // the transform so the two stay in step, and Z is kept.
        Vector2 distance = _steering.Heading * _engine.Velocity;
        _ship.Status.Position = new Vector2(_ship.Status.Position.X + distance.X,
                                            _ship.Status.Position.Y + distance.Y);
        _ship.Transform.LocalPosition =
            new Vector3(_ship.Transform.LocalPosition.X + distance.X,
                        _ship.Transform.LocalPosition.Y + distance.Y,
                        _ship.Transform.LocalPosition.Z);
        _ship.Transform.LocalAngle = _steering.CurrentAngle;
    }

    protected override void OnCollision(Entity collider,
                                        Entity collidee,
                                        Vector2 minimumTranslationVector)
    {
        // Bumping a visible, uncloaked ship of the same faction during combat starts an evade,
        // unless one is already running.
        if (_isInCombat && collidee is Ship { Status.IsCloaked: false, IsVisible: true } enemyShip &&
            _combatBehaviors.AiState != AiState.Evading &&
            enemyShip.Status.Faction == _ship.Status.Faction)
        {
            // Velocity headroom divided by acceleration, halved: with max velocity 10, current
            // speed 4 and max acceleration 2 this gives (10 - 4) / 2 * 0.5 = 1.5.
            _combatBehaviors.BeginEvade((_ship.ShipConfiguration.MaxVelocitySpec - _engine.CurrentSpeed) /
                                        _ship.ShipConfiguration.MaxAccelSpec * 0.5f,
                                        enemyShip, false);
        }
        else if (collidee is SpriteEntity sprite &&
                 GetCode<BulletBehaviorComponent>(sprite) is BulletBehaviorComponent bullet &&
                 bullet.Ship != _ship)
        {
            // A bullet fired by another ship gets the full, unhalved value, and that ship is
            // passed as the one to evade.
            _combatBehaviors.BeginEvade((_ship.ShipConfiguration.MaxVelocitySpec - _engine.CurrentSpeed) /
                                        _ship.ShipConfiguration.MaxAccelSpec,
                                        bullet.Ship,
                                        true);
        }
    }

    protected override void OnFixedUpdate(float timeStep)
    {
        // Nothing else to do.
    }

    protected override void OnSpriteRender(Camera camera, string queue, Gorgon.Graphics.Core.GorgonRenderTarget2DView renderTarget, Gorgon.Graphics.Core.GorgonDepthStencil2DView depthBuffer, IGorgon2DDrawingFluent renderer)
    {
    }

    protected override void OnInitialize()
    {
        // The first ship flagged as human, or null when there is none.
        _main = CurrentMap.Ships.FirstOrDefault(item => item.ShipConfiguration.IsHuman);
        _ = CurrentMap.Ships[1];
        _mainShip = GetCode<ShipTestCode>(_main);
        _engine = GetCode<EngineComponent>();
        _steering = GetCode<SteeringComponent>();
        // The logical position is the transform position minus the floating-origin offset; a
        // transform X of 3 with an offset X of 100 gives -97.
        _ship.Status.Position = new Vector2(_ship.Transform.Position.X - FloatingOrigin.Distance.X, _ship.Transform.Position.Y - FloatingOrigin.Distance.Y);
        _shipBehaviors = new(_ship, _steering, _engine);
        _combatBehaviors = new CombatShipBehavior(_shipBehaviors);
        _guns = GetCode<ShipGunComponent>(_ship);

        // The ship at index 1 becomes the defensive one and gets no mission.
        if (_ship == CurrentMap.Ships[1])
        {
            _isDefensive = true;
        }
        else
        {
            Planet planet = CurrentMap.Planets[0];
            var planetRegion = Engine.CurrentCamera.GetTargetRegion(planet.Coordinates,
                                                                    planet.PlanetSprite.Size.ToVector2());
            _missionState = new(_ship);
            // Steps run in the order they are added: wait 10 at the first planet, wait 35 at a
            // small region, then go to the second planet.
            _missionState.AddWaitAt(planetRegion, 10);

            // Spans -0.03125 to 0.03 on both axes.
            var xRegion = new SharpDX.RectangleF(-0.03125f, -0.03125f, 0.06125f, 0.06125f);
            _missionState.AddWaitAt(xRegion, 35);

            Planet planet2 = CurrentMap.Planets[1];
            var planet2Region = Engine.CurrentCamera.GetTargetRegion(planet2.Coordinates,
                                                                     planet2.PlanetSprite.Size.ToVector2());
            _missionState.AddGoto(planet2Region);
        }
    }

    protected override void OnShutdown()
    {
        // Nothing to do.
    }
}
