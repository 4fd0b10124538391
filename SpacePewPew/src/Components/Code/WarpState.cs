namespace SpacePewPew.Components.Code;

/// <summary>
/// The warp state of a ship.
/// </summary>
public enum WarpState
{
    /// <summary>
    /// The ship is not at warp.
    /// </summary>
    NotAtWarp = 0,
    /// <summary>
    /// The ship is at warp.
    /// </summary>
    AtWarp = 1,
    /// <summary>
    /// The ship is entering warp.
    /// </summary>
    EnteringWarp = 2,
    /// <summary>
    /// The second stage of entering warp.
    /// </summary>
    EnteringWarp2 = 3,
    /// <summary>
    /// The ship is exiting warp.
    /// </summary>
    ExitingWarp = 4
}
