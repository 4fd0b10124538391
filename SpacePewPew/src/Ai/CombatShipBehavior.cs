using Gorgon.Core;
using Gorgon.Math;
using SpacePewPew.Components;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using System.Numerics;

namespace SpacePewPew.Ai;

/// <summary>
/// A behavior for AI ship combat AI.
/// </summary>
/// <param name="standardBehaviors">The standard ship behaviors for this combat behavior.</param>
public class CombatShipBehavior(StandardShipBehaviors standardBehaviors)
{
    #region Variables.
    // The standard behavior for this complex behavior.
    private readonly StandardShipBehaviors _standard = standardBehaviors;
    // The starting position for the fleeing behavior.
    private Vector2? _fleeStart;
    // Ship that is being evaded.
    private Ship? _evadeTarget;
    // Time to remain evading.
    private float _evadeTime;
    // True if evading because the ship got hit.
    private bool _isEvadingHits;
    // Previous AI state.
    private AiState _prevAiState;
    // Ships that are detected as hostile
    private readonly List<Ship> _detectedShips = [];
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the ship AI state for this combat behavior.
    /// </summary>
    public AiState AiState
    {
        get;
        private set;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to flee a specified distance.
    /// </summary>
    /// <param name="maxRange">The maximum distance to flee from the starting point.</param>
    public bool Flee(float maxRange)
    {
        // Initially set the behavior based on the standard behaviors.
        if (_fleeStart is null)
        {
            // The ship turns to the reverse heading, kept within 0 to 360. For example, 270
            // becomes 450 and then 90.
            float targetDirection = _standard.Ship.Transform.Angle + 180;

            if (targetDirection > 360)
            {
                targetDirection -= 360;
            }

            // Heading and speed are set only once, when a flee starts. Later calls just check how
            // far the ship has gone.
            _standard.SetAngleAndSpeed(targetDirection, _standard.Ship.ShipConfiguration.MaxVelocitySpec);
            _fleeStart = _standard.Ship.Status.Position;
        }

        float distance = Vector2.Distance(_standard.Ship.Status.Position, _fleeStart.Value);

        // Stop evading and go back to nothing.
        if ((_standard.Ship.Shields is not null) && (_standard.Ship.Shields.CurrentShieldStrength >= _standard.Ship.Shields.MaxShieldStrength * 0.4f)
            || (_standard.Ship.Status.HullStrength >= _standard.Ship.ShipConfiguration.MaxHull * 0.49f) || (distance >= maxRange))
        {
            AiState = AiState.Nothing;
            _fleeStart = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Function to shoot at a target.
    /// </summary>
    /// <param name="guns">The guns that will do the firing.</param>
    /// <param name="target">The target to shoot at.</param>
    /// <param name="otherShips">The other ships in the scene.</param>
    public Ship? Shoot(ShipGunComponent guns, Ship target, IReadOnlyList<Ship> otherShips)
    {
        Ship? newTarget = null;
        float distance = Vector2.Distance(target.Status.Position, _standard.Ship.Status.Position);

        // The ship only shoots if it faces the target within 0.7 and the distance is under 1.25
        // world units.
        if (!_standard.IsFacingTarget(target.Status.Position, 0.7f) || distance >= 1.25f)
        {
            return null;
        }

        // Scan for closer ships.
        Ship? closerEnemyShip = _standard.FindClosestShip(otherShips, float.MaxValue, ship => (ship.Status.Faction == _standard.Ship.Status.Faction || ship.Status.Faction == ShipFaction.Neutral || ReferenceEquals(ship, target)) && _standard.IsFacingTarget(ship.Status.Position, 0.6f));

        newTarget = ReferenceEquals(closerEnemyShip, target) ? null : closerEnemyShip;

        if (newTarget is not null)
        {
            return newTarget;
        }

        // Shoot at the target.
        Vector2 shootDistance = Vector2.Subtract(target.Status.Position, _standard.Ship.Status.Position);
        // Every gun is aimed at the target's bearing in degrees before firing.
        float angle = shootDistance.Y.ATan(shootDistance.X).ToDegrees();

        for (var i = 0; i < _standard.Ship.ShipConfiguration.Guns.Count; ++i)
        {
            _standard.Ship.ShipConfiguration.Guns[i].Angle = angle;
        }

        guns.PewPew();

        return null;
    }

    /// <summary>
    /// Function to detect ships that fit the specific ship faction.
    /// </summary>
    /// <param name="faction">The ship faction to detect.</param>
    /// <param name="maxDistance">The maximum distance to scan for a hostile ship.</param>
    /// <param name="ships">The list of ships to inspect.</param>
    /// <returns>A readonly list of ships that fit the specified faction within the specified range.</returns>
    public IReadOnlyList<Ship> DetectFaction(ShipFaction faction, float maxDistance, IReadOnlyList<Ship> ships)
    {
        _detectedShips.Clear();

        for (var i = 0; i < ships.Count; ++i)
        {
            // Don't re-scan our own ship.
            Ship ship = ships[i];

            if (ReferenceEquals(ship, _standard.Ship))
            {
                continue;
            }

            // Cloaked ships are never detected.
            if ((ship.Status.Faction != faction) || ship.Status.IsCloaked)
            {
                continue;
            }

            if (Vector2.Distance(ship.Status.Position, _standard.Ship.Status.Position) > maxDistance)
            {
                continue;
            }

            _detectedShips.Add(ship);
        }

        // The same list is reused on every call. The result is replaced by the next DetectFaction
        // call.
        return _detectedShips;
    }

    /// <summary>
    /// Function to find hostiles.
    /// </summary>
    /// <param name="maxRange">Maximum range to scan for a hostile ship.</param>
    /// <param name="ships">List of ships.</param>
    /// <param name="previousTarget">Previous target, to return.</param>
    /// <returns>The newly acquired target, the previous target, or null for no target.</returns>
    public Ship? ScanForEnemies(float maxRange, IReadOnlyList<Ship> ships, Ship? previousTarget)
    {
        // Can't do anything without guns.
        if (_standard.Ship.ShipConfiguration.Guns.Count == 0)
        {
            return null;
        }

        // Detect the opposite faction
        IReadOnlyList<Ship> detectedShips = DetectFaction(_standard.Ship.Status.Faction == ShipFaction.Good ? ShipFaction.Bad : ShipFaction.Good, maxRange, ships);

        // Nothing detected.
        if (detectedShips.Count == 0)
        {
            return null;
        }

        // Only detected ships within 16 units are taken as a new target. If none are that close,
        // the previous target is kept.
        Ship? closestShip = _standard.FindClosestShip(detectedShips, 16);

        return closestShip ?? previousTarget;
    }

    /// <summary>
    /// Function to initiate evasion.
    /// </summary>
    /// <param name="evadeTime">The amount to of time to evade.</param>
    /// <param name="evadeTarget">The thing to evade from.</param>
    /// <param name="evadeFromHit">True if this is evading because the ship got hit.</param>
    public void BeginEvade(float evadeTime, Ship evadeTarget, bool evadeFromHit)
    {
        // If the ship is too damaged, then it should flee instead of evade.
        if ((_standard.Ship.Status.HullStrength < _standard.Ship.ShipConfiguration.MaxHull * 0.3) && (AiState != AiState.Evading && AiState != AiState.EvadingNoShooting))
        {
            _prevAiState = AiState.Nothing;
            AiState = AiState.Fleeing;
            return;
        }
        // Set this only if we're not already evading.
        if (AiState is not (AiState.Evading or AiState.EvadingNoShooting))
        {
            _prevAiState = AiState;
        }
        // Evading from a hit allows shooting, otherwise the ship evades without shooting.
        AiState = evadeFromHit ? AiState.Evading : AiState.EvadingNoShooting;
        _evadeTime = evadeTime;
        _evadeTarget = evadeTarget;
        _isEvadingHits = evadeFromHit;
    }

    /// <summary>
    /// Function to update the evasion over time.
    /// </summary>
    /// <returns>The current ship target.</returns>
    public Ship? UpdateEvade()
    {
        Ship? target = null;

        // If the ship is too damaged, then it should flee instead of evade.
        if ((_standard.Ship.Status.HullStrength < _standard.Ship.ShipConfiguration.MaxHull * 0.3) && (AiState != AiState.Evading && AiState != AiState.EvadingNoShooting))
        {
            AiState = AiState.Fleeing;
            return null;
        }

        // Evasions from hits will either end when evasion time has expired, or if the shields are over 45% capacity.
        if (_isEvadingHits && (_evadeTarget is not null) && (_standard.Ship.Shields is not null) && (_standard.Ship.Shields.CurrentShieldStrength > _standard.Ship.Shields.MaxShieldStrengthSpec * 0.45f))
        {
            AiState = _prevAiState;
            _prevAiState = AiState.Nothing;

            if ((_evadeTarget.Status.Faction != _standard.Ship.Status.Faction) && (_evadeTarget.Status.Faction != ShipFaction.Neutral) && (_standard.Ship.ShipConfiguration.Guns.Count > 0))
            {
                target = _evadeTarget;
            }
            _evadeTarget = null;
            _evadeTime = 0;
            _isEvadingHits = false;
            return target;
        }

        // We're not evading, just return right now.
        if (AiState is not (AiState.Evading or AiState.EvadingNoShooting) || (_evadeTarget == null))
        {
            return null;
        }

        // _standard.Evade reports when the evasion is finished. Until then the ship stays in the
        // evading state and has no target.
        if (!_standard.Evade(_evadeTime, _evadeTarget))
        {
            return null;
        }

        AiState = _prevAiState;
        _prevAiState = AiState.Nothing;

        if ((_evadeTarget.Status.Faction != _standard.Ship.Status.Faction) && (_evadeTarget.Status.Faction != ShipFaction.Neutral) && (_standard.Ship.ShipConfiguration.Guns.Count > 0))
        {
            target = _evadeTarget;
        }
        _evadeTarget = null;
        _evadeTime = 0;
        _isEvadingHits = false;
        return target;
    }

    /// <summary>
    /// Function to set up the ship to attack enemies.
    /// </summary>
    /// <param name="target">The target ship to attack.</param>
    /// <param name="targetEngine">The engine controller for the target.</param>
    /// <param name="ships">Current ships in the scene.</param>
    /// <param name="guns">The guns controlled by the AI.</param>
    public void AttackEnemies(Ship? target, EngineComponent? targetEngine, IReadOnlyList<Ship> ships, ShipGunComponent guns)
    {
        // Can't attack without a target.
        if (target is null)
        {
            // Losing the target ends an attack, but not an evasion or a flight.
            if ((AiState is not (AiState.Evading or AiState.EvadingNoShooting)) && (AiState != AiState.Fleeing))
            {
                AiState = AiState.Nothing;
            }

            return;
        }

        // Target is destroyed.
        if (target.Status.HullStrength <= 0)
        {
            AiState = AiState.Nothing;
            _standard.Stop();
            return;
        }

        // Restart behavior to face.
        if (AiState == AiState.Nothing)
        {
            AiState = AiState.FaceTarget;
        }

        switch (AiState)
        {
            // Evasion without shooting skips the rest of the method, shooting included. Evading,
            // by contrast, falls through and still fires.
            case AiState.EvadingNoShooting:
                return;
            case AiState.FaceTarget:
            {
                if (_standard.FaceTarget(target.Status.Position, 0.7f, targetEngine?.CurrentSpeed ?? 0, false))
                {
                    AiState = AiState.GotoTarget;
                }
            }
            break;
            case AiState.GotoTarget:
            {
                if (!_standard.IsFacingTarget(target.Status.Position, 0.7f))
                {
                    AiState = AiState.FaceTarget;
                }
                else
                {
                    _standard.ChaseTarget(target, 0.5f, targetEngine?.CurrentSpeed ?? 0, false);
                }
            }
            break;
            case AiState.Fleeing:
            {
                // Stop fleeing once the ship has recovered.
                if (_standard.Ship.Status.HullStrength >= _standard.Ship.ShipConfiguration.MaxHull * 0.49f)
                {
                    AiState = AiState.Nothing;
                }
            }
            break;
        }

        // Shoot at target.
        Ship? newTarget = Shoot(guns, target, ships);

        if (newTarget is not null)
        {
            BeginEvade(GorgonRandom.RandomSingle(2.0f, 5.0f), newTarget, false);
        }
    }
    #endregion
}
