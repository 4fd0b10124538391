using System.Numerics;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Math;
using Gorgon.Renderers;
using Gorgon.Renderers.Cameras;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Effects;

/// <summary>
/// An effect to displace the output from a rendering using a displacement map.
/// </summary>
public class DisplacementEffect
    : PewPewEffectCore, IPewPewBatchEffect
{
    #region Variables

    // The effect that we're wrapping.
    private readonly Gorgon2DDisplacementEffect _effect;

    // Flag to indicate that properties were updated since the last submission.
    private bool _propertiesUpdated = true;
    #endregion

    #region Properties

    /// <summary>
    /// Property to set or return the amount of distortion to apply.
    /// </summary>
    public float Strength
    {
        get => GetSingle(nameof(Strength));
        set => SetValue(nameof(Strength), value);
    }

    /// <summary>
    /// Property to enable or disable chromatic aberration in the displacement image.
    /// </summary>
    public bool EnableChromaticAberration
    {
        // Stored as a float under the key "ChromaticAberration", which InitializeProperties also
        // reads. Any value that is not within epsilon of zero counts as enabled.
        get => !GorgonMathExtensions.EqualsEpsilon(GetSingle("ChromaticAberration"), 0.0f);
        set => SetValue("ChromaticAberration", value ? 1.0f : 0.0f);
    }

    /// <summary>
    /// Property to set or return the chromatic aberration scale to apply.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The X value is the scale for the red/blue channels, while the Y is the scale for the alpha channel used for masking the background texture.
    /// </para>
    /// </remarks>
    public Vector2 ChromaticAberrationScale
    {
        get => GetVector2(nameof(ChromaticAberrationScale));
        set => SetValue(nameof(ChromaticAberrationScale), value);
    }

    /// <summary>
    /// Property to set or return the background texture to displace.
    /// </summary>
    public GorgonTexture2DView BackgroundTexture
    {
        get;
        set;
    }

    /// <summary>
    /// Property to set or return the render target that receives the displaced output.
    /// </summary>
    public GorgonRenderTarget2DView OutputTarget
    {
        get;
        set;
    }
    #endregion

    #region Methods
    /// <inheritdoc/>
    public override string DisplayName => "Displacement Effect";

    /// <inheritdoc/>
    protected internal override void InitializeProperties()
    {
        if (Data.SingleProperties.TryGetValue(nameof(Strength), out float strength))
        {
            Strength = strength;
        }

        if (Data.SingleProperties.TryGetValue("ChromaticAberration", out float chroma))
        {
            // Normalised to 1 or 0 on load, so any non-zero stored value turns the effect on.
            EnableChromaticAberration = !GorgonMathExtensions.EqualsEpsilon(chroma, 0.0f);
        }

        if (Data.Vec2Properties.TryGetValue(nameof(ChromaticAberrationScale), out Vector2 aberrationScale))
        {
            ChromaticAberrationScale = aberrationScale;
        }
    }

    /// <inheritdoc/>
    public bool BeginBatch(GorgonTexture2DView background,
                            GorgonRenderTarget2DView output,
                            GorgonDepthStencilState depthStencilState)
    {
        // Any batch that is still open is ended first, so a new batch can begin safely.
        _effect.EndDisplacementBatch();

        // This path pushes changes but does not clear _propertiesUpdated. Only Begin resets the
        // flag.
        if (_propertiesUpdated)
        {
            float strength = Strength;
            bool enableChroma = EnableChromaticAberration;
            Vector2 aberrationScale = ChromaticAberrationScale;

            if (!_effect.Strength.EqualsEpsilon(strength))
            {
                _effect.Strength = strength;
            }

            if (_effect.ChromaticAberration != enableChroma)
            {
                _effect.ChromaticAberration = enableChroma;
            }

            if (!_effect.ChromaticAberrationScale.Equals(aberrationScale))
            {
                _effect.ChromaticAberrationScale = aberrationScale;
            }
        }

        // The caller gets the effect's result, meaning whether the batch began.
        return _effect.BeginDisplacementBatch(background, output, depthStencilState);
    }

    /// <inheritdoc/>
    public void EndBatch() => _effect.EndDisplacementBatch();

    /// <inheritdoc/>
    public void Begin(Gorgon2DGBuffer gBuffer, Gorgon2DBatchState? batchState)
    {
        // Pushes all three values without comparing them, then clears the flag until
        // OnPropertyUpdated sets it again.
        if (_propertiesUpdated)
        {
            _effect.Strength = Strength;
            _effect.ChromaticAberration = EnableChromaticAberration;
            _effect.ChromaticAberrationScale = ChromaticAberrationScale;
            _propertiesUpdated = false;
        }

        // Draws with BackgroundTexture and OutputTarget, which the caller must set beforehand.
        // With no batch state, the default depth/stencil state is used.
        _effect.BeginDisplacementBatch(BackgroundTexture,
                                       OutputTarget,
                                       batchState?.DepthStencilState ?? GorgonDepthStencilState.Default);
    }

    /// <inheritdoc/>
    public void End() => _effect.EndDisplacementBatch();

    /// <inheritdoc/>
    protected override void OnPropertyUpdated(string propertyName) => _propertiesUpdated = true;

    /// <inheritdoc/>
    public override PewPewEffectCore Clone() => new DisplacementEffect(Data,
                                                                       new Gorgon2DDisplacementEffect(Renderer),
                                                                       Resources);
    #endregion

    #region Constructor/Destructor
    /// <summary>
    /// Initializes a new instance of the <see cref="DisplacementEffect"/> class.
    /// </summary>
    /// <param name="data">The data used to build the effect.</param>
    /// <param name="effect">The displacement effect instance.</param>
    /// <param name="resources">The resources manager for the application.</param>
    internal DisplacementEffect(ShaderData data, Gorgon2DDisplacementEffect effect, IMapResources resources)
        : base(data, effect, resources) => _effect = effect;
    #endregion
}
