using Gorgon.Graphics.Core;
using Gorgon.Math;
using Gorgon.Renderers;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using Gorgon2DChromatic = Gorgon.Renderers.Gorgon2DChromaticAberrationEffect;

namespace SpacePewPew.Effects;

/// <summary>
/// A chromatic aberration effect.
/// </summary>
/// <remarks>
/// <para>
/// Chromatic aberration helps achieve a distorted wide angle lens effect. Placing this as the last effect in the pipeline
/// will have it applied to the entire picture.
/// </para>
/// </remarks>
public class ChromaticAberrationEffect
    : PewPewEffectCore, IGorgon2DCompositorEffect
{
    #region Variables

    // The true effect implementation.
    private readonly Gorgon2DChromatic _effect;

    #endregion

    #region Properties

    /// <summary>
    /// Property to set or return the intensity for the abberration.
    /// </summary>
    public float Intensity
    {
        get => GetSingle(nameof(Intensity));
        set => SetValue(nameof(Intensity), value);
    }

    /// <inheritdoc/>
    public override string DisplayName => "Chromatic Aberration Effect";

    #endregion

    #region Methods

    /// <inheritdoc/>
    protected internal override void InitializeProperties()
    {
        // When Intensity is absent from the data, the effect keeps its current intensity.
        if (Data.SingleProperties.TryGetValue(nameof(Intensity), out float intensity))
        {
            Intensity = intensity;
        }
    }

    /// <inheritdoc/>
    public void Render(GorgonTexture2DView texture, GorgonRenderTargetView output)
    {
        // The value is pushed only when it differs by more than epsilon from the one the effect
        // currently holds.
        float intensity = Intensity;

        if (!intensity.EqualsEpsilon(_effect.Intensity))
        {
            _effect.Intensity = intensity;
        }

        _effect.Render(texture, output);
    }

    /// <inheritdoc/>
    public override PewPewEffectCore Clone() => new ChromaticAberrationEffect(Data,
                                                                              new Gorgon2DChromatic(Renderer),
                                                                              Resources);
    #endregion

    #region Constructor/Destructor
    /// <summary>
    /// Initializes a new instance of the <see cref="ChromaticAberrationEffect"/> class.
    /// </summary>
    /// <param name="data">The data associated with the effect.</param>
    /// <param name="effect">The internal effect.</param>
    /// <param name="resources">The application resources.</param>
    public ChromaticAberrationEffect(ShaderData data, Gorgon2DEffect effect, IMapResources resources)
        : base(data, effect, resources) => _effect = (Gorgon2DChromatic)effect;
    #endregion
}
