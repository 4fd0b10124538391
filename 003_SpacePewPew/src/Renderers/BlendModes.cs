namespace SpacePewPew.Renderers;

/// <summary>
/// The blending modes available for rendering.
/// </summary>
public enum BlendModes
{
    /// <summary>
    /// No blending.
    /// </summary>
    NoBlending = 0,
    /// <summary>
    /// Modulated alpha blending.
    /// </summary>
    ModulatedAlphaBlend = 1,
    /// <summary>
    /// Alpha blending.
    /// </summary>
    AlphaBlend = 2,
    /// <summary>
    /// Additive blending.
    /// </summary>
    AdditiveBlend = 3,
    NormalReverse = 4,
    MaskAdd = 5
}
