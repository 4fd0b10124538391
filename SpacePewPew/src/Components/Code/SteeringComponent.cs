using System.Numerics;
using Gorgon.Math;
using SpacePewPew.Entities;
using SpacePewPew.Mapping.Data;

namespace SpacePewPew.Components.Code;

/// <summary>
/// A component that turns a ship toward a target angle at the ship's turn rate.
/// </summary>
/// <remarks>
/// Angles are in degrees, 0 to 360, and an angle a faces along (sin a, -cos a), as bullets do.
/// </remarks>
public class SteeringComponent
    : CodeBehindComponent
{
    #region Variables.
    // The ship that is steered.
    private readonly Ship _ship;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the unit vector the ship faces.
    /// </summary>
    public Vector2 Heading
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to return the angle the ship faces, in degrees.
    /// </summary>
    public float CurrentAngle
    {
        get;
        private set;
    }

    /// <summary>
    /// Property to set or return the angle the ship turns toward, in degrees.
    /// </summary>
    public float TargetAngle
    {
        get;
        set;
    }
    #endregion

    #region Methods.
    // Wraps an angle into 0..360.
    private static float Wrap(float angle)
    {
        angle %= 360;
        return angle < 0 ? angle + 360 : angle;
    }

    // Sets the current angle, wrapped into 0..360, and the heading that goes with it.
    private void SetCurrentAngle(float angle)
    {
        CurrentAngle = Wrap(angle);
        float radians = CurrentAngle.ToRadians();
        Heading = new Vector2(radians.FastSin(), -radians.FastCos());
    }

    /// <summary>
    /// Function to set the target angle from a direction.
    /// </summary>
    /// <param name="direction">The direction to face.</param>
    /// <returns>The new target angle, in degrees.</returns>
    public float SetHeading(Vector2 direction) => TargetAngle = Wrap(direction.Y.ATan(direction.X).ToDegrees() + 90);

    /// <summary>
    /// Function to turn the ship to an angle at once, and stop turning.
    /// </summary>
    /// <param name="angle">The angle, in degrees.</param>
    public void SetAngle(float angle)
    {
        SetCurrentAngle(angle);
        TargetAngle = CurrentAngle;
    }

    /// <summary>
    /// Function to turn the ship by an amount at once.
    /// </summary>
    /// <param name="delta">The amount to turn, in degrees.</param>
    public void IncrementAngle(float delta) => SetAngle(CurrentAngle + delta);

    /// <inheritdoc/>
    protected override void OnVariableUpdate(float frameDelta)
    {
        // The difference the short way round, in -180..180.
        float difference = Wrap(TargetAngle - CurrentAngle + 180) - 180;
        float step = _ship.ShipConfiguration.MaxTurnRate * frameDelta;

        SetCurrentAngle(difference.Abs() <= step ? TargetAngle : CurrentAngle + (difference < 0 ? -step : step));
    }

    /// <inheritdoc/>
    protected override void OnInitialize() => SetAngle(_ship.Transform.LocalAngle);

    /// <inheritdoc/>
    protected override void OnShutdown()
    {
    }
    #endregion

    #region Constructor.
    /// <summary>Initializes a new instance of the <see cref="SteeringComponent"/> class.</summary>
    /// <param name="entity">The ship that owns this component.</param>
    /// <param name="data">The data used to construct the component.</param>
    public SteeringComponent(Ship entity, CodeBehindData data)
        : base(entity, data) => _ship = entity;
    #endregion
}
