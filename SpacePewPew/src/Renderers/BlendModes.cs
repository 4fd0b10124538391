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
    /// <summary>
    /// Reverse blending, drawn as <see cref="AlphaBlend"/> by the batch states of <see cref="BlendModesExtensions"/>.
    /// </summary>
    NormalReverse = 4,
    /// <summary>
    /// Masked additive blending, drawn as <see cref="AlphaBlend"/> by the batch states of <see cref="BlendModesExtensions"/>.
    /// </summary>
    MaskAdd = 5
}
