namespace SpacePewPew.Mission;

/// <summary>
/// The type of state that the AI is in.
/// </summary>
public enum MissionAiState
{
    /// <summary>
    /// No state.
    /// </summary>
    None,
    /// <summary>
    /// Going to a region.
    /// </summary>
    Goto,
    /// <summary>
    /// Waiting.
    /// </summary>
    Wait,
    /// <summary>
    /// No longer waiting.
    /// </summary>
    StopWaiting,
    /// <summary>
    /// Waiting within a region.
    /// </summary>
    WaitAt
}
