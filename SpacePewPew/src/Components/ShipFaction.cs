namespace SpacePewPew.Components;

/// <summary>
/// The faction a ship belongs to.
/// </summary>
public enum ShipFaction
{
    /// <summary>
    /// Good ships.
    /// </summary>
    Good = 0,
    /// <summary>
    /// Bad ships.
    /// </summary>
    Bad = 1,
    /// <summary>
    /// Neutral ships.
    /// </summary>
    Neutral = 2
}
