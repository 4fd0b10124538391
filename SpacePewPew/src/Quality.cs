namespace SpacePewPew;

/// <summary>
/// The quality setting.
/// </summary>
public enum Quality
{
    /// <summary>
    /// Low quality.
    /// </summary>
    Low = 0,
    /// <summary>
    /// Medium quality.
    /// </summary>
    Medium = 1,
    /// <summary>
    /// High quality.
    /// </summary>
    High = 2,
    /// <summary>
    /// Quality does not apply.
    /// </summary>
    NotApplicable = 3
}
