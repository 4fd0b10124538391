using System.Numerics;
using Gorgon.Graphics.Core;
using Gorgon.Renderers;
using SpacePewPew.Effects.Shaders;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;

namespace SpacePewPew.Effects;

/// <summary>
/// A chromatic aberration effect.
/// </summary>
/// <remarks>
/// <para>
/// This effect allows to manipulate the direction at which the effect is applied.
/// </para>
/// </remarks>
public class DirectionalChromaticAberrationEffect
    : PewPewEffectCore, IGorgon2DCompositorEffect
{
    #region Variables

    // The true effect implementation.
    private readonly DirectionalChromaticAberrationShader _effect;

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

    /// <summary>
    /// Property to set or return the direction of the effect.
    /// </summary>
    public Vector2 Direction
    {
        // Direction is stored as a Vector2 property, so it is read from Vec2Properties and not
        // from SingleProperties.
        get => GetVector2(nameof(Direction));
        set => SetValue(nameof(Direction), value);
    }

    /// <inheritdoc/>
    public override string DisplayName => "Directional Chromatic Aberration Effect";

    #endregion

    #region Methods

    /// <inheritdoc/>
    protected internal override void InitializeProperties()
    {
        if (Data.SingleProperties.TryGetValue(nameof(Intensity), out float intensity))
        {
            Intensity = intensity;
        }

        // A direction missing from the data leaves the shader's current direction in place.
        if (Data.Vec2Properties.TryGetValue(nameof(Direction), out Vector2 direction))
        {
            Direction = direction;
        }
    }

    /// <inheritdoc/>
    public void Render(GorgonTexture2DView texture, GorgonRenderTargetView output)
    {
        float intensity = Intensity;
        Vector2 dir = Direction;

        // Uses exact equality, unlike the other effects, so any float difference at all triggers a
        // set.
        if (!intensity.Equals(_effect.Intensity))
        {
            _effect.Intensity = intensity;
        }

        // Vector2.Equals compares each component exactly.
        if (!dir.Equals(_effect.Direction))
        {
            _effect.Direction = dir;
        }

        _effect.Render(texture, output);
    }

    /// <inheritdoc/>
    public override PewPewEffectCore Clone() => new DirectionalChromaticAberrationEffect(Data,
                                                                              new DirectionalChromaticAberrationShader(Renderer),
                                                                              Resources);
    #endregion

    #region Constructor/Destructor
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectionalChromaticAberrationEffect"/> class.
    /// </summary>
    /// <param name="data">The data associated with the effect.</param>
    /// <param name="effect">The internal effect.</param>
    /// <param name="resources">The application resources.</param>
    public DirectionalChromaticAberrationEffect(ShaderData data, Gorgon2DEffect effect, IMapResources resources)
        : base(data, effect, resources) => _effect = (DirectionalChromaticAberrationShader)effect;
    #endregion
}
