using SpacePewPew.Effects;
using SpacePewPew.Entities;
using SpacePewPew.Mapping;
using SpacePewPew.Mapping.Data;
using SpacePewPew.Mapping.Resources;
using SpacePewPew.Renderers;
using Gorgon.Graphics;
using Gorgon.Graphics.Core;

// ReSharper disable once CheckNamespace
namespace SpacePewPew.Components;

/// <summary>
/// A component that renders the glow map for a <see cref="Planet"/>.
/// </summary>
public class PlanetGlowMapComponent
    : SpriteComponent
{
    #region Variables.
    // The settings for the sprite that we are generating a glow map for.
    private readonly PlanetGlowMapData _data;
    // The entity owner.
    private readonly Planet _entity;
    // The settings to merge with the planet.
    private readonly PlanetShaderSettings _shaderSettings;
    // The shader for rendering the planet.
    private PlanetSpriteEffect _shader;
    // The base tint for the planet.
    private readonly GorgonColor _baseTint;
    #endregion

    #region Methods.
    /// <summary>
    /// Function to allow an override to compare sprite shader settings.
    /// </summary>
    /// <param name="other">The other sprite component to compare with.</param>
    /// <returns><b>true</b> if all shader settings are exactly the same, <b>false</b> if not.</returns>
    protected override bool OnCompareShaderSettings(SpriteComponent other) => _entity.PlanetSprite.ShaderSettingsEquals(other);

    /// <summary>Function called to update the shader.</summary>
    /// <param name="input">The input texture from the sprite.</param>
    /// <param name="output">The output render target.</param>
    protected override void OnUpdateShader(GorgonTexture2DView input, GorgonRenderTarget2DView output)
    {
        // The base tint captured in the constructor is scaled each update, so strength changes
        // never compound; e.g. a strength of 0.5 halves every channel of the base tint.
        Tint = _baseTint * _data.Strength;

        // Ensure we're rendering using the full glow map.
        _shader.DiffuseOnly = true;
        // The planet's settings object is shared, so the glow follows the planet's rotation.
        _shader.Settings = _shaderSettings;
    }

    /// <summary>
    /// Function to update this instance using a template.
    /// </summary>
    /// <param name="data">The data to populate this instance with.</param>
    /// <param name="resources">The resources for the map.</param>
    internal new void UpdateFromTemplate(PlanetGlowMapData data, IMapResources resources)
    {
        base.UpdateFromTemplate(data, resources);

        _data.Strength = data.Strength;
        // The glow uses the planet's diffuse texture, so the sprite and diffuse indices are kept
        // equal.
        Sprite.TextureArrayIndex = DiffuseTexture.ArrayIndex = data.DiffuseTexture.ArrayIndex;
    }

    /// <summary>
    /// Function to create a new <see cref="PlanetGlowMapComponent"/> for an <see cref="Entity"/>.
    /// </summary>
    /// <param name="entity">The entity that owns this component.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    internal static PlanetGlowMapComponent Create(Planet entity, PlanetGlowMapData data, IMapResources resources)
    {
        var result = new PlanetGlowMapComponent(entity, data, resources);
        // The planet sprite's effect is reused instead of loaded by name, so the planet sprite
        // must already have its shader.
        result.Shader = result._shader = (PlanetSpriteEffect)entity.PlanetSprite.Shader;

        return result;
    }
    #endregion

    #region Constructor/Finalizer.
    /// <summary>
    /// Initializes a new instance of the <see cref="PlanetGlowMapComponent" /> class.
    /// </summary>
    /// <param name="entity">The <see cref="Entity" /> that owns this <see cref="Component" />.</param>
    /// <param name="data">The data used to populate the component.</param>
    /// <param name="resources">The resources for the map.</param>
    public PlanetGlowMapComponent(Planet entity, PlanetGlowMapData data, IMapResources resources)
            : base(entity, data, resources)
    {
        _data = data;
        _entity = entity;
        _shaderSettings = _entity.PlanetSprite.ShaderSettings;

        // Normally, the diffuse texture cannot be set directly, however, we want to use the same shader and settings as the sprite.
        // Since we're going to be using the same diffuse texture as the sprite as well, so we don't have to store the texture in the resources.
        Sprite.TextureArrayIndex = DiffuseTexture.ArrayIndex = data.DiffuseTexture.ArrayIndex;
        // Matching the owner's anchor keeps the glow aligned with the planet sprite.
        Sprite.Anchor = Entity.Transform.Anchor;
        // Wrapping sampling lets the texture scroll around the sphere as it rotates.
        Sprite.TextureSampler = GorgonSamplerState.Wrapping;
        Sprite.TextureArrayIndex = DiffuseTexture.ArrayIndex;

        // Captured once, before any strength scaling, to serve as the base for OnUpdateShader.
        _baseTint = Tint;
    }
    #endregion
}
