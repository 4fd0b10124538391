using System;
using SpacePewPew.Effects;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;
using SharpDX;

// ReSharper disable once CheckNamespace
namespace SpacePewPew.Components;

/// <summary>
/// A component that holds sprite data for a <see cref="Planet"/>.
/// </summary>
public class PlanetSpriteComponent
    : LitSpriteComponent
{
    #region Variables.
    // The data for this component.
    private PlanetSpriteData _data;
    // The current shader.
    private PlanetSpriteEffect _planetEffect;
    #endregion

    #region Properties.
    /// <summary>
    /// Property to return the shader settings.
    /// </summary>
    public PlanetShaderSettings ShaderSettings
    {
        get;
        private set;
    }
    #endregion

    #region Methods.
    /// <summary>
    /// Function to allow an override to compare sprite shader settings.
    /// </summary>
    /// <param name="other">The other sprite component to compare with.</param>
    /// <returns><b>true</b> if all shader settings are exactly the same, <b>false</b> if not.</returns>
    protected override bool OnCompareShaderSettings(SpriteComponent other)
    {
        // Only another planet sprite can share shader settings with this one.
        if (other is not PlanetSpriteComponent planetSprite)
        {
            return false;
        }

        // The normal and specular indices must match too.
        if (!base.OnCompareShaderSettings(other))
        {
            return false;
        }

        // Settings are compared with ==, so the result depends on that type's equality.
        return DiffuseTexture.ArrayIndex == other.DiffuseTexture.ArrayIndex
               && planetSprite.ShaderSettings == ShaderSettings;
    }

    /// <summary>Function called to update the shader.</summary>
    /// <param name="input">The input texture from the sprite.</param>
    /// <param name="output">The output render target.</param>
    protected override void OnUpdateShader(GorgonTexture2DView input, GorgonRenderTarget2DView output)
    {
        // Ensure we're rendering using the full diffuse texture.
        _planetEffect.DiffuseOnly = false;

        // Missing maps are stored as SpriteTexture.Empty rather than null, so the -1 fallback only
        // covers a null.
        _planetEffect.NormalIndex = NormalTexture?.ArrayIndex ?? -1;
        _planetEffect.SpecularIndex = SpecularTexture?.ArrayIndex ?? -1;
        _planetEffect.Settings = ShaderSettings;
    }

    /// <summary>
    /// Function called to retrieve the sprite shader.
    /// </summary>
    /// <param name="shader">The name of the shader to locate.</param>
    /// <param name="resources">The resources for the map.</param>
    /// <returns>The shader associated with the name.</returns>
    /// <remarks>
    /// Implementors must check this to ensure they are assigning a valid shader since some sprites can be unlit, and will not have lighting functionality.
    /// </remarks>
    protected override PewPewEffectCore OnGetSpriteShader(string shader, IMapResources resources)
    {
        // Any effect that is not a PlanetSpriteEffect makes this throw.
        _planetEffect = resources.ShaderCache.FindEffect<PlanetSpriteEffect>(Quality.NotApplicable, shader)
            ?? throw new ArgumentException($"The shader '{shader}' could not be found in the map resource list.",
                                           nameof(shader));

        return _planetEffect;
    }

    /// <summary>
    /// Function to update this instance using a template.
    /// </summary>
    /// <param name="data">The data to populate this instance with.</param>
    /// <param name="resources">The resources for the map.</param>
    internal new void UpdateFromTemplate(PlanetSpriteData data, IMapResources resources)
    {
        // The template is copied rather than shared, so later edits to this component leave the
        // template unchanged.
        SpriteData = _data = new PlanetSpriteData(data);

        // An unknown texture name leaves the sprite with a null texture.
        Sprite.Texture = resources.TextureCache.FindTexture(data.TextureResource)
                                  ?.GetShaderResourceView();
        Sprite.Color = data.Tint;
        // With no size in the data the sprite defaults to 256 x 256.
        Sprite.Size = data.Size?.ToSize2F() ?? new Size2F(256, 256);
        DiffuseTexture.ArrayIndex = data.DiffuseTexture.ArrayIndex;

        if (data.NormalTexture is not null)
        {
            NormalTexture = new SpriteTexture
                            {
                                ArrayIndex = data.NormalTexture.ArrayIndex
                            };
        }
        else
        {
            NormalTexture = SpriteTexture.Empty;
        }

        if (data.SpecularTexture is not null)
        {
            SpecularTexture = new SpriteTexture
                              {
                                  ArrayIndex = data.SpecularTexture.ArrayIndex
                              };
        }
        else
        {
            SpecularTexture = SpriteTexture.Empty;
        }

        ShaderSettings = new PlanetShaderSettings(data.ShaderSettings);
        // A missing starting angle is taken from the time of day, one full turn per 24 hours
        // backwards; e.g. 06:00 UTC gives -90 degrees.
        ShaderSettings.StartingRotationAngle = data.ShaderSettings.StartingRotationAngle
                                               ?? new System.Numerics.Vector2(
                                                   (float)DateTime.UtcNow.TimeOfDay.TotalHours / 24 * -360, 0);
    }

    /// <summary>
    /// Function to create a new <see cref="PlanetSpriteComponent"/> for an <see cref="Entity"/>.
    /// </summary>
    /// <param name="entity">The entity that owns this component.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    internal static new PlanetSpriteComponent Create(Planet entity, PlanetSpriteData data, IMapResources resources)
    {
        var result = new PlanetSpriteComponent(entity, data, resources);
        // The shader lookup runs after construction so the component is fully built when the
        // shader is assigned.
        result.LoadShaderFromResources(resources);

        return result;
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetSpriteComponent"/> class.
    /// </summary>
    /// <param name="owner">The <see cref="Entity" /> that owns this <see cref="Component" />.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    private PlanetSpriteComponent(Planet owner, PlanetSpriteData data, IMapResources resources)
        : base(owner, data, resources)
    {
        _data = data;

        // Normally, the diffuse texture cannot be set directly, however, we want to use the same shader and settings as the sprite.
        // Since we're going to be using the same diffuse texture as the sprite as well, so we don't have to go load it into the
        // resources again.
        DiffuseTexture = new SpriteTexture(_data.DiffuseTexture);

        if (data.NormalTexture is not null)
        {
            NormalTexture = new SpriteTexture(data.NormalTexture);
        }
        else
        {
            NormalTexture = SpriteTexture.Empty;
        }

        if (data.SpecularTexture is not null)
        {
            SpecularTexture = new SpriteTexture(data.SpecularTexture);
        }
        else
        {
            SpecularTexture = SpriteTexture.Empty;
        }

        ShaderSettings = new PlanetShaderSettings(data.ShaderSettings);
        // Only filled in when the data gave no angle, so the planet rotation phase follows the
        // clock.
        ShaderSettings.StartingRotationAngle ??=
            new System.Numerics.Vector2((float)DateTime.UtcNow.TimeOfDay.TotalHours / 24 * -360, 0);

        Sprite.Texture = resources.TextureCache.FindTexture(data.TextureResource)
                                  ?.GetShaderResourceView();
        // With no region set, the whole texture (0,0 to 1,1) is used.
        Sprite.TextureRegion = DiffuseTexture.Region ?? new RectangleF(0, 0, 1, 1);
        Sprite.Anchor = Entity.Transform.Anchor;
        // Wrapping sampling lets the texture scroll around the sphere as it rotates.
        Sprite.TextureSampler = GorgonSamplerState.Wrapping;
        Sprite.TextureArrayIndex = DiffuseTexture.ArrayIndex;
    }
    #endregion
}
