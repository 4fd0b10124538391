namespace SpacePewPew.Ai;

/// <summary>
/// The state of the AI for a ship.
/// </summary>
public enum AiState
{
    /// <summary>
    /// Doing nothing.
    /// </summary>
    Nothing = 0,
    /// <summary>
    /// Facing a target.
    /// </summary>
    FaceTarget = 1,
    /// <summary>
    /// Going to a target.
    /// </summary>
    GotoTarget = 2,
    /// <summary>
    /// Evading.
    /// </summary>
    Evading = 3,
    /// <summary>
    /// Evading without shooting.
    /// </summary>
    EvadingNoShooting = 4,
    /// <summary>
    /// Fleeing.
    /// </summary>
    Fleeing = 5
}
