using System.Numerics;
using Gorgon.Core;
using Gorgon.Math;
using Gorgon.Timing;
using SpacePewPew.Components.Code;
using SpacePewPew.Entities;
using RectangleF = SharpDX.RectangleF;

namespace SpacePewPew.Ai;

/// <summary>
/// Per-ship steering helper, polled once per update by the AI; each behaviour keeps its own timer
/// or stage field, so running two behaviours that share a field at once will corrupt both.
/// </summary>
public class StandardShipBehaviors
{
    #region Variables.
    // Timer for the WaitSecond() method.
    private float _waitStartTime = -1;

    // Timer for the Evade() method.
    private float _evadeStartTime = -1;

    // Time after which the ship can change speeds when chasing.
    private float _chaseSpeedChangeTime = -1;

    // Time after which the ship can continue when turning to face a target.
    private float _faceTargetMatchTime = -1;

    // Time to wait while waiting at a region.
    private float _waitAtStartTime = -1;

    // The current stage for the GotoRegion() method.
    private int _gotoStage;

    /// <summary>
    /// Components are supplied by the constructor and never reassigned, so every behaviour drives
    /// the same steering and engine for the ship.
    /// </summary>
    private readonly SteeringComponent _steering;
    private readonly EngineComponent _engine;
    /// <summary>
    /// Chosen once when GotoRegion leaves stage 0 and held until the trip finishes, so the
    /// destination does not jitter between frames.
    /// </summary>
    private Vector2 _regionPosition;
    /// <summary>
    /// Last speed committed by ChaseTarget; a request differing from this starts the change-delay
    /// timer.
    /// </summary>
    private float _chaseSpeed;
    /// <summary>
    /// Last speed committed by FaceTarget, compared against the request to skip the delay when
    /// nothing changes.
    /// </summary>
    private float _faceTargetSpeed;
    /// <summary>
    /// Zero means WaitAt is still travelling; any other value means it has arrived and is counting
    /// down.
    /// </summary>
    private int _waitAtStage;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the ship associated with these behaviors.
    /// </summary>
    public Ship Ship
    {
        get;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to convert a distance to speed.
    /// </summary>
    /// <param name="distance">The distance to convert.</param>
    /// <returns>The speed to reach the distance.</returns>
    private float ToSpeed(float distance)
    {
        // Stopping-distance formula v = sqrt(2·a·d) with distance scaled by 100 into speed units,
        // clamped to [1, MaxVelocitySpec]. For example, MaxAccel 2 and distance 0.25 give
        // sqrt(2·2·25) = 10.
        return (2 * Ship.ShipConfiguration.MaxAccel * (distance * 100)).Sqrt().Min(Ship.ShipConfiguration.MaxVelocitySpec).Max(1);
    }

    /// <summary>
    /// Function to calculate how much distance we need to stop.
    /// </summary>
    /// <returns>The distance required to stop the ship.</returns>
    private float ToBrakingDistance()
    {
        // Inverse of ToSpeed: d = v²/(2a), scaled back by 0.01. Speed is floored at 1 so a stopped
        // ship still reports a nonzero distance. For example, speed 10 and MaxAccel 2 give
        // 100/4·0.01 = 0.25.
        return (_engine.CurrentSpeed.Max(1) * _engine.CurrentSpeed.Max(1) / (2 * Ship.ShipConfiguration.MaxAccel)) * 0.01f;
    }

    /// <summary>
    /// Function to determine if we've waited for the correct amount of time.
    /// </summary>
    /// <param name="seconds">The amount of time to wait.</param>
    /// <param name="waitTimer">The timer to use for waiting.</param>
    /// <returns><b>true</b> if we waited for enough time, <b>false</b> if not.</returns>
    private static bool WaitForSecondsTimer(float seconds, ref float waitTimer)
    {
        // A zero or negative wait completes at once without touching the timer.
        if (seconds <= 0)
        {
            return true;
        }

        // A negative timer means idle; the first call stamps the start time, so the countdown
        // begins on the first poll, not at construction.
        if (waitTimer < 0)
        {
            waitTimer = GorgonTiming.SecondsSinceStart;
        }

        bool result = GorgonTiming.SecondsSinceStart - waitTimer >= seconds;

        if (result)
        {
            // Reset to idle on completion so the next call starts a fresh wait instead of
            // returning true forever.
            waitTimer = -1f;
        }

        return result;
    }

    /// <summary>
    /// Function to direct the ship to face a target.
    /// </summary>
    /// <param name="target">The target to face.</param>
    /// <param name="tolerance">The tolerance in the angle in which we can consider the ship to be facing the target.</param>
    /// <param name="currentSpeed">The speed to maintain while facing the target.</param>
    /// <param name="matchImmediately">[Optional] <b>true</b> to match the specified speed immediately, or <b>false</b> to wait a short while before the change occurs.</param>
    /// <returns><b>true</b> if the ship is finished, <b>false</b> if still facing.</returns>
    public bool FaceTarget(Vector2 target, float tolerance, float currentSpeed, bool matchImmediately)
    {
        // Calculate where we need to go and where we are going.
        Vector2 directionToGo = Vector2.Subtract(target, Ship.Status.Position);
        // The heading is requested every call, so a moving target is tracked while the speed
        // change is still held back.
        _steering.TargetAngle = _steering.SetHeading(directionToGo);

        // The speed change is applied immediately when requested or already matched; otherwise it
        // waits MaxAccelSpec/2 seconds, clamped to [1, 10]. For example, MaxAccelSpec 6 gives a
        // 3-second wait.
        if ((matchImmediately) || (_faceTargetSpeed.EqualsEpsilon(currentSpeed))
            || (WaitForSecondsTimer(((Ship.ShipConfiguration.MaxAccelSpec * 0.5f).Max(1)).Min(10), ref _faceTargetMatchTime)))
        {
            _engine.TargetSpeed = currentSpeed;
            _faceTargetSpeed = currentSpeed;
        }

        // Determine if we're facing our destination.
        return IsFacingTarget(target, tolerance);
    }

    /// <summary>
    /// Function to have a ship chase another ship.
    /// </summary>
    /// <param name="target">The ship to chase.</param>
    /// <param name="range">The range in which we can consider pursuit to have finished.</param>
    /// <param name="targetSpeed">The speed to match while chasing.</param>
    /// <param name="matchImmediately">[Optional] <b>true</b> to match the specified speed immediately, or <b>false</b> to wait a short while before the change occurs.</param>
    public void ChaseTarget(Ship target, float range, float targetSpeed, bool matchImmediately)
    {
        // If we're not within range, go full speed to match the target.
        if (Vector2.Distance(target.Status.Position, Ship.Status.Position) - 0.2f >= range)
        {
            // Out of range (with 0.2 slack), the requested speed is overridden with top speed so
            // the ship closes the gap.
            targetSpeed = Ship.ShipConfiguration.MaxVelocitySpec;
        }

        // Don't slow down/speed up too often.
        if ((!matchImmediately) && (targetSpeed != _chaseSpeed) && (!WaitForSecondsTimer(((Ship.ShipConfiguration.MaxAccelSpec * 0.5f).Max(1)).Min(10), ref _chaseSpeedChangeTime)))
        {
            // The engine target is left unchanged while the delay runs, which prevents oscillating
            // between speeds every frame.
            return;
        }

        // Give the player a few seconds to reset their heading before we keep slowing down or speeding up.
        _chaseSpeed = targetSpeed;
        // Clamped to [0, MaxVelocitySpec] because the caller's speed is not validated.
        _engine.TargetSpeed = _chaseSpeed.Max(0).Min(Ship.ShipConfiguration.MaxVelocitySpec);
    }

    /// <summary>
    /// Function to determine if the ship is facing the specified target or not.
    /// </summary>
    /// <param name="target">The position of the target that we will be facing.</param>
    /// <param name="tolerance">The tolerance in the angle in which we can consider the ship to be facing the target.</param>
    /// <returns><b>true</b> if the ship is finished facing the target.</returns>
    public bool IsFacingTarget(Vector2 target, float tolerance)
    {
        Vector2 directionToGo = Vector2.Subtract(target, Ship.Status.Position);
        // Dot product of unit vectors; tolerance is a cosine, so 0 means within 90 degrees and 0.7
        // roughly within 45. If the ship sits exactly on the target, Normalize yields NaN and this
        // is false.
        return Vector2.Dot(_steering.Heading, Vector2.Normalize(directionToGo)) >= tolerance;            
    }

    /// <summary>
    /// Function to direct the ship to a position.
    /// </summary>
    /// <param name="region">The region to go to.</param>
    /// <param name="offset">[Optional] An offset to apply to the target before propulsion ends.</param>
    /// <returns><b>true</b> if the ship is finished, <b>false</b> if still propelling.</returns>
    public bool GotoRegion(RectangleF region, Vector2? offset = null)
    {
        // The random point is picked only on the first call of a trip; later calls reuse it until
        // stage 2 resets the stage.
        if (_gotoStage == 0)
        {
            // Pick a random region to go to.
            _regionPosition = new Vector2(GorgonRandom.RandomSingle(region.Left, region.Right), GorgonRandom.RandomSingle(region.Top, region.Bottom));
        }

        // If we've provided an offset, then we want to adjust our position slightly when propulsion ends.
        // This allows us to "move through" a region and out to another in a smooth position.
        Vector2 targetRegion = !offset.HasValue ? _regionPosition : _regionPosition + offset.Value;

        // Calculate where we need to go and where we are going.
        Vector2 directionToGo = Vector2.Subtract(targetRegion, Ship.Status.Position);
        float distance = Vector2.Distance(Ship.Status.Position, targetRegion);

        switch (_gotoStage)
        {
            // Find the correct heading.
            case 0:
                _steering.SetHeading(directionToGo);
                    
                // If we're far away, then just go "easy" with our propulsion.
                if (distance > 1.25f)
                {
                    // Far away, the ship only creeps at speed 1 while it turns, so it doesn't fly
                    // off on a wrong heading.
                    _engine.TargetSpeed = 1;
                }
                else
                {
                    _engine.TargetSpeed = ToSpeed(distance);
                }

                // If we have the correct heading and headed DIRECTLY at our destination, then start slowing down.
                if (IsFacingTarget(targetRegion, 0))
                {
                    // Stage 1 starts only once the ship is facing within 90 degrees of the target.
                    ++_gotoStage;
                }

                break;
            // Brake and turn around until we reach our target.
            case 1:
                // If we're in our target region, start slowing down.
                if (region.Contains(Ship.Status.Position.X, Ship.Status.Position.Y))
                {
                    ++_gotoStage;
                    // Arrival is measured by being inside the region rectangle, not by reaching
                    // the exact point.
                    break;
                }

                _steering.SetHeading(directionToGo);

                // Make sure we're facing our destination.
                if (!IsFacingTarget(targetRegion, 0))
                {
                    // Turned away from the target (for example after overshooting), the ship halts
                    // until it faces the target again.
                    _engine.TargetSpeed = 0;
                    break;
                }

                float targetSpeed = ToSpeed(distance);

                    
                // Don't get faster if we're trying to slow down.  Allows us some additional wiggle room if we overshoot our target.
                if (distance >= 1.25f)
                {
                    _engine.TargetSpeed = targetSpeed;
                }
                else if (_engine.TargetSpeed < targetSpeed)
                {
                    _engine.TargetSpeed = targetSpeed;
                }

                // If we're close, then just go "easy" with our braking.
                if (distance < 1.25f)
                {
                    // This value is a stopping distance from ToBrakingDistance and is used both as
                    // a distance and as a speed below.
                    float brakingDistance = ToBrakingDistance();

                    // If we're inside of our braking range, then go real slow.
                    if (distance < brakingDistance)
                    {
                        _engine.TargetSpeed = 1;
                    }
                    else
                    {
                        // Outside the stopping distance, the value is reused as a speed, clamped
                        // to at least 5 and at most MaxVelocitySpec.
                        _engine.TargetSpeed = brakingDistance.Max(5).Min(Ship.ShipConfiguration.MaxVelocitySpec);
                    }
                }

                break;
            // Stop the ship.
            case 2:
                _steering.TargetAngle = _steering.CurrentAngle;
                _engine.TargetSpeed = 0;
                // Resetting the stage lets the next call begin a new trip with a new random point.
                _gotoStage = 0;
                return true;
            default:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Function to cause the ship to fly close to the specified ship for protection.
    /// </summary>
    /// <param name="protect">The ship to protect.</param>
    /// <param name="protectSpeed">The speed to travel while protecting.</param>
    /// <param name="isDefendingFrom">The ship that we are defending from.</param>
    /// <returns><b>true</b> if the ship is done protecting, <b>false</b> if still running.</returns>
    /// <remarks>
    /// <para>
    /// If we don't specify <paramref name="isDefendingFrom"/>, then this method will simply keep our ship close by the target.  However, if we specify the ship we're defending against, our ship will 
    /// attempt to run interference between <b>this</b> ship and the <paramref name="protect"/> ship by closing the distance between us.  This allows us to "get in the way" so to speak, and block attacks 
    /// from <paramref name="isDefendingFrom"/>.
    /// </para>
    /// </remarks>
    public bool ProtectShip(Ship protect, float protectSpeed, Ship isDefendingFrom)
    {
        // Don't protect the ship if it's already dead.
        if (protect.Status.HullStrength <= 0)
        {
            // False is also returned when the attacker is too close, so callers cannot tell a dead
            // ally from a held position.
            return false;
        }

        if (isDefendingFrom is not null)
        {
            float shipToProtectDistance = Vector2.Distance(protect.Status.Position, Ship.Status.Position);
            float protectToAttackerDistance = Vector2.Distance(isDefendingFrom.Status.Position, protect.Status.Position);
            float shipToAttackerDistance = Vector2.Distance(isDefendingFrom.Status.Position, Ship.Status.Position);

            // Don't go when the enemy is too close to something we're trying to protect.
            if ((protectToAttackerDistance <= 2.5f)
                || (shipToProtectDistance < 2.5f)
                || (shipToAttackerDistance <= 1f))
            {
                return false;
            }
        }

        // If we're not facing our target, then direct our heading towards our target.
        if (!IsFacingTarget(protect.Status.Position, 0.7f))
        {
            // Speed is matched immediately so the ship turns and moves together; chasing waits
            // until it faces within about 45 degrees.
            FaceTarget(protect.Status.Position, 0.7f, protectSpeed, true);
            return true;
        }

        // Then chase them.
        ChaseTarget(protect, 0.5f, protectSpeed, true);
        return true;
    }

    /// <summary>
    /// Function to find the closest ship to our location.
    /// </summary>
    /// <param name="ships">A list of ships to check.</param>
    /// <param name="maxDistance">The maximum distance to search.</param>
    /// <param name="predicate">[Optional] A predicate to use when filtering the ships.</param>
    /// <returns>The closest ship to our position as long as the ship is within the <paramref name="maxDistance"/>.  If not, then <b>null</b> is returned.</returns>
    public Ship FindClosestShip(IReadOnlyList<Ship> ships, float maxDistance, Func<Ship, bool> predicate = null)
    {
        float closestDistance = float.MaxValue;
        Ship closest = null;

        for (int i = 0; i < ships.Count; ++i)
        {
            Ship test = ships[i];

            // The ship itself and cloaked ships are never candidates; the predicate runs only
            // after those checks.
            if ((test == Ship)
                || (test.Status.IsCloaked)
                || ((predicate is not null) && (!predicate(test))))
            {
                continue;
            }

            float distance = Vector2.Distance(test.Status.Position, Ship.Status.Position);

            // Strictly closer wins, so on a tie the earlier ship in the list is kept. An empty
            // list, or none within maxDistance, returns null.
            if ((distance >= closestDistance) || (distance > maxDistance))
            {
                continue;
            }

            closest = test;
            closestDistance = distance;
        }

        return closest;
    }

    /// <summary>
    /// Function to wait a number of seconds.
    /// </summary>
    /// <param name="seconds">The number of seconds to wait.</param>
    /// <returns><b>true</b> if we waited for long enough, <b>false</b> if not.</returns>
    public bool WaitForSeconds(float seconds)
    {
        return WaitForSecondsTimer(seconds, ref _waitStartTime);
    }

    /// <summary>
    /// Function to wait within a region.
    /// </summary>
    /// <param name="region">The region to wait within.</param>
    /// <param name="seconds">The number of seconds to wait.</param>
    /// <returns><b>true</b> if we waited for long enough, <b>false</b> if not.</returns>
    /// <remarks>
    /// This method will allow the ship to go through a region to wait instead of just directing it to the one position in the region.
    /// </remarks>
    public bool WaitAt(RectangleF region, float seconds)
    {
        if (_waitAtStage == 0)
        {
            // While travelling, the wait timer is held idle so the countdown starts only after
            // arrival.
            if (!GotoRegion(region))
            {
                _waitAtStartTime = -1;
            }
            else
            {
                ++_waitAtStage;
            }

            return false;
        }

        // We didn't stop IN the region, so try again.
        if (!region.Contains(Ship.Status.Position.X, Ship.Status.Position.Y))
        {
            // Stopping just outside the region restarts the whole trip with a new random point.
            _waitAtStage = 0;
            return false;
        }

        // If we're waiting, then we can just sit here.
        if (WaitForSecondsTimer(seconds, ref _waitAtStartTime))
        {
            _waitAtStage = 0;
            return true;
        }

        return false;                
    }

    /// <summary>
    /// Function to stop waiting.
    /// </summary>
    public void StopWaiting()
    {
        // This does not reset _waitAtStage, so WaitAt continues at its current stage.
        _waitStartTime = -1;
        _waitAtStartTime = -1;
    }

    /// <summary>
    /// Function to set specific angle and speed.
    /// </summary>
    /// <param name="angle">The angle to set.</param>
    /// <param name="speed">The speed to set.</param>
    public void SetAngleAndSpeed(float angle, float speed)
    {
        _engine.TargetSpeed = speed;
        _steering.TargetAngle = angle;
    }

    /// <summary>
    /// Function to set a heading and speed.
    /// </summary>
    /// <param name="heading">The heading to set.</param>
    /// <param name="speed">The speed to set.</param>
    public void SetHeadingAndSpeed(Vector2 heading, float speed)
    {
        _engine.TargetSpeed = speed;
        _steering.SetHeading(heading);
    }

    /// <summary>
    /// Function to halt the ship.
    /// </summary>
    public void Stop()
    {
        _evadeStartTime = -1;
        _waitStartTime = -1;
        _waitAtStartTime = -1;
        _chaseSpeedChangeTime = -1;
        _faceTargetMatchTime = -1;
        _gotoStage = 0;
        _engine.TargetSpeed = 0;
        // Snaps the target angle to the current angle so the ship stops turning as well as moving.
        _steering.SetAngle(_steering.CurrentAngle);
    }

    /// <summary>
    /// Function for the ship to perform an evasive maneuver.
    /// </summary>
    /// <param name="evadeTime">The time to evade for.</param>
    /// <param name="evadeTarget">The ship that we are evading.</param>
    /// <returns><b>true</b> when done evading.</returns>
    /// <remarks>
    /// This method will force the ship to evade perpendicular to <paramref name="evadeTarget"/> for at least the amount of time specified in the <paramref name="evadeTime"/> parameter.  
    /// </remarks>
    public bool Evade(float evadeTime, Ship evadeTarget)
    {
        float distance = Vector2.Distance(evadeTarget.Status.Position, Ship.Status.Position);

        // Only pick a new direction if we're not already evading.
        if (_evadeStartTime == -1)
        {
            // Get the vector from our ship to the target.
            Vector2 vectorToTarget = Vector2.Subtract(evadeTarget.Status.Position, Ship.Status.Position);

            // Get a perpendicular direction.
            Vector2 evadeDirection = new(-vectorToTarget.Y, vectorToTarget.X);
                
            // Calculate the angle.
            float evadeAngle = GorgonMathExtensions.ATan(evadeDirection.Y, evadeDirection.X).ToDegrees() + (GorgonRandom.RandomInt32(0, 100) > 50 ? 90 : -90);

            // Randomising speed between 85 and 100 percent of top speed makes evading ships spread
            // apart.
            SetAngleAndSpeed(evadeAngle, GorgonRandom.RandomSingle(0.85f, 1f) * Ship.ShipConfiguration.MaxVelocitySpec);
        }

        // If we're far enough away from the target, then we're done evading.
        if (distance > 2.5f)
        {
            // Leaving 2.5 units of separation ends evasion early, whatever evadeTime is.
            _evadeStartTime = -1;
            return true;
        }

        // Note that this first call is what starts the timer, on the frame after the direction is
        // chosen.
        return WaitForSecondsTimer(evadeTime, ref _evadeStartTime);
    }
    #endregion

    #region Constructor.
    /// <summary>
    /// Initializes a new instance of the <see cref="StandardShipBehaviors"/> class.
    /// </summary>
    /// <param name="ship">The ship associated with these behaviors.</param>
    /// <param name="steering">The steering component for the ship.</param>
    /// <param name="engine">The engine component for the ship.</param>
    public StandardShipBehaviors(Ship ship, SteeringComponent steering, EngineComponent engine)
    {
        Ship = ship;
        _steering = steering;
        _engine = engine;
    }
    #endregion
}
