using Gorgon.Diagnostics;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using Gorgon.Math;
using Gorgon.Renderers;
using Gorgon.UI;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using Gorgon2DBloom = Gorgon.Renderers.Gorgon2DBloomEffect;

namespace SpacePewPew.Effects;

/// <summary>
/// A bloom effect.
/// </summary>
public class BloomEffect
    : PewPewEffectCore, IGorgon2DCompositorEffect
{
    #region Variables

    // The true Gorgon effect.
    private readonly Gorgon2DBloom _effect;

    #endregion

    #region Properties

    /// <summary>
    /// Property to set or return the color multiplier.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This value is used to control color brightness from 0 to 1 (0% to 100%). Lower color intensities will
    /// return a more dull appearance, while higher color intensities will brighten the picture.
    /// </para>
    /// <para>
    /// The type of effect that is needed will dictate the color intensity. It is more common to have values closer to 1 
    /// than to 0.
    /// </para>
    /// </remarks>
    public float ColorIntensity
    {
        get => GetSingle(nameof(ColorIntensity));
        set => SetValue(nameof(ColorIntensity), value);
    }

    /// <summary>
    /// Property to set or return the amount to blur by.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This value is used to control how much the picture should be blurred.
    /// </para>
    /// </remarks>
    public float BlurAmount
    {
        get => GetSingle(nameof(BlurAmount));
        set => SetValue(nameof(BlurAmount), value);
    }

    /// <summary>
    /// Property to set or return the intensity of the bloom shader.
    /// </summary>
    public float BloomIntensity
    {
        get => GetSingle(nameof(BloomIntensity));
        set => SetValue(nameof(BloomIntensity), value);
    }

    /// <summary>
    /// Property to set or return the lumninance threshold value.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Any pixels that are less than this value will be turned black, otherwise, they will be multiplied
    /// by the intensity.
    /// </para>
    /// </remarks>
    public float Threshold
    {
        get => GetSingle(nameof(Threshold));
        set => SetValue(nameof(Threshold), value);
    }

    /// <summary>
    /// Property to set or return the color to apply to the bloom.
    /// </summary>
    public GorgonColor Color
    {
        get => GetColor(nameof(Color));
        set => SetValue(nameof(Color), value);
    }

    /// <summary>
    /// Property to set or return the view for the lens dirt texture.
    /// </summary>
    public GorgonTexture2DView DirtTexture
    {
        get => GetTexture(nameof(DirtTexture));
        set => SetValue(nameof(DirtTexture), value);
    }

    /// <summary>
    /// Property to set or return the intensity for the dirt.
    /// </summary>
    public float DirtIntensity
    {
        get => GetSingle(nameof(DirtIntensity));
        set => SetValue(nameof(DirtIntensity), value);
    }

    /// <inheritdoc/>
    public override string DisplayName => "Bloom Effect";

    #endregion

    #region Methods
    /// <inheritdoc/>
    protected internal override void InitializeProperties()
    {            
        // Only keys present in the data are applied. Any missing key keeps the value the effect
        // already has.
        if (Data.SingleProperties.TryGetValue(nameof(ColorIntensity), out float colorIntensity))
        {
            ColorIntensity = colorIntensity;
        }

        if (Data.SingleProperties.TryGetValue(nameof(BlurAmount), out float blurAmount))
        {
            BlurAmount = blurAmount;
        }

        if (Data.SingleProperties.TryGetValue(nameof(BloomIntensity), out float bloomIntensity))
        {
            BloomIntensity = bloomIntensity;
        }

        if (Data.SingleProperties.TryGetValue(nameof(Threshold), out float threshold))
        {
            Threshold = threshold;
        }

        if (Data.SingleProperties.TryGetValue(nameof(DirtIntensity), out float dirtIntensity))
        {
            DirtIntensity = dirtIntensity;
        }

        if (Data.ColorProperties.TryGetValue(nameof(Color), out GorgonColor col))
        {
            Color = col;
        }

        // Obtain the dirt texture.
        if (!Data.TextureProperties.TryGetValue(nameof(DirtTexture), out string? dirtTexture) || string.IsNullOrWhiteSpace(dirtTexture))
        {
            return;
        }

        GorgonTexture2D texture = TextureCache.FindTexture(dirtTexture);
        
        if (texture is null)
        {
            // A texture name that cannot be found is logged and skipped, so the effect still
            // renders without dirt.
            GorgonApplication.Log.Print($"WARNING: Dirt texture '{dirtTexture}' was not found.", LoggingLevel.Intermediate);
            return;
        }

        DirtTexture = texture.GetShaderResourceView();
    }

    /// <inheritdoc/>
    public void Render(GorgonTexture2DView texture, GorgonRenderTargetView output)
    {
        // Values are read once from the property store, then pushed to the Gorgon effect only when
        // they differ. This avoids redundant setter work every frame.
        float colorIntensity = ColorIntensity;
        float blurAmount = BlurAmount;
        float bloomIntensity = BloomIntensity;
        float threshold = Threshold;
        float dirtIntensity = DirtIntensity;
        GorgonColor color = Color;
        GorgonTexture2DView dirtTexture = DirtTexture;

        // Compared by reference, so a different view of the same texture still counts as a change.
        if (dirtTexture != _effect.DirtTexture)
        {
            _effect.DirtTexture = dirtTexture;
        }

        GorgonColor effectColor = _effect.Color;
        if (!GorgonColor.Equals(ref color, ref effectColor))
        {
            _effect.Color = color;
        }

        // Floats are compared within an epsilon, so very small drifts are not pushed to the
        // effect.
        if (!dirtIntensity.EqualsEpsilon(_effect.DirtIntensity))
        {
            _effect.DirtIntensity = dirtIntensity;
        }

        if (!threshold.EqualsEpsilon(_effect.Threshold))
        {
            _effect.Threshold = threshold;
        }

        if (!bloomIntensity.EqualsEpsilon(_effect.BloomIntensity))
        {
            _effect.BloomIntensity = bloomIntensity;
        }

        if (!blurAmount.EqualsEpsilon(_effect.BlurAmount))
        {
            _effect.BlurAmount = blurAmount;
        }

        if (!colorIntensity.EqualsEpsilon(_effect.ColorIntensity))
        {
            _effect.ColorIntensity = colorIntensity;
        }

        _effect.Render(texture, output);
    }

    /// <inheritdoc/>
    public override PewPewEffectCore Clone() => new BloomEffect(Data,
                                                                new Gorgon2DBloom(Renderer),
                                                                Resources);
    #endregion

    #region Constructor/Destructor
    /// <summary>
    /// Initializes a new instance of the <see cref="BloomEffect"/> class.
    /// </summary>
    /// <param name="data">The data associated with the effect.</param>
    /// <param name="effect">The internal effect.</param>
    /// <param name="resources">The application resources.</param>
    public BloomEffect(ShaderData data, Gorgon2DEffect effect, IMapResources resources)
        : base(data, effect, resources) => _effect = (Gorgon2DBloom)effect;
    #endregion
}
